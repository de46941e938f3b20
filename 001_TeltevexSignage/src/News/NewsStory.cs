/*
 * Turns one feed item's XML node into a story with a title, plain-text description, publication
 * date and picture. The constructor walks the item's child elements. Description text first passes
 * through DecodeXml, so entity-encoded markup becomes real tags. ParseDesc then strips those tags,
 * takes the first img source as the picture, flattens line breaks and decodes any entities still
 * left. ParseDesc sets the picture field as a side effect, so Image reflects the last text parsed,
 * with a bitmap shared by all stories as the fallback.
 */
using System;
using System.Text;
using System.Xml;
using System.Drawing;
using Teltevex.Client;
using Teltevex.Client.GUI;

namespace Teltevex.Signage.News
{
    class NewsStory
    {
        /// <summary>
        /// Shared by every story and loaded from the embedded News.png resource by the first
        /// constructor call only; ParseDesc hands it out whenever a description yields no picture.
        /// </summary>
        static Bitmap NewsImage = null;

        public string Title = null;
        public string Description;
        /// <summary>
        /// Written only by ParseDesc, which clears it at the start of each call, so when both
        /// description elements are present the picture comes from whichever was parsed last.
        /// </summary>
        private Bitmap MyImage = null;
        public DateTime PubDate;

        public NewsStory(XmlNode NewNews)
        {
            if (NewsImage == null)
            {
                NewsImage = new Bitmap(typeof(NewsStory), "News.png");
            }
             
            for (XmlNode node = NewNews.FirstChild; node != null; node = node.NextSibling)
            {
                string st;
                // Element names are matched case-insensitively, and any element not listed here is
                // ignored.
                switch (node.Name.ToLower())
                {
                    case "title":
                        // Carriage returns are dropped and line feeds become spaces; a single
                        // Replace pass only halves runs of spaces, so four spaces end up as two,
                        // not one.
                        Title = DecodeXml(node.InnerText.Replace("\r", "").Replace("\n", " ").Replace("  ", " "));
                        break;
                    case "description":
                        // A plain description is kept only if nothing was set yet, while
                        // content:encoded below always overwrites, so the encoded content wins
                        // whichever order the two appear in.
                        if (Description == null || Description.Length == 0)
                        {
                            Description = ParseDesc(DecodeXml(node.InnerText));
                        }
                        break;
                        
                    case "content:encoded":
                        Description = ParseDesc(DecodeXml(node.InnerText));
                        break;
                    case "pubdate":
                        try
                        {
                            st = node.InnerText.ToLower();
                            // A trailing three-letter zone after a space, as in "... 10:30:00
                            // gmt", is cut off so DateTime.Parse sees "... 10:30:00"; numeric
                            // offsets such as "+0000" fail the letter test and stay.
                            if (st.Length > 4 && Char.IsLetter(st[st.Length - 1]) && Char.IsLetter(st[st.Length - 2]) && Char.IsLetter(st[st.Length - 3]) && st[st.Length - 4] == ' ')
                            {
                                st = st.Substring(0, st.Length - 4);
                            }
                            // Text that DateTime.Parse rejects is swallowed by the empty catch,
                            // leaving PubDate at its default, DateTime.MinValue.
                            PubDate = DateTime.Parse(st);
                        }
                        catch
                        {
                            
                        }
                        break;
                }
            }
            // An item without a description still gets the fallback picture and an empty text,
            // which the viewer's cards draw.
            if (Description == null)
            {
                Description = ParseDesc("");
            }
        }

        /// <summary>
        /// Read-only view of the picture chosen by ParseDesc, which runs at least once per
        /// constructor call.
        /// </summary>
        public Bitmap Image
        {
            get
            {
                return MyImage;
            }
        }

