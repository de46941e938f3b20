/*
 * Builds a read-only media description from an XML document whose root's direct child elements
 * each set one display setting. Any setting without an element keeps its field default. After
 * construction the object exposes the settings through getters, and GetImage loads the named image
 * file from the media folder on request.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using Teltevex.Signage.Signs;

namespace Teltevex.SignageEditor
{
    class CustomMedia : IMedia
    {
        /// <summary>
        /// Settings parsed in the constructor; each initializer is the value used when the XML has
        /// no matching element.
        /// </summary>
        private string MyMediaType = "Unknown";
        private string MyText = null;
        private string MyFontSize = "medium";
        private string MyFont = "Arial";
        private string MyImage = null;
        private string MyPosition = "center";
        private TextEffects MyEffect = TextEffects.None;
        private System.Drawing.Color MyForeColor = System.Drawing.Color.White;
        private System.Drawing.Color MyBackColor = System.Drawing.Color.Black;

        public CustomMedia(System.Xml.XmlDocument Doc)
        {
            #region Parse media information
            // Only direct children of the root element are read, so nested elements are ignored;
            // if an element name repeats, the later one overwrites the earlier value.
            for (XmlNode SearchNode = Doc.DocumentElement.FirstChild; SearchNode != null; SearchNode = SearchNode.NextSibling)
            {
                // Names are lowered before matching, so "FontSize" and "fontsize" both match.
                switch (SearchNode.Name.ToLower())
                {
                    case "type":
                        MyMediaType = SearchNode.InnerText;
                        break;

                    case "fontsize":
                        // A value such as "XSmall~FontSize" loses its suffix to become "XSmall",
                        // which the next line rewrites to "X-Small".
                        MyFontSize = SearchNode.InnerText.Replace("~FontSize", "");
                        if (MyFontSize == "XSmall") { MyFontSize = "X-Small"; }
                        if (MyFontSize == "XLarge") { MyFontSize = "X-Large"; }
                        break;

                    case "position":
                        MyPosition = SearchNode.InnerText.Replace("~Position", "");
                        break;

                    case "forecolor":
                        // White is passed as the second argument here, matching the field's
                        // default.
                        MyForeColor = Teltevex.Client.GUI.Art.ToColor(SearchNode.InnerText, System.Drawing.Color.White);
                        break;

                    case "backcolor":
                        MyBackColor = Teltevex.Client.GUI.Art.ToColor(SearchNode.InnerText, System.Drawing.Color.Black);
                        break;

                    case "text":
                        MyText = SearchNode.InnerText;
                        break;

                    case "font":
                        MyFont = SearchNode.InnerText;
                        break;

                    case "image":
                        MyImage = SearchNode.InnerText;
                        break;

                    case "effect":
                        try
                        {
                            // The "~Effect" suffix is stripped before parsing; a value that does
                            // not name a TextEffects member throws, and the empty catch keeps the
                            // previous effect, which is None unless an earlier effect element set
                            // it.
                            MyEffect = (TextEffects)Enum.Parse(typeof(TextEffects), SearchNode.InnerText.Replace("~Effect", ""));
                        }
                        catch { }
                        break;
                }
            }
            #endregion
        }

        public Bitmap GetImage()
        {
            // With no image element, or an empty one, there is nothing to load.
            if (string.IsNullOrEmpty(this.Image))
            { return null; }
            #region Parse image
            try
            {
                // The path is the media folder directory string with the image name appended
                // directly.
                Bitmap OldImage = new Bitmap(MediaFolder.Directory + this.Image);
                // Drawing into a new bitmap and disposing the one loaded from disk returns an
                // image that no longer depends on the source file.
                Bitmap NewImage = new Bitmap(OldImage.Width, OldImage.Height);
                Graphics Gfx = Graphics.FromImage(NewImage);
                Gfx.DrawImage(OldImage, 0, 0, OldImage.Width, OldImage.Height);

                Gfx.Dispose();
                OldImage.Dispose();
                return NewImage;
            }
            catch (Exception Exc)
            {
                // Errors are shown to the user, and null is returned just as when no image is set.
                MessageBox.Show("Unable to load image '" + this.Image + "'.\r\n" + Exc.ToString(), "Teltevex SignageEditor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            #endregion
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

        public string MediaType
        {
            get { return this.MyMediaType; }
        }

        public string FontSize
        {
            get { return this.MyFontSize; }
        }

        public System.Drawing.Color ForeColor
        {
            get { return this.MyForeColor; }
        }

        public System.Drawing.Color BackColor
        {
            get { return this.MyBackColor; }
        }

        public string Text
        {
            get { return this.MyText; }
        }

        public TextEffects Effect
        {
            get { return this.MyEffect; }
        }
    }
}
