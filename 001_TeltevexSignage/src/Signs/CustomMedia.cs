/*
 * Reads a sign's media settings from an XML document and exposes them as read-only properties,
 * plus a loader for its picture. The constructor walks the root element's direct children once,
 * matching each by lower-cased element name and overwriting a default field; unknown elements are
 * ignored and, when an element repeats, the last one wins. GetImage later uses the Image value to
 * load a bitmap from the media folder, returning null instead of throwing.
 */
#region

using System;
using System.Drawing;
using System.Xml;
using Teltevex.Client.GUI;

#endregion

namespace Teltevex.Signage.Signs
{
    internal class CustomMedia : IMedia
    {
        #region IMedia Members

        /// <summary>
        /// Stays "Unknown" when the document has no type element; the other defaults below likewise
        /// survive any missing element.
        /// </summary>
        private string MyMediaType = "Unknown";

        private string MyText;
        private string MyFontSize = "medium";
        private string MyFont = "Arial";
        private string MyImage;
        private string MyPosition = "center";
        private TextEffects MyEffect = TextEffects.None;

        private Color MyForeColor = Color.White;
        private Color MyBackColor = Color.Black;

        public CustomMedia(XmlDocument Doc)
        {
            for (XmlNode child = Doc.DocumentElement.FirstChild; child != null; child = child.NextSibling)
            {
                switch (child.Name.ToLower())
                {
                    case "type":
                        this.MyMediaType = child.InnerText;
                        break;
                    case "fontsize":
                        // The suffix is stripped before the case-sensitive spelling fix, so
                        // "XLarge~FontSize" becomes "XLarge" and then "X-Large", while "xlarge"
                        // passes through unchanged.
                        this.MyFontSize = child.InnerText.Replace("~FontSize", "");
                        if (this.MyFontSize == "XSmall")
                        {
                            this.MyFontSize = "X-Small";
                        }
                        else if (this.MyFontSize == "XLarge")
                        {
                            this.MyFontSize = "X-Large";
                        }

                        break;
                    case "position":
                        // "Left~Position" becomes "Left"; any other text is kept exactly as given.
                        this.MyPosition = child.InnerText.Replace("~Position", "");
                        break;
                    case "forecolor":
                        this.MyForeColor = Art.ToColor(child.InnerText, Color.White);
                        break;
                    case "backcolor":
                        this.MyBackColor = Art.ToColor(child.InnerText, Color.Black);
                        break;
                    case "text":
                        this.MyText = child.InnerText;
                        break;
                    case "font":
                        this.MyFont = child.InnerText;
                        break;
                    case "image":
                        this.MyImage = child.InnerText;
                        break;
                    case "effect":
                        try
                        {
                            // Enum.Parse is case-sensitive here and throws on empty or unmatched
                            // names; the empty catch leaves MyEffect at its previous value, None
                            // unless an earlier effect element set it.
                            this.MyEffect = (TextEffects) Enum.Parse(typeof (TextEffects), child.InnerText.Replace("~Effect", ""));
                        }
                        catch
                        {
                        }

                        break;
                }
            }
        }

        public Bitmap GetImage()
        {
            // No image configured means null, without touching the media folder.
            if (String.IsNullOrEmpty(this.Image)) return null;

            try
            {
                // The path is a plain concatenation with no separator inserted, so Image is read
                // relative to the exact string MediaFolder returns.
                using (Bitmap orig = new Bitmap(SignageClient.MediaFolder() + this.Image))
                {
                    // Drawing into a fresh bitmap lets the file-backed one be disposed, since a
                    // Bitmap loaded from a file keeps that file locked while it lives; the usings
                    // release it also when the copy cannot be made.
                    Bitmap bmp = new Bitmap(orig.Width, orig.Height);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.DrawImage(orig, 0, 0, orig.Width, orig.Height);
                    }

                    return bmp;
                }
            }
            catch (Exception e)
            {
                // A missing or unreadable file is reported through AddError rather than thrown, so
                // callers must treat null as both "no image" and "load failed".
                SignageClient.AddError("Unable to load image " + this.Image, e.ToString(), true);
                return null;
            }
        }

        public string Image
        {
            get { return this.MyImage; }
        }

        public string Position
        {
            get { return this.MyPosition; }
        }

        public string Font
        {
            get { return this.MyFont; }
        }

        public String MediaType
        {
            get { return this.MyMediaType; }
        }
        
        public String FontSize
        {
            get { return this.MyFontSize; }
        }

        public Color ForeColor
        {
            get { return this.MyForeColor; }
        }

        public Color BackColor
        {
            get { return this.MyBackColor; }
        }

        public String Text
        {
            get { return this.MyText; }
        }

        public TextEffects Effect
        {
            get { return this.MyEffect; }
        }

        #endregion
    }
}
