/*
 * Shows one ticker item at a time in a horizontal bar by keeping one hidden child viewer per sign
 * type, all sized to the same middle band, and making visible only the viewer that matches the
 * current sign. LoadNextTickerSign takes the next sign from the current playlist and starts the
 * matching viewer. A viewer's Ended event or the single System.Threading.Timer then calls
 * Completed, which loads what comes next. Popups enter through LoadPopupSign: they wait in a queue
 * while a sign is showing, and Completed drains that queue before stopping the bar and raising
 * OnPopupComplete. The current sign, viewer, timer, popup flag and queue are shared by UI-thread
 * calls and timer callbacks, so UI work is marshalled with Invoke. OnPaint draws the gradient
 * background, an optional logo on the left and a clock on the right, and OnResize places the
 * viewers between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using SC = Teltevex.Client;
using System.Windows.Forms;
using ThreadSafe = Teltevex.Client.GUI.ThreadSafe;
using Teltevex.Client;
using Teltevex.Client.GUI;
using System.Threading;
using Teltevex.Client.GUI.Utilities;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.TouchGUI;
using Teltevex.Signage.Players;
using Teltevex.Signage.Signs;
using Teltevex.Signage.TimeDate;
using Teltevex.Signage.Weather;
using Teltevex.Signage.News;
namespace Teltevex.Signage {
  /// <summary>
  /// Each viewer field is a child control created once in the constructor and reused for every sign
  /// of its type. Between signs only its content and Visible flag change.
  /// </summary>
  class TickerBar : System.Windows.Forms.Control {
    private Clock MyTickerClock;
    private Picture MyTickerPicture;
    private TimeDateViewer MyTickerTimeDate;
    /// <summary>
    /// The Flash and web holders stay null if their constructors throw, so every use of these two
    /// fields checks for null first.
    /// </summary>
    private FlashHolder MyTickerFlash;
    private WebHolder MyTickerWeb;
    private Effect MyTickerEffect;
    private WeatherViewer MyTickerWeather;
    private NewsViewer MyTickerNews;

    /// <summary>
    /// Raised only from Completed, after Stop, once the last popup has ended and the queue is
    /// empty. When that popup was ended by the timer, handlers run on a thread-pool thread.
    /// </summary>
    public event SimpleEventHandler OnPopupComplete;

    /// <summary>
    /// A non-null sign means something is on the bar. LoadPopupSign uses this to decide whether to
    /// queue a popup, and HideTickerControls uses its SignType to keep the matching viewer visible.
    /// </summary>
    Sign MyCurrentTickerSign = null;
    private Sign CurrentTickerSign {
      get { return this.MyCurrentTickerSign; }
      set { this.MyCurrentTickerSign = value; }
    }
    /// <summary>
    /// Set to the viewer that StartTickerTransition shows. It stays null for sign types with no
    /// viewer and during blank periods.
    /// </summary>
    SignViewer MyCurrentTickerViewer = null;
    private SignViewer CurrentTickerViewer {
      get { return MyCurrentTickerViewer; }
      set { MyCurrentTickerViewer = value; }
    }

    /// <summary>
    /// Disposed before every load and replaced by the load paths that need it. Its period equals
    /// its due time, so it keeps firing until the next load disposes it.
    /// </summary>
    System.Threading.Timer NextTickerTimer = null;

    /// <summary>
    /// User painting with optimized double buffering makes OnPaint draw the gradient, logo and
    /// clock off-screen. ResizeRedraw repaints the whole bar when its size changes.
    /// </summary>
    public TickerBar() {
      this.SetStyle(ControlStyles.ResizeRedraw, true);
      this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

      BackColor = Color.Black;
      
      // A failure to create this holder is logged and the field is left null. Flash signs then
      // fall to the blank or skip paths in the load methods.
      try {
        MyTickerFlash = new FlashHolder();
        MyTickerFlash.Ended += new EventHandler(MyTickerFlash_Ended);
        MyTickerFlash.Visible = false;
        Controls.Add(MyTickerFlash);
      } catch (Exception ex) {
        SignageClient.AddError("Unable to create Flash player.", ex.Message, true);
      }
      try {
        MyTickerWeb = new WebHolder();
        MyTickerWeb.Ended += new EventHandler(MyTickerWeb_Ended);
        MyTickerWeb.Visible = false;
        Controls.Add(MyTickerWeb);
      } catch (Exception ex) {
        SignageClient.AddError("Unable to create web broswer.", ex.Message, true);
      }
      // The clock viewer gets no Ended handler, so clock signs rely only on NextTickerTimer to
      // end.
      MyTickerClock = new Teltevex.Signage.Signs.Clock();
      this.Controls.Add(MyTickerClock);
      MyTickerClock.Visible = false;

      MyTickerPicture = new Teltevex.Signage.Signs.Picture(true);
      this.Controls.Add(MyTickerPicture);
      MyTickerPicture.Visible = false;
      MyTickerPicture.Ended += new EventHandler(MyTickerPicture_Ended);

      MyTickerEffect = new Teltevex.Signage.Signs.Effect();
      this.Controls.Add(MyTickerEffect);
      MyTickerEffect.Visible = false;
      MyTickerEffect.Ended += new EventHandler(MyTickerEffect_Ended);

      MyTickerTimeDate = new TimeDateViewer();
      this.Controls.Add(MyTickerTimeDate);
      MyTickerTimeDate.Visible = false;
      MyTickerTimeDate.Ended += new EventHandler(MyTickerTimeDate_Ended);

      MyTickerWeather = new Teltevex.Signage.Weather.WeatherViewer(true);
      this.Controls.Add(MyTickerWeather);
      MyTickerWeather.Visible = false;
      MyTickerWeather.Ended += new EventHandler(MyTickerWeather_Ended);

      MyTickerNews = new Teltevex.Signage.News.NewsViewer(true);
      this.Controls.Add(MyTickerNews);
      MyTickerNews.Visible = false;
      MyTickerNews.Ended += new EventHandler(MyTickerNews_Ended);
    }

    void MyTickerPicture_Ended(object sender, EventArgs e) {
      Completed();
    }
    void MyTickerWeather_Ended(object sender, EventArgs e) {
      Completed();
    }
    void MyTickerNews_Ended(object sender, EventArgs e) {
      Completed();
    }
    void MyTickerEffect_Ended(object sender, EventArgs e) {
      Completed();
    }
    void MyTickerTimeDate_Ended(object sender, EventArgs e) {
      Completed();
    }
    void MyTickerFlash_Ended(object sender, EventArgs e) {
      Completed();
    }
    void MyTickerWeb_Ended(object sender, EventArgs e) {
      Completed();
    }

    void MyTickerQTVideo_Ended(object sender, EventArgs e) {
      Completed();
    }
    void MyTickerWMVideo_Ended(object sender, EventArgs e) {
      Completed();
    }
    /// <summary>
    /// Every viewer's Ended event and both timer callbacks end here. In popup mode, or when a popup
    /// waits after a ticker item, the next queued popup starts; when the queue is empty, the bar
    /// stops and raises OnPopupComplete. This class never restarts the ticker by itself after the
    /// last popup.
    /// </summary>
    private void Completed() {
      System.Console.WriteLine("Completed");
      System.Console.WriteLine(IsPopup);
      // Example: a ticker item is playing while two popups wait. Its Ended event finds a count of
      // 2 and dequeues the first popup. When the second popup ends, IsPopup is true and the count
      // is 0, so the bar stops and the event fires.
      if (IsPopup || MyPopupQueue.Count > 0) {
        System.Console.WriteLine(MyPopupQueue.Count);
        if (MyPopupQueue.Count > 0) {
          // Passing true skips the queueing check in LoadPopupSign, so the dequeued popup plays
          // even though a sign is still current.
          LoadPopupSign((Sign)MyPopupQueue.Dequeue(), true);
        } else {
          this.Stop();
          if (OnPopupComplete != null) {
            OnPopupComplete(this);
          }
        }
      } else {
        LoadNextTickerSign();
      }
    }

    /// <summary>
    /// Hides every visible viewer except the one for the current sign type. With no current sign
    /// the type is None, so all viewers are hidden. Callers can be timer threads, so each change is
    /// marshalled to the viewer's thread when needed.
    /// </summary>
    public void HideTickerControls() {
      SignTypes t = SignTypes.None;
      if (CurrentTickerSign != null) {
        t = CurrentTickerSign.SignType;
      }

      if (t != SignTypes.Clock && MyTickerClock.Visible) {
        if (MyTickerClock.InvokeRequired) {
          MyTickerClock.Invoke(new SC.GUI.ThreadSafe.VBool(MyTickerClock.SetVisible), false);
        } else {
          MyTickerClock.SetVisible(false);
        }
      }
      if (t != SignTypes.Image && MyTickerPicture.Visible) {
        if (MyTickerPicture.InvokeRequired) {
          MyTickerPicture.Invoke(new ThreadSafe.VBool(MyTickerPicture.SetVisible), false);
        } else {
          MyTickerPicture.SetVisible(false);
        }
      }
      if (t != SignTypes.TextEffect && MyTickerEffect.Visible) {
        if (MyTickerEffect.InvokeRequired) {
          MyTickerEffect.Invoke(new ThreadSafe.VBool(MyTickerEffect.SetVisible), false);
        } else {
          MyTickerEffect.SetVisible(false);
        }
      }
      if (t != SignTypes.TimeDate && MyTickerTimeDate.Visible) {
        if (MyTickerTimeDate.InvokeRequired) {
          MyTickerTimeDate.Invoke(new ThreadSafe.VBool(MyTickerTimeDate.SetVisible), false);
        } else {
          MyTickerTimeDate.SetVisible(false);
        }
      }
      if (t != SignTypes.Weather && MyTickerWeather.Visible) {
        if (MyTickerWeather.InvokeRequired) {
          MyTickerWeather.Invoke(new ThreadSafe.VBool(MyTickerWeather.SetVisible), false);
        } else {
          MyTickerWeather.SetVisible(false);
        }
      }
      if (t != SignTypes.News && MyTickerNews.Visible) {
        if (MyTickerNews.InvokeRequired) {
          MyTickerNews.Invoke(new ThreadSafe.VBool(MyTickerNews.SetVisible), false);
        } else {
          MyTickerNews.SetVisible(false);
        }
      }
      // The web and Flash holders are tested for null because their creation in the constructor
      // may have failed.
      if (t != SignTypes.Web && MyTickerWeb != null && MyTickerWeb.Visible) {
        if (MyTickerWeb.InvokeRequired) {
          MyTickerWeb.Invoke(new ThreadSafe.VBool(MyTickerWeb.SetVisible), false);
        } else {
          MyTickerWeb.SetVisible(false);
        }
      }
      if (t != SignTypes.Flash && MyTickerFlash != null && MyTickerFlash.Visible) {
        if (MyTickerFlash.InvokeRequired) {
          MyTickerFlash.Invoke(new ThreadSafe.VBool(MyTickerFlash.SetVisible), false);
        } else {
          MyTickerFlash.SetVisible(false);
        }
      }
    }
    /// <summary>
    /// Disposing the timer first means no further tick is scheduled. Clearing the queue drops any
    /// popups still waiting.
    /// </summary>
    public void Stop() {
      if (NextTickerTimer != null) {
        NextTickerTimer.Dispose();
        NextTickerTimer = null;
      }
      HideTickerControls();

      MyCurrentTickerViewer = null;
      MyCurrentTickerSign = null;

      MyPopupQueue.Clear();
    }

    /// <summary>
    /// The layout mirrors OnPaint: the logo takes about a tenth of the width and the clock about an
    /// eighth, and the viewers fill the rest. Example: with Width 1000, Height 60 and a margin of
    /// 10, the logo is 85 wide and the viewers start at 105. The clock is 105 wide, so the band is
    /// 780 by 50. With clock style "none" the band widens to 885.
    /// </summary>
    protected override void OnResize(EventArgs e) {
      int Margin = Style.DefaultMargin;
      Rectangle r = new Rectangle(0, 0, Width, Height);
      Rectangle LogoControl = new Rectangle(r.Left + Margin, r.Top + Margin / 2, (int)(r.Width * 0.1 - (Margin * 1.5)), r.Height - Margin);
      int ControlLeft = Margin;
      if (Playlists.CurrentPlaylist != null && Playlists.CurrentPlaylist.ShowTickerBarLogo) {
        ControlLeft = LogoControl.Right + Margin;
      }
      int ClockWidth = (int)(r.Width * 0.12 - (Margin * 1.5));
      Rectangle TickerControl;
      if (Playlists.CurrentPlaylist != null && Playlists.CurrentPlaylist.TickerClockStyle.ToLower() == "none") {
        TickerControl = new Rectangle(ControlLeft, r.Top + Margin / 2, r.Width - ControlLeft - Margin, r.Height - Margin);
      } else {
        TickerControl = new Rectangle(ControlLeft, r.Top + Margin / 2, r.Width - Margin - ClockWidth - ControlLeft, r.Height - Margin);
      }
      if (MyTickerClock != null) {
        MyTickerClock.Bounds = TickerControl;
      }
      if (MyTickerPicture != null) {
        MyTickerPicture.Bounds = TickerControl;
      }
      if (MyTickerEffect != null) {
        MyTickerEffect.Bounds = TickerControl;
      }
      if (MyTickerTimeDate != null) {
        MyTickerTimeDate.Bounds = TickerControl;
      }
      if (MyTickerWeather != null) {
        MyTickerWeather.Bounds = TickerControl;
      }
      if (MyTickerNews != null) {
        MyTickerNews.Bounds = TickerControl;
      }
      if (MyTickerFlash != null) {
        MyTickerFlash.Bounds = TickerControl;
      }
      if (MyTickerWeb != null) {
        MyTickerWeb.Bounds = TickerControl;
      }
      base.OnResize(e);
    }

    /// <summary>
    /// Disposing the timer here stops further ticks from calling Completed. Both load methods also
    /// return early once IsDisposed is set.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (NextTickerTimer != null) {
        NextTickerTimer.Dispose();
        NextTickerTimer = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Both timer callbacks run on thread-pool threads, which is why the paths below check
    /// InvokeRequired.
    /// </summary>
    private void OnTickerTick(Object State) {
      Completed();
    }
    private void OnPopupTick(Object State) {
      Completed();
    }

    /// <summary>
    /// The new viewer is shown before the others are hidden, with DoEvents in between so each
    /// change can paint. A text effect starts only after its viewer is visible. Callers run this on
    /// the UI thread.
    /// </summary>
    void StartTickerTransition() {
      if (CurrentTickerViewer != null) {
        CurrentTickerViewer.SetVisible(true);
      }
      Application.DoEvents();

      HideTickerControls();
      Application.DoEvents();

      if (CurrentTickerViewer is Effect) {
        MyTickerEffect.StartEffect();
      }
      if (InvokeRequired) {
        Invoke(new SC.GUI.ThreadSafe.VRec(Invalidate));
      } else {
        Invalidate();
      }
    }

    /// <summary>
    /// IsPopup is set by LoadPopupSign and cleared by LoadNextTickerSign, and Completed reads it to
    /// choose between popups and the ticker. The queue holds Sign objects, and a sign already
    /// waiting is not added again.
    /// </summary>
    bool IsPopup = false;
    Queue MyPopupQueue = new Queue();

    public void LoadPopupSign(Signs.Sign NewSign) {
      LoadPopupSign(NewSign, false);
    }
    private void LoadPopupSign(Signs.Sign NewSign, bool FromQueue) {
      // If a sign is showing, the popup waits for that sign to end. If nothing is showing, for
      // example during a blank period or after Stop, it plays at once.
      if (!FromQueue && CurrentTickerSign != null) {
        if (!MyPopupQueue.Contains(NewSign)) {
          MyPopupQueue.Enqueue(NewSign);
        }
        return;
      }

      // The flag is set before any early Completed call below, so skipped popups take the popup
      // branch there.
      IsPopup = true;

      if (NextTickerTimer != null) {
        NextTickerTimer.Dispose();
        NextTickerTimer = null;
      }
      if (IsDisposed)
        return;

      Native.FlushMemory();
      CurrentTickerViewer = null;
      CurrentTickerSign = NewSign;

      if (CurrentTickerSign == null) {
        Console.WriteLine("No Ticker Sign");
        Completed();
        return;
      } else {
        System.Console.WriteLine(CurrentTickerSign.Name);
        SignageClient.Count("TickerSigns", CurrentTickerSign.Name);
        Bitmap img = null;
        string feed = null;
        // Unsupported types or missing content call Completed at once, moving to the next queued
        // popup or finishing. A run of unplayable popups therefore recurses once per item.
        switch (CurrentTickerSign.SignType) {
          case SignTypes.MediaStream:
          case SignTypes.None:
          case SignTypes.WMVideo:
          case SignTypes.QTVideo:
            Completed();
            return;
          // The clock has no end event, so a timer at Duration seconds ends it. For example, a
          // Duration of 15 gives 15000 ms.
          case SignTypes.Clock:
            CurrentTickerViewer = MyTickerClock;
            NextTickerTimer = new System.Threading.Timer(new TimerCallback(OnPopupTick), null,
              CurrentTickerSign.Duration * 1000, CurrentTickerSign.Duration * 1000);
            break;
          case SignTypes.Image:
            img = CurrentTickerSign.GetImage();
            if (img == null) {
              Completed();
              return;
            }
            MyTickerPicture.CurrentImage = img;
            CurrentTickerViewer = MyTickerPicture;
            MyTickerPicture.StartTicker(CurrentTickerSign.Duration);
            break;
          case SignTypes.Flash:
            if (MyTickerFlash == null) {
              Completed();
              return;
            }
            CurrentTickerViewer = MyTickerFlash;
            MyTickerFlash.Play(SignageClient.MediaFolder() + CurrentTickerSign.Media, CurrentTickerSign.Duration,
              CurrentTickerSign.ForceDuration);
            break;
          case SignTypes.TextEffect:
            // A text sign whose effect is None has nothing to animate and is skipped.
            if (((CustomMedia)CurrentTickerSign.GetMedia()).Effect == TextEffects.None) {
              Completed();
              return;
            }
            CurrentTickerViewer = MyTickerEffect;
            MyTickerEffect.CurrentImage = null;
            MyTickerEffect.AddTextEffect((CustomMedia)CurrentTickerSign.GetMedia(), CurrentTickerSign.Duration);
            break;
          case SignTypes.TimeDate:
            CurrentTickerViewer = MyTickerTimeDate;
            MyTickerTimeDate.CurrentImage = null;
            MyTickerTimeDate.Load((TimeDateMedia)CurrentTickerSign.GetMedia(), CurrentTickerSign.Duration);
            break;
          case SignTypes.Weather:
            feed = ((WeatherMedia)CurrentTickerSign.GetMedia()).GetFeed();
            // A null weather feed is skipped, while news and web below also skip an empty feed.
            if (feed == null) {
              Completed();
              return;
            }
            CurrentTickerViewer = MyTickerWeather;
            MyTickerWeather.LoadFeed(((WeatherMedia)CurrentTickerSign.GetMedia()).Name +
              ((WeatherMedia)CurrentTickerSign.GetMedia()).Index, feed, CurrentTickerSign.Duration);
            break;
          case SignTypes.News:
            feed = ((NewsMedia)CurrentTickerSign.GetMedia()).GetFeed();
            if (String.IsNullOrEmpty(feed)) {
              Completed();
              return;
            }
            CurrentTickerViewer = MyTickerNews;
            MyTickerNews.LoadFeed(((NewsMedia)CurrentTickerSign.GetMedia()).Name, feed,
              ((NewsMedia)CurrentTickerSign.GetMedia()).BackColor, ((NewsMedia)CurrentTickerSign.GetMedia()).MaxStories,
              CurrentTickerSign.Duration);
            break;
          case SignTypes.Web:
            feed = ((WebMedia)CurrentTickerSign.GetMedia()).GetFeed();

            if (MyTickerWeb == null || String.IsNullOrEmpty(feed)) {
              Completed();
              return;
            }
            CurrentTickerViewer = MyTickerWeb;
            MyTickerWeb.LoadFeed(feed, CurrentTickerSign.Duration);
            break;
        }
        // Invoke blocks this thread until the transition has run on the UI thread.
        if (InvokeRequired) {
          Invoke(new SC.GUI.ThreadSafe.VEmpty(this.StartTickerTransition), null);
        } else {
          StartTickerTransition();
        }
      }
    }

    /// <summary>
    /// Reads the next ticker sign unless there is no playlist or the player is asleep. The
    /// transition runs in every case, and with no sign it hides all viewers.
    /// </summary>
    public void LoadNextTickerSign() {
      IsPopup = false;

      if (NextTickerTimer != null) {
        NextTickerTimer.Dispose();
        NextTickerTimer = null;
      }
      if (IsDisposed)
        return;

      Native.FlushMemory();
      CurrentTickerViewer = null;

      if (Playlists.CurrentPlaylist != null && !Sleep.IsAsleep) {
        CurrentTickerSign = Playlists.CurrentPlaylist.NextTickerSign();
      } else {
        CurrentTickerSign = null;
      }
      // With nothing to show, the bar tries again every 10 seconds.
      if (CurrentTickerSign == null) {
        Console.WriteLine("No Ticker Sign");
        NextTickerTimer = new System.Threading.Timer(new TimerCallback(OnTickerTick), null,
          10000, 10000);
      } else {
        System.Console.WriteLine(CurrentTickerSign.Name);
        SignageClient.Count("TickerSigns", CurrentTickerSign.Name);
        Bitmap img = null;
        string feed = null;
        // These types have no ticker viewer. The timer holds the slot for Duration seconds while
        // every viewer is hidden.
        switch (CurrentTickerSign.SignType) {
          case SignTypes.MediaStream:
          case SignTypes.None:
          case SignTypes.WMVideo:
          case SignTypes.QTVideo:
            NextTickerTimer = new System.Threading.Timer(new TimerCallback(OnTickerTick), null,
              CurrentTickerSign.Duration * 1000, CurrentTickerSign.Duration * 1000);
            break;
          case SignTypes.Clock:
            CurrentTickerViewer = MyTickerClock;
            NextTickerTimer = new System.Threading.Timer(new TimerCallback(OnTickerTick), null,
              CurrentTickerSign.Duration * 1000, CurrentTickerSign.Duration * 1000);
            break;
          case SignTypes.Image:
            img = CurrentTickerSign.GetImage();
            if (img == null) {
              // Unlike the popup path, missing content here gives a 10 second blank instead of an
              // immediate skip.
              PlayTickerBlank();
            } else {
              MyTickerPicture.CurrentImage = img;
              CurrentTickerViewer = MyTickerPicture;
              MyTickerPicture.StartTicker(CurrentTickerSign.Duration);
            }
            break;
          case SignTypes.Flash:
            if (MyTickerFlash == null) {
              PlayTickerBlank();
            } else {
              CurrentTickerViewer = MyTickerFlash;
              MyTickerFlash.Play(SignageClient.MediaFolder() + CurrentTickerSign.Media, CurrentTickerSign.Duration,
                CurrentTickerSign.ForceDuration);
            }
            break;
          case SignTypes.TextEffect:
            if (((CustomMedia)CurrentTickerSign.GetMedia()).Effect == TextEffects.None) {
              PlayTickerBlank();
            } else {
              CurrentTickerViewer = MyTickerEffect;
              MyTickerEffect.CurrentImage = null;
              MyTickerEffect.AddTextEffect((CustomMedia)CurrentTickerSign.GetMedia(), CurrentTickerSign.Duration);
            }
            break;
          case SignTypes.TimeDate:
            CurrentTickerViewer = MyTickerTimeDate;
            MyTickerTimeDate.CurrentImage = null;
            MyTickerTimeDate.Load((TimeDateMedia)CurrentTickerSign.GetMedia(), CurrentTickerSign.Duration);
            break;
          case SignTypes.Weather:
            feed = ((WeatherMedia)CurrentTickerSign.GetMedia()).GetFeed();
            if (feed == null) {
              PlayTickerBlank();
            } else {
              CurrentTickerViewer = MyTickerWeather;
              MyTickerWeather.LoadFeed(((WeatherMedia)CurrentTickerSign.GetMedia()).Name +
                ((WeatherMedia)CurrentTickerSign.GetMedia()).Index, feed, CurrentTickerSign.Duration);
            }
            break;
          case SignTypes.News:
            feed = ((NewsMedia)CurrentTickerSign.GetMedia()).GetFeed();
            if (String.IsNullOrEmpty(feed)) {
              PlayTickerBlank();
            } else {
              CurrentTickerViewer = MyTickerNews;
              MyTickerNews.LoadFeed(((NewsMedia)CurrentTickerSign.GetMedia()).Name, feed,
                ((NewsMedia)CurrentTickerSign.GetMedia()).BackColor, ((NewsMedia)CurrentTickerSign.GetMedia()).MaxStories,
                CurrentTickerSign.Duration);
            }
            break;
          case SignTypes.Web:
            feed = ((WebMedia)CurrentTickerSign.GetMedia()).GetFeed();

            if (MyTickerWeb == null || String.IsNullOrEmpty(feed)) {
              PlayTickerBlank();
            } else {
              CurrentTickerViewer = MyTickerWeb;
              MyTickerWeb.LoadFeed(feed, CurrentTickerSign.Duration);
            }
            break;
        }
      }
      if (InvokeRequired) {
        Invoke(new SC.GUI.ThreadSafe.VEmpty(this.StartTickerTransition), null);
      } else {
        StartTickerTransition();
      }
    }
    /// <summary>
    /// Clearing the sign and viewer makes the transition hide every viewer. It also lets a popup
    /// arriving during the blank play at once, and a 10 second timer moves on.
    /// </summary>
    void PlayTickerBlank() {
      CurrentTickerSign = null;
      CurrentTickerViewer = null;
      NextTickerTimer = new System.Threading.Timer(new TimerCallback(OnTickerTick), null,
        10000, 10000);
    }

    /// <summary>
    /// Repaints only the clock area. With Width 1000 and a half-margin of 5, the clock is 112 wide
    /// starting at x 883.
    /// </summary>
    public void PaintClock() {
      Rectangle r;
      int offset = 25;

      offset = Playlists.CurrentPlaylist.TickerBarWidth;

      r = new Rectangle(0, 0, Width, Height);
      int margin = Style.DefaultMargin / 2;

      int ClockWidth = (int)(r.Width * 0.12 - (margin * 1.5));
      Rectangle ClockControl = new Rectangle(r.Width - margin - ClockWidth, r.Top + margin / 2, ClockWidth, r.Height - margin);

      if (InvokeRequired) {
        Invoke(new SC.GUI.ThreadSafe.VRec(Invalidate), ClockControl);
      } else {
        Invalidate(ClockControl);
      }
    }
    /// <summary>
    /// Nothing is drawn without a playlist. The gradient runs left to right, and the logo falls
    /// back to the built-in white logo when none is set or the image can't be loaded.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) {
      Rectangle r = new Rectangle(0, 0, Width, Height);
      int margin = Style.DefaultMargin / 2;

      if (Playlists.CurrentPlaylist != null) {
        LinearGradientBrush b = new LinearGradientBrush(r, Playlists.CurrentPlaylist.TickerBarColor, Playlists.CurrentPlaylist.TickerBarColorFade, 0f);
        e.Graphics.FillRectangle(b, r);
        b.Dispose();

        if (Playlists.CurrentPlaylist.ShowTickerBarLogo) {
          Rectangle LogoControl = new Rectangle(r.Left + margin, r.Top + margin / 2, (int)(r.Width * 0.1 - (margin * 1.5)), r.Height - margin);

          string logo = Playlists.CurrentPlaylist.TickerBarLogo;

          if (String.IsNullOrEmpty(logo)) {
            Art.DrawImageInMiddle(e.Graphics, AppSettings.LogoWhite, LogoControl, 0);
          } else {
            logo = SignageClient.MediaFolder() + logo;
            Bitmap img = ImageCache.GetImage(logo);
            if (img != null) {
              Art.DrawImageInMiddle(e.Graphics, img, LogoControl, 0);
            } else {
              Art.DrawImageInMiddle(e.Graphics, AppSettings.LogoWhite, LogoControl, 0);
            }
          }
        }

        int ClockWidth = (int)(r.Width * 0.12 - (margin * 1.5));

        // This rectangle is shifted 6 right and narrowed by 8 from the one PaintClock invalidates,
        // so the clock lies inside the repainted area.
        Rectangle ClockControl = new Rectangle(r.Width - margin - ClockWidth + 6, r.Top + margin / 2, ClockWidth - 8, r.Height - margin);

        TimeDateViewer.DrawTimeDate(e.Graphics, ClockControl, Playlists.CurrentPlaylist.TickerClockStyle, true, Playlists.CurrentPlaylist.TickerTwentyFourHour);
      }
    }
  }
}
