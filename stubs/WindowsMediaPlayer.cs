// Stand-in for the Windows Media Player ActiveX control and its interop types (AxWMPLib, WMPLib):
// it decodes nothing; it "plays" a file for the length its header gives (AVI), a stream or a file
// of unknown length until stopped, reports the play states the real control reports, and draws
// the file's name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace WMPLib
{
	/// <summary>
	/// The play states used here, with the real control's values.
	/// </summary>
	public enum WMPPlayState
	{
		wmppsStopped = 1,
		wmppsPlaying = 3,
		wmppsMediaEnded = 8,
		wmppsTransitioning = 9,
		wmppsReady = 10
	}

	public interface IWMPControls
	{
		/// <summary>
		/// Seconds into the current media.
		/// </summary>
		double currentPosition { get; }

		/// <summary>
		/// Starts the current media when it is ready.
		/// </summary>
		void play();
	}
}

namespace AxWMPLib
{
	public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
	public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);

	public class _WMPOCXEvents_PlayStateChangeEvent
	{
		public int newState;

		public _WMPOCXEvents_PlayStateChangeEvent(int NewState)
		{
			newState = NewState;
		}
	}

	public class _WMPOCXEvents_MediaErrorEvent
	{
		public object pMediaObject;

		public _WMPOCXEvents_MediaErrorEvent(object NewMediaObject)
		{
			pMediaObject = NewMediaObject;
		}
	}

	/// <summary>
	/// Setting URL to a file or stream reports Transitioning, Ready, then Playing; the end of a
	/// file reports MediaEnded, then Stopped. Events come on the control's thread once it has a
	/// handle, else on the caller's (or the end timer's), always outside the control's lock.
	/// </summary>
	public class AxWindowsMediaPlayer : Control, WMPLib.IWMPControls
	{
		public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
		public event EventHandler ErrorEvent;
		public event _WMPOCXEvents_MediaErrorEventHandler MediaError;

		public bool enableContextMenu { get; set; }
		public string uiMode { get; set; }
		public bool stretchToFit { get; set; }

		readonly object PlayLock = new object();
		string MyUrl = null;
		WMPLib.WMPPlayState MyState = WMPLib.WMPPlayState.wmppsStopped;
		/// <summary>
		/// Seconds the media lasts; 0 when unknown (plays until stopped).
		/// </summary>
		double Length = 0;
		readonly Stopwatch Clock = new Stopwatch();
		System.Threading.Timer EndTimer = null;
		/// <summary>
		/// Changes with every new media, so an end timer of older media does nothing.
		/// </summary>
		int Generation = 0;
		/// <summary>
		/// Events waiting to be raised once the lock is released.
		/// </summary>
		readonly List<MethodInvoker> Pending = new List<MethodInvoker>();

		public AxWindowsMediaPlayer()
		{
			BackColor = Color.Black;
			ForeColor = Color.White;
		}

		/// <summary>
		/// Creates the control (its window, when its parent is shown).
		/// </summary>
		public void Create()
		{
			CreateControl();
		}

		public WMPLib.IWMPControls Ctlcontrols
		{
			get { return this; }
		}

		/// <summary>
		/// A file or a stream address starts playing; null or "" stops. A missing file raises
		/// MediaError and an unreadable one ErrorEvent.
		/// </summary>
		public string URL
		{
			get { return MyUrl; }
			set
			{
				lock (PlayLock)
				{
					Open(value);
				}
				RaisePending();
			}
		}

		/// <summary>
		/// Under the lock: stops the current media, then loads and starts the new one.
		/// </summary>
		private void Open(string NewUrl)
		{
			Generation++;
			if (EndTimer != null)
			{
				EndTimer.Dispose();
				EndTimer = null;
			}
			Clock.Reset();
			// The media being replaced reports Stopped first.
			bool blWasActive = MyState != WMPLib.WMPPlayState.wmppsStopped;
			MyUrl = null;
			MyState = WMPLib.WMPPlayState.wmppsStopped;
			if (blWasActive)
			{
				RaiseState(WMPLib.WMPPlayState.wmppsStopped);
			}
			// Painted later, with the new name.
			Redraw();
			if (string.IsNullOrEmpty(NewUrl))
			{
				return;
			}

			if (IsStream(NewUrl))
			{
				Length = 0;
			}
			else if (!File.Exists(NewUrl))
			{
				Pending.Add(delegate
				{
					if (MediaError != null)
						MediaError(this, new _WMPOCXEvents_MediaErrorEvent(NewUrl));
				});
				return;
			}
			else
			{
				try
				{
					Length = ReadAviLength(NewUrl);
				}
				catch (Exception)
				{
					Pending.Add(delegate
					{
						if (ErrorEvent != null)
							ErrorEvent(this, EventArgs.Empty);
					});
					return;
				}
			}

			MyUrl = NewUrl;
			SetState(WMPLib.WMPPlayState.wmppsTransitioning);
			SetState(WMPLib.WMPPlayState.wmppsReady);
			// Auto start, as the real control does.
			Start();
		}

		double WMPLib.IWMPControls.currentPosition
		{
			get
			{
				double Position = Clock.Elapsed.TotalSeconds;
				return Length > 0 ? Math.Min(Position, Length) : Position;
			}
		}

		public void play()
		{
			lock (PlayLock)
			{
				Start();
			}
			RaisePending();
		}

		private void Start()
		{
			if (MyState != WMPLib.WMPPlayState.wmppsReady || MyUrl == null)
			{
				return;
			}
			Clock.Restart();
			SetState(WMPLib.WMPPlayState.wmppsPlaying);
			if (Length > 0)
			{
				EndTimer = new System.Threading.Timer(new TimerCallback(OnEnd), Generation, (long)(Length * 1000), Timeout.Infinite);
			}
		}

		private void OnEnd(object State)
		{
			lock (PlayLock)
			{
				if ((int)State != Generation || MyState != WMPLib.WMPPlayState.wmppsPlaying)
				{
					return;
				}
				Clock.Stop();
				SetState(WMPLib.WMPPlayState.wmppsMediaEnded);
				SetState(WMPLib.WMPPlayState.wmppsStopped);
			}
			RaisePending();
		}

		private void SetState(WMPLib.WMPPlayState NewState)
		{
			MyState = NewState;
			RaiseState(NewState);
		}

		private void RaiseState(WMPLib.WMPPlayState NewState)
		{
			Pending.Add(delegate
			{
				if (PlayStateChange != null)
					PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent((int)NewState));
			});
		}

		/// <summary>
		/// Raises the waiting events: on the control's thread once it has a handle, else at once.
		/// </summary>
		private void RaisePending()
		{
			MethodInvoker[] Calls;
			lock (PlayLock)
			{
				Calls = Pending.ToArray();
				Pending.Clear();
			}
			foreach (MethodInvoker Call in Calls)
			{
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

		private void Redraw()
		{
			if (IsHandleCreated)
			{
				BeginInvoke(new MethodInvoker(Invalidate));
			}
		}

		/// <summary>
		/// An absolute address that is not a file, such as mms:// or http://.
		/// </summary>
		private static bool IsStream(string Url)
		{
			Uri Address;
			return Uri.TryCreate(Url, UriKind.Absolute, out Address) && !Address.IsFile;
		}

		/// <summary>
		/// Seconds from the AVI main header (microseconds per frame x total frames); 0 when the
		/// file is no AVI.
		/// </summary>
		private static double ReadAviLength(string Filename)
		{
			using (BinaryReader Reader = new BinaryReader(File.OpenRead(Filename)))
			{
				if (Reader.BaseStream.Length < 56 || Tag(Reader) != "RIFF")
					return 0;
				Reader.ReadUInt32();
				if (Tag(Reader) != "AVI " || Tag(Reader) != "LIST")
					return 0;
				Reader.ReadUInt32();
				if (Tag(Reader) != "hdrl" || Tag(Reader) != "avih")
					return 0;
				Reader.ReadUInt32();
				uint MicroSecondsPerFrame = Reader.ReadUInt32();
				Reader.ReadBytes(12);
				uint TotalFrames = Reader.ReadUInt32();
				return MicroSecondsPerFrame * (double)TotalFrames / 1000000;
			}
		}

		private static string Tag(BinaryReader Reader)
		{
			return Encoding.ASCII.GetString(Reader.ReadBytes(4));
		}

		/// <summary>
		/// The file's name (or the stream's address) in the middle.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			string strName = MyUrl;
			if (string.IsNullOrEmpty(strName))
			{
				return;
			}
			if (!IsStream(strName))
			{
				strName = Path.GetFileName(strName);
			}
			TextRenderer.DrawText(e.Graphics, strName, Font, ClientRectangle, ForeColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
		}

		protected override void Dispose(bool disposing)
		{
			lock (PlayLock)
			{
				Generation++;
				if (EndTimer != null)
				{
					EndTimer.Dispose();
					EndTimer = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
