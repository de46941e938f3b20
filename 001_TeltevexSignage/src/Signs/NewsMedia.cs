/*
 * Holds the settings of a news sign read from an XML document: the feed address, a background
 * colour and a story limit, named after its file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Xml;

using Microsoft.Win32;

using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.Signage.Signs;


namespace Teltevex.Signage.Signs
{
    internal class NewsMedia : IMedia
    {
        private string MyFeed;
        private string MyName = null;
        /// <summary>
        /// Default used when the document has no backcolor element, and passed to Art.ToColor as
        /// its fallback.
        /// </summary>
        public Color BackColor=Color.Red; 
        /// <summary>
        /// Default story count, replaced by any maxstories element.
        /// </summary>
        public int MaxStories=6;

        public NewsMedia(XmlDocument NewMedia, string Filename)
        {
            // Get the filename for convenience.
            MyName = Path.GetFileNameWithoutExtension(Filename);

            // Now we start to load via the data.
            XmlNode MyChannel = NewMedia.DocumentElement.FirstChild;
            // Only the root's direct children are read; names are matched case-insensitively,
            // unknown elements are skipped, and a later duplicate overwrites an earlier one.
            while (MyChannel != null)
            {
                switch (MyChannel.Name.ToLower())
                {
                    case "rssfeed":
                        MyFeed = MyChannel.InnerText.Trim();
                        break;
                    case "backcolor":
                        BackColor = Art.ToColor(MyChannel.InnerText, BackColor);
                        break;
                    case "maxstories":
                        MaxStories = Tools.ToInt(MyChannel.InnerText.Trim());
                        break;
                }
                MyChannel = MyChannel.NextSibling;
            }
        }

        public string Name
        {
            get { return MyName; }
        }
        public string MediaType
        {
            get { return "NewsMedia"; }
        }

        /// <summary>
        /// Null when the document had no rssfeed element.
        /// </summary>
        public string GetFeed()
        {
            return MyFeed;
        }
    }
}
