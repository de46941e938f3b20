/*
 * Holds one playlist entry's schedule and display settings and works out what kind of sign its
 * media file makes. One constructor reads a string dictionary and first downloads any .xml media
 * into the media folder. The other reads the attributes of an XML node and throws when the name or
 * media is missing. Both finish with SetType, which maps the file extension to a SignTypes value;
 * for .xml it loads the file, builds the media object that matches the root element and takes the
 * type from that object. GetImage loads a detached copy of an image file, and ToXml writes out the
 * attributes the XML constructor reads back.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Drawing;
using System.IO;

using Teltevex.Client;

namespace Teltevex.Signage.Signs
{
    /// <summary><para>
    /// This handles a sign in the TelteVex Signage Player.  Note that this class
    /// also holds the media details.
    /// </para></summary>
    class Sign
    {
        // private fields
        private string MyName = null;
        /// <summary>
        /// File name of the media, relative to the media folder; its extension decides the sign
        /// type in SetType.
        /// </summary>
        private string MyMedia = null;
        private string MyStartDay = "Monday";
        private string MyEndDay = "Sunday";
        /// <summary>
        /// Kept when the entry gives no duration or one that cannot be parsed.
        /// </summary>
        private int MyDuration = 15;
        private SignTypes MySignType = SignTypes.None;
        private Teltevex.Client.GUI.Controls.TransitionTypes MyTransitionType =
            Teltevex.Client.GUI.Controls.TransitionTypes.None;
        /// <summary>
        /// Set only by SetType, and only for .xml media that loads; stays null for plain files.
        /// </summary>
        private IMedia MyMediaDetails = null;
        private TimeSpan MyStartTime = new TimeSpan( 0 );
        private TimeSpan MyEndTime = new TimeSpan( 0 );
        /// <summary>
        /// Defaults run from 1 January of the previous year to 1 January a hundred years ahead, so
        /// an entry without dates gets that wide range.
        /// </summary>
        private DateTime MyStartDate = new DateTime( DateTime.Now.Year - 1, 1, 1 );
        private DateTime MyEndDate = new DateTime( DateTime.Now.Year + 100, 1, 1 );
        /// <summary>
        /// Both constructors read TickerBar only when InfoBar is false, so the two are never true
        /// together.
        /// </summary>
        private bool MyInfoBar = false;
        private bool MyTickerBar = false;
        private bool MyForceDuration = false;
        private bool MyStretchImage = false;

        /// <summary><para>
        /// Sets up a sign from its values in the playlist.
        /// This also downloads the media's XML file.
        /// </para></summary>
        public Sign(StringDictionary NewNode, Teltevex.Client.User.UserClient User)
        {
            // StringDictionary keys are case-insensitive and a missing key gives null; Media must
            // be present, because the next step calls LastIndexOf on it.
            MyName = NewNode["Name"];
            MyMedia = NewNode["Media"];

            // this is where it's different than for the XmlNode constructor.
            int DotIndex = MyMedia.LastIndexOf('.');
            // Only media whose extension is xml is downloaded; other files are not fetched here.
            if (DotIndex > -1)
            {
                if (MyMedia.Substring(DotIndex + 1).ToLower() == "xml")
                {
                    // The download has to happen before SetType below, which looks for this file
                    // in the media folder.
                    User.DownloadFile("Media\\" + MyMedia, SignageClient.MediaFolder());
                }
            }


            // get the rest of the information from the node.
            if (NewNode.ContainsKey("Duration"))
            {
                // A duration that cannot be parsed is ignored and the default stays.
                try
                {
                    MyDuration = Tools.ToInt(NewNode["Duration"]);
                }
                catch { }
            }

            if (NewNode.ContainsKey("Transition"))
            {
                try
                {
                    // A trailing ~Transition is removed, so X~Transition parses as X; Enum.Parse
                    // is case-sensitive here, and any failure leaves the type as None.
                    MyTransitionType = (Teltevex.Client.GUI.Controls.TransitionTypes)Enum.Parse(
                        typeof(Teltevex.Client.GUI.Controls.TransitionTypes),
                        NewNode["Transition"].Replace("~Transition", ""));
                }
                catch { }
            }

            if (NewNode.ContainsKey("StartTime"))
            {
                MyStartTime = Tools.StringToTime(NewNode["StartTime"]);
            }

            if (NewNode.ContainsKey("EndTime"))
            {
                MyEndTime = Tools.StringToTime(NewNode["EndTime"]);
            }

            if (NewNode.ContainsKey("StartDay") && !string.IsNullOrEmpty(NewNode["StartDay"]))
            {
                // Tilde characters are removed from the day name; an empty value keeps the
                // default.
                MyStartDay = NewNode["StartDay"].Replace("~", "");
            }

            if (NewNode.ContainsKey("EndDay") && !string.IsNullOrEmpty(NewNode["EndDay"]))
            {
                MyEndDay = NewNode["EndDay"].Replace("~", "");
            }

            if (NewNode.ContainsKey("StartDate") && !string.IsNullOrEmpty(NewNode["StartDate"]))
            {
                MyStartDate = Tools.StringToDate(NewNode["StartDate"]);
            }

            if (NewNode.ContainsKey("EndDate") && !string.IsNullOrEmpty(NewNode["EndDate"]))
            {
                MyEndDate = Tools.StringToDate(NewNode["EndDate"]);
            }

            if (NewNode.ContainsKey("InfoBar") && !string.IsNullOrEmpty(NewNode["InfoBar"]))
            {
                // Convert.ToBoolean accepts only true or false, in any case, and throws on
                // anything else such as yes or 1, unlike the XML constructor.
                MyInfoBar = Convert.ToBoolean(NewNode["InfoBar"]);
            }
            if (!MyInfoBar && NewNode.ContainsKey("TickerBar") && !string.IsNullOrEmpty(NewNode["TickerBar"]))
            {
                MyTickerBar = Convert.ToBoolean(NewNode["TickerBar"]);
            }

            if (NewNode.ContainsKey("ForceDuration"))
            {
                MyForceDuration = Convert.ToBoolean(NewNode["ForceDuration"]);
            }

            if (NewNode.ContainsKey("StretchImage"))
            {
                MyStretchImage = Convert.ToBoolean(NewNode["StretchImage"]);
            }

            // Runs last because it reads MyMedia and may override the transition for Flash.
            SetType();
        }


        /// <summary><para>
        /// Sets up a sign from its node in the playlist's XML.
        /// This does not download the media.
        /// </para></summary>
        public Sign(XmlNode NewNode)
        {
            // Name and media are required here; every other attribute is optional and keeps its
            // default when absent.
            if (NewNode.Attributes["name"] == null)
            {
                throw new Exception("A sign could not be loaded because it had no name.");
            }
            MyName = NewNode.Attributes["name"].Value;
            if (NewNode.Attributes["media"] == null)
            {
                throw new Exception("The sign '" + MyName + "' has no media.");
            }
            MyMedia = NewNode.Attributes["media"].Value;

            // get the rest of the information from the node.
            if (NewNode.Attributes["duration"] != null)
            {
                try
                {
                    // Attribute names are lower case, the same ones ToXml writes.
                    MyDuration = Tools.ToInt(NewNode.Attributes["duration"].Value);
                }
                catch { }
            }

            if (NewNode.Attributes["infobar"] != null)
            {
                string x = NewNode.Attributes["infobar"].Value.ToLower();
                // true, yes and 1, in any case, count as true; anything else is false.
                MyInfoBar = (((x == "true") || (x == "yes")) || (x == "1"));
            }
            if (!MyInfoBar && NewNode.Attributes["tickerbar"] != null)
            {
                string x = NewNode.Attributes["tickerbar"].Value.ToLower();
                MyTickerBar = (((x == "true") || (x == "yes")) || (x == "1"));
            }

            if (NewNode.Attributes["forceduration"] != null)
            {
                string x = NewNode.Attributes["forceduration"].Value.ToLower();
                MyForceDuration = (((x == "true") || (x == "yes")) || (x == "1"));
            }

            if (NewNode.Attributes["stretchimage"] != null)
            {
                string x = NewNode.Attributes["stretchimage"].Value.ToLower();
                MyStretchImage = (((x == "true") || (x == "yes")) || (x == "1"));
            }

            if (NewNode.Attributes["transition"] != null)
            {
                try
                {
                    MyTransitionType = (Teltevex.Client.GUI.Controls.TransitionTypes)Enum.Parse(
                        typeof(Teltevex.Client.GUI.Controls.TransitionTypes),
                        NewNode.Attributes["transition"].Value.Replace("~Transition", ""));
                }
                catch { }
            }

            if (NewNode.Attributes["starttime"] != null)
            {
                MyStartTime = Tools.StringToTime(NewNode.Attributes["starttime"].Value);
            }

            if (NewNode.Attributes["endtime"] != null)
            {
                MyEndTime = Tools.StringToTime(NewNode.Attributes["endtime"].Value);
            }

            if (NewNode.Attributes["startday"] != null && !string.IsNullOrEmpty(NewNode.Attributes["startday"].Value))
            {
                MyStartDay = NewNode.Attributes["startday"].Value.Replace("~", "");
            }

            if (NewNode.Attributes["endday"] != null && !string.IsNullOrEmpty(NewNode.Attributes["endday"].Value))
            {
                MyEndDay = NewNode.Attributes["endday"].Value.Replace("~", "");
            }

            // Unlike the dictionary constructor, an empty date value is still passed to
            // StringToDate.
            if (NewNode.Attributes["startdate"] != null)
            {
                MyStartDate = Tools.StringToDate(NewNode.Attributes["startdate"].Value);
            }

            if (NewNode.Attributes["enddate"] != null)
            {
                MyEndDate = Tools.StringToDate(NewNode.Attributes["enddate"].Value);
            }

            SetType();
        }


        /// <summary><para>
        /// Determines what type of sign this is according to its media type.
        /// </para></summary>
        private void SetType()
        {
            // No dot, or an extension not listed below, leaves SignType as None.
            int DotIndex = MyMedia.LastIndexOf('.');
            if (DotIndex > -1)
            {
                switch (MyMedia.Substring(DotIndex + 1).ToLower())
                {
                    case "xml":
                        // A missing file leaves both the media details and the sign type unset.
                        if (!File.Exists(SignageClient.MediaFolder() + Media)) { break; }
                        try
                        {
                            XmlDocument NewXml = new XmlDocument();
                            NewXml.LoadXml(Tools.Load(SignageClient.MediaFolder() + Media));
                            // The root element name picks the media class; an unrecognised root
                            // leaves MyMediaDetails null and the type None.
                            switch (NewXml.DocumentElement.Name.ToLower())
                            {
                                case "custommedia":
                                    // CustomMedia gets only the document; the other media classes
                                    // also get the file path.
                                    MyMediaDetails = new CustomMedia(NewXml);
                                    break;
                                case "mediastream":
                                    MyMediaDetails = new MediaStream(NewXml, SignageClient.MediaFolder() + Media);
                                    break;
                                case "weathermedia":
                                    MyMediaDetails = new WeatherMedia(NewXml, SignageClient.MediaFolder() + Media);
                                    break;
                                case "newsmedia":
                                    MyMediaDetails = new NewsMedia(NewXml, SignageClient.MediaFolder() + Media);
                                    break;
                                case "webmedia":
                                    MyMediaDetails = new WebMedia(NewXml, SignageClient.MediaFolder() + Media);
                                    break;
                                case "timedatemedia":
                                    MyMediaDetails = new TimeDateMedia(NewXml, SignageClient.MediaFolder() + Media);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Load or parse failures are reported, and the sign stays type None.
                            SignageClient.AddError("Unable to load '" + Media + "'.", ex.ToString(), true);
                        }
                        break;
                    case "swf":
                        MySignType = SignTypes.Flash;
                        // Flash signs always use no transition, whatever the playlist says.
                        MyTransitionType = Teltevex.Client.GUI.Controls.TransitionTypes.None;
                        break;
                    case "jpg":
                    case "jpeg":
                    case "tif":
                    case "tiff":
                    case "bmp":
                    case "png":
                        MySignType = SignTypes.Image;
                        break;
                    case "avi":
                    case "mpeg":
                    case "mpg":
                    case "wmv":
                    case "wm":
                    case "asf":
                    case "wma":
                    case "asx":
                    case "wax":
                    case "wvx":
                    case "wpl":
                        MySignType = SignTypes.WMVideo;
                        break;
                    case "mov":
                    case "qt":
                    case "mp4":
                    case "mpeg4":
                    case "mpg4":
                        MySignType = SignTypes.QTVideo;
                        break;
                }
                // Only .xml media can have details set here. Their MediaType decides the type, and
                // any value not listed makes a TextEffect sign.
                if (MyMediaDetails != null)
                {
                    switch (MyMediaDetails.MediaType.ToLower())
                    {
                        case "clock":
                            MySignType = SignTypes.Clock;
                            break;
                        case "weathermedia":
                            MySignType = SignTypes.Weather;
                            break;
                        case "mediastream":
                            MySignType = SignTypes.MediaStream;
                            break;
                        case "newsmedia":
                            MySignType = SignTypes.News;
                            break;
                        case "webmedia":
                            MySignType = SignTypes.Web;
                            break;
                        case "timedatemedia":
                            MySignType = SignTypes.TimeDate;
                            break;
                        default:
                            MySignType = SignTypes.TextEffect;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Returns details for dynamic media as specified in the XML.
        /// </summary>
        public IMedia GetMedia()
        {
            // Null unless the media is an .xml file that loaded.
            return MyMediaDetails;
        }



        /// <summary>
        /// Returns the media's image.
        /// </summary>
        public Bitmap GetImage()
        {
            try
            {
                if (File.Exists(SignageClient.MediaFolder() + Media))
                {
                    // A Bitmap made from a file keeps the file locked while it lives, so its
                    // pixels are copied into a new 32-bit ARGB bitmap and the file-backed one is
                    // disposed before returning.
                    using (Bitmap NewBitmap = new Bitmap(SignageClient.MediaFolder() + Media))
                    {
                        Bitmap NewImage = new Bitmap(NewBitmap.Width, NewBitmap.Height);
                        using (Graphics NewGraphics = Graphics.FromImage(NewImage))
                        {
                            NewGraphics.DrawImage(NewBitmap, 0, 0, NewBitmap.Width, NewBitmap.Height);
                        }
                        // The caller owns the returned bitmap; null means the file was missing or
                        // could not be read, and an error has been logged.
                        return NewImage;
                    }
                }
                else
                {
                    SignageClient.AddError("Unable to load image " + Media, "File not found.", true);
                    return null;
                }
            }
            catch (Exception ex)
            {
                SignageClient.AddError("Unable to load image " + Media, ex.ToString(), true);
                return null;
            }
        }


        // public properties from here down.
        public string StartDay
        {
            get { return MyStartDay; }
        }

        public string EndDay
        {
            get { return MyEndDay; }
        }

        public TimeSpan StartTime
        {
            get { return MyStartTime; }
        }

        public TimeSpan EndTime
        {
            get { return MyEndTime; }

        }

        public DateTime StartDate
        {
            get { return MyStartDate; }
        }

        public DateTime EndDate
        {
            get { return MyEndDate; }

        }

        public Teltevex.Client.GUI.Controls.TransitionTypes TransitionType
        {
            get { return MyTransitionType; }
        }

        public SignTypes SignType
        {
            get { return MySignType; }
        }
        public string Name
        {
            get { return MyName; }
        }
        public string Media
        {
            get { return MyMedia; }
        }
        public int Duration
        {
            get { return MyDuration; }
        }

        /// <summary>
        /// Returns true if the Information Bar should be displayed.
        /// </summary>
        public bool InfoBar
        {
            get
            {
                return MyInfoBar;
            }
        }

        /// <summary>
        /// Returns true if the Ticker Bar should be displayed.
        /// </summary>
        public bool TickerBar
        {
            get
            {
                return MyTickerBar;
            }
        }

        /// <summary>
        /// Returns true if the duration should be forced on other media files
        /// such as videos, web pages, etc that have their own duration they
        /// normally play for.
        /// </summary>
        public bool ForceDuration
        {
            get
            {
                return MyForceDuration;
            }
        }

        public bool StretchImage
        {
            get
            {
                return MyStretchImage;
            }
        }
        /// <summary><para>
        /// Returns the XML of this sign node for saving the playlist onto disk.
        /// Version 2 - only outputs info syructure.
        /// </para></summary>
        public string ToXml()
        {
            // Writes the lower-case attribute names the XmlNode constructor reads, so a saved
            // playlist loads back. Booleans come out as True or False, which that constructor
            // lowercases, and the transition is written without the ~Transition suffix, which it
            // also accepts. Name and media are XML-encoded; the other values are written as they
            // are.
            return "<sign name=\"" + Tools.XmlEncode(MyName) + "\"" +
                " media=\"" + Tools.XmlEncode(MyMedia) + "\"" +
                " duration=\"" + MyDuration + "\"" +
                " transition=\"" + MyTransitionType + "\"" +
                " starttime=\"" + Tools.TimeToString(MyStartTime) + "\"" +
                " endtime=\"" + Tools.TimeToString(MyEndTime) + "\"" +
                " startdate=\"" + Tools.DateToString(MyStartDate) + "\"" +
                " enddate=\"" + Tools.DateToString(MyEndDate) + "\"" +
                " startday=\"" + StartDay + "\"" +
                " endday=\"" + EndDay + "\"" +
                " infobar=\"" + MyInfoBar + "\"" +
                " tickerbar=\"" + MyTickerBar + "\"" +
                " forceduration=\"" + MyForceDuration + "\"" +
                " stretchimage=\"" + MyStretchImage + "\"" +
                " />";
        }
    }
}
