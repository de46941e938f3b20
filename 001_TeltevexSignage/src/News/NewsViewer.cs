/*
 * Shows a news feed as a timed sign. LoadFeed reads the feed's XML through a cache file that is
 * refreshed after 20 minutes, turns up to MaxStories item elements into NewsStory objects sorted
 * newest first, and starts a timer whose first callback, OnTick, raises Ended after Duration
 * seconds. OnPaint lays the stories out as a header plus a grid of cards. When the control is
 * transparent and more than twice as wide as it is tall, OnPaint instead hands one or two stories
 * at a time to RenderLowStory as a sliding ticker. In ticker mode a 100 ms timer, OnTickerTick,
 * works out the current story and slide fraction from the time since LoadFeed and invalidates the
 * control; both timers call back on thread-pool threads and share Stories, TickerStory and
 * TickerTrans with OnPaint.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Teltevex.Client;
using Teltevex.Client.GUI;
using ThreadSafe = Teltevex.Client.GUI.ThreadSafe;
using User = Teltevex.Client.User;
using Teltevex.Client.TouchGUI;
using Teltevex.Signage.Signs;
using Timer = System.Threading.Timer;

namespace Teltevex.Signage.News
{
    internal class NewsViewer : SignViewer
    {
        /// <summary>
        /// Calls OnTick once Duration seconds have passed since LoadFeed; OnTick disposes it and
        /// raises Ended.
        /// </summary>
        private Timer MyTimer = null;

        /// <summary>
        /// NewsStory objects in newest-first order after LoadFeed; read by OnPaint and
        /// OnTickerTick.
        /// </summary>
        private ArrayList Stories = new ArrayList();
        private Color MyBackColor = Color.Black;
        private EventHandler _Ended;
        private string Title = null;

        private string MyFeed = null;

        private string Domain = null;

        /// <summary>
        /// Cap on the stories shown. LoadFeed sets it, and OnPaint lowers it for tall layouts and
        /// keeps it lowered afterwards.
        /// </summary>
        private int MyMaxStories = 6;

        /// <summary>
        /// Display time in seconds for the whole feed; the ticker splits it evenly between the
        /// stories.
        /// </summary>
        private int MyDuration = 0;

        private Brush DateBrush = new SolidBrush(Color.FromArgb(0, 204, 204));
        private Brush TitleBrush = new SolidBrush(Color.FromArgb(255, 197, 0));

        /// <summary>
        /// True when the control was created transparent; together with a width over twice the
        /// height it selects ticker mode.
        /// </summary>
        private bool MyTrans = false;
        /// <summary>
        /// Time origin for the ticker animation, reset each time LoadFeed starts a ticker.
        /// </summary>
        private DateTime MyStart;
        private Timer MyTickerTimer = null;
        /// <summary>
        /// Index into Stories of the story the ticker shows, recomputed on every ticker tick.
        /// </summary>
        private int TickerStory = 0;
        /// <summary>
        /// Horizontal slide fraction: negative while a story slides in from the right, positive
        /// while it slides out to the left, 0 while it rests.
        /// </summary>
        private float TickerTrans = 0.0f;

        /// <summary>
        /// Double-buffered user painting keeps the frequent ticker repaints from flickering. A
        /// transparent control lets what is behind it show through; otherwise the background is
        /// black.
        /// </summary>
        public NewsViewer(bool Trans)
            : base()
        {
            MyTrans = Trans;

            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            if (Trans)
            {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                this.BackColor = Color.Transparent;
            }
            else
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                this.BackColor = Color.Black;
            }
        }

        public event EventHandler Ended
        {
            add { _Ended += value; }
            remove { _Ended -= value; }
        }

        /// <summary>
        /// Replaces whatever feed was showing and restarts timing. NewName names the cache file,
        /// Feed is the URI to read, MaxStories caps how many items are kept and Duration is the
        /// display time in seconds. A failure outside the download step is logged and raises Ended
        /// at once.
        /// </summary>
        public void LoadFeed(string NewName, string Feed, Color NewBackColor, int MaxStories, int Duration)
        {
            // Both timers are disposed first so callbacks meant for a previous feed stop before
            // the story list is rebuilt.
            if (MyTickerTimer != null)
            {
                MyTickerTimer.Dispose();
                MyTickerTimer = null;
            }

            if (MyTimer != null)
            {
                MyTimer.Dispose();
                MyTimer = null;
            }
            MyMaxStories = MaxStories;
            MyDuration = Duration;

            MyBackColor = NewBackColor;

            MyFeed = Feed;
            Stories.Clear();

            try
            {
                // The Uri constructor throws on a malformed feed string, which lands in the outer
                // catch and ends the sign.
                Uri U = new Uri(MyFeed);

                // Only remote feeds get a host name; it becomes the "From ..." line drawn with the
                // stories.
                if (!U.IsFile && !U.IsLoopback)
                {
                    Domain = U.Host;
                }

                // One cache file per feed name, so feeds with different names keep separate
                // copies.
                String FileName = SignageClient.FeedCacheFolder() + "NewsFeed_" + NewName + ".xml";

                bool DoDownload = false;

                if (!File.Exists(FileName))
                {
                    DoDownload = true;
                }
                else
                {
                    FileInfo FI = new FileInfo(FileName);
                    // Example: a cache file written 25 minutes ago is past the 20-minute limit and
                    // is fetched again; one written 5 minutes ago is reused as is.
                    if ((DateTime.Now - FI.LastWriteTime).TotalMinutes > 20)
                    {
                        DoDownload = true;
                    }
                }

                XmlDocument XML = new XmlDocument();
                if (DoDownload)
                {
                    try
                    {
                        string Results = Tools.DownloadText(Feed, false);

                        // Parsing before saving means text that is not well-formed XML is never
                        // written over the cache file.
                        XML.LoadXml(Results);

                        Tools.Save(FileName, Results);
                    }
                    catch (Exception ex)
                    {
                        // A failed download is logged but not fatal: the older cache file, if any,
                        // is still read below.
                        User.Errors.AddError("Download News Feed", ex.Message, true);
                    }
                }
                // The cache file is the source read in every case, whether just written or left
                // from earlier; with no file at all the list stays empty and OnPaint draws
                // nothing.
                if (File.Exists(FileName))
                {
                    string Results = Tools.Load(FileName);
                    XML.LoadXml(Results);

                    XmlNodeList XNL = XML.GetElementsByTagName("item");

                    // i counts item elements, not stories added. An item whose NewsStory
                    // constructor throws is skipped but still uses up one of the MaxStories
                    // places.
                    for (int i = 0; i < XNL.Count && i < MaxStories; i++)
                    {
                        try
                        {
                            Stories.Add(new NewsStory(XNL[i]));
                        }
                        catch
                        { //do nothing.
                        }
                    }

                    // The feed title is taken from the first title element in document order.
                    XNL = XML.GetElementsByTagName("title");
                    if (XNL.Count > 0)
                    {
                        Title = XNL[0].InnerText;
                    }

                    // Bubble sort on PubDate, descending, whose passes repeat until one makes no
                    // swap. Example: Mon, Tue, Wed becomes Tue, Wed, Mon after the first pass and
                    // Wed, Tue, Mon after the second; a third pass swaps nothing and ends the
                    // loop.
                    bool Swapped = false;
                    do
                    {
                        Swapped = false;
                        for (int i = 0; i < Stories.Count - 1; i++)
                        {
                            NewsStory S1 = (NewsStory)Stories[i];
                            NewsStory S2 = (NewsStory)Stories[i + 1];
                            if (S1.PubDate < S2.PubDate)
                            {
                                Stories[i] = S2;
                                Stories[i + 1] = S1;
                                Swapped = true;
                            }
                        }
                    } while (Swapped);
                }

                // The first callback comes after Duration seconds, and OnTick disposes the timer
                // on that callback.
                MyTimer = new Timer(new TimerCallback(OnTick), null, Duration * 1000, 1000);
                // Same test OnPaint uses to pick the ticker layout, so the animation timer runs
                // for the layout that draws it.
                bool DoTicker = MyTrans && Width > Height * 2;
                if (DoTicker)
                {
                    TickerStory = 0;
                    MyStart = DateTime.Now;
                    // Ticks every 100 ms. The direct call sets TickerStory and TickerTrans before
                    // the first timer tick, so the first paint already shows the sliding-in state.
                    MyTickerTimer = new Timer(new TimerCallback(OnTickerTick), null, 100, 100);
                    OnTickerTick(null);
                }
            }
            catch (Exception ex)
            {
                // Ended is raised here on the calling thread, so the sign moves on instead of
                // showing an empty feed for its duration.
                User.Errors.AddError("Create News Feed", ex.Message, true);
                if (_Ended != null)
                {
                    _Ended(this, null);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 100 ms. It derives the ticker state from elapsed time
        /// rather than counting ticks, so late ticks do not shift the schedule, and it repaints
        /// only when the state changed.
        /// </summary>
        private void OnTickerTick(object State)
        {
            if (Stories.Count > 0)
            {
                float PrevTrans = TickerTrans;
                int PrevStory = TickerStory;

                int Count = Math.Min(Stories.Count, MyMaxStories);

                // Ellapsed is in tenths of a second, hence the "* 100" below to get milliseconds.
                int Ellapsed = (int)((DateTime.Now - MyStart).TotalMilliseconds / 100);

                // SliceSize is each story's share of Duration in milliseconds; the first and last
                // eighth of a slice are the slide effects. Example: Duration 30 and 6 stories give
                // SliceSize 5000 and EffectSize 625.
                int SliceSize = (MyDuration * 1000) / Count;
                int EffectSize = SliceSize / 8;

                // Integer division picks the slice: with SliceSize 5000, Ellapsed 52 (5200 ms)
                // gives story 1 and SliceOffset 200.
                TickerStory = (int)Math.Floor((float)(Ellapsed * 100 / SliceSize));

                int SliceOffset = Ellapsed * 100 - (SliceSize * TickerStory);

                // Only the first story slides in on its own; each later story enters as the
                // previous one slides out. Example: Ellapsed 3 gives SliceOffset 300 and
                // TickerTrans 300 / 625 - 1 = -0.52.
                if (TickerStory == 0 && SliceOffset < EffectSize)
                {
                    TickerTrans = (float)SliceOffset / (float)EffectSize - 1;
                }
                else if (SliceOffset > SliceSize - EffectSize)
                {
                    // Final eighth of the slice: with SliceSize 5000, SliceOffset 4800 gives (4800
                    // - 4375) / 625 = 0.68, so the story is 68% of the way out to the left.
                    TickerTrans = (float)(SliceOffset - (SliceSize - EffectSize)) / (float)EffectSize;
                }
                else
                {
                    TickerTrans = 0.0f;
                }
                if (PrevTrans != TickerTrans || PrevStory != TickerStory)
                {
                    // Invalidate is marshalled to the UI thread because this callback runs on a
                    // timer thread.
                    if (InvokeRequired)
                    {
                        Invoke(new ThreadSafe.VEmpty(Invalidate));
                    }
                    else
                    {
                        Invalidate();
                    }
                }
            }
        }
        /// <summary>
        /// Runs as the timer callback, so Ended handlers run on a thread-pool thread. Both timers
        /// are disposed first so the ticker stops together with the sign.
        /// </summary>
        private void OnTick(object State)
        {
            if (MyTickerTimer != null)
            {
                MyTickerTimer.Dispose();
                MyTickerTimer = null;
            }
            if (MyTimer != null)
            {
                MyTimer.Dispose();
                MyTimer = null;
            }
            if (_Ended != null)
            {
                _Ended(this, null);
            }
        }

        /// <summary>
        /// Draws either the ticker (one or two stories through RenderLowStory) or a header plus a
        /// grid of story cards. High means a width below three quarters of the height, which gives
        /// a single column.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Stories.Count == 0)
            {
                return;
            }

            bool High = Width < Height * 0.75;
            bool Ticker = MyTrans && Width > Height * 2;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            int Count = Math.Min(Stories.Count, MyMaxStories);

            int Available = 20;

            string Hostname = "";

            if (Domain != null)
            {
                Hostname = "From " + Domain;
            }
            if (Ticker)
            {
                if (TickerStory < Stories.Count && TickerStory >= 0)
                {
                    NewsStory S = (NewsStory)Stories[TickerStory];

                    // A negative TickerTrans gives a positive offset, so the story sits to the
                    // right and moves in; a positive one moves it left and out.
                    int Offset = -(int)(Width * TickerTrans);

                    RenderLowStory(e.Graphics, S, Offset);

                    // While the current story slides out, the next one is drawn one control width
                    // to its right so both move together. Example: TickerTrans 0.68 on a
                    // 1000-pixel strip draws story n at -680 and story n+1 at 320.
                    if (TickerTrans > 0.0f && TickerStory < Stories.Count - 1)
                    {
                        S = (NewsStory)Stories[TickerStory + 1];

                        Offset = Width - (int)(Width * TickerTrans);
                        RenderLowStory(e.Graphics, S, Offset);
                    }
                }
                return;
            }

            // Tall layouts shrink the gaps to 4 pixels and lower MyMaxStories to 3 when the width
            // is under 55% of the height, or to 2 otherwise; the lowered value stays for later
            // paints.
            if (High)
            {
                Available = 4;
                if (Width < Height * 0.55)
                {
                    if (MyMaxStories > 3)
                    {
                        MyMaxStories = 3;
                    }
                }
                else
                {
                    if (MyMaxStories > 2)
                    {
                        MyMaxStories = 2;
                    }
                }
            }
            Count = Math.Min(Stories.Count, MyMaxStories);
            int Columns = 1;

            // Wide layouts use 3 columns above 8 stories, 2 columns for 2 to 8, and 1 for a single
            // story. Count is rounded down to an even number except when exactly 9 stories are
            // loaded. Example: 5 stories give Count 4 in 2 columns.
            if (!High)
            {
                if (Stories.Count > 8)
                {
                    Columns = 3;
                    if (Stories.Count != 9)
                    {
                        Count = 2 * (int)(Count / 2.0f);
                    }
                }
                else if (Stories.Count > 1)
                {
                    Count = 2 * (int)(Count / 2.0f);
                    Columns = 2;
                }
                else
                {
                    Columns = 1;
                }
            }
            // Integer division: Count 4 in 2 columns gives 2 rows, and a remainder that does not
            // fill a row is not drawn.
            int Rows = (Count / Columns);

            int TitleHeight = 0;
            if (High)
            {
                // The header takes 9% of the height plus 6 pixels on tall layouts, and 5% plus 4
                // on wide ones.
                TitleHeight = (int)(Height * 0.09f) + 6;
            }
            else
            {
                TitleHeight = (int)(Height * 0.05f) + 4;
            }

            // (Width - Available) / Columns is integer division before the float conversion, so
            // cell sizes are whole pixels.
            float BlogWidth = (Width - Available) / Columns;
            float BlogHeight = (Height - TitleHeight - Available) / Rows;

            // Tall layout: title and host name are centred on two lines. Each is drawn twice,
            // first in the shadow brush one pixel down and right, then in white.
            if (High)
            {
                Art.DrawTextInMiddle(e.Graphics, Title, Width * 0.08f, Art.ShadowBrush, new Rectangle(3, 3, Width - 4, (int)(Height * 0.05f)));
                Art.DrawTextInMiddle(e.Graphics, Title, Width * 0.08f, Brushes.White, new Rectangle(2, 2, Width - 4, (int)(Height * 0.05f)));

                Art.DrawTextInMiddle(e.Graphics, Hostname, Width * 0.08f, Art.ShadowBrush, new Rectangle(3, 5 + (int)(Height * 0.05f), Width - 4, (int)(Height * .04f)));
                Art.DrawTextInMiddle(e.Graphics, Hostname, Width * 0.08f, Brushes.White, new Rectangle(2, 4 + (int)(Height * 0.05f), Width - 4, (int)(Height * .04f)));
            }
            else
            {
                // Wide layout: title in the left three quarters and host name in the right
                // quarter, on one line.
                Art.DrawTextInBox(e.Graphics, Title, Width * 0.08f, TitleBrush, new Rectangle(Style.DefaultMargin, 2, (int)(Width * 0.75) - Style.DefaultMargin * 2, (int)(Height * 0.05f)));
                Art.DrawTextInMiddle(e.Graphics, Hostname, Width * 0.08f, DateBrush, new Rectangle((int)(Width * 0.75), 2, (int)(Width * 0.25) - Style.DefaultMargin * 2, (int)(Height * 0.05f)));
            }

            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    // Guards the index against Stories when the grid holds more cells than there
                    // are stories.
                    if (c + r * Columns < Stories.Count)
                    {
                        NewsStory CurrentStory = (NewsStory)Stories[c + r * Columns];

                        Rectangle R;
                        if (High)
                        {
                            R = new Rectangle(1, Available + TitleHeight + (int)(BlogHeight * r), Width - 3, (int)(BlogHeight - Available));
                        }
                        else
                        {
                            // Each card starts Available pixels in from its grid position and is
                            // Available pixels narrower and shorter than its cell, which leaves an
                            // Available-wide gap between cards.
                            R = new Rectangle(Available + (int)(BlogWidth * c), Available + TitleHeight + (int)(BlogHeight * r), (int)(BlogWidth - Available), (int)(BlogHeight - Available));
                        }

                        // Vertical gradient from Art.Adjust(MyBackColor, -70) at the top to
                        // Art.Adjust(MyBackColor, -16) at the bottom, with the brush rectangle one
                        // pixel larger on each side than the card.
                        using (Brush CardBrush = new LinearGradientBrush(new Rectangle(R.Left - 1, R.Top - 1, R.Width + 2, R.Height + 2), Art.Adjust(MyBackColor, -70), Art.Adjust(MyBackColor, -16), 90.0f))
                        {
                            Art.FillRoundRectangle(e.Graphics, CardBrush, R, 0.1f);
                        }

                        Rectangle TitleArea;

                        if (High)
                        {
                            // The story title fills the top 20% (tall) or 15% (wide) of the card,
                            // with its font size set to that height; the date takes the next 10%.
                            TitleArea = new Rectangle(R.Left, R.Top, R.Width, (int)(R.Height * 0.20));
                        }
                        else
                        {
                            TitleArea = new Rectangle(R.Left, R.Top, R.Width, (int)(R.Height * 0.15));
                        }
                        Art.DrawTextInMiddle(e.Graphics, CurrentStory.Title, (float)TitleArea.Height, Art.ShadowBrush, new Rectangle(TitleArea.Left + 2, TitleArea.Top + 2, TitleArea.Width, TitleArea.Height));
                        Art.DrawTextInMiddle(e.Graphics, CurrentStory.Title, (float)TitleArea.Height, Brushes.White, TitleArea);

                        Rectangle DateArea = new Rectangle(R.Left, R.Top + TitleArea.Height, R.Width, (int)(R.Height * 0.1));

                        Art.DrawTextInMiddle(e.Graphics, ToRecentDate(CurrentStory.PubDate), (float)DateArea.Height, DateBrush, DateArea);

                        // ImageBottom is the card-relative y where the picture and description
                        // begin, just under the date.
                        int ImageBottom = DateArea.Bottom - R.Top;
                        int BoxWidth = 6;
                        float Scale = 1.0f;

                        int BoxHeight = 0;

                        if (!High)
                        {
                            float MaxWidth = 0.4f;
                            if (High)
                            {
                                MaxWidth = 0.25f;
                            }
                            // The picture is only ever scaled down: first to at most 40% of the
                            // card width, then further if it would run past the card bottom less 4
                            // pixels. Example: a 300x200 image in a 500x300 card with ImageBottom
                            // 75 gets Scale 0.667 from the width limit; its height of 133 fits in
                            // the 221 pixels left.
                            if (CurrentStory.Image.Width > R.Width * MaxWidth)
                            {
                                Scale = (R.Width * MaxWidth) / CurrentStory.Image.Width;
                            }
                            if (Scale * CurrentStory.Image.Height > R.Height - 4 - ImageBottom)
                            {
                                Scale = (float)(R.Height - ImageBottom - 4) / (float)CurrentStory.Image.Height;
                            }

                            e.Graphics.DrawImage(CurrentStory.Image, R.Left + 6, R.Top + ImageBottom, (int)(CurrentStory.Image.Width * Scale), (int)(CurrentStory.Image.Height * Scale));

                            // BoxWidth and BoxHeight give the box the text flows around: the picture
                            // width plus a 10-pixel gap, and the picture height.
                            BoxWidth = 10 + (int)(CurrentStory.Image.Width * Scale);
                            BoxHeight = (int)(CurrentStory.Image.Height * Scale);
                        }

                        // The starting font size grows with the card: a 500x300 card starts at 28
                        // and the loop below shrinks it by 10% per try.
                        float Size = (R.Width + R.Height) * 0.035f;
                        int Height1 = (R.Height - ImageBottom - 3);
                        Font F;
                        Size StrS;

                        bool Fitted = false;

                        // Each pass measures at the current size and then shrinks the size by 10%.
                        // MeasureAroundBox sets Fitted, so the loop ends on the
                        // first measurement where the text fits, or once the size is 12 or less. F
                        // keeps the font of the last measurement, not the shrunk Size.
                        do
                        {
                            F = Style.GetFont(Size);

                            StrS = TextArt.MeasureAroundBox(CurrentStory.Description, F, e.Graphics, new Size(BoxWidth, BoxHeight), R.Width - 6, false, Height1, ref Fitted);

                            Size *= 0.9f;
                        } while (!Fitted && Size > 12);
                        // Flows the description around the picture box set above, within Height1
                        // pixels, using the font of the last measurement.
                        TextArt.DrawAroundBox(CurrentStory.Description, F, Brushes.White, e.Graphics, new Point(R.Left + 3, R.Top + ImageBottom), new Size(BoxWidth, BoxHeight), R.Width - 6, false, Height1);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one story across the full strip, shifted horizontally by Pos so the ticker can
        /// slide it. Strips narrower than five times their height get a header row for the feed
        /// title and host name above the card; wider strips put them in a left column of 20% width.
        /// </summary>
        private void RenderLowStory(Graphics Canvas, NewsStory Story, int Pos)
        {
            string Hostname = "";

            if (Domain != null)
            {
                Hostname = "From " + Domain;
            }
            int Available = 4;


            int ModeWidth = (int)(Width * 0.2);
            // Header height is 15% of the control height, capped at 30 pixels.
            int HighHeight = (int)Math.Min(30, Height * 0.15);


            int Used = (int)(Width * 0.7);

            int ImageWidth = (int)(Width * 0.11);


            if (Width < Height * 5)
            {
                ImageWidth = (int)(Width * 0.16);

                Art.DrawTextInBox(Canvas, Title, HighHeight * 0.75f, TitleBrush, new Rectangle(Pos, 0, Used, HighHeight));
                Art.DrawTextInMiddle(Canvas, Hostname, HighHeight * 0.60f, DateBrush, new Rectangle(Pos + Used, 0, Width - Used, HighHeight));
            }
            else
            {
                Art.DrawTextInBox(Canvas, Title, Height * 0.6f, TitleBrush, new Rectangle(Pos, 0, ModeWidth, (int)(Height * 0.6)));
                Art.DrawTextInMiddle(Canvas, Hostname, Height * 0.4f, DateBrush, new Rectangle(Pos, (int)(Height * 0.6), ModeWidth, (int)(Height * 0.4)));


            }


            // Wide strip: the card starts after the left column; otherwise it spans the width
            // below the header.
            Rectangle R = new Rectangle(Pos + ModeWidth + Available, 0, Width - 1 - Available - ModeWidth, Height - 1);
            if (Width < Height * 5)
            {
                R = new Rectangle(Pos + Available, HighHeight, Width - 1 - Available, Height - 1 - HighHeight);
            }

            using (Brush CardBrush = new LinearGradientBrush(new Rectangle(R.Left - 1, R.Top - 1, R.Width + 2, R.Height + 2), Art.Adjust(MyBackColor, -70), Art.Adjust(MyBackColor, -16), 180.0f))
            {
                Art.FillRoundRectangle(Canvas, CardBrush, R, 0.1f);
            }


            // Inside the card, the story title takes the left ModeWidth across the top three
            // quarters and the relative date the bottom quarter; the picture comes next, then the
            // description in what remains.
            Rectangle TitleArea = new Rectangle(R.Left + 1, R.Top + 1, ModeWidth - 2, (int)(R.Height * 0.75) - 2);
            // Example: a 200x58 title area gives a title size of 25.8.
            float TitleSize = (TitleArea.Width + TitleArea.Height) * 0.1f;
            Art.DrawTextInMiddle(Canvas, Story.Title, TitleSize, Art.ShadowBrush, new Rectangle(TitleArea.Left + 2, TitleArea.Top + 2, TitleArea.Width, TitleArea.Height));
            Art.DrawTextInMiddle(Canvas, Story.Title, TitleSize, Brushes.White, TitleArea);


            Rectangle DateArea = new Rectangle(R.Left, R.Top + (int)(R.Height * 0.75), ModeWidth, (int)(R.Height * 0.25));

            Art.DrawTextInMiddle(Canvas, ToRecentDate(Story.PubDate), TitleSize * 0.6f, DateBrush, DateArea);


            Art.DrawImageInMiddle(Canvas, Story.Image, new Rectangle(R.Left + ModeWidth, R.Top + 2, ImageWidth, R.Height - 4), 2);

            if (Story.Description != null)
            {
                float Size = (R.Width + R.Height) * 0.035f;
                int Height1 = (Height - 3);
                Font F;
                Size StrS;

                bool Fitted = false;

                // R2 is the text column to the right of the picture. The loop shrinks the font by
                // 10% until MeasureAroundBox reports a fit or the size reaches 12 or less.
                Rectangle R2 = new Rectangle(R.Left + ModeWidth + ImageWidth, R.Top + 1, R.Width - ModeWidth - ImageWidth - 3, R.Height - 2);
                do
                {
                    F = Style.GetFont(Size);

                    StrS = TextArt.MeasureAroundBox(Story.Description, F, Canvas, new Size(0, 0), R2.Width, false, R2.Height, ref Fitted);

                    Size *= 0.9f;
                } while (!Fitted && Size > 12);
                // The text is centred vertically in R2, using the height measured with the last
                // font tried.
                TextArt.DrawAroundBox(Story.Description, F, Brushes.White, Canvas, new Point(R2.Left, R2.Top + (R2.Height - StrS.Height) / 2), new Size(0, 0), R2.Width, false, R2.Height);
            }
        }

        /// <summary>
        /// Turns a publication time into its largest non-zero whole unit: 1 day 5 hours ago gives
        /// "1 day ago", and 90 minutes gives "1 hour ago".
        /// </summary>
        private string ToRecentDate(DateTime DT)
        {
            TimeSpan TS = DateTime.Now - DT;

            // Anything over 1000 days old yields an empty string, so no date is shown.
            if (TS.Days > 1000)
            {
                return "";
            }
            if (TS.Days > 0)
            {
                if (TS.Days == 1)
                {
                    return TS.Days + " day ago";
                }
                else
                {
                    return TS.Days + " days ago";
                }
            }
            if (TS.Hours > 0)
            {
                if (TS.Hours == 1)
                {
                    return TS.Hours + " hour ago";
                }
                else
                {
                    return TS.Hours + " hours ago";
                }
            }
            if (TS.Minutes > 0)
            {
                if (TS.Minutes == 1)
                {
                    return TS.Minutes + " minute ago";
                }
                else
                {
                    return TS.Minutes + " minutes ago";
                }
            }
            if (TS.Seconds > 0)
            {
                if (TS.Seconds == 1)
                {
                    return TS.Seconds + " second ago";
                }
                else
                {
                    return TS.Seconds + " seconds ago";
                }
            }
            // Under one second, or a time in the future, where every component is negative, reads
            // as "Now".
            return "Now";
        }
    }
}
