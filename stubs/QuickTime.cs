// Stand-in for the QuickTime ActiveX control and its interop types (AxQTOControlLib,
// QTOControlLib, QTOLibrary): it decodes nothing; a movie "plays" for the duration in its file's
// mvhd box, then tells the listeners registered for the movie's end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace QTOControlLib
{
	public enum QTSizingModeEnum
	{
		qtMovieFitsControl
	}
}

namespace QTOLibrary
{
	public enum QTEventClassesEnum
	{
		qtEventClassStateChange
	}

	public enum QTEventIDsEnum
	{
		qtEventMovieDidEnd
	}

	/// <summary>
	/// The events a movie reports: class, id, phase and the caller's object.
	/// </summary>
	public class QTEventListeners
	{
		internal readonly List<object[]> Listeners = new List<object[]>();

		public void Add(QTEventClassesEnum EventClass, QTEventIDsEnum EventID, int Phase, object EventObject)
		{
			lock (Listeners)
			{
				Listeners.Add(new object[] { EventClass, EventID, Phase, EventObject });
			}
		}
	}

	/// <summary>
	/// A loaded movie. Play runs it for its duration at the given rate; at the end it starts again
	/// when Loop is set, else it stops and raises QTEvent once per listener registered for
	/// qtEventMovieDidEnd.
	/// </summary>
	public class QTMovie
	{
		readonly AxQTOControlLib.AxQTControl Owner;
		readonly string MyUrl;
		/// <summary>
		/// From the mvhd box; 0 when the file has none.
		/// </summary>
		readonly double Seconds;
		readonly QTEventListeners MyListeners = new QTEventListeners();
		System.Threading.Timer EndTimer = null;
		double Rate = 1;
		readonly object PlayLock = new object();

		public bool Loop { get; set; }
		public bool LoopIsPalindrome { get; set; }

		internal QTMovie(AxQTOControlLib.AxQTControl NewOwner, string NewUrl)
		{
			Owner = NewOwner;
			MyUrl = NewUrl;
			Seconds = ReadDuration(NewUrl);
		}

		public string URL
		{
			get { return MyUrl; }
		}

		public QTEventListeners EventListeners
		{
			get { return MyListeners; }
		}

		/// <summary>
		/// A rate of 0 or less does not run.
		/// </summary>
		public void Play(object NewRate)
		{
			lock (PlayLock)
			{
				Stop();
				Rate = Convert.ToDouble(NewRate);
				if (Rate > 0)
				{
					EndTimer = new System.Threading.Timer(new TimerCallback(OnEnd), null, (long)(Seconds * 1000 / Rate), Timeout.Infinite);
				}
			}
		}

		public void Stop()
		{
			lock (PlayLock)
			{
				if (EndTimer != null)
				{
					EndTimer.Dispose();
					EndTimer = null;
				}
			}
		}

		private void OnEnd(object State)
		{
			lock (PlayLock)
			{
				if (EndTimer == null)
				{
					return;
				}
				if (Loop)
				{
					EndTimer.Change((long)(Seconds * 1000 / Rate), Timeout.Infinite);
					return;
				}
				EndTimer.Dispose();
				EndTimer = null;
			}
			object[][] arrListeners;
			lock (MyListeners.Listeners)
			{
				arrListeners = MyListeners.Listeners.ToArray();
			}
			foreach (object[] Listener in arrListeners)
			{
				QTEventClassesEnum EventClass = (QTEventClassesEnum)Listener[0];
				QTEventIDsEnum EventID = (QTEventIDsEnum)Listener[1];
				if (EventClass == QTEventClassesEnum.qtEventClassStateChange && EventID == QTEventIDsEnum.qtEventMovieDidEnd)
				{
					Owner.RaiseQTEvent(new AxQTOControlLib._IQTControlEvents_QTEventEvent((int)EventClass, (int)EventID, (int)Listener[2], Listener[3]));
				}
			}
		}

		/// <summary>
		/// Seconds from the movie header box (moov/mvhd, version 0 or 1): duration / timescale.
		/// </summary>
		private static double ReadDuration(string Filename)
		{
			using (BinaryReader Reader = new BinaryReader(File.OpenRead(Filename)))
			{
				long MoovStart, MoovEnd, MvhdStart, MvhdEnd;
				if (!FindBox(Reader, 0, Reader.BaseStream.Length, "moov", out MoovStart, out MoovEnd)
					|| !FindBox(Reader, MoovStart, MoovEnd, "mvhd", out MvhdStart, out MvhdEnd))
				{
					return 0;
				}
				Reader.BaseStream.Position = MvhdStart;
				int Version = Reader.ReadByte();
				// Flags, then the creation and modification times.
				Reader.ReadBytes(Version == 1 ? 19 : 11);
				long TimeScale = ReadNumber(Reader, 4);
				long Duration = ReadNumber(Reader, Version == 1 ? 8 : 4);
				return TimeScale > 0 ? (double)Duration / TimeScale : 0;
			}
		}

