/*
 * Holds an ordered list of signs for one screen together with the settings of an info bar and a
 * ticker bar, and picks which sign to show next. Settings come from a StringDictionary in the
 * constructor or from the XML root attributes in Load, which also reads each sign element and then
 * records which kinds of sign are present; ToXml and Save write the same attributes back.
 * NextSign, NextInfoSign and NextTickerSign each keep their own cursor into the shared list and
 * skip signs outside their kind or schedule. The Next methods rely on presence flags that only
 * Load sets.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Xml;

using System.Collections.Specialized;

using Teltevex.Client;
using Teltevex.Client.GUI;

namespace Teltevex.Signage
{
	class Playlist
	{
		/// <summary>
		/// Every sign, main and bar alike, sits in this one list; a sign's InfoBar and TickerBar
		/// flags decide which Next method may return it.
		/// </summary>
		ArrayList MySigns;

		string MyName=null;
		public string Name							{get {return MyName;}}

		bool MyShowInfoBarLogo=true;
		bool MyShowTickerBarLogo=true;
	

		/// <summary>
		/// Cursors for the three Next methods; -1 means nothing shown yet, so the first call starts
		/// at index 0.
		/// </summary>
		int CurrentSign=-1;
		int CurrentInfoSign=-1;
		int MyInfoBarWidth=25;
		InfoBarPostions MyShowInfoBar=InfoBarPostions.None;
		System.Drawing.Color MyInfoBarColor=System.Drawing.Color.Black;
		System.Drawing.Color MyInfoBarColorFade=System.Drawing.Color.Black;
		/// <summary>
		/// Clock styles are held in lower case; every loader lower-cases what it reads.
		/// </summary>
		string MyInfoClockStyle="analog";

		string MyInfoBarLogo=null;
		bool MyInfoTwentyFourHour=true;
		bool MyTickerTwentyFourHour=true;

		int CurrentTickerSign=-1;
		int MyTickerBarWidth=10;
		TickerBarPostions MyShowTickerBar=TickerBarPostions.None;
		System.Drawing.Color MyTickerBarColor=System.Drawing.Color.Black;
		System.Drawing.Color MyTickerBarColorFade=System.Drawing.Color.Black;
		string MyTickerClockStyle="analog";

		string MyTickerBarLogo=null;

		/// <summary>
		/// ToXml writes the screen only when it differs from "Default".
		/// </summary>
		string MyScreen="Default";

		/// <summary>
		/// Presence flags computed at the end of Load; a Next method returns null at once while its
		/// flag is false.
		/// </summary>
		bool HasInfoSigns=false;
		bool HasNormalSigns=false;
		bool HasTickerSigns=false;

#region Properties
		public string Screen
		{get {return MyScreen;} set {MyScreen=value;}}
		public InfoBarPostions ShowInfoBar
		{get {return MyShowInfoBar;} set {MyShowInfoBar=value;}}
		public int InfoBarWidth							{get {return MyInfoBarWidth;} set {MyInfoBarWidth=value;}}
		public Color	InfoBarColor						{get {return MyInfoBarColor;} set {MyInfoBarColor=value;}}
		public Color	InfoBarColorFade						{get {return MyInfoBarColorFade;} set {MyInfoBarColorFade=value;}}
		public string InfoBarLogo							{get {return MyInfoBarLogo;} set {MyInfoBarLogo=value;}}
		public string InfoClockStyle							{get {return MyInfoClockStyle;} set {MyInfoClockStyle=value;}}
		public bool InfoTwentyFourHour						{get {return MyInfoTwentyFourHour;} set {MyInfoTwentyFourHour=value;}}
		public bool TickerTwentyFourHour						{get {return MyTickerTwentyFourHour;} set {MyTickerTwentyFourHour=value;}}
		public bool ShowInfoBarLogo							{get {return MyShowInfoBarLogo;} set {MyShowInfoBarLogo=value;}}
		public bool ShowTickerBarLogo							{get {return MyShowTickerBarLogo;} set {MyShowTickerBarLogo=value;}}
		public TickerBarPostions ShowTickerBar
		{get {return MyShowTickerBar;} set {MyShowTickerBar=value;}}
		public int TickerBarWidth							{get {return MyTickerBarWidth;} set {MyTickerBarWidth=value;}}
		public Color TickerBarColor							{get {return MyTickerBarColor;} set {MyTickerBarColor=value;}}
		public Color TickerBarColorFade							{get {return MyTickerBarColorFade;} set {MyTickerBarColorFade=value;}}
		public string TickerBarLogo							{get {return MyTickerBarLogo;} set {MyTickerBarLogo=value;}}
		public string TickerClockStyle							{get {return MyTickerClockStyle;} set {MyTickerClockStyle=value;}}

#endregion


		public Playlist()
		{
			MySigns=new ArrayList();
		}

		public Playlist(string NewName)
		{
			MyName=NewName;
			MySigns=new ArrayList();
		}

		/// <summary>
		/// Keys that are absent or empty keep the field defaults. Bar positions and clock styles
		/// may carry a "~InfoBar", "~TickerBar" or "~ClockStyle" suffix, which is stripped first.
		/// Enum.Parse here is case sensitive and throws on an unknown name, and Convert.ToBoolean
		/// throws on anything but true or false. When both ClockStyle and InfoBarClockStyle are
		/// given, the latter wins. No signs are read here.
		/// </summary>
		public Playlist(StringDictionary Values)

		{

			MyName=Values["Name"];
			if (Values.ContainsKey("Screen") && !String.IsNullOrEmpty(Values["Screen"]))
				MyScreen=Values["Screen"];

			if (Values.ContainsKey("ShowInfoBarLogo") && !String.IsNullOrEmpty(Values["ShowInfoBarLogo"]))
				MyShowInfoBarLogo=Convert.ToBoolean(Values["ShowInfoBarLogo"]);
			if (Values.ContainsKey("ShowInfoBar") && !String.IsNullOrEmpty(Values["ShowInfoBar"]))

				MyShowInfoBar=(InfoBarPostions)Enum.Parse(typeof(InfoBarPostions), Values["ShowInfoBar"].Replace("~InfoBar", ""));
			if (Values.ContainsKey("InfoBarWidth") && !String.IsNullOrEmpty(Values["InfoBarWidth"]))

				MyInfoBarWidth=Tools.ToInt(Values["InfoBarWidth"]);
			if (Values.ContainsKey("ClockStyle") && !String.IsNullOrEmpty(Values["ClockStyle"]))
				MyInfoClockStyle=Values["ClockStyle"].Replace("~ClockStyle", "").ToLower();
			if (Values.ContainsKey("InfoBarClockStyle") && !String.IsNullOrEmpty(Values["InfoBarClockStyle"]))
				MyInfoClockStyle=Values["InfoBarClockStyle"].Replace("~ClockStyle", "").ToLower();
			if (Values.ContainsKey("InfoClockTwentyFourHour") && !String.IsNullOrEmpty(Values["InfoClockTwentyFourHour"]))
				MyInfoTwentyFourHour=Convert.ToBoolean(Values["InfoClockTwentyFourHour"]);
			if (Values.ContainsKey("InfoBarColor") && !String.IsNullOrEmpty(Values["InfoBarColor"]))
				MyInfoBarColor=Art.ToColor(Values["InfoBarColor"], System.Drawing.Color.Black);
			if (Values.ContainsKey("InfoBarColorFade") && !String.IsNullOrEmpty(Values["InfoBarColorFade"]))
				MyInfoBarColorFade=Art.ToColor(Values["InfoBarColorFade"], System.Drawing.Color.Black);
			if (Values.ContainsKey("InfoBarLogo") && !String.IsNullOrEmpty(Values["InfoBarLogo"]))
				MyInfoBarLogo=Values["InfoBarLogo"];

			if (Values.ContainsKey("ShowTickerBarLogo") && !String.IsNullOrEmpty(Values["ShowTickerBarLogo"]))
				MyShowTickerBarLogo=Convert.ToBoolean(Values["ShowTickerBarLogo"]);
			if (Values.ContainsKey("ShowTickerBar") && !String.IsNullOrEmpty(Values["ShowTickerBar"]))

				MyShowTickerBar=(TickerBarPostions)Enum.Parse(typeof(TickerBarPostions), Values["ShowTickerBar"].Replace("~TickerBar", ""));
			if (Values.ContainsKey("TickerBarWidth") && !String.IsNullOrEmpty(Values["TickerBarWidth"]))

				MyTickerBarWidth=Tools.ToInt(Values["TickerBarWidth"]);
			if (Values.ContainsKey("TickerClockStyle") && !String.IsNullOrEmpty(Values["TickerClockStyle"]))
				MyTickerClockStyle=Values["TickerClockStyle"].Replace("~ClockStyle", "").ToLower();
			if (Values.ContainsKey("TickerBarClockStyle") && !String.IsNullOrEmpty(Values["TickerBarClockStyle"]))
				MyTickerClockStyle=Values["TickerBarClockStyle"].Replace("~ClockStyle", "").ToLower();
			if (Values.ContainsKey("TickerClockTwentyFourHour") && !String.IsNullOrEmpty(Values["TickerClockTwentyFourHour"]))
				MyTickerTwentyFourHour=Convert.ToBoolean(Values["TickerClockTwentyFourHour"]);
			if (Values.ContainsKey("TickerBarColor") && !String.IsNullOrEmpty(Values["TickerBarColor"]))
				MyTickerBarColor=Art.ToColor(Values["TickerBarColor"], System.Drawing.Color.Black);
			if (Values.ContainsKey("TickerBarColorFade") && !String.IsNullOrEmpty(Values["TickerBarColorFade"]))
				MyTickerBarColorFade=Art.ToColor(Values["TickerBarColorFade"], System.Drawing.Color.Black);
			if (Values.ContainsKey("TickerBarLogo") && !String.IsNullOrEmpty(Values["TickerBarLogo"]))
				MyTickerBarLogo=Values["TickerBarLogo"];


			MySigns=new ArrayList();

		}

		/// <summary>
		/// Points the main cursor at the first sign with this name that is neither an info nor a
		/// ticker sign, so the next NextSign call continues after it; with no match the cursor
		/// stays as it was.
		/// </summary>
		public void FindSign(string Search)
		{
			for (int s=0;s<MySigns.Count;s++)

			{
				Signs.Sign CurrentSign=(Signs.Sign)MySigns[s];
				if (!CurrentSign.InfoBar && !CurrentSign.TickerBar && CurrentSign.Name==Search)
				{
					
					this.CurrentSign=s;

					Console.WriteLine("Refound "+s);
					break;
				}
			}
		}




		/// <summary>
		/// Names the sign at the main cursor, or the first sign while the cursor is -1; an empty
		/// list gives null. The sign's kind is not checked.
		/// </summary>
		public string GetCurrentName()

		{
			if (CurrentSign<MySigns.Count)
			{
				if (CurrentSign==-1)
				{
					if (MySigns.Count>0)
					{
						return ((Signs.Sign)MySigns[0]).Name;
					}

				}
				else
				{
					return ((Signs.Sign)MySigns[CurrentSign]).Name;
				}
			}
			return null;
		}


		/// <summary>
		/// Steps the main cursor forward until it finds a sign that is eligible and scheduled now.
		/// It examines at most as many signs as the list holds and returns null if none qualifies
		/// or the cursor comes back to where it started. For example, with three ineligible signs
		/// and the cursor at -1, indexes 0, 1 and 2 are tried and the fourth pass returns null.
		/// </summary>
		public Signs.Sign NextSign()
		{
			if (!HasNormalSigns || MySigns.Count==0)

				return null;
			int LookAt=CurrentSign;
			bool Try=false;

			System.DateTime CurrentDate=System.DateTime.Now;
			System.TimeSpan CurrentTime=System.DateTime.Now.TimeOfDay;
			// DayOfWeek counts from Sunday as 0; subtracting 1 and mapping -1 to 6 gives Monday 0
			// to Sunday 6, the same scale as GetDay.
			int CurrentDay=(int)System.DateTime.Now.DayOfWeek-1;
			if (CurrentDay==-1)
				CurrentDay=6;

			Signs.Sign S=null;

			int counter=0;
			do
			{
				counter++;

				if (counter>MySigns.Count)
					return null;

				this.CurrentSign++;
				if (this.CurrentSign>=MySigns.Count)
				{


					// Running off the end either hands over to Playlists.LoadNextSign, after
					// resetting this cursor to -1, or wraps to the first sign.
					if (SignageClient.PlayAllPlaylists && Playlists.Count>1)

					{
						this.CurrentSign=-1;

						return Playlists.LoadNextSign(this);
					}			
					else
						this.CurrentSign=0;
				}

				S=(Signs.Sign)MySigns[this.CurrentSign];

				// Eligible signs are those that are neither info nor ticker signs, plus bar signs
				// whose bar is set to pop up; signs docked in a bar are left to NextInfoSign and
				// NextTickerSign.
				if (((S.InfoBar || S.TickerBar) && !(S.InfoBar && MyShowInfoBar==InfoBarPostions.PopupLeft) && !(S.InfoBar && MyShowInfoBar==InfoBarPostions.PopupRight) && !(S.TickerBar && MyShowTickerBar==TickerBarPostions.PopupTop) && !(S.TickerBar && MyShowTickerBar==TickerBarPostions.PopupBottom)) == false)
				{
					// An equal start and end time means all day, and both ends are inclusive. A
					// start after the end wraps past midnight, so 22:00 to 06:00 accepts 23:00 and
					// 05:00 but not 12:00.
					if (S.StartTime==S.EndTime)
						Try=true;
					else if (S.StartTime<S.EndTime && S.StartTime<=CurrentTime && S.EndTime>=CurrentTime)
						Try=true;
					else if (S.StartTime>S.EndTime && (S.StartTime<=CurrentTime || S.EndTime>=CurrentTime))
						Try=true;

					if (Try)
					{
						// Days follow the same rule on the Monday-0 scale: Friday to Monday (4 to
						// 0) accepts Friday through Monday but not Tuesday, and equal days mean
						// that one day only.
						int S1=GetDay(S.StartDay), S2=GetDay(S.EndDay);
						if (!((S1==S2 && S2==CurrentDay) || (S1<S2 && S1<=CurrentDay && S2>=CurrentDay) || (S1>S2 && (S1<=CurrentDay || S2>=CurrentDay))))
							Try=false;
					}
				
					if (Try)
					{
						// The date window is inclusive at both ends: it opens at the start date's
						// midnight and holds the whole end day.
						if (CurrentDate<S.StartDate || CurrentDate.Date>S.EndDate)
							Try=false;
					}
				}	


				// On a fresh cursor LookAt is -1, which the cursor never returns to, so in that
				// case only the counter ends the search.
				if (!Try && this.CurrentSign==LookAt)
					return null;
			} while (Try==false);
			return S;
		}


		/// <summary>
		/// Same search as NextSign, limited to info signs and using its own cursor; it wraps to 0
		/// at the end and never moves to another playlist.
		/// </summary>
		public Signs.Sign NextInfoSign()
		{
			if (!HasInfoSigns || MySigns.Count==0)

				return null;
			int LookAt=CurrentInfoSign;
			bool Try=false;
			System.DateTime CurrentDate=System.DateTime.Now;
			System.TimeSpan CurrentTime=System.DateTime.Now.TimeOfDay;
			int CurrentDay=(int)System.DateTime.Now.DayOfWeek-1;
			if (CurrentDay==-1)
				CurrentDay=6;

			Signs.Sign S=null;

			int counter=0;
			do
			{
				counter++;

				if (counter>MySigns.Count)
					return null;

				CurrentInfoSign++;
				if (CurrentInfoSign>=MySigns.Count)
				{

					CurrentInfoSign=0;
				}

				S=(Signs.Sign)MySigns[CurrentInfoSign];

				if (S.InfoBar)

				{
					if (S.StartTime==S.EndTime)
						Try=true;
					else if (S.StartTime<S.EndTime && S.StartTime<=CurrentTime && S.EndTime>=CurrentTime)
						Try=true;
					else if (S.StartTime>S.EndTime && (S.StartTime<=CurrentTime || S.EndTime>=CurrentTime))
						Try=true;

					if (Try)
					{
						int S1=GetDay(S.StartDay), S2=GetDay(S.EndDay);
						if (!((S1==S2 && S2==CurrentDay) || (S1<S2 && S1<=CurrentDay && S2>=CurrentDay) || (S1>S2 && (S1<=CurrentDay || S2>=CurrentDay))))
							Try=false;
					}
				
					if (Try)
					{
						if (CurrentDate<S.StartDate || CurrentDate.Date>S.EndDate)
							Try=false;
					}
				}	
				if (!Try && CurrentInfoSign==LookAt)
					return null;

			} while (Try==false);
			return S;




		}



		/// <summary>
		/// Ticker counterpart of NextInfoSign, taking only ticker signs.
		/// </summary>
		public Signs.Sign NextTickerSign()
		{
			if (!HasTickerSigns || MySigns.Count==0)

				return null;
			int LookAt=CurrentTickerSign;
			bool Try=false;
			System.DateTime CurrentDate=System.DateTime.Now;
			System.TimeSpan CurrentTime=System.DateTime.Now.TimeOfDay;
			int CurrentDay=(int)System.DateTime.Now.DayOfWeek-1;
			if (CurrentDay==-1)
				CurrentDay=6;

			Signs.Sign S=null;

			int counter=0;
			do
			{
				counter++;

				if (counter>MySigns.Count)
					return null;

				CurrentTickerSign++;
				if (CurrentTickerSign>=MySigns.Count)
				{

					CurrentTickerSign=0;
				}

				S=(Signs.Sign)MySigns[CurrentTickerSign];

				if (S.TickerBar)

				{
					if (S.StartTime==S.EndTime)
						Try=true;
					else if (S.StartTime<S.EndTime && S.StartTime<=CurrentTime && S.EndTime>=CurrentTime)
						Try=true;
					else if (S.StartTime>S.EndTime && (S.StartTime<=CurrentTime || S.EndTime>=CurrentTime))
						Try=true;
	
					if (Try)	
					{
						int S1=GetDay(S.StartDay), S2=GetDay(S.EndDay);
						if (!((S1==S2 && S2==CurrentDay) || (S1<S2 && S1<=CurrentDay && S2>=CurrentDay) || (S1>S2 && (S1<=CurrentDay || S2>=CurrentDay))))
	
							Try=false;
					}
				
					if (Try)
					{
						if (CurrentDate<S.StartDate || CurrentDate.Date>S.EndDate)
							Try=false;
					}
				}	


				if (!Try && CurrentTickerSign==LookAt)
					return null;

			} while (Try==false);
			return S;




		}

		/// <summary>
		/// Maps an English day name to Monday 0 through Sunday 6; any other text, including null,
		/// maps to 0 and so reads as Monday.
		/// </summary>
		private int GetDay(string Value)
		{
			switch (Value)
			{
				case "Monday"	:	return 0;
				case "Tuesday"	:	return 1;
				case "Wednesday":	return 2;
				case "Thursday"	:	return 3;
				case "Friday"	:	return 4;
				case "Saturday"	:	return 5;
				case "Sunday"	:	return 6;	
			}
			return 0;
		}

		/// <summary>
		/// Appends to the list without recomputing the presence flags.
		/// </summary>
		public void AddSign(Signs.Sign NewSign)
		{
			MySigns.Add(NewSign);
		}


		/// <summary>
		/// Builds the playlist element. Bar settings are written only for a bar that is shown, and
		/// each logo flag only when false, since true is the default. Positions are written as enum
		/// names, which Load parses ignoring case. Each sign's own XML follows on a tab-indented
		/// line.
		/// </summary>
		public string ToXml()
		{
			StringBuilder Built=new StringBuilder();
			Built.Append("<playlist name=\""+Tools.XmlEncode(MyName)+"\"");
			if (MyScreen!="Default")
				Built.Append(" screen=\""+Tools.XmlEncode(Screen)+"\"");

			if (ShowInfoBar!=InfoBarPostions.None)
			{
				if (!ShowInfoBarLogo)
					Built.Append(" showinfobarlogo=\"false\"");

				Built.Append(" showinfobar=\""+ShowInfoBar+"\"");
				Built.Append(" infobarwidth=\""+InfoBarWidth+"\"");
				Built.Append(" infobarcolor=\""+Art.FromColor(MyInfoBarColor)+"\"");
				Built.Append(" infobarcolorfade=\""+Art.FromColor(MyInfoBarColorFade)+"\"");
				Built.Append(" infobarlogo=\""+Tools.XmlEncode(InfoBarLogo)+"\"");
				Built.Append(" infoclockstyle=\""+Tools.XmlEncode(InfoClockStyle)+"\"");
				Built.Append(" infoclocktwentyfourhour=\""+InfoTwentyFourHour+"\"");
			}
			if (ShowTickerBar!=TickerBarPostions.None)
			{
				if (!ShowTickerBarLogo)
					Built.Append(" showtickerbarlogo=\"false\"");
				Built.Append(" showtickerbar=\""+ShowTickerBar+"\"");
				Built.Append(" tickerbarwidth=\""+TickerBarWidth+"\"");
				Built.Append(" tickerbarcolor=\""+Art.FromColor(MyTickerBarColor)+"\"");
				Built.Append(" tickerbarcolorfade=\""+Art.FromColor(MyTickerBarColorFade)+"\"");
				Built.Append(" tickerbarlogo=\""+Tools.XmlEncode(TickerBarLogo)+"\"");
				Built.Append(" tickerclockstyle=\""+Tools.XmlEncode(TickerClockStyle)+"\"");
				Built.Append(" tickerclocktwentyfourhour=\""+TickerTwentyFourHour+"\"");
			}
			Built.Append(">\r\n");
			
			Signs.Sign S=null;
			for (int i=0;i<MySigns.Count;i++)
			{
				S=(Signs.Sign)MySigns[i];
				Built.Append("\t"+S.ToXml()+"\r\n");
			}
			Built.Append("</playlist>\r\n");
			return Built.ToString();
		}

		/// <summary>
		/// Reads settings from the root element's attributes and adds each sign element found
		/// anywhere in the document. A sign that fails to build is reported through Errors.AddError
		/// and skipped. The root must carry a name attribute.
		/// </summary>
		public void Load(string Filename)
		{
			XmlDocument Document=new XmlDocument();
			Document.LoadXml(Tools.Load(Filename));
			MyName=Document.DocumentElement.Attributes["name"].Value;
			if (Document.DocumentElement.Attributes["screen"]!=null)
				MyScreen=Document.DocumentElement.Attributes["screen"].Value;


			if (Document.DocumentElement.Attributes["showinfobar"]!=null)
			{
				// An unknown bar position is ignored and the previous value is kept.
				try
				{
					MyShowInfoBar=(InfoBarPostions)Enum.Parse(typeof(InfoBarPostions), Document.DocumentElement.Attributes["showinfobar"].Value, true);
				}
				catch {};
			}
			if (Document.DocumentElement.Attributes["infobarwidth"]!=null)
			{
				MyInfoBarWidth=Tools.ToInt(Document.DocumentElement.Attributes["infobarwidth"].Value);
				// Widths are clamped to the range 2 through 98, so 0 becomes 2 and 150 becomes 98.
				if (MyInfoBarWidth<2) MyInfoBarWidth=2; else
					if (MyInfoBarWidth>98) MyInfoBarWidth=98;

			}
			if (Document.DocumentElement.Attributes["infobarcolor"]!=null)
				MyInfoBarColor = Art.ToColor(Document.DocumentElement.Attributes["infobarcolor"].Value, System.Drawing.Color.Black);

			if (Document.DocumentElement.Attributes["infobarcolorfade"]!=null)
				MyInfoBarColorFade = Art.ToColor(Document.DocumentElement.Attributes["infobarcolorfade"].Value, System.Drawing.Color.Black);

			// The older clockstyle attribute is read first, so infoclockstyle, when present,
			// overrides it.
			if (Document.DocumentElement.Attributes["clockstyle"]!=null)
				MyInfoClockStyle=Document.DocumentElement.Attributes["clockstyle"].Value.ToLower();
			if (Document.DocumentElement.Attributes["infoclockstyle"]!=null)
				MyInfoClockStyle=Document.DocumentElement.Attributes["infoclockstyle"].Value.ToLower();
			if (Document.DocumentElement.Attributes["infoclocktwentyfourhour"]!=null)
				MyInfoTwentyFourHour=Convert.ToBoolean(Document.DocumentElement.Attributes["infoclocktwentyfourhour"].Value);
			if (Document.DocumentElement.Attributes["infobarlogo"]!=null)
				MyInfoBarLogo=Document.DocumentElement.Attributes["infobarlogo"].Value;
			if (Document.DocumentElement.Attributes["showinfobarlogo"]!=null)
				MyShowInfoBarLogo=Convert.ToBoolean(Document.DocumentElement.Attributes["showinfobarlogo"].Value.ToLower());
			if (Document.DocumentElement.Attributes["showtickerbarlogo"]!=null)
				MyShowTickerBarLogo=Convert.ToBoolean(Document.DocumentElement.Attributes["showtickerbarlogo"].Value.ToLower());

			if (Document.DocumentElement.Attributes["showtickerbar"]!=null)
			{
				try
				{

					MyShowTickerBar=(TickerBarPostions)Enum.Parse(typeof(TickerBarPostions), Document.DocumentElement.Attributes["showtickerbar"].Value, true);

				}

				catch {};

			}

			if (Document.DocumentElement.Attributes["tickerbarwidth"]!=null)
			{
				MyTickerBarWidth=Tools.ToInt(Document.DocumentElement.Attributes["tickerbarwidth"].Value);
				if (MyTickerBarWidth<2) MyTickerBarWidth=2; else

					if (MyTickerBarWidth>98) MyTickerBarWidth=98;

			}
			
			if (Document.DocumentElement.Attributes["tickerbarcolor"]!=null)

				MyTickerBarColor = Art.ToColor(Document.DocumentElement.Attributes["tickerbarcolor"].Value, System.Drawing.Color.Black);

			if (Document.DocumentElement.Attributes["tickerbarcolorfade"]!=null)

				MyTickerBarColorFade = Art.ToColor(Document.DocumentElement.Attributes["tickerbarcolorfade"].Value, System.Drawing.Color.Black);

			if (Document.DocumentElement.Attributes["tickerclockstyle"]!=null)

				MyTickerClockStyle=Document.DocumentElement.Attributes["tickerclockstyle"].Value.ToLower();

			if (Document.DocumentElement.Attributes["tickerclocktwentyfourhour"]!=null)

				MyTickerTwentyFourHour=Convert.ToBoolean(Document.DocumentElement.Attributes["tickerclocktwentyfourhour"].Value);

			if (Document.DocumentElement.Attributes["tickerbarlogo"]!=null)

				MyTickerBarLogo=Document.DocumentElement.Attributes["tickerbarlogo"].Value;

			XmlNodeList SignNodes=Document.GetElementsByTagName("sign");
			
			for (int i=0;i<SignNodes.Count;i++)

			{
				try
				{
					AddSign(new Signs.Sign(SignNodes[i]));
				} catch (Exception E)
				{
					Teltevex.Client.User.Errors.AddError("Load Sign", E.Message, true);
				}
			}

			// Each sign is classified the way the Next methods filter: a bar sign counts for its
			// bar only when that bar is docked, and otherwise it counts as a main sign. The loop
			// stops once all three kinds have been seen.
			for (int i=0;i<MySigns.Count;i++)
			{
				if (((Signs.Sign)MySigns[i]).InfoBar && MyShowInfoBar!=InfoBarPostions.PopupLeft &&  MyShowInfoBar!=InfoBarPostions.PopupRight)
				{
					HasInfoSigns=true;

					if (HasNormalSigns && HasTickerSigns)
						break;

				}
				else
					if (((Signs.Sign)MySigns[i]).TickerBar && MyShowTickerBar!=TickerBarPostions.PopupTop &&  MyShowTickerBar!=TickerBarPostions.PopupBottom)

				{
					HasTickerSigns=true;

					if (HasNormalSigns && HasInfoSigns)
						break;
				}
				else
				{
					HasNormalSigns=true;
					if (HasInfoSigns && HasTickerSigns)
						break;
				}

			}


		}

		public void Save()
		{
			// Writes to the playlists folder under the playlist name plus ".xml".
			Teltevex.Client.Tools.Save(SignageClient.PlaylistsFolder()+Name+".xml", ToXml());

		}



	}
}
