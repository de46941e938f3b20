/*
 * Represents one scheduled media item in a playlist: its library file, play duration, transition,
 * date, day and time window, bar choice and display flags. Each node subscribes to the media
 * tree's rename and delete events, so it follows a renamed file and removes itself when its file
 * is deleted. The XML constructor reads the attributes and then calls SetType, which derives the
 * sign type from the file extension and, for XML files, loads a detail object. ToXml writes a
 * self-closing sign element that omits several values left at their defaults.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.GUI.ThreadSafe;
using Teltevex.Signage.Signs;


namespace Teltevex.SignageEditor
{
	// 
	// This class represents a Sign (a playable media) node in the playlist tree.
	// We define many properties here to maintain the details of this media.
	// 
	internal class SignNode : ITreeNode
	{
		//Attributes
		private string MyMedia							= null;
		/// <summary>
		/// The default schedule runs Monday through Sunday, and both times start at zero.
		/// </summary>
		private string MyStartDay						= "Monday";
		private string MyEndDay							= "Sunday";
		private int MyDuration							= 15;
		private SignTypes MySignType					= SignTypes.None;
		private TransitionTypes MyTransitionType		= TransitionTypes.None;
		/// <summary>
		/// Only SetType fills this, and only for XML media files; for every other kind it stays
		/// null.
		/// </summary>
		private IMedia MyMediaDetails					= null;
		private TimeSpan MyStartTime					= new TimeSpan(0);
		private TimeSpan MyEndTime						= new TimeSpan(0);
		/// <summary>
		/// Computed from the clock when each node is created: a node made in year Y starts on 1
		/// January of Y-1 and ends on 1 January of Y+100, so the window includes the present.
		/// </summary>
		private DateTime MyStartDate					= new DateTime(DateTime.Now.Year - 1, 1, 1);
		private DateTime MyEndDate						= new DateTime(DateTime.Now.Year + 100, 1, 1);
		private bool MyInfoBar							= false;
		private bool MyTickerBar						= false;
		private bool MyForceDuration					= false;
		private bool MyStretchImage						= false;


		//Construction
		public SignNode(string NewText): base(NodeTypes.Sign, NewText, "Sign", true)
		{
			// The media tree's events are static, so the node stays referenced by them until its
			// file is deleted; both constructors must subscribe.
			MediaTree.DeleteMedia += new VString(MediaTree_DeleteMedia);
			MediaTree.RenameMedia += new VStringString(MediaTree_RenameMedia);
		}


		// renamed
		private void MediaTree_RenameMedia(string OldName, string NewName)
		{
			// Only the media name is replaced; SignType keeps its earlier value.
			if (Media == OldName) Media = NewName;
		}


		// removed
		private void MediaTree_DeleteMedia(string Value)
		{
			// Deleting a library file takes every sign that plays it out of the playlist tree, and
			// the removed sign stops listening.
			if (Media == Value)
			{
				Remove();
				// A new delegate for the same method and instance compares equal to the one added,
				// so these lines remove the original handlers.
				MediaTree.DeleteMedia -= new VString(MediaTree_DeleteMedia);
				MediaTree.RenameMedia -= new VStringString(MediaTree_RenameMedia);
			}
		}


		//Construction from Xml
		public SignNode(XmlNode NewNode)
		: base(NodeTypes.Sign, NewNode.Attributes["name"].Value, "Sign", true)
		{
			MediaTree.DeleteMedia += new VString(MediaTree_DeleteMedia);
			MediaTree.RenameMedia += new VStringString(MediaTree_RenameMedia);

			//Load the media; ToXml leaves the attribute out when the media is empty
			if (NewNode.Attributes["media"] != null) MyMedia = NewNode.Attributes["media"].Value;

			//Load the duration
			if (NewNode.Attributes["duration"] != null)
				try { MyDuration = Tools.ToInt(NewNode.Attributes["duration"].Value); } catch {}

			//Load the transition
			if (NewNode.Attributes["transition"] != null)
			{
				try 
				{ 
					// Any "~Transition" suffix is stripped before a case-sensitive parse, so
					// "X~Transition" is read as member X; an unknown name is swallowed and the
					// default None stays.
					MyTransitionType = (TransitionTypes)Enum.Parse(typeof(TransitionTypes), NewNode.Attributes["transition"].Value.Replace("~Transition",""));
				}
				catch {}
			}

			//Load the start/end dates/times/dates/days
			if (NewNode.Attributes["starttime"] != null) MyStartTime = Teltevex.Client.Tools.StringToTime(NewNode.Attributes["starttime"].Value);
			if (NewNode.Attributes["endtime"] != null) MyEndTime = Teltevex.Client.Tools.StringToTime(NewNode.Attributes["endtime"].Value);
			// An empty day keeps the Monday or Sunday default; any "~" characters are removed from
			// the name.
			if (NewNode.Attributes["startday"] != null && !string.IsNullOrEmpty(NewNode.Attributes["startday"].Value)) MyStartDay = NewNode.Attributes["startday"].Value.Replace("~","");
			if (NewNode.Attributes["endday"] != null && !string.IsNullOrEmpty(NewNode.Attributes["endday"].Value)) MyEndDay = NewNode.Attributes["endday"].Value.Replace("~","");
			if (NewNode.Attributes["startdate"] != null) MyStartDate = Teltevex.Client.Tools.StringToDate(NewNode.Attributes["startdate"].Value);
			if (NewNode.Attributes["enddate"] != null) MyEndDate = Teltevex.Client.Tools.StringToDate(NewNode.Attributes["enddate"].Value);

			//Information bar display
			if (NewNode.Attributes["infobar"] != null) 
			{
				string v = NewNode.Attributes["infobar"].Value.ToLower();
				// After lower-casing, these flags count only "true", "yes" or "1" as true and read
				// anything else as false.
				MyInfoBar = ((v == "true") || (v == "yes") || (v == "1"));
			}

			//Ticker bar display
			if (MyInfoBar == false && NewNode.Attributes["tickerbar"] != null) 
			{
				// The ticker flag is read only when the information bar is off, so at most one bar
				// is set, as the InfoBar and TickerBar setters also ensure.
				string v = NewNode.Attributes["tickerbar"].Value.ToLower();
				MyTickerBar = ((v == "true") || (v == "yes") || (v == "1"));
			}

			//Force duration
			if (NewNode.Attributes["forceduration"] != null) 
			{
				string v = NewNode.Attributes["forceduration"].Value.ToLower();
				MyForceDuration = ((v == "true") || (v == "yes") || (v == "1"));
			}

			//Stretch to fill image
			if (NewNode.Attributes["stretchimage"] != null) 
			{
				string v = NewNode.Attributes["stretchimage"].Value.ToLower();
				MyStretchImage = ((v == "true") || (v == "yes") || (v == "1"));
			}

			// Runs last because it needs MyMedia already loaded.
			SetType();
		}


		//SetType
		private void SetType()
		{
			// Catch the media type
			int i = (MyMedia == null) ? -1 : MyMedia.LastIndexOf('.');
			// No name, or a name with no dot, leaves the type None. The extension is everything
			// after the last dot, lower-cased, so "Intro.Final.MP4" gives "mp4".
			if (i > -1)
			{
				string Ext = MyMedia.Substring(i + 1).ToLower();

				switch (Ext)
				{
					case "xml":
						// The XML file is read only when it exists in the media folder; a missing
						// file leaves the type None without any message.
						if (System.IO.File.Exists(MediaFolder.Directory + Media))
						{
							try
							{
								//Load the media file
								XmlDocument xdoc = new XmlDocument();
								xdoc.LoadXml(Tools.Load(MediaFolder.Directory + Media));

								//Catch the media details
								switch (xdoc.DocumentElement.Name.ToLower())
								{
									// The lower-cased root element name picks the detail class;
									// any other root leaves MyMediaDetails null and the type None.
									case "custommedia":
										MyMediaDetails = new CustomMedia(xdoc);
										break;

									case "weathermedia":
										MyMediaDetails = new WeatherMedia(xdoc, MediaFolder.Directory + Media);
										break;
								}
								
							}
							catch (Exception E)
							{
								// A load or parse failure is shown to the user; MyMediaDetails
								// then stays null and SignType stays None.
								MessageBox.Show(
									"Unable to load " + "'" + Media + "'" + "."
									+ "\r\n" + E.ToString(), 
									"Teltevex SignageEditor", 
									MessageBoxButtons.OK, 
									MessageBoxIcon.Error);
							}

							if (MyMediaDetails != null)
								switch (MyMediaDetails.MediaType.ToLower())
								{
									case "clock":
										MySignType = SignTypes.Clock;
										break;

									case "weathermedia":
										MySignType = SignTypes.Weather;
										break;

									default:	//custommedia
										MySignType = SignTypes.TextEffect;
										break;
								}
						}
						break;

					case "swf":
						MySignType = SignTypes.Flash;
						break;

					case "mov":
					case "qt":
					case "mp4":
					case "mpeg4":
					case "mpg4":
						MySignType = SignTypes.QTVideo;
						break;

					case "wmv":
					case "wm":
					case "asf":
					case "avi":
					case "mpeg":
					case "mpg":
					case "wma":
					case "asx":
					case "wax":
					case "wvx":
					case "wpl":
						MySignType = SignTypes.WMVideo;
						break;

					case "jpg":
					case "jpeg":
					case "tif":
					case "tiff":
					case "bmp":
					case "png":
						MySignType = SignTypes.Image;
						break;

					// Extensions not listed above leave the type None.
					default:
						break;
				}
			}
		}


		//GetMedia
		public IMedia GetMedia()
		{
			return MyMediaDetails;
		}


		//GetImage
		public Bitmap GetImage()
		{
			// return a thumbnail for this media
			try
			{
				// The image is copied into a fresh bitmap so the one opened from the file, which
				// GDI+ keeps locked while it is open, can be disposed and the file released; the
				// caller owns the returned copy.
				if (System.IO.File.Exists(MediaFolder.Directory + Media))
				{
					using (Bitmap OriginalBitmap = new Bitmap(MediaFolder.Directory + Media))
					{
						Bitmap NewBitmap = new Bitmap(OriginalBitmap.Width, OriginalBitmap.Height);

						using (Graphics G = Graphics.FromImage(NewBitmap))
							G.DrawImage(OriginalBitmap, 0, 0, OriginalBitmap.Width, OriginalBitmap.Height);

						return NewBitmap;
					}
				}
				else
				{
					// A missing file and a load error are both shown to the user and return null,
					// so callers must check for null.
					MessageBox.Show(
						"Unable to load image " + "'" + Media + "\r\n" + "File not found.", 
						"Teltevex SignageEditor", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
					return null;
				}
			}
			catch (Exception E)
			{
				MessageBox.Show(
					"Unable to load image " + "'" + Media + "'" + "."
					+ "\r\n" + E.ToString(), 
					"Teltevex SignageEditor", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return null;
			}
		}


		//Properties
		public string StartDay
		{
			get { return MyStartDay; }
			set { MyStartDay = value; }
		}


		public string EndDay
		{
			get { return MyEndDay; }
			set { MyEndDay = value; }
		}


		public TimeSpan StartTime
		{
			get { return MyStartTime; }
			set { MyStartTime = value; }
		}


		public TimeSpan EndTime
		{
			get { return MyEndTime; }
			set { MyEndTime = value; }
		}


		public DateTime StartDate
		{
			get { return MyStartDate; }
			set { MyStartDate = value; }
		}


		public bool ForceDuration
		{
			get { return MyForceDuration; }
			set { MyForceDuration = value; }
		}


		public bool StretchImage
		{
			get { return MyStretchImage; }
			set { MyStretchImage = value; }
		}


		public bool InfoBar
		{
			get 
			{ 
				return MyInfoBar; 
			}
			set 
			{ 
				MyInfoBar = value; 
				// Turning one bar on turns the other off; turning it off leaves the other as it
				// was.
				if (value) MyTickerBar = false;
			}
		}


		public bool TickerBar
		{
			get 
			{ 
				return MyTickerBar; 
			}
			set 
			{ 
				MyTickerBar = value; 
				if (value) MyInfoBar = false;
			}
		}


		public DateTime EndDate
		{
			get { return MyEndDate; }
			set { MyEndDate = value; }
		}


		public TransitionTypes TransitionType
		{
			get { return MyTransitionType; }
			set { MyTransitionType = value; }
		}


		/// <summary>
		/// Read-only: only SetType sets this, and SetType runs from the XML constructor, so nodes
		/// built from a name, and later changes to Media, leave it unchanged.
		/// </summary>
		public SignTypes SignType
		{
			get { return MySignType; }
		}


		public string Media
		{
			get { return MyMedia; }
			set { MyMedia = value; }
		}


		public int Duration
		{
			get { return MyDuration; }
			set { MyDuration = value; }
		}


		//Output the node in Xml
		public override string ToXml(int Indent)
		{
			System.Text.StringBuilder S = new System.Text.StringBuilder();

			//tabs
			for(int i = 0; i < Indent; i++) S.Append("\t");

			S.Append("<sign");
			
			// Name and media are left out when null or empty; on reading, a missing media
			// attribute keeps the null default.
			if (!string.IsNullOrEmpty(Text)) S.Append(" name=\"" + Teltevex.Client.Tools.XmlEncode(Text) + "\"");
			if (!string.IsNullOrEmpty(Media)) S.Append(" media=\"" + Teltevex.Client.Tools.XmlEncode(Media) + "\"");
			// Duration, transition and both dates are always written, while the days are written
			// only when they differ from Monday and Sunday.
			S.Append(" duration=\"" + Duration.ToString() + "\"");
			S.Append(" transition=\"" + TransitionType.ToString() + "\"");
			S.Append(" startdate=\"" + Teltevex.Client.Tools.DateToString(StartDate) + "\"");
			S.Append(" enddate=\"" + Teltevex.Client.Tools.DateToString(EndDate) + "\"");
			if (StartDay != "Monday") S.Append(" startday=\"" + Teltevex.Client.Tools.XmlEncode(StartDay) + "\"");
			if (EndDay != "Sunday") S.Append(" endday=\"" + Teltevex.Client.Tools.XmlEncode(EndDay) + "\"");
			string v = Teltevex.Client.Tools.TimeToString(StartTime);
			// A time is left out when it formats as "00:00", so reading falls back to the zero
			// default.
			if (v != "00:00") S.Append(" starttime=\"" + v + "\"");
			v = Teltevex.Client.Tools.TimeToString(EndTime);
			if (v != "00:00") S.Append(" endtime=\"" + v + "\"");
			// Only a true flag is written, as "True"; the information bar takes precedence if both
			// flags are set.
			if (InfoBar) S.Append(" infobar=\"" + InfoBar + "\"");
				else if (TickerBar) S.Append(" tickerbar=\"" + TickerBar + "\"");
			if (ForceDuration) S.Append(" forceduration=\"true\"");
			if (StretchImage) S.Append(" stretchimage=\"true\"");

			S.Append(" />" + "\r\n");

			return S.ToString();
		}
	}
}