		/// <summary>
		/// Finds a box of this type between Start and End; gives the bounds of its contents.
		/// </summary>
		private static bool FindBox(BinaryReader Reader, long Start, long End, string Type, out long BodyStart, out long BodyEnd)
		{
			long Position = Start;
			while (Position + 8 <= End)
			{
				Reader.BaseStream.Position = Position;
				long Size = ReadNumber(Reader, 4);
				string strType = Encoding.ASCII.GetString(Reader.ReadBytes(4));
				long Body = Position + 8;
				if (Size == 1)
				{
					Size = ReadNumber(Reader, 8);
					Body += 8;
				}
				else if (Size == 0)
				{
					Size = End - Position;
				}
				if (strType == Type)
				{
					BodyStart = Body;
					BodyEnd = Position + Size;
					return true;
				}
				if (Size < 8)
				{
					break;
				}
				Position += Size;
			}
			BodyStart = BodyEnd = 0;
			return false;
		}

		/// <summary>
		/// A big-endian unsigned number of 4 or 8 bytes.
		/// </summary>
		private static long ReadNumber(BinaryReader Reader, int Bytes)
		{
			long Value = 0;
			for (int i = 0; i < Bytes; i++)
			{
				Value = (Value << 8) | Reader.ReadByte();
			}
			return Value;
		}
	}
}

namespace AxQTOControlLib
{
	public delegate void _IQTControlEvents_QTEventEventHandler(object sender, _IQTControlEvents_QTEventEvent e);
	public delegate void _IQTControlEvents_ErrorEventHandler(object sender, _IQTControlEvents_ErrorEvent e);

	/// <summary>
	/// A movie event, with the values its listener was registered with.
	/// </summary>
	public class _IQTControlEvents_QTEventEvent
	{
		public int eventClass;
		public int eventID;
		public int phase;
		public object eventObject;

		public _IQTControlEvents_QTEventEvent(int NewEventClass, int NewEventID, int NewPhase, object NewEventObject)
		{
			eventClass = NewEventClass;
			eventID = NewEventID;
			phase = NewPhase;
			eventObject = NewEventObject;
		}
	}

	public class _IQTControlEvents_ErrorEvent
	{
		public int errorCode;
		public object origin;

		public _IQTControlEvents_ErrorEvent(int NewErrorCode, object NewOrigin)
		{
			errorCode = NewErrorCode;
			origin = NewOrigin;
		}
	}

	/// <summary>
	/// Setting URL loads the movie when the file exists, else raises Error. Events come on the
	/// control's thread once it has a handle, else on the caller's.
	/// </summary>
	public class AxQTControl : Control
	{
		/// <summary>
		/// The classic "file not found" result code.
		/// </summary>
		const int FileNotFound = -43;

		public event _IQTControlEvents_QTEventEventHandler QTEvent;
		public event _IQTControlEvents_ErrorEventHandler Error;

		/// <summary>
		/// "TRUE" (any case) plays each movie as soon as it loads.
		/// </summary>
		public string AutoPlay { get; set; }
		public bool MovieControllerVisible { get; set; }
		public QTOControlLib.QTSizingModeEnum Sizing { get; set; }

		QTOLibrary.QTMovie MyMovie = null;
		string MyUrl = null;

		/// <summary>
		/// Creates the control (its window, when its parent is shown).
		/// </summary>
		public void Create()
		{
			CreateControl();
		}

		/// <summary>
		/// Null when no movie is loaded.
		/// </summary>
		public QTOLibrary.QTMovie Movie
		{
			get { return MyMovie; }
		}

		/// <summary>
		/// Replaces the movie: the old one stops; null or "" leaves none.
		/// </summary>
		public string URL
		{
			get { return MyUrl; }
			set
			{
				if (MyMovie != null)
				{
					MyMovie.Stop();
					MyMovie = null;
				}
				MyUrl = value;
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				if (!File.Exists(value))
				{
					Raise(delegate
					{
						if (Error != null)
							Error(this, new _IQTControlEvents_ErrorEvent(FileNotFound, this));
					});
					return;
				}
				MyMovie = new QTOLibrary.QTMovie(this, value);
				if (AutoPlay != null && AutoPlay.ToUpper() == "TRUE")
				{
					MyMovie.Play(1);
				}
			}
		}

		internal void RaiseQTEvent(_IQTControlEvents_QTEventEvent Event)
		{
			Raise(delegate
			{
				if (QTEvent != null)
					QTEvent(this, Event);
			});
		}

		/// <summary>
		/// On the control's thread once it has a handle, else at once.
		/// </summary>
		private void Raise(MethodInvoker Call)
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

		protected override void Dispose(bool disposing)
		{
			if (MyMovie != null)
			{
				MyMovie.Stop();
			}
			base.Dispose(disposing);
		}
	}
}
