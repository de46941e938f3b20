/*
 * Shows a live clock as a timed sign and hands control back when the time is up. Load takes
 * settings and an optional background bitmap from a TimeDateMedia, then starts a thread-pool timer
 * that fires every 250 ms. Each tick either asks the control to repaint or, once the duration has
 * passed, stops the timer and raises Ended. OnPaint draws the background image or colour, then
 * calls the static DrawTimeDate, which picks an analog, simple or flip/digital layout. The flip
 * layouts draw each number as a card through DrawNumber. Load and OnTick share the tick count and
 * the timer under a lock on the viewer.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.ThreadSafe;

using Teltevex.Signage.Signs;


namespace Teltevex.Signage.TimeDate
{
  /// <summary>
  /// A sign viewer whose picture is redrawn from the system clock on every tick. OnPaint reads the
  /// fields that Load sets, but it does so without taking the lock.
  /// </summary>
  internal class TimeDateViewer : SignViewer
  {
    /// <summary>
    /// Backing field for CurrentImage. The viewer owns this bitmap and disposes it when a new one
    /// is assigned.
    /// </summary>
    private Bitmap MyCurrentImage;
    /// <summary>
    /// Assigning a new bitmap disposes the one held before, so callers must not keep using a bitmap
    /// after handing it in or after replacing it.
    /// </summary>
    public Bitmap CurrentImage
    {
      get
      {
        return MyCurrentImage;
      }
      set
      {
        if (MyCurrentImage != null)
        {
          MyCurrentImage.Dispose();
          MyCurrentImage = null;
        }
        MyCurrentImage = value;
      }
    }

    /// <summary>
    /// Sign length in seconds, because the timer ticks four times a second. For example, 20 means
    /// 80 ticks.
    /// </summary>
    private int Duration = 20;
    /// <summary>
    /// Ticks since the last Load. OnTick increments it, and it is only read or written under
    /// lock(this).
    /// </summary>
    private int Count = 0;
    private bool ShowDate = true;
    private bool TwentyFourHour = true;
    /// <summary>
    /// Layout name, matched case-insensitively in DrawTimeDate. The recognised values are analog,
    /// simple, flip and digital.
    /// </summary>
    private string Style = "Flip";
    /// <summary>
    /// The running tick timer, or null before the first Load and after the sign has ended.
    /// </summary>
    private System.Threading.Timer MyTimer = null;

    /// <summary>
    /// Raised once per Load, on the timer thread, when Count reaches Duration * 4.
    /// </summary>
    public event EventHandler Ended;

    /// <summary>
    /// Sets up a custom-painted, double-buffered control so the four-times-a-second repaints are
    /// drawn off screen before they appear.
    /// </summary>
    public TimeDateViewer()
    {
      //
      //  Enable Double buffering
      //
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      // OptimizedDoubleBuffer together with AllPaintingInWmPaint and UserPaint lets OnPaint
      // compose the whole frame in a buffer.
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      SetStyle(ControlStyles.UserPaint, true);

      BackColor = Color.Black;
    }

    /// <summary>
    /// Loads new media and restarts the countdown, and it may be called again while a previous sign
    /// is still running. NewDuration is in seconds and is raised to at least 2, which gives a
    /// minimum of 8 ticks.
    /// </summary>
    public void Load(TimeDateMedia NewMedia, int NewDuration)
    {
      // OnTick runs on a thread-pool thread and reads and replaces Count and MyTimer under the
      // same lock, so a last tick of the old timer can neither stop the new one nor miscount.
      lock(this)
      {
        //
        //  Stop any previous timer
        //
        if (MyTimer != null)
        {
          // Disposing the old timer stops further callbacks from being scheduled.
          MyTimer.Dispose();
          MyTimer = null;
        }

        //
        //  Setup that can cause a re draw
        //
        Duration = NewDuration;
        // Values below 2, including zero and negatives, become 2, so the sign always lasts at
        // least about two seconds.
        if (Duration < 2)
          Duration = 2;
        ShowDate = NewMedia.ShowDate;
        TwentyFourHour = NewMedia.TwentyFourHour;
        Style = NewMedia.Style;
        BackgroundColor = NewMedia.BackColor;
        // Goes through the CurrentImage setter, which disposes the previous background bitmap.
        // GetImage may return null, and OnPaint then fills with BackgroundColor.
        CurrentImage = NewMedia.GetImage();
        // Resetting the count makes the new duration run from the start instead of continuing the
        // old sign's count.
        Count = 0;

        //
        //  Start timer that will redraw the clock four times a second
        //
        MyTimer = new System.Threading.Timer(new TimerCallback(OnTick), null, 250, 250);
      }
    }

        /// <summary>
        /// Fill colour used by OnPaint only when there is no background image.
        /// </summary>
        private Color BackgroundColor = Color.Black;


    /// <summary>
    /// Timer callback that runs on a thread-pool thread every 250 ms. It decides under the lock
    /// whether this is the last tick, then acts outside the lock.
    /// </summary>
    private void OnTick(object State)
        {
        // Set only by the tick that stops the timer. That tick raises Ended instead of repainting.
        bool Last = false;
        lock(this)
            {
            // Counting up to Duration * 4 ticks ends the sign after Duration seconds. For example,
            // with Duration 2 the eighth tick, about 2 s after Load, is the last.
            Count++;
            // The timer is stopped before Ended is raised so that later ticks stop counting and
            // redrawing. Only the tick that stops it ends the sign, and Ended is raised outside
            // the lock on the timer thread, so handlers must marshal to the UI thread themselves.
            if(Count >= Duration * 4 && MyTimer != null)
                {
                // Nulling MyTimer inside the lock also blocks a second tick already in flight from
                // passing the MyTimer != null test and raising Ended twice.
                MyTimer.Dispose();
                MyTimer = null;
                Last = true;
                }
            }
        // The last tick does not repaint. Handlers of Ended take over from here.
        if(Last)
            {
            //
            //  Let the Sign Player know the image has completed its job, and allow it to proceed
            //
            if(Ended != null)
                Ended.Invoke(this, null);
            }
        else
            {
            // Invalidate is marshalled to the UI thread through Invoke when the tick arrives off
            // that thread. Invoke waits until the UI thread has run it.
            if(InvokeRequired)
                Invoke(new VEmpty(Invalidate));
            else
                Invalidate();
            }
        }

    /// <summary>
    /// Draws the background stretched to cover the whole client area, then overlays the clock in a
    /// centred square.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
        {
        // The image is scaled uniformly so it covers the client area, and the overflowing side is
        // cropped by centring.
        if(CurrentImage != null)
            {
            // Picks the axis to match. For example, a 1920x1080 image (aspect 1.78) on a 1000x1000
            // client (aspect 1.0) scales by height: 1000/1080 = 0.926, giving 1778x1000 drawn at x
            // = -389.
            float FirstAspect = (float)CurrentImage.Width / CurrentImage.Height;
            float SecondAspect = (float)ClientSize.Width / ClientSize.Height;
            float Scale = 1;
            if(FirstAspect > SecondAspect)
                Scale = (float)ClientSize.Height / CurrentImage.Height;
            else
                Scale = (float)ClientSize.Width / CurrentImage.Width;
            float NewWidth = CurrentImage.Width * Scale;
            float NewHeight = CurrentImage.Height * Scale;
            // A negative offset puts the overflowing part outside the client area, so it is
            // clipped equally on both sides.
            e.Graphics.DrawImage(CurrentImage, (ClientSize.Width - NewWidth) / 2, (ClientSize.Height - NewHeight) / 2, NewWidth, NewHeight);
            }
        else
            {
            e.Graphics.Clear(BackgroundColor);
            }

        // The clock area is a square 70% of the control height, centred. For example, on a
        // 1920x1080 control it is 756x756 at (582, 162).
        int SpaceSize = (int)(Height * 0.7);
        DrawTimeDate(e.Graphics, new Rectangle((Width - SpaceSize) / 2, (Height - SpaceSize) / 2, SpaceSize, SpaceSize), Style, ShowDate, TwentyFourHour);
        // The base class painting only runs when SelfTransition is set.
        if(SelfTransition)
            base.OnPaint(e);
        }


    /// <summary>
    /// Draws the clock for the current local time into Bounds on any Graphics, and is static so
    /// other code can reuse it. Style must match a known layout, ignoring case. Any other value
    /// draws nothing. DateTime.Now is read once, so every part of one frame shows the same instant.
    /// </summary>
    public static void DrawTimeDate(Graphics Canvas, Rectangle Bounds, string Style, bool ShowDate, bool TwentyFourHour)
        {
        // The box layouts are limited to 1.2 times as wide as high, centred horizontally. For
        // example, a 1000x500 area becomes 600x500 starting 200 px further right.
        if((Style.ToLower() == "digital" || Style.ToLower() == "flip" || Style.ToLower() == "simple") && Bounds.Width > Bounds.Height * 1.20f)
            Bounds = new Rectangle(Bounds.Left + (Bounds.Width - (int)(Bounds.Height * 1.20f)) / 2, Bounds.Top, (int)(Bounds.Height * 1.20f), Bounds.Height);
        // A tall area is cut to a square, centred vertically, so every layout works in an area no
        // taller than it is wide.
        if(Bounds.Height > Bounds.Width)
            Bounds = new Rectangle(Bounds.Left, Bounds.Top + (Bounds.Height - Bounds.Width) / 2, Bounds.Width, Bounds.Width);

        //
        //  Smoothing and Antialiasing
        //
            if(Client.AppSettings.Smoothing)
            {
                // Antialiasing is only switched on when the application setting asks for it.
                // Otherwise the Graphics keeps its current modes.
                Canvas.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                Canvas.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }

        // All layouts are positioned around the centre of the adjusted Bounds.
        int CenterX = Bounds.Left + Bounds.Width / 2;
        int CenterY = Bounds.Top + Bounds.Height / 2;
        // The sizes below scale with the height: the shadow offset is 5%, the gap between shadow
        // layers is 1% and the inner padding is 2%.
        int Shadow = (int)(Bounds.Height * 0.05f);
        Rectangle NewSpace;
        DateTime Current = DateTime.Now;
        bool AM = true;
        // Hour copy used by the 12-hour layouts, which convert it in place.
        int NHour = Current.Hour;
        int Space = (int)(Bounds.Height * 0.01f);
        int SubSpace = (int)(Bounds.Height * 0.02f);
        System.Drawing.Drawing2D.GraphicsPath MyPath;
        SizeF TextSize;
        float VP;
        // Month names come from the current culture. The layouts show their first three
        // characters.
        string[] MonthNames = System.Globalization.DateTimeFormatInfo.CurrentInfo.MonthNames;

        //
        //  Different based on the style of clock
        //
        switch(Style.ToLower())
            {
            // Round dial filling Bounds, with a white face, red rim, numerals, an optional day and
            // month, and hour, minute and second hands.
            case "analog":
                // The radius is half the height, and Bounds is at least as wide as it is high
                // here, so the circle fits. For example, a height of 400 gives a radius of 200 and
                // a 400x400 circle.
                int ARad = (int)((Bounds.Height) * 0.5f);
                Rectangle Circle = new Rectangle(CenterX - ARad, CenterY - ARad, ARad + ARad, ARad + ARad);
                Brush BackRed = new System.Drawing.Drawing2D.LinearGradientBrush(Circle, Color.FromArgb(200, 000, 000), Color.FromArgb(100, 000, 000), 90f);
                Brush BackWhite = new System.Drawing.Drawing2D.LinearGradientBrush(Circle, Color.White, Color.FromArgb(200, 200, 200), 90f);
                // Here SubSpace becomes the rim thickness, 10% of the diameter, for example 40 px
                // on a 400 px dial.
                SubSpace = (int)(Circle.Width * 0.10);
                // Base length for the numerals and hands, 65% of the diameter, for example 260 px
                // on a 400 px dial.
                int ANum = (int)(Circle.Width * 0.65);
                float Width = Circle.Width * 0.03f;

                // Two drop-shadow discs, offset by Shadow, with the second one grown by Space on
                // every side.
                Canvas.FillEllipse(Art.ShadowBrush, Circle.Left + Shadow, Circle.Top + Shadow, Circle.Width, Circle.Height);
                Canvas.FillEllipse(Art.ShadowBrush, Circle.Left + Shadow - Space, Circle.Top + Shadow - Space, Circle.Width + Space + Space, Circle.Height + Space + Space);

                MyPath = new System.Drawing.Drawing2D.GraphicsPath();
                // The white face is inset 5 px so its edge stays hidden under the red rim.
                MyPath.AddEllipse(Circle.Left + 5, Circle.Top + 5, Circle.Width - 10, Circle.Height - 10);
                Canvas.FillPath(BackWhite, MyPath);

                MyPath.Dispose();
                MyPath = new System.Drawing.Drawing2D.GraphicsPath();
                // Two ellipses in one path fill only the ring between them under the default
                // alternate fill mode. This gives a shadow just inside the rim, offset by two
                // Space.
                MyPath.AddEllipse(Circle.Left + Space + Space, Circle.Top + Space + Space, Circle.Width, Circle.Height);
                MyPath.AddEllipse(Circle.Left + Space + Space + SubSpace, Circle.Top + Space + Space + SubSpace, Circle.Width - Space - Space - SubSpace - SubSpace, Circle.Height - Space - Space - SubSpace - SubSpace);
                Canvas.FillPath(Art.ShadowBrush, MyPath);

                MyPath.Dispose();
                MyPath = new System.Drawing.Drawing2D.GraphicsPath();
                // The same two-ellipse ring, without offset, is filled with the red gradient as
                // the rim.
                MyPath.AddEllipse(Circle.Left, Circle.Top, Circle.Width, Circle.Height);
                MyPath.AddEllipse(Circle.Left + SubSpace, Circle.Top + SubSpace, Circle.Width - SubSpace - SubSpace, Circle.Height - SubSpace - SubSpace);
                Canvas.FillPath(BackRed, MyPath);

                // Radius of the numeral ring, 52% of ANum. For example, 260 gives 135.2 px, and
                // the font is 15% of that, about 20 px.
                VP = ANum * 0.52f;

                float DivideY = 0;
                float DivideX = 0;
                string Numeral = null;
                Font NumeralFont = new Font("Arial", VP * 0.15f, FontStyle.Bold);
                for(int CI = 0; CI < 12; CI++)
                    {
                    // Angles start at 3 o'clock and turn clockwise, because screen y grows
                    // downward.
                    DivideX = CenterX + (float)(VP * System.Math.Cos(2f * System.Math.PI * (CI / 12f)));
                    DivideY = CenterY + (float)(VP * System.Math.Sin(2f * System.Math.PI * (CI / 12f)));
                    // Converts the loop position to the dial number. CI 0 sits at 3 o'clock and
                    // gets (0+2)%12+1 = 3, and CI 9 sits at the top and gets 11%12+1 = 12.
                    Numeral = ((CI + 2) % 12 + 1).ToString();
                    TextSize = Canvas.MeasureString(Numeral, NumeralFont, Bounds.Width, Art.SFormat);
                    // Each numeral is centred on its ring point using its measured size, plus a 1
                    // px downward nudge.
                    Canvas.DrawString(Numeral, NumeralFont, Brushes.Black, DivideX - TextSize.Width / 2, DivideY - TextSize.Height / 2 + 1, Art.SFormat);
                    }

                if(ShowDate)
                    {
                    // The analog date uses a quarter of the rim thickness as the gap between its
                    // two cards.
                    SubSpace = SubSpace / 4;
                    // A box below the centre, 80% of the radius wide and 30% high. The day card in
                    // dark red fills the left half, and the three-letter month in black fills the
                    // right half.
                    NewSpace = new Rectangle(CenterX - (int)(ARad * 0.40f), CenterY + (int)(ARad * 0.15f), (int)(ARad * 0.8f), (int)(ARad * 0.3f));
                    DrawNumber(Canvas, Current.Day.ToString(), new Rectangle(NewSpace.Left, NewSpace.Top, NewSpace.Width / 2 - SubSpace - SubSpace, NewSpace.Height), Color.FromArgb(150, 0, 0));
                    DrawNumber(Canvas, MonthNames[Current.Month - 1].Substring(0, 3), new Rectangle(NewSpace.Left + NewSpace.Width / 2 - SubSpace, NewSpace.Top, NewSpace.Width / 2 + SubSpace, NewSpace.Height), Color.Black);
                    }

                // The shadow and front pens for each hand are built in pairs with identical widths
                // and caps, so each shadow has the same shape as its hand.
                Pen MyPen = new Pen(Art.ShadowColor, Width * 0.8f);
                Pen FPen = new Pen(Color.Black, Width * 0.8f);
                MyPen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                FPen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                MyPen.StartCap = System.Drawing.Drawing2D.LineCap.RoundAnchor;
                FPen.StartCap = System.Drawing.Drawing2D.LineCap.RoundAnchor;
                // Subtracting 3 hours makes hour 3 point along the +x axis, where angle 0 lies.
                // Minutes move the hand between hours. For example, at 15:30 the value is 12.5/12
                // turns, which is 15 degrees below 3 o'clock. 24-hour values wrap because the
                // cosine repeats.
                float HourX = CenterX + (float)(ANum * 0.30 * System.Math.Cos(2 * System.Math.PI * ((Current.Hour - 3 + Current.Minute / 60f) / 12f)));
                float HourY = CenterY + (float)(ANum * 0.30 * System.Math.Sin(2 * System.Math.PI * ((Current.Hour - 3 + Current.Minute / 60f) / 12f)));
                Pen MyPen2 = new Pen(Art.ShadowColor, Width * 0.8f);
                Pen FPen2 = new Pen(Color.Black, Width * 0.8f);
                MyPen2.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                FPen2.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                MyPen2.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                FPen2.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                // The minute hand is offset by 15 minutes to start from 12 o'clock and creeps with
                // the seconds. It is 48% of ANum long, against 30% for the hour hand.
                float MinuteX = CenterX + (float)(ANum * 0.48 * System.Math.Cos(2 * System.Math.PI * ((Current.Minute - 15 + Current.Second / 60f) / 60f)));
                float MinuteY = CenterY + (float)(ANum * 0.48 * System.Math.Sin(2 * System.Math.PI * ((Current.Minute - 15 + Current.Second / 60f) / 60f)));
                Pen MyPen3 = new Pen(Art.ShadowColor, Width * 0.4f);
                Pen FPen3 = new Pen(Color.Red, Width * 0.4f);
                MyPen3.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                FPen3.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                MyPen3.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                FPen3.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                // The second hand includes milliseconds, so at each 250 ms redraw it sits between
                // tick marks instead of jumping. It is the longest hand, at 50% of ANum.
                float SecondX = CenterX + (float)(ANum * 0.5 * System.Math.Cos(2 * System.Math.PI * ((Current.Second - 15 + Current.Millisecond / 1000f) / 60f)));
                float SecondY = CenterY + (float)(ANum * 0.5 * System.Math.Sin(2 * System.Math.PI * ((Current.Second - 15 + Current.Millisecond / 1000f) / 60f)));

                // All three shadows are drawn first, offset down and right by HandShadow, so that
                // no shadow lands on top of a hand drawn later.
                int HandShadow = (int)(Width * 0.2f);
                Canvas.DrawLine(MyPen3, CenterX + HandShadow, CenterY + HandShadow, SecondX + HandShadow, SecondY + HandShadow);
                Canvas.DrawLine(MyPen, CenterX + HandShadow, CenterY + HandShadow, HourX + HandShadow, HourY + HandShadow);
                Canvas.DrawLine(MyPen2, CenterX + HandShadow, CenterY + HandShadow, MinuteX + HandShadow, MinuteY + HandShadow);
                Canvas.DrawLine(FPen3, CenterX, CenterY, SecondX, SecondY);
                Canvas.DrawLine(FPen, CenterX, CenterY, HourX, HourY);
                Canvas.DrawLine(FPen2, CenterX, CenterY, MinuteX, MinuteY);
                // Every path, brush, font and pen made for this frame is disposed here. None of
                // the Art brushes are disposed, because they are not created in this method.
                MyPath.Dispose();
                BackRed.Dispose();
                BackWhite.Dispose();
                NumeralFont.Dispose();
                MyPen.Dispose();
                FPen.Dispose();
                MyPen2.Dispose();
                FPen2.Dispose();
                MyPen3.Dispose();
                FPen3.Dispose();
                break;

            // Time, and optionally date, as white text on dark rounded boxes.
            case "simple":
                // With the date shown, the time box spans from centre - 35% to centre + 5% of the
                // height, and the date box from centre + 10% to centre + 40%. Without the date,
                // the time box is centred at ±20%.
                if(ShowDate)
                    NewSpace = new Rectangle(CenterX - (int)(Bounds.Width * 0.5f), CenterY - (int)(Bounds.Height * 0.35f), Bounds.Width, (int)(Bounds.Height * 0.4f));
                else
                    NewSpace = new Rectangle(CenterX - (int)(Bounds.Width * 0.5f), CenterY - (int)(Bounds.Height * 0.20f), Bounds.Width, (int)(Bounds.Height * 0.4f));
                // The gradient rectangle is 1 px larger than the box on every side, so the fill
                // reaches the edges.
                using(Brush TimeBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(NewSpace.Left - 1, NewSpace.Top - 1, NewSpace.Width + 2, NewSpace.Height + 2), Color.Black, Color.FromArgb(60, 60, 60), 270f))
                    Art.FillRoundRectangle(Canvas, TimeBrush, NewSpace, 0.1f);
                // The 24-hour text pads minutes only. For example, 9:05 at 09:05 and 17:30 at
                // 17:30.
                if(TwentyFourHour)
                    Art.DrawTextInMiddle(Canvas, Current.Hour + ":" + string.Format("{0:00}", Current.Minute), NewSpace.Height * 0.8f, Brushes.White, NewSpace);
                else
                    {
                    // Converts to 12-hour time: 0 becomes 12 am, 12 stays 12 pm, and 13 to 23 drop
                    // 12 and are pm. For example, 13 becomes 1 pm.
                    switch(NHour)
                        {
                        case 0:
                            NHour = 12;
                            break;
                        case 12:
                            AM = false;
                            break;
                        default:
                            if(NHour > 12)
                                {
                                NHour -= 12;
                                AM = false;
                                }
                        break;
                        }

                    // The 12-hour text is sized at 60% of the box height instead of 80%, to make
                    // room for the am or pm suffix.
                    if(AM)
                        Art.DrawTextInMiddle(Canvas, NHour + ":" + string.Format("{0:00}", Current.Minute) + " am", NewSpace.Height * 0.6f, Brushes.White, NewSpace);
                    else
                        Art.DrawTextInMiddle(Canvas, NHour + ":" + string.Format("{0:00}", Current.Minute) + " pm", NewSpace.Height * 0.6f, Brushes.White, NewSpace);
                    }

                if(ShowDate)
                    {
                    NewSpace = new Rectangle(CenterX - (int)(Bounds.Width * 0.5f), CenterY  + (int)(Bounds.Height * 0.1f), Bounds.Width, (int)(Bounds.Height * 0.3f));
                    using(Brush DateBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(NewSpace.Left - 1, NewSpace.Top - 1, NewSpace.Width + 2, NewSpace.Height + 2), Color.Black, Color.FromArgb(60, 60, 60), 270f))
                        Art.FillRoundRectangle(Canvas, DateBrush, NewSpace, 0.1f);
                    // Shows the date as day, three-letter month and four-digit year, for example 7
                    // Mar 2024, inside the box inset by 1 px.
                    Art.DrawTextInMiddle(Canvas, Current.Day + " " + MonthNames[Current.Month - 1].Substring(0, 3) + " " + string.Format("{0:0000}", Current.Year), NewSpace.Height * 0.8f, Brushes.White, new Rectangle(NewSpace.Left + 1, NewSpace.Top + 1, NewSpace.Width - 2, NewSpace.Height - 2));
                    }

                break;


            // Flip and digital share this layout: a white panel holding three flip cards for
            // hours, minutes and seconds, and optionally a second panel with day, month and year.
            case "flip":
            case "digital":
                if(ShowDate)
                    NewSpace = new Rectangle(CenterX - (int)(Bounds.Width * 0.5f), CenterY - (int)(Bounds.Height * 0.35f), Bounds.Width, (int)(Bounds.Height * 0.4f));
                else
                    NewSpace = new Rectangle(CenterX - (int)(Bounds.Width * 0.5f), CenterY - (int)(Bounds.Height * 0.20f), Bounds.Width, (int)(Bounds.Height * 0.4f));
                // The shadow shape runs along the panel top, then down its right side and along
                // its bottom, both shifted by Shadow. Only the part that sticks out right and
                // below stays visible after the white panel is drawn over it.
                MyPath = new System.Drawing.Drawing2D.GraphicsPath();
                MyPath.AddLine(NewSpace.Left, NewSpace.Top, NewSpace.Right, NewSpace.Top);
                MyPath.AddLine(NewSpace.Right + Shadow, NewSpace.Top + Shadow, NewSpace.Right + Shadow, NewSpace.Bottom + Shadow);
                MyPath.AddLine(NewSpace.Left + Shadow, NewSpace.Bottom + Shadow, NewSpace.Left, NewSpace.Bottom);
                MyPath.CloseFigure();
                Canvas.FillPath(Art.ShadowBrush, MyPath);

                MyPath.Dispose();
                MyPath = new System.Drawing.Drawing2D.GraphicsPath();
                // Second shadow layer, the same shape grown by Space on every side.
                MyPath.AddLine(NewSpace.Left - Space, NewSpace.Top - Space, NewSpace.Right + Space, NewSpace.Top - Space);
                MyPath.AddLine(NewSpace.Right + Shadow + Space, NewSpace.Top + Shadow - Space, NewSpace.Right + Shadow + Space, NewSpace.Bottom + Shadow + Space);
                MyPath.AddLine(NewSpace.Left + Shadow - Space, NewSpace.Bottom + Shadow + Space, NewSpace.Left - Space, NewSpace.Bottom + Space);
                MyPath.CloseFigure();
                Canvas.FillPath(Art.ShadowBrush, MyPath);
                Canvas.FillRectangle(Brushes.White, NewSpace);

                // Splits the panel into three equal columns after one leading SubSpace. Each card
                // starts SubSpace into its column and is VP - SubSpace wide. For example, a width
                // of 600 with SubSpace 10 gives VP = 196.7 and cards at x = 10, 206 and 403.
                VP = (NewSpace.Width - SubSpace) / 3f;
                if(TwentyFourHour == false)
                    {
                    // Same 12-hour conversion as the simple layout, applied before the hour card
                    // is drawn.
                    switch(NHour)
                        {
                        case 0:
                            NHour = 12;
                            break;
                        case 12:
                            AM = false;
                            break;
                        default:
                            if(NHour > 12)
                                {
                                NHour -= 12;
                                AM = false;
                                }
                            break;
                        }
                    }
                // The hour is not zero-padded, so 9 o'clock shows a single digit on the card.
                DrawNumber(Canvas, NHour.ToString(), new Rectangle(NewSpace.Left + SubSpace, NewSpace.Top + SubSpace, (int)(VP - SubSpace), NewSpace.Height - SubSpace - SubSpace), Color.Black);

                if(TwentyFourHour == false)
                    {
                    // The am/pm badge sits over the lower-right corner of the hour card and is
                    // drawn after the card so it stays on top. It measures 3.5 by 2.5 SubSpace.
                    Rectangle MyRectangle = new Rectangle(NewSpace.Left + (int)(VP - SubSpace * 5.5f), (int)(NewSpace.Bottom - SubSpace * 5.5f), (int)(SubSpace * 3.5f), (int)(SubSpace * 2.5f));
                    if(AM)
                        {
                        Art.FillRoundRectangle(Canvas, Brushes.White, MyRectangle, 0.1f);
                        Art.DrawTextInMiddle(Canvas, "am", MyRectangle.Height * 0.75f, Brushes.Black, MyRectangle);
                        }
                    else
                        {
                        // Pm is shown in white on dark red, and am in black on white.
                        using(Brush PmBrush = new SolidBrush(Color.FromArgb(150, 0, 0)))
                            Art.FillRoundRectangle(Canvas, PmBrush, MyRectangle, 0.1f);
                        Art.DrawTextInMiddle(Canvas, "pm", MyRectangle.Height * 0.75f, Brushes.White, MyRectangle);
                        }
                    }

                DrawNumber(Canvas, string.Format("{0:00}", Current.Minute), new Rectangle(NewSpace.Left + (int)VP + SubSpace, NewSpace.Top + SubSpace, (int)(VP - SubSpace), NewSpace.Height - SubSpace - SubSpace), Color.Black);
                // The seconds card uses the dark red background, while hours and minutes use
                // black.
                DrawNumber(Canvas, string.Format("{0:00}", Current.Second), new Rectangle(NewSpace.Left + (int)(VP + VP) + SubSpace, NewSpace.Top + SubSpace, (int)(VP - SubSpace), NewSpace.Height - SubSpace - SubSpace), Color.FromArgb(150, 0, 0));

                if(ShowDate)
                    {
                    // The date panel sits in the same place as in the simple layout, with the same
                    // two shadow layers and white fill as the time panel.
                    NewSpace = new Rectangle(CenterX - (int)(Bounds.Width * 0.5f), CenterY + (int)(Bounds.Height * 0.1f), Bounds.Width, (int)(Bounds.Height * 0.3f));
                    // Disposes the time panel's path before it is reused for the date panel.
                    MyPath.Dispose();
                    MyPath = new System.Drawing.Drawing2D.GraphicsPath();
                    MyPath.AddLine(NewSpace.Left, NewSpace.Top, NewSpace.Right, NewSpace.Top);
                    MyPath.AddLine(NewSpace.Right + Shadow, NewSpace.Top + Shadow, NewSpace.Right + Shadow, NewSpace.Bottom + Shadow);
                    MyPath.AddLine(NewSpace.Left + Shadow, NewSpace.Bottom + Shadow, NewSpace.Left, NewSpace.Bottom);
                    MyPath.CloseFigure();
                    Canvas.FillPath(Art.ShadowBrush, MyPath);

                    MyPath.Dispose();
                    MyPath = new System.Drawing.Drawing2D.GraphicsPath();
                    MyPath.AddLine(NewSpace.Left - Space, NewSpace.Top - Space, NewSpace.Right + Space, NewSpace.Top - Space);
                    MyPath.AddLine(NewSpace.Right + Shadow + Space, NewSpace.Top + Shadow - Space, NewSpace.Right + Shadow + Space, NewSpace.Bottom + Shadow + Space);
                    MyPath.AddLine(NewSpace.Left + Shadow - Space, NewSpace.Bottom + Shadow + Space, NewSpace.Left - Space, NewSpace.Bottom + Space);
                    MyPath.CloseFigure();
                    Canvas.FillPath(Art.ShadowBrush, MyPath);
                    Canvas.FillRectangle(Brushes.White, NewSpace);

                    VP = (NewSpace.Width - SubSpace) / 3f;
                    // The date columns are uneven. The day card is VP - 4 SubSpace wide, the month
                    // card shifts left by 2 SubSpace, and the year card starts at 2 VP - SubSpace
                    // with width VP + SubSpace, so it has room for four digits. It ends at the
                    // panel width minus SubSpace.
                    DrawNumber(Canvas, Current.Day.ToString(), new Rectangle(NewSpace.Left + SubSpace, NewSpace.Top + SubSpace, (int)(VP - SubSpace - SubSpace - SubSpace - SubSpace), NewSpace.Height - SubSpace - SubSpace), Color.FromArgb(150, 0, 0));
                    DrawNumber(Canvas, MonthNames[Current.Month - 1].Substring(0, 3), new Rectangle(NewSpace.Left + (int)VP - SubSpace - SubSpace, NewSpace.Top + SubSpace, (int)VP, NewSpace.Height - SubSpace - SubSpace), Color.Black);
                    DrawNumber(Canvas, string.Format("{0:0000}", Current.Year), new Rectangle(NewSpace.Left + (int)(VP + VP) - SubSpace, NewSpace.Top + SubSpace, (int)(VP + SubSpace), NewSpace.Height - SubSpace - SubSpace), Color.Black);
                    }
                // Disposes whichever panel path was built last, either the time panel or the date
                // panel.
                MyPath.Dispose();
                break;
            }
        }

    /// <summary>
    /// Grey card base shared by every DrawNumber call for the life of the process.
    /// </summary>
    private static Brush DarkBack = new SolidBrush(Color.FromArgb(150, 150, 150));

        /// <summary>
        /// Draws one flip card showing NewNumber in white on the Back colour inside Bounds. All
        /// parts scale with Bounds.Height. For example, a height of 100 gives Space 7, SubSpace 10,
        /// an L band of 20, a font size of (100 - 28) * 0.75 = 54 and a hinge Width of 1.
        /// </summary>
        private static void DrawNumber(Graphics Canvas, string NewNumber, Rectangle Bounds, Color Back)
            {
            // Ceiling keeps the inset and the corner arc at least 1 px on small cards.
            int Space = (int)Math.Ceiling(Bounds.Height * 0.07f);
            int SubSpace = (int)Math.Ceiling(Bounds.Height * 0.1f);
            float Width;

            Canvas.FillRectangle(DarkBack, Bounds);
            // Width first holds the 20%-of-height band of the L-shaped shadow. It is reused later
            // for the 1% hinge size.
            Width = (int)(Bounds.Height * 0.2f);
            System.Drawing.Drawing2D.GraphicsPath MyPath = new System.Drawing.Drawing2D.GraphicsPath();
            // The first figure is an L along the top and left edges. The second is a rectangle
            // offset by Space + Width that reaches the right and bottom edges. The two do not
            // overlap, so both are filled as shadow.
            MyPath.AddLine(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Top);
            MyPath.AddLine(Bounds.Right, Bounds.Top + Width, Bounds.Left + Width, Bounds.Top + Width);
            MyPath.AddLine(Bounds.Left + Width, Bounds.Bottom, Bounds.Left, Bounds.Bottom);
            MyPath.CloseFigure();
            MyPath.AddRectangle(new Rectangle(Bounds.Left + Space + (int)Width, Bounds.Top + Space + (int)Width, Bounds.Width - Space - (int)Width, Bounds.Height - Space - (int)Width));
            Canvas.FillPath(Art.ShadowBrush, MyPath);
            // Rounded card face inset by Space, with corner rounding set to 0.2.
            using(Brush BackBrush = new SolidBrush(Back))
                Art.FillRoundRectangle(Canvas, BackBrush, new Rectangle(Bounds.Left + Space, Bounds.Top + Space, Bounds.Width - Space - Space, Bounds.Height - Space - Space), 0.2f);
            // The text area is inset by 1.5 Space, and the font size leaves room for 4 Space of
            // padding.
            Art.DrawTextInMiddle(Canvas, NewNumber, (Bounds.Height - Space * 4) * 0.75f, Brushes.White, new Rectangle(Bounds.Left + (int)(Space * 1.5), Bounds.Top + (int)(Space * 1.5), Bounds.Width - Space * 3, Bounds.Height - Space * 3));

            MyPath.Dispose();
            MyPath = new System.Drawing.Drawing2D.GraphicsPath();
            // The upper-half shine follows the card's top corners with arcs of diameter SubSpace,
            // then closes along the middle line. A faint gradient at alpha 30 runs up toward
            // white.
            MyPath.AddArc(Bounds.Left + Space, Bounds.Top + Space, SubSpace, SubSpace, 180, 90);
            MyPath.AddArc(Bounds.Right - Space - SubSpace, Bounds.Top + Space, SubSpace, SubSpace, 270, 90);
            MyPath.AddLine(Bounds.Right - Space, Bounds.Top + Bounds.Height / 2, Bounds.Left + Space, Bounds.Top + Bounds.Height / 2);
            MyPath.CloseFigure();
            System.Drawing.Drawing2D.LinearGradientBrush Shine = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(Bounds.Left + Space, Bounds.Top + Space, Bounds.Width - Space - Space, Bounds.Height / 2 - Space), Color.FromArgb(30, Color.Black), Color.FromArgb(30, Color.White), 270f);
            Canvas.FillPath(Shine, MyPath);
            MyPath.Dispose();
            MyPath = new System.Drawing.Drawing2D.GraphicsPath();
            // The lower-half shine mirrors the upper half, with arcs at the bottom corners and the
            // middle line as its top edge.
            MyPath.AddArc(Bounds.Right - Space - SubSpace, Bounds.Bottom - Space - SubSpace, SubSpace, SubSpace, 0, 90);
            MyPath.AddArc(Bounds.Left + Space, Bounds.Bottom - Space - SubSpace, SubSpace, SubSpace, 90, 90);
            MyPath.AddLine(Bounds.Left + Space, Bounds.Top + Bounds.Height / 2, Bounds.Right - Space, Bounds.Top + Bounds.Height / 2);
            MyPath.CloseFigure();
            System.Drawing.Drawing2D.LinearGradientBrush Shine2 = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(Bounds.Left + Space, Bounds.Top + Bounds.Height / 2, Bounds.Width - Space - Space, Bounds.Height / 2 - Space), Color.FromArgb(30, Color.Black), Color.FromArgb(30, Color.White), 270f);
            Canvas.FillPath(Shine2, MyPath);

            Width = (int)Math.Ceiling(Bounds.Height * 0.01f);
            // The hinge is a 2-Width shadow band and a black line across the middle of the card.
            Canvas.FillRectangle(Art.ShadowBrush, Bounds.Left + Space, Bounds.Top + Bounds.Height / 2 - (int)Width, Bounds.Width - Space - Space, (int)Width + (int)Width);
            Canvas.DrawLine(Pens.Black, Bounds.Left + Space, Bounds.Top + Bounds.Height / 2, Bounds.Right - Space, Bounds.Top + Bounds.Height / 2);
            // Four black dots, each 3 Width across, sit above and below the hinge near the left
            // and right edges.
            Canvas.FillEllipse(Brushes.Black, Bounds.Left + Space + Space, Bounds.Top + Bounds.Height / 2 - Space - (int)Width, (int)Width * 3, (int)Width * 3);
            Canvas.FillEllipse(Brushes.Black, Bounds.Left + Space + Space, Bounds.Top + Bounds.Height / 2 + Space - (int)Width * 2, (int)Width * 3, (int)Width * 3);
            Canvas.FillEllipse(Brushes.Black, Bounds.Right - Space - Space - (int)Width * 3, Bounds.Top + Bounds.Height / 2 - Space - (int)Width, (int)Width * 3, (int)Width * 3);
            Canvas.FillEllipse(Brushes.Black, Bounds.Right - Space - Space - (int)Width * 3, Bounds.Top + Bounds.Height / 2 + Space - (int)Width * 2, (int)Width * 3, (int)Width * 3);

            MyPath.Dispose();
            MyPath = new System.Drawing.Drawing2D.GraphicsPath();
            // Two half-circle arcs joined into a closed shape make a small grey pin on the left.
            // The same shape is repeated on the right below.
            MyPath.AddArc(Bounds.Left + Space + Space + (int)Width, Bounds.Top + Bounds.Height / 2 - Space, (int)Width, (int)Width, 180, 180);
            MyPath.AddArc(Bounds.Left + Space + Space + (int)Width, Bounds.Top + Bounds.Height / 2 + Space - (int)Width, (int)Width, (int)Width, 0, 180);
            MyPath.CloseFigure();
            Canvas.FillPath(Brushes.Gray, MyPath);

            MyPath.Dispose();
            MyPath = new System.Drawing.Drawing2D.GraphicsPath();
            MyPath.AddArc(Bounds.Right - Space - Space - (int)Width * 2, Bounds.Top + Bounds.Height / 2 - Space, (int)Width, (int)Width, 180, 180);
            MyPath.AddArc(Bounds.Right - Space - Space - (int)Width * 2, Bounds.Top + Bounds.Height / 2 + Space - (int)Width, (int)Width, (int)Width, 0, 180);
            MyPath.CloseFigure();
            Canvas.FillPath(Brushes.Gray, MyPath);
            MyPath.Dispose();
            // The two shine brushes are created per call and disposed here, along with the last
            // path.
            Shine.Dispose();
            Shine2.Dispose();
            }
    }
}
