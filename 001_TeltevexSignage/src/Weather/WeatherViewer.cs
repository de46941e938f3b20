/*
 * Shows a weather feed either as a set of day cards or as a one-day-at-a-time sliding ticker.
 * LoadFeed works out the feed type from the URL host and keeps a cached XML copy that it refreshes
 * when older than two hours. It parses each "item" element into a WeatherDay, drops repeated
 * titles, picks a heading, and starts a timer that raises Ended after Duration seconds. A second
 * 100 ms timer runs only in ticker mode and updates TickerDay and TickerTrans, which OnPaint
 * reads. The Render helpers then lay out each card: background, overview text, symbol with wind
 * arrow, temperatures, extra details and sunrise/sunset clocks.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Teltevex.Client;
using Teltevex.Client.User;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.ThreadSafe;
using Teltevex.Client.TouchGUI;

using Teltevex.Signage.Signs;

namespace Teltevex.Signage.Weather
{
  class WeatherViewer : SignViewer
  {
    /// <summary>
    /// WeatherDay objects in feed order, at most one per distinct Title. Cleared by each LoadFeed
    /// call and read by OnPaint and by the ticker callback.
    /// </summary>
    ArrayList Days = new ArrayList();

    /// <summary>
    /// Images loaded once in the constructor. GetSymbol and GetThermometer return these same field
    /// references, so every card shares them.
    /// </summary>
    Bitmap Alert;
    Bitmap HeavyRain;
    Bitmap SunnyIntervals;
    Bitmap SunnyRain;
    Bitmap Sunny;
    Bitmap Cloudy;
    Bitmap Foggy;
    Bitmap ThunderSun;
    Bitmap HeavyShowers;
    Bitmap Rain;
    Bitmap Moon;
    Bitmap Snow;
    Bitmap Sleet;
    Bitmap MoonIntervals;
    Bitmap MoonRain;
    Bitmap TCold;
    Bitmap TWarm;
    Bitmap THot;
    Bitmap TColdWarm;
    Bitmap TWarmHot;

    /// <summary>
    /// Base colours for the cold, warm and hot temperature bands. RenderBackground chooses between
    /// these and the derived mixes below.
    /// </summary>
    Color ColdBack = Color.FromArgb(0, 204, 204);
    Color WarmBack = Color.FromArgb(255, 102, 46);
    Color HotBack = Color.FromArgb(255, 0, 0);
    /// <summary>
    /// Derived colours are set in the constructor by mixing neighbouring base colours, which gives
    /// RenderBackground nine bands in total.
    /// </summary>
    Color ColdWarmBack;
    Color WarmHotBack;
    Color ColdColdWarmBack;
    Color ColdWarmWarmBack;
    Color WarmWarmHotBack;
    Color WarmHotHotBack;
    Brush TitleBrush = new SolidBrush(Color.FromArgb(255, 197, 0));
    Brush SubTitleBrush = new SolidBrush(Color.FromArgb(0, 204, 204));
    
    /// <summary>
    /// Heading set by LoadFeed. It stays null until a feed file has been parsed.
    /// </summary>
    string Title = null;

    /// <summary>
    /// Created by LoadFeed to fire Duration seconds later. OnTick disposes it on its first call.
    /// </summary>
    System.Threading.Timer MyTimer;
    EventHandler _Ended = null;
    /// <summary>
    /// Length of the current feed in seconds. The ticker splits this time evenly across Days.
    /// </summary>
    int MyDuration = 0;

    WeatherTypes MyWeatherType = WeatherTypes.BBC;
    /// <summary>
    /// Fixed at construction. Ticker mode needs this flag and also a control wider than twice its
    /// height.
    /// </summary>
    bool MyTrans = false;

    /// <summary>
    /// MyStart is when the ticker began. TickerDay is the index of the day on show. TickerTrans is
    /// the slide fraction: below 0 while the first day slides in, above 0 while a day slides out,
    /// and 0 at rest.
    /// </summary>
    DateTime MyStart;
    System.Threading.Timer MyTickerTimer;
    int TickerDay = 0;
    float TickerTrans = 0.0f;

    /// <summary>
    /// Ended can be raised on a thread-pool thread by OnTick, or on the caller's thread by LoadFeed
    /// when parsing fails. Handlers that touch controls must marshal to the UI thread themselves.
    /// </summary>
    public event EventHandler Ended 
    {
      // Handlers are kept in _Ended so LoadFeed and OnTick can raise Ended directly.
      add { _Ended = (EventHandler)Delegate.Combine(_Ended, value); }
      remove { _Ended = (EventHandler)Delegate.Remove(_Ended, value); }
    }

    /// <summary>
    /// Trans makes the background transparent and allows ticker mode. Otherwise the control paints
    /// on black.
    /// </summary>
    public WeatherViewer(bool Trans)
      : base()
    {
      MyTrans = Trans;

      //Precalculate Some Colour Values
      ColdWarmBack = Art.MixColors(ColdBack, WarmBack);
      WarmHotBack = Art.MixColors(HotBack, WarmBack);

      // These second-level mixes read ColdWarmBack and WarmHotBack, so those two must be computed
      // first.
      ColdColdWarmBack = Art.MixColors(ColdBack, ColdWarmBack);
      ColdWarmWarmBack = Art.MixColors(WarmBack, ColdWarmBack);
      WarmWarmHotBack = Art.MixColors(WarmBack, WarmHotBack);
      WarmHotHotBack = Art.MixColors(HotBack, WarmHotBack);

      //Graphics
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      // SupportsTransparentBackColor has to be enabled before BackColor is set to Transparent,
      // because WinForms rejects a transparent BackColor otherwise.
      if (Trans)
      {
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
      }
      else
      {
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = Color.Black;
      }

      //Load Images
      Alert = new Bitmap(typeof(WeatherViewer), "Alert.png");
      // Each image is read from an embedded manifest resource located through WeatherViewer's
      // namespace. If a resource name is missing, the Bitmap constructor throws and the viewer
      // cannot be created.
      HeavyRain = new Bitmap(typeof(WeatherViewer), "Heavy Rain.png");
      SunnyIntervals = new Bitmap(typeof(WeatherViewer), "Sunny Intervals.png");
      SunnyRain = new Bitmap(typeof(WeatherViewer), "Sunny Rain.png");

      MoonIntervals = new Bitmap(typeof(WeatherViewer), "Moon Intervals.png");
      MoonRain = new Bitmap(typeof(WeatherViewer), "Moon Rain.png");

      Sunny = new Bitmap(typeof(WeatherViewer), "Sunny.png");
      Cloudy = new Bitmap(typeof(WeatherViewer), "Light Cloud.png");
      Foggy = new Bitmap(typeof(WeatherViewer), "Foggy.png");
      ThunderSun = new Bitmap(typeof(WeatherViewer), "Thunder Sun.png");
      HeavyShowers = new Bitmap(typeof(WeatherViewer), "Heavy Showers.png");
      Rain = new Bitmap(typeof(WeatherViewer), "Rain.png");
      Moon = new Bitmap(typeof(WeatherViewer), "Moon.png");
      Snow = new Bitmap(typeof(WeatherViewer), "Snow.png");
      Sleet = new Bitmap(typeof(WeatherViewer), "Sleet.png");

      TCold = new Bitmap(typeof(WeatherViewer), "TCold.png");
      TWarm = new Bitmap(typeof(WeatherViewer), "TWarm.png");
      THot = new Bitmap(typeof(WeatherViewer), "THot.png");
      TWarmHot = new Bitmap(typeof(WeatherViewer), "TWarmHot.png");
      TColdWarm = new Bitmap(typeof(WeatherViewer), "TColdWarm.png");
    }

    #region Loading
    /// <summary>
    /// Replaces whatever is showing with the feed at Feed for Duration seconds. NewName only
    /// decides the cache file name. Any earlier timers are stopped first so they stop scheduling
    /// callbacks that would end or redraw the new feed.
    /// </summary>
    public void LoadFeed(string NewName, string Feed, int Duration)
    {
      //Stop Timers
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

      MyDuration = Duration;
      // Days is emptied before parsing. If no cache file can be obtained, Days stays empty,
      // OnPaint draws nothing, and Ended is still raised after Duration.
      Days.Clear();
      
      try
      {
        // BBC is the default. A Feed string that is not a valid URI throws inside this try, and
        // the empty catch leaves the default in place.
        MyWeatherType = WeatherTypes.BBC;
        Uri u = new Uri(Feed);

        //Here we check which feed they're using
        string Server = u.Host.ToLower();
        int p = Server.IndexOf('.');
        if (p > -1)
        {
          Server = Server.Substring(p + 1);
        }

        switch (Server)
        {
          case "weatherbug.com":
          case "feeds.weatherbug.com":
            MyWeatherType = WeatherTypes.WeatherBug;
            break;
          case "api.wxbug.net":
            MyWeatherType = WeatherTypes.WXBug;
            break;
        }
      }
      catch { }

      //Buggy Systems
      string NameV = "";
      // The digits of NewName are appended to it to form the cache name. For example, "Weather 2"
      // gives NameV "2" and the file "WeatherFeed_Weather 22.xml" in the cache folder.
      int i = 0;
      for (i = 0; i < NewName.Length; i++)
      {
        if (Char.IsNumber(NewName[i]))
        {
          NameV += NewName[i];
        }
      }

      string FakedFeed = SignageClient.FeedCacheFolder() + @"WeatherFeed_" + NewName + NameV + ".xml";
      Console.WriteLine(FakedFeed);
      bool DoDownload = false;
      // A download happens only when the cache file is missing or was last written more than two
      // hours ago. Otherwise the cached copy is used with no network access.
      if (!File.Exists(FakedFeed))
      {
        DoDownload = true;
      }
      else
      { //Get File Age, Download if > 2 hours old
        FileInfo fi = new FileInfo(FakedFeed);
        if ((DateTime.Now - fi.LastWriteTime).TotalHours > 2)
          DoDownload = true;
      }

      XmlDocument x = new XmlDocument();
      if (DoDownload)
      {
        // Content is saved only after LoadXml accepts it, so text that is not XML never overwrites
        // the cache. On failure the error is logged and any older cache file is still parsed
        // below.
        try
        {
          string Content = Tools.DownloadText(Feed, true);
          x.LoadXml(Content);
          Tools.Save(FakedFeed, Content);
        }
        catch (Exception ex) {
          Errors.AddError("Download Weather Feed", ex.Message, true);
        }
      }

      try
      {
        // With no cache file, nothing is parsed, Title keeps its previous value, and the timers
        // below still start.
        if (File.Exists(FakedFeed))
        {
          // Used as a set of titles that have been seen. An item whose WeatherDay has a null Title
          // is skipped, and of several items with the same Title only the first is kept.
          Hashtable AddedDays = new Hashtable();

          // The document is always reloaded from the cache file, so the fresh-download path and
          // the cached path parse the same text.
          x.LoadXml(Tools.Load(FakedFeed));
          XmlNodeList nl = x.GetElementsByTagName("item");
          WeatherDay wd = null;
          for (i = 0; i < nl.Count; i++)
          {
            wd = new WeatherDay(nl[i], MyWeatherType);
            if (wd.Title != null && !AddedDays.ContainsKey(wd.Title))
            {
              Days.Add(wd);
              AddedDays.Add(wd.Title, null);
            }
          }

          //Set Title
          nl = x.GetElementsByTagName("title");
          // How the heading is chosen. WXBug takes the first title element. WeatherBug takes the
          // first title starting with "Current Conditions" and strips its prefix; if none starts
          // that way, Title ends as the last title's text. BBC takes the first title with its
          // prefix removed. With no title elements the default stays.
          Title = "Weather Report";
          if (MyWeatherType == WeatherTypes.WXBug)
          {
            if (nl.Count > 0)
              Title = nl[0].InnerText;
          }
          else if (MyWeatherType == WeatherTypes.WeatherBug)
          {
            for (i = 0; i < nl.Count; i++)
            {
              Title = nl[i].InnerText;
              if (Title.StartsWith("Current Conditions"))
              {
                Title = Title.Replace("Current Conditions from ", "");
                break;
              }
            }
          }
          else
          {
            if (nl.Count > 0)
            {
              Title = nl[0].InnerText;
              Title = Title.Replace("BBC - Weather Centre - Forecast for ", "");
            }
          }
        }
      }
      catch
      {
        // Any parse or load exception ends this feed at once: Ended is raised on the calling
        // thread and no timers are started.
        if (_Ended != null)
          _Ended(this, null);
        return;
      }

      //Start Timing it...
      MyTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, Duration * 1000, 1000);

      //Ticker?
      bool doTicker = (MyTrans && Width > Height * 2);

      // This is the same test as IsTicker in OnPaint, but here it uses the size at load time. The
      // ticker timer exists only if the control was already wider than twice its height when
      // LoadFeed ran.
      if (doTicker)
      {
        TickerDay = 0;
        MyStart = DateTime.Now;
        // The direct call sets TickerDay and TickerTrans before the first timer callback, 100 ms
        // later, so the first paint already has a position.
        MyTickerTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTickerTick), null, 100, 100);
        OnTickerTick(null);
      }
    }
    #endregion

    #region Ticker
    /// <summary>
    /// Runs on thread-pool threads, plus once on the caller's thread from LoadFeed. It derives the
    /// day index and slide fraction from the elapsed time alone, so a missed tick only skips a
    /// frame.
    /// </summary>
    private void OnTickerTick(object State)
    {
      if (Days.Count == 0)
        return;

      //Store
      float OldTicker = TickerTrans;
      // The old values are kept so a repaint is requested only when the position actually changes.
      // That avoids invalidating ten times a second while a day is at rest.
      int OldTickerDay = TickerDay;

      //Ticker - Update TickerDay and Trans
      int TimeIn = (int)((DateTime.Now - MyStart).TotalMilliseconds / 100);
      // Worked example with Duration 30 and 3 days: DayT = 10000 and DayT8 = 1250. At 11.5 s,
      // TimeIn = 115, TickerDay = 1 and rem8 = 1500, so the day is at rest. At 9.5 s, TickerDay =
      // 0 and rem8 = 9500 > 8750, so TickerTrans = 750/1250 = 0.6.
      int DayT = MyDuration * 1000 / Days.Count;
      int DayT8 = DayT / 8;
      // At the very end of Duration, TickerDay can equal Days.Count. OnPaint guards against this
      // index.
      TickerDay = (int)Math.Floor(TimeIn * 100f / DayT);
      int rem8 = TimeIn * 100 - DayT * TickerDay;
      // The slide-in happens only for the first day. For example, at 0.5 s rem8 = 500, so
      // TickerTrans = 0.4 − 1 = −0.6, and OnPaint offsets the card 0.6 of the width to the right.
      if (TickerDay == 0 && rem8 < DayT8)
      { //Start Trans
        TickerTrans = ((float)rem8 / DayT8) - 1f;
      }
      else if (rem8 > DayT - DayT8)
      { //End Trans
        // The outgoing slide runs from 0 to 1 over the last eighth of each day's time. OnPaint
        // moves the next day in by the same amount.
        TickerTrans = (float)(rem8 - (DayT - DayT8)) / DayT8;
      }
      else
      { //Normal
        TickerTrans = 0f;
      }

      //Something Changed? Redraw
      if (OldTicker != TickerTrans || OldTickerDay != TickerDay)
      {
        //Redraw
        if (InvokeRequired)
        {
          // Timer callbacks are not on the UI thread, so Invoke runs Invalidate on the thread that
          // owns the control and waits for it to finish.
          Invoke(new VEmpty(Invalidate)); //Redraw
        }
        else
        {
          Invalidate();
        }
      }
    }
    #endregion

    #region Complete
    /// <summary>
    /// Runs once, Duration seconds after LoadFeed, on a thread-pool thread. It disposes both timers
    /// so neither fires again, then raises Ended on that same thread.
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
        _Ended(this, null);
    }
    #endregion

    #region Render
    /// <summary>
    /// With no days nothing is drawn. Otherwise the size decides between the ticker strip, a
    /// vertical stack (small) and a horizontal row of cards.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      if (Days.Count == 0)
      {
        //No Ticker or Draw...
        return;
      }

      //Calculate / Cache
      bool IsSmall = Width < Height * 0.75;
      // IsSmall means narrower than three quarters of the height, so cards are stacked vertically.
      // IsTicker repeats the test LoadFeed used to start the ticker timer.
      bool IsTicker = MyTrans && Width > Height * 2;

      //Smooth Graphics
      e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      e.Graphics.CompositingQuality = CompositingQuality.HighQuality;

      //Render
      int i;
      if (IsTicker)
      {
        #region Render Ticker
        // TickerDay may equal Days.Count at the end of the duration, and then nothing is drawn.
        if (TickerDay < Days.Count)
        {
          WeatherDay CurrentDay = (WeatherDay)Days[TickerDay];
          // The current day moves left as TickerTrans grows, and the next day follows one width
          // behind. For example, with Width 800 and TickerTrans 0.25, the current day is drawn at
          // −200 and the next at 600. A negative TickerTrans moves the first day in from the
          // right, and no next day is drawn.
          int Off = -(int)(Width * TickerTrans);

          //Draw Days
          RenderLowDay(e.Graphics, CurrentDay, Off);

          if (TickerTrans > 0 && TickerDay < Days.Count - 1)
          {
            CurrentDay = (WeatherDay)Days[TickerDay + 1];
            Off = Width - (int)(Width * TickerTrans);

            //Draw Next
            RenderLowDay(e.Graphics, CurrentDay, Off);
          }
        }
        #endregion
      }
      else
      {
        #region Render Full
        int padding = 20;
        float ItemWidth = 0.0f;

        if (IsSmall)
        {
          padding = 4;
          // In the small layout ItemWidth is a vertical step. It is the height left below the
          // title band divided by at most three, so any days beyond the third fall below the
          // visible area. Because this is integer arithmetic, Height 600 with 2 days gives
          // (600−8−54+4)/2 = 271.
          ItemWidth = (Height - 8 - (int)(Height * 0.09) + padding) / Math.Min(Days.Count, 3);
        }
        else
        {
          // In the wide layout the width minus one padding is shared equally. For example, Width
          // 1000 and 4 days give a 245 px step and 225 px cards with 20 px gaps.
          ItemWidth = (float)(Width - padding) / Days.Count;
        }

        Rectangle BackPos;

        //Calculate Starting
        //  - 2 * Bar Height
        int CurrentTop = 0;
        // Reserves the title band: 9% of the height plus 6 px when stacked, 5% plus 4 px
        // otherwise.
        if (IsSmall)
        {
          CurrentTop = (int)(Height * 0.09f) + 6;
        }
        else
        {
          CurrentTop = (int)(Height * 0.05f) + 4;
        }
        //  - Bottom - Top
        int CurrentHeight = CurrentTop + (Height - CurrentTop) / 2;

        //Draw Title
        i = 0;
        // The subtitle depends only on the feed type. RenderLowDay repeats the same choice.
        string SubTitle = "From BBC Weather";
        if (MyWeatherType == WeatherTypes.WeatherBug)
          SubTitle = "From Weatherbug.com";
        if (MyWeatherType == WeatherTypes.WXBug)
          SubTitle = "From WXBug.net";

        // In the small layout each line is drawn twice: a shadow offset by one pixel down and
        // right, then white text on top.
        if (IsSmall)
        {
          //Shadows
          Art.DrawTextInMiddle(e.Graphics, Title, Width * 0.08f, Art.ShadowBrush, new Rectangle(3, 3, Width - 4, (int)(Height * 0.05f)));
          Art.DrawTextInMiddle(e.Graphics, Title, Width * 0.08f, Brushes.White, new Rectangle(2, 2, Width - 4, (int)(Height * 0.05f)));

          Art.DrawTextInMiddle(e.Graphics, SubTitle, Width * 0.08f, Art.ShadowBrush, new Rectangle(3, 5 + (int)(Height * 0.05f), Width - 4, (int)(Height * 0.04f)));
          Art.DrawTextInMiddle(e.Graphics, SubTitle, Width * 0.08f, Brushes.White, new Rectangle(2, 4 + (int)(Height * 0.05f), Width - 4, (int)(Height * 0.04f)));
        }
        else
        {
          // In the wide layout the title sits left-aligned in the left 75% and the subtitle is
          // centred in the right 25%.
          Art.DrawTextInBox(e.Graphics, Title, Width * 0.08f, TitleBrush, new Rectangle(Style.DefaultMargin, 2, (int)(Width * 0.75f) - Style.DefaultMargin * 2, (int)(Height * 0.05f)));
          Art.DrawTextInMiddle(e.Graphics, SubTitle, Width * 0.08f, SubTitleBrush, new Rectangle((int)(Width * 0.75f), 2, (int)(Width * 0.25f) - Style.DefaultMargin * 2, (int)(Height * 0.05f)));
        }

        //Draw Days
        float ratio = 1;
        for (i = 0; i < Days.Count; i++)
        {
          WeatherDay CurrentDay = (WeatherDay)Days[i];

          //Room for background
          if (IsSmall)
          {
            // Stacked cards span the full width less 2 px on each side. Row cards sit side by side
            // below the title band, with padding around them.
            BackPos = new Rectangle(2, CurrentTop + (int)(i * ItemWidth), Width - 4, (int)(ItemWidth - padding));
          }
          else
          {
            BackPos = new Rectangle(padding + (int)(ItemWidth * i), padding + CurrentTop, (int)(ItemWidth - padding), Height - padding - padding - CurrentTop);
          }

          // The card's aspect ratio picks its style. Above 0.7, a single-line header and a larger
          // symbol use 17%, 46% and 31% of the height. At 0.7 or below, a two-line header and a
          // smaller symbol use 10%, 34% and 24%, and the rest holds extra details and the sunlight
          // row.
          ratio = (float)BackPos.Width / (float)BackPos.Height;

          // The returned band colour is reused later to fill the centre dots of the sunlight
          // clocks.
          Color Back = RenderBackground(e.Graphics, BackPos, (WeatherDay)Days[i], false);

          if (ratio > 0.7)
          {
            RenderOverview(e.Graphics, new Rectangle(BackPos.Left, BackPos.Top, BackPos.Width, (int)(BackPos.Height * 0.15)), CurrentDay.Title, CurrentDay.Overview, Days.Count, true);
            CurrentHeight = BackPos.Top + (int)(BackPos.Height * 0.17);
          }
          else
          {
            RenderOverview(e.Graphics, new Rectangle(BackPos.Left, BackPos.Top, BackPos.Width, (int)(BackPos.Height * 0.09)), CurrentDay.Title, CurrentDay.Overview, Days.Count, false);
            CurrentHeight = BackPos.Top + (int)(BackPos.Height * 0.1);
          }

          //Draw The Symbol
          if (ratio > 0.7)
          {
            RenderSymbol(e.Graphics, new Rectangle(BackPos.Left + padding, CurrentHeight, BackPos.Width - padding - padding, (int)(BackPos.Height * 0.44)), CurrentDay);

            CurrentHeight += (int)(BackPos.Height * 0.46);
          }
          else
          {
            RenderSymbol(e.Graphics, new Rectangle(BackPos.Left + padding, CurrentHeight, BackPos.Width - padding - padding, (int)(BackPos.Height * 0.33)), CurrentDay);
            CurrentHeight += (int)(BackPos.Height * 0.34);
          }

          //Draw Temperature Details
          if (ratio > 0.7)
          {
            RenderTemp(e.Graphics, new Rectangle(BackPos.Left + padding, CurrentHeight, BackPos.Width - padding - padding, (int)(BackPos.Height * 0.31)), CurrentDay);
            CurrentHeight += (int)(BackPos.Height * 0.31);
          }
          else
          {
            RenderTemp(e.Graphics, new Rectangle(BackPos.Left + padding, CurrentHeight, BackPos.Width - padding - padding, (int)(BackPos.Height * 0.24)), CurrentDay);
            CurrentHeight += (int)(BackPos.Height * 0.24);
          }

          //Additional Details?
          if (ratio <= 0.7)
          {
            //Draw Additional
            RenderAdditional(e.Graphics, new Rectangle(BackPos.Left + padding, CurrentHeight, BackPos.Width - padding - padding, BackPos.Bottom - (int)(BackPos.Width * 0.3) - CurrentHeight), CurrentDay);

            //Draw Day Light
            if (CurrentDay.SunFound)
            {
              // The sunlight row sits in a bottom strip 0.3 of the card width high.
              // RenderAdditional's box above stops where this strip begins, and the row is drawn
              // only when the day reports SunFound.
              RenderSunlight(e.Graphics, CurrentDay, new Rectangle(BackPos.Left + (int)(BackPos.Width * 0.05), BackPos.Bottom - (int)(BackPos.Width * 0.3), (int)(BackPos.Width * 0.9), (int)(BackPos.Width * 0.25)), Back);
            }
          }
        }
        #endregion
      }
    }

    /// <summary>
    /// Draws the sunrise clock at the left and the sunset clock at the right, a sun and a moon
    /// image just inside them, and a black path from Art.GetSymbols between them.
    /// </summary>
    private void RenderSunlight(Graphics Canvas, WeatherDay Day, Rectangle Box, Color MyBackColor)
    {
      // The clock size is a quarter of the box width or the box height, whichever is smaller, so
      // both clocks always fit side by side and stay round.
      int ClockDiameter = Math.Min((int)(Box.Width * 0.25), Box.Height);
      RenderClock(Canvas, Day.Sunrise, new Rectangle(Box.Left, Box.Top + Box.Height / 2 - ClockDiameter / 2, ClockDiameter, ClockDiameter), MyBackColor);
      RenderClock(Canvas, Day.Sunset, new Rectangle(Box.Right - ClockDiameter, Box.Top + Box.Height / 2 - ClockDiameter / 2, ClockDiameter, ClockDiameter), MyBackColor);

      int SunLength = (int)(ClockDiameter * 0.6);
      Art.DrawImageInMiddle(Canvas, Sunny, new Rectangle(Box.Left + ClockDiameter, Box.Top, SunLength, Box.Height), 1);
      Art.DrawImageInMiddle(Canvas, Moon, new Rectangle(Box.Right - ClockDiameter - SunLength, Box.Top, SunLength, Box.Height), 1);

      GraphicsPath gp = Art.GetSymbols(Symbols.West, new RectangleF(Box.Left + (int)(Box.Width * 0.42), Box.Top + (int)(Box.Height * 0.2), (int)(Box.Width * 0.18), (int)(Box.Height * 0.6)));
      Canvas.FillPath(Brushes.Black, gp);
      gp.Dispose();
    }

    /// <summary>
    /// One ticker frame shifted right by Pos. The left 16% holds the heading and subtitle, and a
    /// card fills the rest in columns: overview 20%, symbol 20%, temperature 20%, details 15% and
    /// sunlight 25%.
    /// </summary>
    private void RenderLowDay(Graphics Canvas, WeatherDay Day, int Pos)
    {
      int SideWidth = (int)(Width * 0.16);
      string SubTitle = "From BBC Weather";
      if (MyWeatherType == WeatherTypes.WeatherBug)
        SubTitle = "From Weatherbug.com";
      if (MyWeatherType == WeatherTypes.WXBug)
        SubTitle = "From WXBug.net";

      Art.DrawTextInBox(Canvas, Title, Height * 0.6f, TitleBrush, new Rectangle(Pos, 0, SideWidth, (int)(Height * 0.6)));
      Art.DrawTextInMiddle(Canvas, SubTitle, Height * 0.4f, SubTitleBrush, new Rectangle(Pos, (int)(Height * 0.6), SideWidth, (int)(Height * 0.4)));

      //SideWidth
      Rectangle BackPos = new Rectangle(Pos + SideWidth + 3, 0, Width - SideWidth - 6, Height - 1);

      Color Back = RenderBackground(Canvas, BackPos, Day, true);

      // Passing Days.Count means a single-day feed shows only the overview text, without the day
      // title.
      RenderOverview(Canvas, new Rectangle(BackPos.Left, BackPos.Top + 1, (int)(BackPos.Width * 0.2), BackPos.Height - 2), Day.Title, Day.Overview, Days.Count, false);
      RenderSymbol(Canvas, new Rectangle(BackPos.Left + (int)(BackPos.Width * 0.2), BackPos.Top + 1, (int)(BackPos.Width * 0.2), BackPos.Height - 2), Day);
      RenderTemp(Canvas, new Rectangle(BackPos.Left + (int)(BackPos.Width * 0.4), BackPos.Top + 1, (int)(BackPos.Width * 0.2), BackPos.Height - 2), Day);
      RenderAdditional(Canvas, new Rectangle(BackPos.Left + (int)(BackPos.Width * 0.6), BackPos.Top + 1, (int)(BackPos.Width * 0.15), BackPos.Height - 2), Day);

      // Unlike the full layout, the sunlight clocks here are drawn whether or not SunFound is set.
      RenderSunlight(Canvas, Day, new Rectangle(BackPos.Left + (int)(BackPos.Width * 0.75), BackPos.Top + 1, (int)(BackPos.Width * 0.25), BackPos.Height - 2), Back);
    }
    #endregion

    #region Component Bitmaps
    //Convert Direction to an Angle
    private int GetWindAngle(string WA)
    {
      // Angles are in screen degrees: 0 points right, and because y grows downward, north (up) is
      // 270. The sixteen-point values sit halfway between neighbours, rounded; for example "nnw"
      // is between 270 and 225, which gives 248. Unknown strings give 0.
      int USAngle = 0;
      switch (WA.ToLower())
      {
        case "n": USAngle = 270; break;
        case "s": USAngle = 90; break;
        case "e": USAngle = 0; break;
        case "w": USAngle = 180; break;
        case "nw": USAngle = 225; break;
        case "ne": USAngle = 315; break;
        case "sw": USAngle = 135; break;
        case "se": USAngle = 45; break;
        case "nnw": USAngle = 248; break;
        case "nne": USAngle = 292; break;
        case "ssw": USAngle = 112; break;
        case "sse": USAngle = 68; break;
        case "wnw": USAngle = 202; break;
        case "ene": USAngle = 338; break;
        case "wsw": USAngle = 158; break;
        case "ese": USAngle = 22; break;
      }
      return USAngle;
    }

    /// <summary>
    /// Returns one of the shared images or null. Exact lower-case matches come first. For three
    /// groups IsNight swaps the sun image for a moon image.
    /// </summary>
    private Bitmap GetSymbol(string Overview, bool IsNight)
    {
      Bitmap Symbol = null;

      //What icon do we show?
      //  - Heavy Rain
      //  - Sunny Intervals
      //  - Sunny Rain
      //  - Rain
      //  - Cloudy
      //  - Sunny
      //  - Cloudy
      if (Overview != null)
      {
        // A null Overview skips the switch entirely, so the result is null and RenderSymbol draws
        // no image.
        switch (Overview.ToLower())
        {
            #region Day Time
          case "heavy rain":
            Symbol = HeavyRain;
            break;
          case "heavy showers":
            Symbol = HeavyShowers;
            break;
          case "sunny intervals":
          case "mostly sunny":
          case "partly sunny":
          case "partly cloudy":
            if (IsNight)
              Symbol = MoonIntervals;
            else
              Symbol = SunnyIntervals;
            break;
          case "light showers":
          case "a chance of rain":
            if (IsNight)
              Symbol = MoonRain;
            else
              Symbol = SunnyRain;
            break;
          case "light rain":
          case "rain":
          case "numerous showers":
          case "scattered showers":
            Symbol = Rain;
            break;
          case "flash flood watch":
          case "blizzard warning":
          case "flood warning":
            Symbol = Alert;
            break;
          case "sunny":
          case "fair":
          case "mostly clear":
          case "drought":
            if (IsNight)
              Symbol = Moon;
            else
              Symbol = Sunny;
            break;

          case "cloudy":
          case "mostly cloudy":
          case "increasing cloudiness":
            Symbol = Cloudy;
            break;

          case "foggy":
          case "fog":
            Symbol = Foggy;
            break;

          case "thundery showers":
          case "thunder":
          case "thunderstorm":
            Symbol = ThunderSun;
            break;
            #endregion
            #region Snow
          case "light snow":
          case "heavy snow":
          case "snow":
          case "flurries":
          case "blizzard":
            Symbol = Snow;
            break;
          case "light sleet":
          case "light snow showers":
          case "sleet":
          case "heavy sleet":
          case "rain and snow":
          case "snow and rain":
            Symbol = Sleet;
            break;
            #endregion
            #region Not Found?
          default:
            System.Console.WriteLine(Overview.ToLower());

            //Do closest Match
            string ov = Overview.ToLower();
            // Fallback tests run in this order, so "partly cloudy with rain" gives Cloudy, and an
            // unlisted text containing "thunderstorm" gives HeavyRain rather than ThunderSun. Text
            // matching none of them gives Alert if longer than 15 characters, and null otherwise.
            if (ov.Contains("thunderstorm"))
              Symbol = HeavyRain;
            else if (ov.Contains("cloud"))
              Symbol = Cloudy;
            else if (ov.Contains("rain"))
              Symbol = Rain;
            else if (ov.Contains("sun"))
              Symbol = Sunny;
            else if (ov.Contains("snow"))
              Symbol = Snow;
            else if (ov.Length > 15)
              Symbol = Alert;
            break;
            #endregion
        }
      }
      return Symbol;
    }

    /// <summary>
    /// The thermometer is chosen by Celsius value in 8-degree bands, for example 20 gives TWarm.
    /// These are coarser than RenderBackground's 4-degree bands.
    /// </summary>
    private Bitmap GetThermometer(int Temp)
    {
      if (Temp < 8)
        return TCold;
      else if (Temp < 16)
        return TColdWarm;
      else if (Temp < 24)
        return TWarm;
      else if (Temp < 32)
        return TWarmHot;
      else
        return THot;
    }

    /// <summary>
    /// Draws a shadow, a white face and a black rim. It then places twelve numbers and two hands
    /// for Time, and fills the centre dot with BackColor.
    /// </summary>
    private void RenderClock(Graphics Canvas, TimeSpan Time, Rectangle Bounds, Color BackColor)
    {
      float Inner = Bounds.Width * 0.05f;

      Canvas.FillEllipse(Art.ShadowBrush, Bounds.Left + 3, Bounds.Top + 3, Bounds.Width, Bounds.Height);
      Canvas.FillEllipse(Brushes.White, Bounds.Left + Inner, Bounds.Top + Inner, Bounds.Width - Inner - Inner, Bounds.Height - Inner - Inner);
      GraphicsPath gp = new GraphicsPath();
      // A path holding two nested ellipses is filled with the default alternate fill mode, so only
      // the ring between them turns black.
      gp.AddEllipse(Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height);
      gp.AddEllipse(Bounds.Left + Inner, Bounds.Top + Inner, Bounds.Width - Inner - Inner, Bounds.Height - Inner - Inner);
      Canvas.FillPath(Brushes.Black, gp);
      gp.Dispose();

      float draw_x = Bounds.Left + Bounds.Width / 2f;
      float draw_y = Bounds.Top + Bounds.Height / 2f;
      float draw_rx = Bounds.Width * 0.37f;
      float draw_ry = Bounds.Height * 0.37f;
      float deg2rad = (float)(Math.PI / 180);
      float draw_dx = 0;
      float draw_dy = 0;

      Font fn = Style.GetFont(Bounds.Width * 0.075f);

      for (int i = 0; i < 360; i += 30)
      {
        draw_dx = draw_x + draw_rx * (float)Math.Cos(i * deg2rad);
        draw_dy = draw_y + draw_ry * (float)Math.Sin(i * deg2rad);

        // Angle 0 is at three o'clock, so the label is shifted by two. For example, i = 0 gives 3,
        // i = 90 gives 6 and i = 270 gives 12.
        string sn = (((i / 30) + 2) % 12 + 1).ToString();
        SizeF sz = Canvas.MeasureString(sn, fn, Width, Art.SFormat);

        Canvas.DrawString(sn, fn, Brushes.Black, draw_dx - sz.Width / 2, draw_dy - sz.Height / 2 + 1, Art.SFormat);
      }

      Pen p = new Pen(Color.Black, Bounds.Width * 0.03f);
      p.EndCap = LineCap.Round;
      // Subtracting 15 minutes or 3 hours turns zero to the top of the dial. The hour hand uses
      // Time.Hours alone, so 18:40 points exactly at 6, because 18 − 3 = 15 and 15 × 30 = 450°,
      // which is the same as 90°.
      Canvas.DrawLine(p, draw_x, draw_y, draw_x + draw_rx * 0.9f * (float)Math.Cos((Time.Minutes - 15) * 6 * deg2rad), draw_y + draw_ry * 0.9f * (float)Math.Sin((Time.Minutes - 15) * 6 * deg2rad));
      Canvas.DrawLine(p, draw_x, draw_y, draw_x + draw_rx * 0.7f * (float)Math.Cos((Time.Hours - 3) * 30 * deg2rad), draw_y + draw_ry * 0.7f * (float)Math.Sin((Time.Hours - 3) * 30 * deg2rad));
      p.Dispose();

      Canvas.FillEllipse(Art.ShadowBrush, draw_x - Inner + 2, draw_y - Inner + 2, Inner + Inner, Inner + Inner);
      using (Brush Centre = new SolidBrush(BackColor))
      {
        Canvas.FillEllipse(Centre, draw_x - Inner, draw_y - Inner, Inner + Inner, Inner + Inner);
      }
    }

    #endregion

    #region Complex Bitmaps
    /// <summary>
    /// Colours the card by temperature and returns the chosen colour. It uses the maximum, or the
    /// minimum when the maximum text is empty.
    /// </summary>
    private Color RenderBackground(Graphics Canvas, Rectangle Box, WeatherDay Day, bool Low)
    {
      Color MyColor;
      int Temp = Day.MaxTempC;
      if (String.IsNullOrEmpty(Day.MaxTemp))
      {
        Temp = Day.MinTempC;
      }

      // These are nine 4-degree bands from below 8 to 36 and above. For example, 18 falls in
      // ColdWarmWarmBack and 30 in WarmHotBack.
      if (Temp < 8)
        MyColor = ColdBack;
      else if (Temp < 12)
        MyColor = ColdColdWarmBack;
      else if (Temp < 16)
        MyColor = ColdWarmBack;
      else if (Temp < 20)
        MyColor = ColdWarmWarmBack;
      else if (Temp < 24)
        MyColor = WarmBack;
      else if (Temp < 28)
        MyColor = WarmWarmHotBack;
      else if (Temp < 32)
        MyColor = WarmHotBack;
      else if (Temp < 36)
        MyColor = WarmHotHotBack;
      else
        MyColor = HotBack;

      if (Low)
      {
        // The gradient runs between Art.Adjust of the colour by −70 and by −16. The ticker uses
        // angle 180 and the full cards use 90. The brush rectangle is one pixel larger than Box on
        // every side.
        using (Brush CardBrush = new LinearGradientBrush(new Rectangle(Box.Left - 1, Box.Top - 1, Box.Width + 2, Box.Height + 2), Art.Adjust(MyColor, -70), Art.Adjust(MyColor, -16), 180))
        {
          Art.FillRoundRectangle(Canvas, CardBrush, Box, 0.1f);
        }
      }
      else
      {
        using (Brush CardBrush = new LinearGradientBrush(new Rectangle(Box.Left - 1, Box.Top - 1, Box.Width + 2, Box.Height + 2), Art.Adjust(MyColor, -70), Art.Adjust(MyColor, -16), 90))
        {
          Art.FillRoundRectangle(Canvas, CardBrush, Box, 0.1f);
        }
      }

      return MyColor;
    }

    /// <summary>
    /// The font size follows the box height. With a single day only the Overview text is shown,
    /// because the date title adds nothing.
    /// </summary>
    private void RenderOverview(Graphics Canvas, Rectangle Box, string Title, string Overview, int DayCount, bool SingleLine)
    {
      if (SingleLine)
      {
        string TitleText;
        // The single-line form joins them, as in "Title - Overview". The two-line form below
        // splits the box 60/40 between title and overview.
        if (DayCount == 1)
        {
          TitleText = Overview;
        }
        else
        {
          TitleText = Title + " - " + Overview;
        }
        Art.DrawTextInMiddle(Canvas, TitleText, Box.Height, Brushes.White, Box);
      }
      else
      {
        if (DayCount == 1)
        {
          Art.DrawTextInMiddle(Canvas, Overview, Box.Height, Brushes.White, Box);
        }
        else
        {
          Art.DrawTextInMiddle(Canvas, Title, Box.Height * 0.6f, Brushes.White, new Rectangle(Box.Left, Box.Top, Box.Width, (int)(Box.Height * 0.6f)));
          Art.DrawTextInMiddle(Canvas, Overview, Box.Height * 0.4f, Brushes.White, new Rectangle(Box.Left, Box.Top + (int)(Box.Height * 0.6f), Box.Width, (int)(Box.Height * 0.4f)));
        }
      }
    }

    /// <summary>
    /// Draws the weather image and, when a wind direction is present, a wind box with a speed label
    /// and an arrow.
    /// </summary>
    private void RenderSymbol(Graphics Canvas, Rectangle Box, WeatherDay Day)
    {
      Bitmap Symbol = GetSymbol(Day.Overview, Day.IsNight);
      // The image box is at most 1.5 times its height wide. With no wind it is centred; otherwise
      // it stays left so the wind box fits at the bottom right.
      Rectangle SymBox = new Rectangle(Box.Left, Box.Top, (int)Math.Min(Box.Height * 1.5, Box.Width), Box.Height);
      if (Day.WindDirection == null)
        SymBox.X += (Box.Width - SymBox.Width) / 2;

      if (Symbol != null)
      {
        Art.DrawImageInMiddle(Canvas, Symbol, SymBox, 2);
      }

      if (Day.WindDirection != null)
      {
        // The wind box side is the smaller of the height and 30% of the width, capped at twice
        // Style.DefaultBarHeight.
        int WindBoxSize = (int)Math.Min(Box.Height, Box.Width * 0.3);
        if (WindBoxSize > Style.DefaultBarHeight * 2)
          WindBoxSize = Style.DefaultBarHeight * 2;

        Rectangle WindBox = new Rectangle(Box.Right - WindBoxSize, Box.Bottom - WindBoxSize, WindBoxSize, WindBoxSize);

        int WindAngle = GetWindAngle(Day.WindDirection);
        float WindSpeed = 1f;
        // WindSpeed is dereferenced whenever WindDirection is set. "mph" is removed and the rest
        // parsed, then divided by 17 and clamped to 0.2–1. For example, "34mph" gives 1 and "5mph"
        // gives about 0.29.
        int WS = Tools.ToInt(Day.WindSpeed.Replace("mph", ""));
        //Scale Size?
        WindSpeed = ((float)WS) / 17.0f;
        if (WindSpeed > 1.0f)
        {
          WindSpeed = 1.0f;
        }
        else if (WindSpeed < 0.2)
        {
          WindSpeed = 0.2f;
        }

        Pen P = new Pen(Color.White, (float)(Box.Width * 0.04 * WindSpeed));
        Pen S = new Pen(Art.ShadowColor, (float)(Box.Width * 0.04 * WindSpeed));
        P.EndCap = LineCap.ArrowAnchor;
        S.EndCap = LineCap.ArrowAnchor;

        // The arrow's half-length and pen width scale with the clamped speed. The line runs from
        // −WC to +WC about the box centre, so the arrowhead points along GetWindAngle's direction.
        int WCX = (int)(WindBox.Width * 0.4f * WindSpeed * Math.Cos(2 * Math.PI * WindAngle / 360.0));
        int WCY = (int)(WindBox.Width * 0.4f * WindSpeed * Math.Sin(2 * Math.PI * WindAngle / 360.0));

        Art.FillRoundRectangle(Canvas, Art.ShadowBrush, WindBox, 0.2f);
        Art.DrawTextInMiddle(Canvas, Day.WindSpeed, (float)WindBox.Height * 0.2f, Brushes.White, new Rectangle(WindBox.Left, WindBox.Top, WindBox.Width, WindBox.Height / 4));
        // The shadow arrow is drawn 2 px down and right first so the white arrow covers it.
        Canvas.DrawLine(S, WindBox.Left + WindBox.Width / 2 - WCX + 2, WindBox.Top + WindBox.Height / 2 - WCY + 2, WindBox.Left + WindBox.Width / 2 + WCX + 2, WindBox.Top + WindBox.Height / 2 + WCY + 2);
        Canvas.DrawLine(P, WindBox.Left + WindBox.Width / 2 - WCX, WindBox.Top + WindBox.Height / 2 - WCY, WindBox.Left + WindBox.Width / 2 + WCX, WindBox.Top + WindBox.Height / 2 + WCY);
        P.Dispose();
        S.Dispose();
      }
    }

    /// <summary>
    /// Lists each non-null detail on its own line. If all are null, output stays null.
    /// </summary>
    private void RenderAdditional(Graphics Canvas, Rectangle Box, WeatherDay Day)
    {
      // The font size is Box.Height / 5 using integer division, so a 100 px box gives 20.
      string output = null;

      if (Day.Humidity != null)
      {
        output += "Humidity: " + Day.Humidity + "\r\n";
      }
      if (Day.Visibility != null)
      {
        output += "Visibility: " + Day.Visibility + "\r\n";
      }
      if (Day.Pressure != null)
      {
        output += "Pressure: " + Day.Pressure + "\r\n";
      }
      if (Day.Pollution != null)
      {
        output += "Pollution: " + Day.Pollution + "\r\n";
      }
      if (Day.UVRisk != null)
      {
        output += "UV Risk: " + Day.UVRisk + "\r\n";
      }

      //Draw it...
      Art.DrawTextInMiddle(Canvas, output, Box.Height / 5, Brushes.White, Box);
    }

    /// <summary>
    /// Uses the left 35% for the thermometer. The right column holds the label (10–35% of the
    /// height), the main value (35–65%) and the bracketed second value (65–95%).
    /// </summary>
    private void RenderSingleTemp(Graphics Canvas, Rectangle Box, string Text, int TempC, string Temp, string TempF)
    {
      Bitmap TIcon = GetThermometer(TempC);
      Rectangle TBox = new Rectangle(Box.Left, Box.Top, (int)(Box.Width * 0.35), Box.Height);
      Rectangle HBox = new Rectangle(Box.Left + (int)(Box.Width * 0.35), Box.Top + (int)(Box.Height * 0.1), (int)(Box.Width * 0.65), (int)(Box.Height * 0.25));
      Rectangle TtBox = new Rectangle(Box.Left + (int)(Box.Width * 0.35), Box.Top + (int)(Box.Height * 0.35), (int)(Box.Width * 0.65), (int)(Box.Height * 0.3));
      Rectangle TfBox = new Rectangle(Box.Left + (int)(Box.Width * 0.35), Box.Top + (int)(Box.Height * 0.65), (int)(Box.Width * 0.65), (int)(Box.Height * 0.3));

      //Draw It...
      Art.DrawImageInMiddle(Canvas, TIcon, TBox, 0);
      // Labels longer than five characters, such as "Temperature", are drawn at 35% of the label
      // height. "Max" and "Min" use the full height.
      if (Text.Length > 5)
      {
        Art.DrawTextInBox(Canvas, Text, HBox.Height * 0.35f, Brushes.White, HBox);
      }
      else
      {
        Art.DrawTextInBox(Canvas, Text, HBox.Height, Brushes.White, HBox);
      }

      // AppSettings.Celsius decides which of Temp and TempF is the large value and which goes in
      // brackets below.
      if (AppSettings.Celsius)
      {
        Art.DrawTextInBox(Canvas, Temp, TtBox.Height, Brushes.White, TtBox);
        Art.DrawTextInBox(Canvas, "(" + TempF + ")", TfBox.Height, Brushes.White, TfBox);
      }
      else
      {
        Art.DrawTextInBox(Canvas, TempF, TtBox.Height, Brushes.White, TtBox);
        Art.DrawTextInBox(Canvas, "(" + Temp + ")", TfBox.Height, Brushes.White, TfBox);
      }
    }

    private void RenderTemp(Graphics Canvas, Rectangle Box, WeatherDay Day)
    {
      //Boxes
      Rectangle All = new Rectangle(Box.Left, Box.Top, (int)(Box.Width * 0.6), Box.Height);
      Rectangle Max = new Rectangle(Box.Left, Box.Top, Box.Width / 2, Box.Height);
      // When only one of max and min has text, it is drawn as "Temperature" in the left 60%.
      // Otherwise max and min take the two halves, each drawn only if it has text, so when both
      // are empty nothing appears.
      Rectangle Min = new Rectangle(Box.Left + Box.Width / 2, Box.Top, Box.Width / 2, Box.Height);

      if (string.IsNullOrEmpty(Day.MaxTemp) && !string.IsNullOrEmpty(Day.MinTemp))
      {
        //Min
        RenderSingleTemp(Canvas, All, "Temperature", Day.MinTempC, Day.MinTemp, Day.MinTempF);
      }
      else if (!string.IsNullOrEmpty(Day.MaxTemp) && string.IsNullOrEmpty(Day.MinTemp))
      {
        //Max
        RenderSingleTemp(Canvas, All, "Temperature", Day.MaxTempC, Day.MaxTemp, Day.MaxTempF);
      }
      else
      {
        //Both
        if (!string.IsNullOrEmpty(Day.MaxTemp))
        {
          RenderSingleTemp(Canvas, Max, "Max", Day.MaxTempC, Day.MaxTemp, Day.MaxTempF);
        }
        if (!string.IsNullOrEmpty(Day.MinTemp))
        {
          RenderSingleTemp(Canvas, Min, "Min", Day.MinTempC, Day.MinTemp, Day.MinTempF);
        }
      }
    }
    #endregion
  }
}
