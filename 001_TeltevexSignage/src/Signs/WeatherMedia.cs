/*
 * Holds a list of feed addresses taken from a media XML document and hands them out one at a time
 * in rotation. The constructor collects the trimmed, non-blank text of every root child whose
 * lower-cased name starts with "rssfeed", and the display name comes from the file name without
 * its extension.
 */
#region

using System.Collections;
using System.IO;
using System.Xml;

#endregion

namespace Teltevex.Signage.Signs
{
    internal class WeatherMedia : IMedia
    {
        private ArrayList MyFeeds = new ArrayList();
        private int MyIndex;
        private readonly string MyName;

        public WeatherMedia(XmlDocument NewMedia, string Filename)
        {
            this.MyName = Path.GetFileNameWithoutExtension(Filename);

            // and get the feeds
            for (XmlNode child = NewMedia.DocumentElement.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.Name.ToLower().StartsWith("rssfeed"))
                {
                    if ((child.InnerText != null) && (child.InnerText.Trim() != "")) this.MyFeeds.Add(child.InnerText.Trim());
                }
            }
        }

        public int Index
        {
            get { return this.MyIndex; }
        }

        #region IMedia Members

        public string Name
        {
            get { return this.MyName; }
        }

        public string MediaType
        {
            get { return "WeatherMedia"; }
        }

        #endregion

        public string GetFeed()
        {
            if (this.MyFeeds.Count == 0) return null;

            // With three feeds, successive calls return entries 0, 1, 2, 0: the index advances
            // after each read and wraps to zero at the end.
            string feed = (string) this.MyFeeds[this.Index];

            this.MyIndex++;
            if (!(this.Index < this.MyFeeds.Count)) this.MyIndex = 0;

            return feed;
        }
    }
}
