/*
 * Holds a clock and date media item loaded from an XML descriptor. The constructor reads settings
 * from the root's direct children, and missing ones keep the field defaults. GetImage loads the
 * optional image from the media folder into a new bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Signage;

namespace Teltevex.Signage.Signs
{
    class TimeDateMedia: IMedia
    {
        private string MyName = null;
        private string MyImage = null;
        public bool ShowDate = true;
        public bool TwentyFourHour = true;
        public string Style = "Flip";
        public Color BackColor = Color.Black;
        public TimeDateMedia(XmlDocument NewMedia, string Filename)
        {
            // Name is the file name without its extension.
            MyName = Path.GetFileNameWithoutExtension(Filename);
            for (XmlNode nChild = NewMedia.DocumentElement.FirstChild; nChild != null; nChild = nChild.NextSibling)
            {
                // Tag names match without regard to case; unknown tags are ignored, and a repeated
                // tag overwrites the earlier value.
                switch (nChild.Name.ToLower())
                {
                    case "backcolor":
                        BackColor = Art.ToColor(nChild.InnerText, BackColor);
                        break;
                    case "image":
                        MyImage = nChild.InnerText;
                        break;
                    case "showdate":
                        // Convert.ToBoolean accepts "true" or "false" in any case, and any other
                        // text throws out of the constructor.
                        ShowDate = Convert.ToBoolean(nChild.InnerText);
                        break;
                    case "twentyfourhour":
                        TwentyFourHour = Convert.ToBoolean(nChild.InnerText);
                        break;
                    case "style":
                        // Removes the "~Style" marker, so "Flip~Style" becomes "Flip".
                        Style = nChild.InnerText.Replace("~Style", "");
                        break;
                }
            }
        }
        /// <summary>
        /// Returns null when no image is set, or after logging an error when loading fails. Drawing
        /// into a new bitmap lets the file-backed original be disposed, which releases the file;
        /// the caller owns the returned bitmap.
        /// </summary>
        public Bitmap GetImage()
        {
            if (string.IsNullOrEmpty(Image))
            {
                return null;
            }
            else
            {
                try
                {
                    using (Bitmap Original = new Bitmap(SignageClient.MediaFolder() + Image))
                    {
                        Bitmap New = new Bitmap(Original.Width, Original.Height);
                        using (Graphics g = Graphics.FromImage(New))
                        {
                            g.DrawImage(Original, 0, 0, Original.Width, Original.Height);
                        }
                        return New;
                    }
                }
                catch (Exception exp)
                {
                    SignageClient.AddError("Unable to load image " + Image, exp.ToString(), true);
                    return null;
                }
            }
        }
        public string Image {get {return MyImage;}}
        public string Name { get { return MyName; } }
        public string MediaType
        {
            get {return "TimeDateMedia";}
        }
    }
}
