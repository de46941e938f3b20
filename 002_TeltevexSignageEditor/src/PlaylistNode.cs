/*
 * Holds the settings of one playlist in the editor's tree: a target screen plus an information bar
 * and a ticker bar, each with position, width, colors, clock style, 24-hour flag, logo and logo
 * visibility. Every setting starts at its field default, and the XML constructor overrides each
 * one whose attribute is present. ToXml writes the settings as an open playlist element, then the
 * XML of each child sign, then the closing tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.Signage;


namespace Teltevex.SignageEditor
{
	// 
	// This class represents a media playlist node in the playlist tree.
	// We define many properties here to maintain the details for this playlist.
	// 
	internal class PlaylistNode : ITreeNode
	{
		//Default attributes
		private string MyScreen					= "Default";
		private bool MyShowInfoBarLogo			= true;
		/// <summary>
		/// The 2 to 98 range is enforced only when reading XML; the property setters accept any
		/// width.
		/// </summary>
		private int MyInfoBarWidth				= 25;
		private InfoBarPostions MyShowInfoBar	= InfoBarPostions.None;
		private Color MyInfoBarColor			= Color.Black;
		private Color MyInfoBarColorFade		= Color.Black;
		/// <summary>
		/// ParseClock returns capitalized names such as "Analog"; this default stays lower-case
		/// until an attribute replaces it.
		/// </summary>
		private string MyInfoClockStyle			= "analog";
		private string MyInfoBarLogo			= null;
		private bool MyInfoTwentyFourHour		= true;
		private bool MyTickerTwentyFourHour		= true;
		private bool MyShowTickerBarLogo		= true;
		private int MyTickerBarWidth			= 10;
		private TickerBarPostions MyShowTickerBar= TickerBarPostions.None;
		private Color MyTickerBarColor			= Color.Black;
		private Color MyTickerBarColorFade		= Color.Black;
		private string MyTickerClockStyle		= "analog";
		private string MyTickerBarLogo			= null;


		//Construction
		public PlaylistNode(string NewName)
		: base(NodeTypes.Playlist, NewName, "Playlist", false)
		{
		}


		//Construction from Xml
		public PlaylistNode(XmlNode NewNode)
		: base(NodeTypes.Playlist, NewNode.Attributes["name"].Value, "Playlist", true)
		{
			//Screen
			if (NewNode.Attributes["screen"] != null)
				MyScreen = NewNode.Attributes["screen"].Value;

			//Information bar
			if (NewNode.Attributes["showinfobarlogo"] != null) 
			{
				string v = NewNode.Attributes["showinfobarlogo"].Value.ToLower();
				// After lower-casing, only "true", "yes" or "1" count as true; any other text,
				// such as "on", gives false.
				MyShowInfoBarLogo = ((v == "true") || (v == "yes") || (v == "1"));
			}
			if (NewNode.Attributes["showinfobar"] != null)
				try
				{
					// The parse ignores case; a name matching no member throws, the exception is
					// swallowed, and the default None stays.
					MyShowInfoBar = (InfoBarPostions)Enum.Parse(typeof(InfoBarPostions), NewNode.Attributes["showinfobar"].Value, true);
				}
				catch {}

			if (NewNode.Attributes["infobarwidth"] != null) 
			{
				MyInfoBarWidth = Tools.ToInt(NewNode.Attributes["infobarwidth"].Value);
				// Out-of-range widths are pulled to the nearest bound: "150" becomes 98 and "0"
				// becomes 2.
				if (MyInfoBarWidth < 2) MyInfoBarWidth = 2;
					else if (MyInfoBarWidth > 98) MyInfoBarWidth = 98;
			}

			if (NewNode.Attributes["infobarcolor"] != null) 
				MyInfoBarColor = Art.ToColor(NewNode.Attributes["infobarcolor"].Value, Color.Black);

			if (NewNode.Attributes["infobarcolorfade"] != null) 
				MyInfoBarColorFade = Art.ToColor(NewNode.Attributes["infobarcolorfade"].Value, Color.Black);

			if (NewNode.Attributes["clockstyle"] != null) 
				MyInfoClockStyle = ParseClock(NewNode.Attributes["clockstyle"].Value);
			// Convert.ToBoolean accepts only "true" or "false" in any case, which covers the
			// True/False that ToXml writes; other text such as "yes" makes it throw out of the
			// constructor.
			if (NewNode.Attributes["infoclocktwentyfourhour"] != null) 
				MyInfoTwentyFourHour = Convert.ToBoolean(NewNode.Attributes["infoclocktwentyfourhour"].Value);
			// Read after "clockstyle", so when both attributes exist this one wins; ToXml writes
			// only this name.
			if (NewNode.Attributes["infoclockstyle"] != null) 
				MyInfoClockStyle = ParseClock(NewNode.Attributes["infoclockstyle"].Value);
			if (NewNode.Attributes["infobarlogo"] != null) 
				MyInfoBarLogo = NewNode.Attributes["infobarlogo"].Value;


			//Ticker bar
			if (NewNode.Attributes["showtickerbarlogo"] != null) 
			{
				// The ticker bar attributes follow the same parsing, fallback and clamping rules
				// as the information bar above.
				string v = NewNode.Attributes["showtickerbarlogo"].Value.ToLower();
				MyShowTickerBarLogo = ((v == "true") || (v == "yes") || (v == "1"));
			}
			if (NewNode.Attributes["showtickerbar"] != null)
				try
				{
					MyShowTickerBar = (TickerBarPostions)Enum.Parse(typeof(TickerBarPostions), NewNode.Attributes["showtickerbar"].Value, true);
				}
				catch {}

			if (NewNode.Attributes["tickerbarwidth"] != null) 
			{
				MyTickerBarWidth = Tools.ToInt(NewNode.Attributes["tickerbarwidth"].Value);
				if (MyTickerBarWidth < 2) MyTickerBarWidth = 2;
					else if (MyTickerBarWidth > 98) MyTickerBarWidth = 98;
			}

			if (NewNode.Attributes["tickerbarcolor"] != null) 
				MyTickerBarColor = Art.ToColor(NewNode.Attributes["tickerbarcolor"].Value, Color.Black);

			if (NewNode.Attributes["tickerbarcolorfade"] != null) 
				MyTickerBarColorFade = Art.ToColor(NewNode.Attributes["tickerbarcolorfade"].Value, Color.Black);

			if (NewNode.Attributes["tickerclockstyle"] != null) 
				MyTickerClockStyle = ParseClock(NewNode.Attributes["tickerclockstyle"].Value);
			if (NewNode.Attributes["tickerclocktwentyfourhour"] != null) 
				MyTickerTwentyFourHour = Convert.ToBoolean(NewNode.Attributes["tickerclocktwentyfourhour"].Value);
			if (NewNode.Attributes["tickerbarlogo"] != null) 
				MyTickerBarLogo = NewNode.Attributes["tickerbarlogo"].Value;
		}


		/// <summary>
		/// Only the exact capitalized or all-lower-case spellings of None, Flip and Simple are
		/// kept; everything else, including "FLIP" or "analog", becomes "Analog".
		/// </summary>
		private string ParseClock(string Value)
		{
			switch (Value)
			{
				case "None":
				case "none":
					Value = "None";
					break;


				case "Flip":
				case "flip":
					Value = "Flip";
					break;


				case "Simple":
				case "simple":
					Value = "Simple";
					break;


				default:
					Value = "Analog";
					break;
			}
			return Value;
		}


		//Output the node in Xml
		public override string ToXml(int Indent)
		{
			System.Text.StringBuilder S = new System.Text.StringBuilder();

			// The name is always written, and the element is left open so child signs can be
			// nested before the closing tag.
			S.Append("<playlist name=" + "\"" + Tools.XmlEncode(Text) + "\"");

			// Screen and the two logo flags are written only when they differ from their defaults,
			// so reading falls back to the same values; every other setting is always written.
			if (Screen != "Default") S.Append(" screen=\"" + Tools.XmlEncode(Screen) + "\"");
			if (!MyShowInfoBarLogo) S.Append(" showinfobarlogo=\"false\"");
			// Enums and booleans go out through ToString as member names and True/False, which the
			// constructor reads back with case-insensitive Enum.Parse and Convert.ToBoolean.
			S.Append(" showinfobar=\"" + ShowInfoBar + "\"");
			S.Append(" infobarwidth=\"" + InfoBarWidth + "\"");
			S.Append(" infobarcolor=\"" + Art.FromColor(MyInfoBarColor) + "\"");
			S.Append(" infobarcolorfade=\"" + Art.FromColor(MyInfoBarColorFade) + "\"");
			S.Append(" infobarlogo=\"" + Tools.XmlEncode(InfoBarLogo) + "\"");
			S.Append(" infoclockstyle=\"" + Tools.XmlEncode(InfoClockStyle) + "\"");
			S.Append(" infoclocktwentyfourhour=\"" + InfoTwentyFourHour + "\"");

			if (!MyShowTickerBarLogo) S.Append(" showtickerbarlogo=\"false\"");
			S.Append(" showtickerbar=\"" + ShowTickerBar + "\"");
			S.Append(" tickerbarwidth=\"" + TickerBarWidth + "\"");
			S.Append(" tickerbarcolor=\"" + Art.FromColor(MyTickerBarColor) + "\"");
			S.Append(" tickerbarcolorfade=\"" + Art.FromColor(MyTickerBarColorFade) + "\"");
			S.Append(" tickerbarlogo=\"" + Tools.XmlEncode(TickerBarLogo) + "\"");
			S.Append(" tickerclockstyle=\"" + Tools.XmlEncode(TickerClockStyle) + "\"");
			S.Append(" tickerclocktwentyfourhour=\"" + TickerTwentyFourHour + "\"");

			S.Append(">" + "\r\n");

			//output any children
			SignNode N = null;
			for(int i = 0; i < Nodes.Count; i++)
			{
				// Every child is cast to SignNode, so a playlist may hold only signs; any other
				// node type fails the cast and aborts the output.
				N = (SignNode)Nodes[i];
				S.Append("\t" + N.ToXml(1));
			}
			S.Append("</playlist>" + "\r\n");
			return S.ToString();
		}
		
		//Properties
		public string Screen
		{
			get { return MyScreen; }
			set { MyScreen = value; }
		}


		public InfoBarPostions ShowInfoBar
		{
			get { return MyShowInfoBar; }
			set { MyShowInfoBar = value; }
		}


		public int InfoBarWidth
		{
			get { return MyInfoBarWidth; }
			set { MyInfoBarWidth = value; }
		}


		public Color InfoBarColor
		{
			get { return MyInfoBarColor; }
			set { MyInfoBarColor = value; }
		}


		public Color InfoBarColorFade
		{
			get { return MyInfoBarColorFade; }
			set { MyInfoBarColorFade = value; }
		}


		public string InfoBarLogo
		{
			get { return MyInfoBarLogo; }
			set { MyInfoBarLogo = value; }
		}


		public string InfoClockStyle
		{
			get { return MyInfoClockStyle; }
			set { MyInfoClockStyle = value; }
		}


		public bool InfoTwentyFourHour
		{
			get { return MyInfoTwentyFourHour; }
			set { MyInfoTwentyFourHour = value; }
		}


		public bool TickerTwentyFourHour
		{
			get { return MyTickerTwentyFourHour; }
			set { MyTickerTwentyFourHour = value; }
		}


		public bool ShowInfoBarLogo
		{
			get { return MyShowInfoBarLogo; }
			set { MyShowInfoBarLogo = value; }
		}


		public bool ShowTickerBarLogo
		{
			get { return MyShowTickerBarLogo; }
			set { MyShowTickerBarLogo = value; }
		}


		public TickerBarPostions ShowTickerBar
		{
			get { return MyShowTickerBar; }
			set { MyShowTickerBar = value; }
		}


		public int TickerBarWidth
		{
			get { return MyTickerBarWidth; }
			set { MyTickerBarWidth = value; }
		}


		public Color TickerBarColor
		{
			get { return MyTickerBarColor; }
			set { MyTickerBarColor = value; }
		}


		public Color TickerBarColorFade
		{
			get { return MyTickerBarColorFade; }
			set { MyTickerBarColorFade = value; }
		}


		public string TickerBarLogo
		{
			get { return MyTickerBarLogo; }
			set { MyTickerBarLogo = value; }
		}


		public string TickerClockStyle
		{
			get { return MyTickerClockStyle; }
			set { MyTickerClockStyle = value; }
		}
	}
}
