/*
 * Holds a web media item from an XML descriptor: its name comes from the file name, and the feed
 * from the trimmed "link" element, where the last one wins.
 */
using System;
using System.IO;
using System.Xml;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Signage;

namespace Teltevex.Signage.Signs
{
    class WebMedia:IMedia
    {
        private string MyFeed;
        private string MyName = null;
        public WebMedia(XmlDocument NewMedia, string Filename)
        {
            MyName = Path.GetFileNameWithoutExtension(Filename);
            for (XmlNode nChild = NewMedia.DocumentElement.FirstChild; nChild != null; nChild = nChild.NextSibling)
            {
                switch (nChild.Name.ToLower())
                {
                    case "link":
                            MyFeed = nChild.InnerText.Trim();
                        break;
                }
            }
        }
        public string Name { get { return MyName; } }
        public string MediaType
        {
            get {return "WebMedia";}
        }
        public string GetFeed()
        {
            // Null when the descriptor has no link element.
            return MyFeed;
        }
    }
}
