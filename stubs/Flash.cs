// Stand-in for the Flash player control (f_in_box__lib.f_in_box__control): it renders nothing;
// it reads the SWF header for the frame rate and frame count, steps through the frames at that
// rate, and raises the movie's constant fscommand calls when their frames are reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace f_in_box__lib
{
	/// <summary>
	/// Setting FlashProperty_Movie loads the movie and plays it from frame 0; play stops at the
	/// last frame. Events come on the control's thread once it has a handle, else on the caller's
	/// (or the frame timer's), always outside the control's lock.
	/// </summary>
	public class f_in_box__control : Control
	{
		public delegate void OnFSCommandEventHandler(object sender, string command, string args);
		public event OnFSCommandEventHandler OnFSCommand;

		public string Context { get; set; }

		readonly object PlayLock = new object();
		string MyMovie = null;
		int MyFrame = 0;
		int MyTotalFrames = 0;
		bool MyPlaying = false;
		System.Threading.Timer FrameTimer = null;
		/// <summary>
		/// The fscommand calls (command, args) of each frame.
		/// </summary>
		Dictionary<int, List<string[]>> Commands = new Dictionary<int, List<string[]>>();

		public int FlashProperty_FrameNum
		{
			get { return MyFrame; }
		}

		public int FlashProperty_TotalFrames
		{
			get { return MyTotalFrames; }
		}

		/// <summary>
		/// The movie's path; setting it loads the file and plays it. A file that is no SWF gives
		/// an empty movie that does not play.
		/// </summary>
		public string FlashProperty_Movie
		{
			get { return MyMovie; }
			set
			{
				List<string[]> FrameCommands = null;
				lock (PlayLock)
				{
					if (FrameTimer != null)
					{
						FrameTimer.Dispose();
						FrameTimer = null;
					}
					MyMovie = value;
					MyFrame = 0;
					MyPlaying = false;
					Commands = new Dictionary<int, List<string[]>>();
					double FrameRate = Load(File.ReadAllBytes(value));
					if (MyTotalFrames > 0)
					{
						int Period = FrameRate > 0 ? Math.Max(1, (int)(1000 / FrameRate)) : 1;
						FrameTimer = new System.Threading.Timer(new TimerCallback(OnFrame), null, Period, Period);
						MyPlaying = true;
						FrameCommands = EnterFrame(0);
					}
				}
				RaiseCommands(FrameCommands);
			}
		}

		public void FlashMethod_Play()
		{
			lock (PlayLock)
			{
				MyPlaying = MyTotalFrames > 0;
			}
		}

		public void FlashMethod_Stop()
		{
			lock (PlayLock)
			{
				MyPlaying = false;
			}
		}

		public void FlashMethod_GotoFrame(int Frame)
		{
			List<string[]> FrameCommands = null;
			lock (PlayLock)
			{
				if (Frame >= 0 && Frame < MyTotalFrames)
				{
					FrameCommands = EnterFrame(Frame);
				}
			}
			RaiseCommands(FrameCommands);
		}

		private void OnFrame(object State)
		{
			List<string[]> FrameCommands = null;
			lock (PlayLock)
			{
				if (!MyPlaying)
				{
					return;
				}
				if (MyFrame + 1 < MyTotalFrames)
				{
					FrameCommands = EnterFrame(MyFrame + 1);
				}
				if (MyFrame + 1 >= MyTotalFrames)
				{
					MyPlaying = false;
				}
			}
			RaiseCommands(FrameCommands);
		}

		/// <summary>
		/// Moves to the frame; gives its fscommand calls (null when none).
		/// </summary>
		private List<string[]> EnterFrame(int Frame)
		{
			MyFrame = Frame;
			List<string[]> FrameCommands;
			Commands.TryGetValue(Frame, out FrameCommands);
			return FrameCommands;
		}

		/// <summary>
		/// On the control's thread once it has a handle, else at once.
		/// </summary>
		private void RaiseCommands(List<string[]> FrameCommands)
		{
			if (FrameCommands == null)
			{
				return;
			}
			foreach (string[] Command in FrameCommands)
			{
				MethodInvoker Call = delegate
				{
					if (OnFSCommand != null)
						OnFSCommand(this, Command[0], Command[1]);
				};
				if (IsHandleCreated)
				{
					BeginInvoke(Call);
				}
				else
				{
					Call();
				}
			}
		}

		/// <summary>
		/// Reads the header ("FWS", or "CWS" zlib-compressed after the first 8 bytes): the frame
		/// count into MyTotalFrames, then the tags for the fscommand calls. Returns the frame rate.
		/// </summary>
		private double Load(byte[] Data)
		{
			MyTotalFrames = 0;
			string strSignature = Encoding.ASCII.GetString(Data, 0, Math.Min(3, Data.Length));
			byte[] Body;
			if (strSignature == "FWS")
			{
				Body = new byte[Data.Length - 8];
				Array.Copy(Data, 8, Body, 0, Body.Length);
			}
			else if (strSignature == "CWS")
			{
				// The 2-byte zlib header comes before the deflate data.
				using (DeflateStream Inflater = new DeflateStream(new MemoryStream(Data, 10, Data.Length - 10), CompressionMode.Decompress))
				using (MemoryStream Inflated = new MemoryStream())
				{
					Inflater.CopyTo(Inflated);
					Body = Inflated.ToArray();
				}
			}
			else
			{
				return 0;
			}

			// The frame size RECT: 5 bits giving the width of its four fields.
			int Bits = Body[0] >> 3;
			int Position = (5 + 4 * Bits + 7) / 8;
			// Frame rate is 8.8 fixed point, little-endian.
			double FrameRate = Body[Position + 1] + Body[Position] / 256.0;
			MyTotalFrames = Body[Position + 2] | (Body[Position + 3] << 8);
			Position += 4;

			int Frame = 0;
			while (Position + 2 <= Body.Length)
			{
				int Header = Body[Position] | (Body[Position + 1] << 8);
				Position += 2;
				int Code = Header >> 6;
				int Length = Header & 0x3f;
				if (Length == 0x3f)
				{
					Length = BitConverter.ToInt32(Body, Position);
					Position += 4;
				}
				if (Code == 0)
				{
					break;
				}
				if (Code == 1)
				{
					// ShowFrame
					Frame++;
				}
				else if (Code == 12)
				{
					// DoAction
					ReadActions(Body, Position, Math.Min(Body.Length, Position + Length), Frame);
				}
				Position += Length;
			}
			return FrameRate;
		}

		/// <summary>
		/// Keeps each GetURL action whose address is "FSCommand:command" (the target is the args).
		/// </summary>
		private void ReadActions(byte[] Body, int Position, int End, int Frame)
		{
			while (Position < End && Body[Position] != 0)
			{
				int Code = Body[Position++];
				int Length = 0;
				if (Code >= 0x80)
				{
					Length = Body[Position] | (Body[Position + 1] << 8);
					Position += 2;
				}
				if (Code == 0x83)
				{
					int UrlEnd = Array.IndexOf(Body, (byte)0, Position);
					int TargetEnd = Array.IndexOf(Body, (byte)0, UrlEnd + 1);
					string strUrl = Encoding.UTF8.GetString(Body, Position, UrlEnd - Position);
					string strTarget = Encoding.UTF8.GetString(Body, UrlEnd + 1, TargetEnd - UrlEnd - 1);
					if (strUrl.StartsWith("FSCommand:", StringComparison.OrdinalIgnoreCase))
					{
						if (!Commands.ContainsKey(Frame))
						{
							Commands[Frame] = new List<string[]>();
						}
						Commands[Frame].Add(new string[] { strUrl.Substring(10), strTarget });
					}
				}
				Position += Length;
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock (PlayLock)
			{
				MyPlaying = false;
				if (FrameTimer != null)
				{
					FrameTimer.Dispose();
					FrameTimer = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
