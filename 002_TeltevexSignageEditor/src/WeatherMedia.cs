/*
 * Reads a weather media file and hands out its RSS feed addresses one at a time in rotation. The
 * constructor collects non-blank feed texts in document order, and GetFeed cycles through them
 * using a shared index.
 */
using System;
using System.Xml;
using Teltevex.Signage.Signs;

namespace Teltevex.SignageEditor
{
    class WeatherMedia : IMedia
    {
        private System.Collections.ArrayList MyFeeds = new System.Collections.ArrayList();
        private int MyIndex = 0;
        private string MyName = null;

        public WeatherMedia(System.Xml.XmlDocument NewMedia, string Filename)
        {
            // The media name comes from the file name alone, e.g. "Paris.xml" gives "Paris".
            MyName = System.IO.Path.GetFileNameWithoutExtension(Filename);
            #region Parse media information

            for (XmlNode SearchNode = NewMedia.DocumentElement.FirstChild; SearchNode != null; SearchNode = SearchNode.NextSibling)
            {
                // Any root child whose name starts with "rssfeed" in any case counts, e.g.
                // RssFeed1 and rssfeed2.
                if (SearchNode.Name.ToLower().StartsWith("rssfeed"))
                {
                    if (SearchNode.InnerText != null && SearchNode.InnerText.Trim() != "")
                    {
                        MyFeeds.Add(SearchNode.InnerText.Trim());
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Position of the feed the next GetFeed call will return.
        /// </summary>
        public int Index
        {
            get { return MyIndex; }
        }

        public string Name
        {
            get { return MyName; }
        }

        public string MediaType
        {
            get { return "WeatherMedia"; }
        }

        public string GetFeed()
        {
            // With no feeds, null is returned and the index stays at zero.
            if (MyFeeds.Count == 0) { return null; }
            string MyReturnValue = (string)MyFeeds[Index];
            MyIndex++;
            // Wraps to the start, so three feeds are returned as 0, 1, 2, 0, and so on.
            if (Index >= MyFeeds.Count) { MyIndex = 0; }

            return MyReturnValue;
        }
    }
}
