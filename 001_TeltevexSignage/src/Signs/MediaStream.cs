/*
 * Reads a media description from an XML document, taking its display name from the file name and
 * its stream address from a url element under the root.
 */
using System;
using System.Xml;
using System.IO;

namespace Teltevex.Signage.Signs {
    class MediaStream : IMedia {
        private string MyUrl = null;
        private string MyName = null;

        /// <summary>
        /// Only direct children of the root are checked, and the tag name matches in any letter
        /// case. A later non-blank url replaces an earlier one, and blank or missing ones leave Url
        /// null.
        /// </summary>
        public MediaStream(XmlDocument NewMedia, string Filename) {
            MyName = Path.GetFileNameWithoutExtension(Filename);

            for (XmlNode SingleTag = NewMedia.DocumentElement.FirstChild; SingleTag != null; SingleTag = SingleTag.NextSibling) {
                #region Media
                #region UrlTag
                if (SingleTag.Name.ToLower() == "url") {
                    if (SingleTag.InnerText != null && SingleTag.InnerText.Trim() != "") {
                        MyUrl = SingleTag.InnerText.Trim();
                    }
                }
                #endregion
                #endregion
            }
        }
        public string Url {
            get { return MyUrl; }
        }

        #region IMedia Members

        public string Name {
            get { return MyName; }
        }

        public string MediaType {
            get { return "MediaStream"; }
        }

        #endregion
    }
}