        /// <summary>
        /// Walks the text one character at a time, tracking whether it is inside a tag or inside a
        /// quoted attribute, and copies only the characters outside tags into the result.
        /// </summary>
        private string ParseDesc(string Value)
        {

            // pull out the image and remove it from the text
            MyImage = null;
            char ch;
            bool InTag = false;
            bool InQuotes= false;
            bool InScript = false;
            int Pos;
            int Pos2;
            StringBuilder sb = new StringBuilder();
            string TagWord = null;

            for (int i = 0; i < Value.Length; i++)
            {
                ch = Value[i];
                // A '<' or '>' inside a quoted attribute value does not open or close a tag, so
                // markup inside attribute values cannot cut the tag short.
                if (ch == '<' && InQuotes == false)
                {
                    InTag = true;
                    TagWord = null;
                    InScript = false;
                } 
                else if (ch == '>' && InQuotes == false)
                {
                    // Each closing '>' leaves one separator space unless the text already ends in
                    // one, so "a<b>c" becomes "a c".
                    InTag = false;
                    if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                    {
                        sb.Append(' ');
                    }
                }
                else if (ch == '"' && InTag==true)
                {
                    InQuotes = !InQuotes;
                }
                else
                {
                    if (InTag == true && InScript == false)
                    {
                        // The tag's word is acted on only when a space follows it inside the tag,
                        // so "<br />" adds a line break while "<br>" adds just the separator space
                        // from '>'.
                        if (ch == ' ')
                        {
                            if (TagWord != null)
                            {
                                switch (TagWord.ToLower())
                                {
                                    case "img":
                                        if (MyImage == null)
                                        {
                                            // The quoted source is searched for from the space
                                            // after "img"; with ' src="a.jpg"' at Pos, the URL
                                            // starts at Pos + 6 and ends before the next quote,
                                            // searched from Pos + 7 so the URL has at least one
                                            // character.
                                            Pos = Value.IndexOf(" src=\"", i);
                                            if (Pos > -1)
                                            {
                                                Pos2 = Value.IndexOf("\"", Pos + 7);
                                                if (Pos2 > -1)
                                                {
                                                    string ImageUrl = Value.Substring(Pos + 6, Pos2 - Pos - 6);
                                                    MyImage = ImageCache.GetImageFromUrl(ImageUrl, true, true);
                                                }
                                            }
                                            else
                                            {
                                                Pos = Value.IndexOf(" src=", i);
                                                Console.WriteLine(Pos);
                                                if (Pos > -1)
                                                {
                                                    // Without quotes, the URL runs from just after
                                                    // "src=" to the next space or '>'.
                                                    Pos2 = Value.IndexOfAny(new char[] { ' ', '>' }, Pos + 6);
                                                    if (Pos2 > -1)
                                                    {
                                                        string ImageUrl = Value.Substring(Pos + 5, Pos2 - Pos - 5);
                                                        Console.WriteLine(ImageUrl);
                                                        MyImage = ImageCache.GetImageFromUrl(ImageUrl, true, true);
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case "br":
                                        sb.Append(" \n ");
                                        break;
                                }
                                // After the first space the tag word restarts empty and collects
                                // the next word, such as an attribute, which is matched again at
                                // the next space.
                                TagWord = "";
                            }
                        }
                        else
                        {
                            TagWord += ch;
                        }
                    }

                    // Outside tags, line feeds become spaces and carriage returns are dropped, so
                    // only "<br />" tags put line breaks into the result.
                    if (InQuotes == false && InTag == false)
                    {
                        if (ch == '\n')
                        {
                            sb.Append(' ');
                        }
                        else if (ch != '\r' && ch != '\n')
                        {
                            sb.Append(ch);
                        }
                    }
                }
            }

            // Entities left in the plain text, e.g. "&amp;", are resolved here after tag
            // stripping.
            Value = DecodeXml(sb.ToString());
            // A description without a usable img gets the shared fallback picture.
            if (MyImage == null)
            {
                MyImage = NewsImage;
            }
            return Value.Trim();
        }

        /// <summary>
        /// Resolves entities in one pass: '&amp;' starts collecting, ';' ends it, and the collected
        /// text is looked up case-insensitively among the named entities or read as a numeric one.
        /// </summary>
        private string DecodeXml(string Value)
        {
            char ch;
            StringBuilder Out = new StringBuilder();
            bool Spec = false;
            string Entity = null;
            for (int i = 0; i < Value.Length; i++)
            {
                ch = Value[i];
                if (Spec == false && ch == '&')
                {
                    Spec = true;
                    Entity = "&";
                }
                else if (ch == ';' && Spec == true)
                {
                    Entity += ";";
                    Spec = false;
                    switch (Entity.ToLower())
                    {
                        case "&quot;":
                            Out.Append("\"");
                            break;
                        case "&apos;":
                            Out.Append("'");
                            break;
                        case "&lt;":
                            Out.Append("<");
                            break;
                        case "&gt;":
                            Out.Append(">");
                            break;
                        case "&amp;":
                            Out.Append("&");
                            break;
                        case "&bull;":
                            Out.Append("·");
                            break;
                        case "&nbsp;":
                            Out.Append(' ');
                            break;
                        case "&mdash;":
                            Out.Append('—');
                            break;
                        default:
                            // A numeric entity needs at least one character between "&#" and ";";
                            // after "&#x" the digits are hexadecimal, so "&#xE9;" is "&#233;".
                            // The value is cast to char, so only its low 16 bits are kept.
                            if (Entity.Length > 3 && Entity[1] == '#')
                            {
                                int z = Char.ToLower(Entity[2]) == 'x' ? Convert.ToInt32(Entity.Substring(3, Entity.Length - 4), 16) : Tools.ToInt(Entity.Substring(2, Entity.Length - 3));
                                Out.Append(((char)z).ToString());
                            }
                            else
                            {
                                // An unknown named entity, or a stray '&' followed later by a ';'
                                // as in "Tom & Jerry;", is copied back unchanged.
                                Out.Append(Entity);
                            }
                            break;
                    }
                }
                else if (Spec == true)
                {
                    Entity += ch;
                }
                else if (Spec == false)
                {
                    Out.Append(ch);
                }
            }
            // Text still being collected at the end, such as "fish & chips" with no ';', is copied
            // back as it stood.
            if (Spec == true)
            {
                Out.Append(Entity);
            }
            return Out.ToString();
        }
    }
}
