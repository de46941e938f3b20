/*
 * Shows one sign at a time in a side bar, taken either from the current playlist's rotation or
 * from popup requests. One viewer per sign type is created hidden, and all of them are stacked
 * over the same rectangle. LoadNextInfoSign or LoadPopupSign picks the viewer for the sign's type
 * and starts it, with either a duration timer or the viewer's own playback. StartInfoTransition
 * then shows that viewer and hides the rest. Every end path, whether a viewer's Ended event or a
 * timer tick, leads into Completed, which plays the next queued popup, ends popup mode through
 * Stop and OnPopupComplete, or moves rotation on. These paths share the current sign, the current
 * viewer, the single NextInfoTimer, the popup flag and the popup queue; timer callbacks run on
 * thread-pool threads, so visibility changes and repaints go through Invoke when required.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Threading;
using Teltevex.Client.GUI;
using Teltevex.Client;
using Teltevex.Client.TouchGUI;
using Teltevex.Client.GUI.Utilities;
using Teltevex.Signage.Players;
using Teltevex.Signage.Signs;
using Teltevex.Signage.News;
using Teltevex.Signage.Weather;
using Teltevex.Signage.TimeDate;
using Timer = System.Threading.Timer;
using VBool = Teltevex.Client.GUI.ThreadSafe.VBool;
using VRec = Teltevex.Client.GUI.ThreadSafe.VRec;
using VEmpty = Teltevex.Client.GUI.ThreadSafe.VEmpty;

namespace Teltevex.Signage
{
    class InfoBar : Control
    {
        /// <summary>
        /// The Windows Media, QuickTime, Flash and web holders can be null after construction: the
        /// Windows Media one when it reports not loaded, and any of the four when its constructor
        /// throws. Every later use checks for null first.
        /// </summary>
        private WMPHolder MyInfoWMVideo;
        private QTHolder MyInfoQTVideo;
        private Clock MyInfoClock;
        private Picture MyInfoPicture;
        private TimeDateViewer MyInfoTimeDate;
        private FlashHolder MyInfoFlash;
        private WebHolder MyInfoWeb;
        private Effect MyInfoEffect;
        private WeatherViewer MyInfoWeather;
        private NewsViewer MyInfoNews;        
        /// <summary>
        /// The sign on screen, or null when nothing is showing. LoadPopupSign reads this to decide
        /// whether a popup plays at once or waits in the queue.
        /// </summary>
        private Sign MyCurrentInfoSign = null;
        /// <summary>
        /// The viewer that StartInfoTransition makes visible. It stays null for None signs, blank
        /// slots and skipped signs, so every viewer gets hidden.
        /// </summary>
        private SignViewer MyCurrentInfoViewer = null;
        /// <summary>
        /// The only timer, shared by rotation and popups. Each load path, Stop and Dispose dispose
        /// the old one before anything else, so at most one tick is pending. It is a
        /// System.Threading.Timer, so its callback runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private Timer NextInfoTimer = null;
        /// <summary>
        /// True after a load through the popup path and false after a rotation load. Completed uses
        /// it to choose between draining popups and advancing rotation.
        /// </summary>
        private bool IsPopup = false;
        /// <summary>
        /// Non-generic queue of Sign objects holding popups that wait for the current item to end;
        /// Stop empties it.
        /// </summary>
        private Queue MyPopupQueue = new Queue();

        /// <summary>
        /// Raised by Completed once the popup queue is empty and the bar has been stopped. It may
        /// be raised on a timer thread, so handlers that touch controls must marshal themselves.
        /// </summary>
        public event SimpleEventHandler OnPopupComplete;

        /// <summary>
        /// OptimizedDoubleBuffer, UserPaint and AllPaintingInWmPaint let OnPaint draw the gradient
        /// without flicker. ResizeRedraw repaints the whole control on resize, because the logo and
        /// clock bands scale with the height.
        /// </summary>
        public InfoBar()
        {
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.BackColor = Color.Black;
            try
            {
                // If the player is created but IsLoaded is false, the field is set to null and its
                // Ended handler and child control are never used. If creation throws, the error is
                // reported and the field stays null.
                MyInfoWMVideo = new WMPHolder();
                if (MyInfoWMVideo.IsLoaded)
                {
                    MyInfoWMVideo.Ended += new EventHandler(MyInfoWMVideo_Ended);
                    MyInfoWMVideo.Visible = false;
                    this.Controls.Add(MyInfoWMVideo);
                }
                else
                    MyInfoWMVideo = null;
            }
            catch (Exception ex)
            {
                SignageClient.AddError("Unable to create Windows Media Player.", ex.Message, true);
            }
            try
            {
                MyInfoQTVideo = new QTHolder();
                MyInfoQTVideo.Ended += new EventHandler(MyInfoQTVideo_Ended);
                MyInfoQTVideo.Visible = false;
                this.Controls.Add(MyInfoQTVideo);
            }
            catch (Exception ex)
            {
                SignageClient.AddError("Unable to create Quicktime player.", ex.Message, true);
            }
            try
            {
                MyInfoFlash = new FlashHolder();
                MyInfoFlash.Ended += new EventHandler(MyInfoFlash_Ended);
                MyInfoFlash.Visible = false;
                this.Controls.Add(MyInfoFlash);
            }
            catch (Exception ex)
            {
                SignageClient.AddError("Unable to create Flash player.", ex.Message, true);
            }
            try
            {
                MyInfoWeb = new WebHolder();
                MyInfoWeb.Ended += new EventHandler(MyInfoWeb_Ended);
                MyInfoWeb.Visible = false;
                this.Controls.Add(MyInfoWeb);
            }
            catch (Exception ex)
            {
                SignageClient.AddError("Unable to create web broswer.", ex.Message, true);
            }
            // The remaining viewers are created outside any try, so they are never null afterwards
            // and a failure here propagates out of the constructor. Clock and Picture have no
            // Ended event; their items end by timer.
            MyInfoClock = new Clock();
            this.Controls.Add(MyInfoClock);
            MyInfoClock.Visible = false;
            MyInfoPicture = new Picture(true);
            this.Controls.Add(MyInfoPicture);
            MyInfoPicture.Visible = false;
            MyInfoEffect = new Effect();
            this.Controls.Add(MyInfoEffect);
            MyInfoEffect.Visible = false;
            MyInfoEffect.Ended += new EventHandler(MyInfoEffect_Ended);
            MyInfoTimeDate = new TimeDateViewer();
            this.Controls.Add(MyInfoTimeDate);
            MyInfoTimeDate.Visible = false;
            MyInfoTimeDate.Ended += new EventHandler(MyInfoTimeDate_Ended);
            MyInfoWeather = new WeatherViewer(true);
            this.Controls.Add(MyInfoWeather);
            MyInfoWeather.Visible = false;
            MyInfoWeather.Ended += new EventHandler(MyInfoWeather_Ended);
            MyInfoNews = new NewsViewer(true);
            this.Controls.Add(MyInfoNews);
            MyInfoNews.Visible = false;
            MyInfoNews.Ended += new EventHandler(MyInfoNews_Ended);
        }

        /// <summary>
        /// Each viewer's end event goes straight to Completed. These may arrive on whatever thread
        /// the viewer raises them from.
        /// </summary>
        void MyInfoWeather_Ended(object sender, EventArgs e) { Completed(); }
        void MyInfoNews_Ended(object sender, EventArgs e) { Completed(); }
        void MyInfoEffect_Ended(object sender, EventArgs e) { Completed(); }
        void MyInfoTimeDate_Ended(object sender, EventArgs e) { Completed(); }
        void MyInfoFlash_Ended(object sender, EventArgs e) { Completed(); }
        void MyInfoWeb_Ended(object sender, EventArgs e) { Completed(); }

        /// <summary>
        /// Plain wrappers over the backing fields. Stop and the field initialisers use the fields
        /// directly, with the same effect.
        /// </summary>
        private Sign CurrentInfoSign
        {
            get { return MyCurrentInfoSign; }
            set { MyCurrentInfoSign = value; }
        }
        private SignViewer CurrentInfoViewer
        {
            get { return MyCurrentInfoViewer; }
            set { MyCurrentInfoViewer = value; }
        }
        void MyInfoQTVideo_Ended(object sender, EventArgs e)
        {
            Completed();
        }
        void MyInfoWMVideo_Ended(object sender, EventArgs e)
        {
            Completed();
        }
        /// <summary>
        /// The single end-of-item step, reached from every Ended handler, from both timer ticks,
        /// and directly from load paths that cannot show their sign. It can run on a timer thread.
        /// </summary>
        private void Completed()
        {
            Console.WriteLine("Completed");
            // In popup mode, or when a popup waits after a rotation item, the next queued popup is
            // loaded with FromQueue true, so it plays at once instead of being queued again. When
            // the queue is empty, Stop clears the bar and OnPopupComplete is raised. Rotation is
            // not restarted here; that is left to the handler.
            if (IsPopup || MyPopupQueue.Count > 0)
            {
                Console.WriteLine(MyPopupQueue.Count);
                if (MyPopupQueue.Count > 0)
                    LoadPopupSign((Sign)MyPopupQueue.Dequeue(), true);
                else
                {
                    Stop();
                    if (OnPopupComplete != null)
                        OnPopupComplete(this);
                }
            }
            else
                LoadNextInfoSign();
        }
        /// <summary>
        /// Hides every visible viewer except the one matching the current sign's type; with no
        /// current sign the type is None and all viewers are hidden. Each hide goes through Invoke
        /// when required, because this runs from timer threads too.
        /// </summary>
        public void HideInfoControls()
        {
            Signs.SignTypes SelectedType = SignTypes.None;
            if (CurrentInfoSign != null)
                SelectedType = CurrentInfoSign.SignType;
            // MediaStream and WMVideo both play in the Windows Media holder, so neither type hides
            // it. The Windows Media, QuickTime, Flash and web holders are null-checked because
            // their creation in the constructor can fail and leave them null.
            if (SelectedType != SignTypes.WMVideo && SelectedType != SignTypes.MediaStream && MyInfoWMVideo != null && MyInfoWMVideo.Visible)
            {
                if (MyInfoWMVideo.InvokeRequired)
                    MyInfoWMVideo.Invoke(new VBool(MyInfoWMVideo.SetVisible), new object[] { false });
                else
                    MyInfoWMVideo.SetVisible(false);
            }
            if (SelectedType != SignTypes.QTVideo && MyInfoQTVideo != null && MyInfoQTVideo.Visible)
            {
                if (MyInfoQTVideo.InvokeRequired)
                    MyInfoQTVideo.Invoke(new VBool(MyInfoQTVideo.SetVisible), new object[] { false });
                else
                    MyInfoQTVideo.SetVisible(false);
            }
            // The clock, picture, effect, time/date, weather and news viewers are always created,
            // so they need no null check.
            if (SelectedType != SignTypes.Clock && MyInfoClock.Visible)
            {
                if (MyInfoClock.InvokeRequired)
                    MyInfoClock.Invoke(new VBool(MyInfoClock.SetVisible), new object[] { false });
                else
                    MyInfoClock.SetVisible(false);
            }
            if (SelectedType != SignTypes.Image && MyInfoPicture.Visible)
            {
                if (MyInfoPicture.InvokeRequired)
                    MyInfoPicture.Invoke(new VBool(MyInfoPicture.SetVisible), new object[] { false });
                else
                    MyInfoPicture.SetVisible(false);
            }
            if (SelectedType != SignTypes.TextEffect && MyInfoEffect.Visible)
            {
                if (MyInfoEffect.InvokeRequired)
                    MyInfoEffect.Invoke(new VBool(MyInfoEffect.SetVisible), new object[] { false });
                else
                    MyInfoEffect.SetVisible(false);
            }
            if (SelectedType != SignTypes.TimeDate && MyInfoTimeDate.Visible)
            {
                if (MyInfoTimeDate.InvokeRequired)
                    MyInfoTimeDate.Invoke(new VBool(MyInfoTimeDate.SetVisible), new object[] { false });
                else
                    MyInfoTimeDate.SetVisible(false);
            }
            if (SelectedType != SignTypes.Weather && MyInfoWeather.Visible)
            {
                if (MyInfoWeather.InvokeRequired)
                    MyInfoWeather.Invoke(new VBool(MyInfoWeather.SetVisible), new object[] { false });
                else
                    MyInfoWeather.SetVisible(false);
            }
            if (SelectedType != SignTypes.News && MyInfoNews.Visible)
            {
                if (MyInfoNews.InvokeRequired)
                    MyInfoNews.Invoke(new VBool(MyInfoNews.SetVisible), new object[] { false });
                else
                    MyInfoNews.SetVisible(false);
            }
            if (SelectedType != SignTypes.Web && MyInfoWeb != null && MyInfoWeb.Visible)
            {
                if (MyInfoWeb.InvokeRequired)
                    MyInfoWeb.Invoke(new VBool(MyInfoWeb.SetVisible), new object[] { false });
                else
                    MyInfoWeb.SetVisible(false);
            }
            if (SelectedType != SignTypes.Flash && MyInfoFlash != null && MyInfoFlash.Visible)
            {
                if (MyInfoFlash.InvokeRequired)
                    MyInfoFlash.Invoke(new VBool(MyInfoFlash.SetVisible), new object[] { false });
                else
                    MyInfoFlash.SetVisible(false);
            }
        }
        /// <summary>
        /// The timer is disposed first, so no later tick can re-enter Completed. HideInfoControls
        /// runs while the current sign is still set, so the viewer matching its type is left as it
        /// is; the sign and viewer are cleared only afterwards.
        /// </summary>
        public void Stop()
        {
            if (NextInfoTimer != null)
            {
                NextInfoTimer.Dispose();
                NextInfoTimer = null;
            }
            HideInfoControls();

            MyCurrentInfoViewer = null;
            MyCurrentInfoSign = null;
            // Popups still waiting are dropped, not played.
            MyPopupQueue.Clear();
        }
        /// <summary>
        /// Lays every viewer over the area between the logo band and the clock band. Example with
        /// Height 800, margin 10 and the logo shown: the logo band is 10 to 115 (height (int)(120 -
        /// 15) = 105), so viewer_top = 125. viewer_bottom = (int)(200 - 15) = 185, giving a viewer
        /// height of 800 - 125 - 10 - 185 = 480. The viewers end at 605, exactly where OnPaint's
        /// clock band begins.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            int margin = Style.DefaultMargin;
            Rectangle bounds = new Rectangle(0, 0, Width, Height);
            Rectangle Logobounds = new Rectangle(bounds.Left + margin, bounds.Top + margin, bounds.Width - margin - margin, (int)(bounds.Height * 0.15 - margin * 1.5));
            int viewer_top = margin;
            if (Playlists.CurrentPlaylist != null && Playlists.CurrentPlaylist.ShowInfoBarLogo)
            {
                viewer_top = Logobounds.Bottom + margin;
            }
            int viewer_bottom = (int)(bounds.Height * 0.25 - margin * 1.5);
            Rectangle viewerbounds;
            // With clock style "none" the viewers reach down to bounds.Bottom - margin, taking
            // over the clock band; with the numbers above that is a height of 790 - 125 = 665.
            if (Playlists.CurrentPlaylist != null && Playlists.CurrentPlaylist.InfoClockStyle.ToLower() == "none")
            {
                viewerbounds = new Rectangle(bounds.Left + margin, viewer_top, bounds.Width - margin - margin, bounds.Bottom - margin - viewer_top);
            }
            else
            {
                viewerbounds = new Rectangle(bounds.Left + margin, viewer_top, bounds.Width - margin - margin, bounds.Height - viewer_top - margin - viewer_bottom);
            }
            // Null checks are needed only for the four optional holders, but every viewer is
            // checked alike.
            if (MyInfoWMVideo != null)
            {
                MyInfoWMVideo.Bounds = viewerbounds;
            }
            if (MyInfoQTVideo != null)
            {
                MyInfoQTVideo.Bounds = viewerbounds;
            }
            if (MyInfoClock != null)
            {
                MyInfoClock.Bounds = viewerbounds;
            }
            if (MyInfoPicture != null)
            {
                MyInfoPicture.Bounds = viewerbounds;
            }
            if (MyInfoEffect != null)
            {
                MyInfoEffect.Bounds = viewerbounds;
            }
            if (MyInfoTimeDate != null)
            {
                MyInfoTimeDate.Bounds = viewerbounds;
            }
            if (MyInfoWeather != null)
            {
                MyInfoWeather.Bounds = viewerbounds;
            }
            if (MyInfoNews != null)
            {
                MyInfoNews.Bounds = viewerbounds;
            }
            if (MyInfoFlash != null)
            {
                MyInfoFlash.Bounds = viewerbounds;
            }
            if (MyInfoWeb != null)
            {
                MyInfoWeb.Bounds = viewerbounds;
            }
            // Bounds are set before the base call. ResizeRedraw already invalidates the background
            // for the new size.
            base.OnResize(e);
        }
        /// <summary>
        /// Disposing the timer here stops a tick from calling Completed on a disposed control. The
        /// load paths also return early once IsDisposed is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (NextInfoTimer != null)
            {
                NextInfoTimer.Dispose();
                NextInfoTimer = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Both ticks come from a periodic timer whose period equals its due time. The load that
        /// Completed triggers replaces the timer, so each timer normally fires once.
        /// </summary>
        private void OnInfoTick(Object State)
        {
            Completed();
        }
        private void OnPopupTick(Object State)
        {
            Completed();
        }
        /// <summary>
        /// The new viewer is shown before the others are hidden, because all of them share the same
        /// bounds and this avoids an empty frame between items. Application.DoEvents pumps pending
        /// messages after each step, so the show and the hides are painted in that order.
        /// </summary>
        private void StartInfoTransition()
        {
            if (CurrentInfoViewer != null)
            {
                if (CurrentInfoViewer.InvokeRequired)
                    CurrentInfoViewer.Invoke(new VBool(CurrentInfoViewer.SetVisible), new object[] { true });
                else
                    CurrentInfoViewer.SetVisible(true);
            }
            Application.DoEvents();
            HideInfoControls();
            Application.DoEvents();
            // Only the text effect needs an explicit start, and only once it is visible; other
            // viewers were started during loading.
            if (CurrentInfoViewer is Teltevex.Signage.Signs.Effect)
                MyInfoEffect.StartEffect();
            // Repaints the gradient, logo and clock behind the viewers, marshalled to the UI
            // thread when called from a timer thread.
            if (InvokeRequired)
                this.Invoke(new VRec(this.Invalidate));
            else
                this.Invalidate();
        }
        /// <summary>
        /// Public entry point for a new popup. FromQueue is false, so the popup queues if anything
        /// is showing.
        /// </summary>
        public void LoadPopupSign(Sign NewSign)
        {
            LoadPopupSign(NewSign, false);
        }
        private void LoadPopupSign(Sign NewSign, bool FromQueue)
        {
            // A popup that arrives while any item is showing, rotation or popup, only waits in the
            // queue. A sign already queued, as judged by Queue.Contains (Equals), is not added
            // twice. Only Completed reads the queue, when the current item ends.
            if (!FromQueue && CurrentInfoSign != null)
            {
                if (!MyPopupQueue.Contains(NewSign))
                    MyPopupQueue.Enqueue(NewSign);
            }
            else
            {
                // IsPopup is set before any early exit, so a Completed raised by a sign that
                // cannot be shown stays in the popup branch and moves on to the next queued popup.
                IsPopup = true;
                if (NextInfoTimer != null)
                {
                    NextInfoTimer.Dispose();
                    NextInfoTimer = null;
                }
                // Checked after the old timer is gone, so a disposed bar stops cleanly with no
                // pending tick.
                if (IsDisposed)
                    return;
                Native.FlushMemory();

                CurrentInfoViewer = null;
                CurrentInfoSign = NewSign;
                // A null popup goes straight to Completed, which plays the next queued popup or
                // stops and raises OnPopupComplete.
                if (CurrentInfoSign == null)
                {
                    Console.WriteLine("No Info Sign");
                    Completed();
                    return;
                }
                else
                    Console.WriteLine(CurrentInfoSign.Name);
                // The sign is counted under "InfoSigns" before its type is checked, so popups that
                // are then skipped are still counted.
                SignageClient.Count("InfoSigns", CurrentInfoSign.Name);
                Bitmap TempImage = null;
                string HTML = null;
                // Unlike rotation, a popup that cannot be shown calls Completed at once instead of
                // waiting through a blank slot. Clock and Image end by timer: a Duration of 15
                // gives a due time and period of 15000 ms. The other types end when their viewer
                // raises Ended.
                switch (CurrentInfoSign.SignType)
                {
                    // A None popup shows nothing and ends at once without a transition.
                    case Teltevex.Signage.Signs.SignTypes.None:
                        Completed();
                        return;
                    case Teltevex.Signage.Signs.SignTypes.Clock:
                        CurrentInfoViewer = MyInfoClock;
                        NextInfoTimer = new Timer(new TimerCallback(OnPopupTick), null, CurrentInfoSign.Duration * 1000, CurrentInfoSign.Duration * 1000);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Image:
                        TempImage = CurrentInfoSign.GetImage();
                        if (TempImage == null)
                        {
                            Completed();
                            return;
                        }
                        MyInfoPicture.CurrentImage = TempImage;
                        CurrentInfoViewer = MyInfoPicture;
                        NextInfoTimer = new Timer(new TimerCallback(OnPopupTick), null, CurrentInfoSign.Duration * 1000, CurrentInfoSign.Duration * 1000);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Flash:
                        if (MyInfoFlash == null)
                        {
                            Completed();
                            return;
                        }
                        else
                        {
                            CurrentInfoViewer = MyInfoFlash;
                            // The Flash file is looked up under the media folder; Duration and
                            // ForceDuration go to the holder, which ends the item through its
                            // Ended event.
                            MyInfoFlash.Play(SignageClient.MediaFolder() + CurrentInfoSign.Media, CurrentInfoSign.Duration, CurrentInfoSign.ForceDuration);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.WMVideo:
                        if (MyInfoWMVideo == null)
                        {
                            Completed();
                            return;
                        }
                        else
                        {
                            CurrentInfoViewer = MyInfoWMVideo;
                            // WMVideo plays a file under the media folder, while MediaStream plays
                            // the stream's Url. Both use the same holder and differ in the last
                            // Play argument.
                            MyInfoWMVideo.Play(SignageClient.MediaFolder() + CurrentInfoSign.Media, CurrentInfoSign.Duration, CurrentInfoSign.ForceDuration, false);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.MediaStream:
                        if (MyInfoWMVideo == null)
                        {
                            Completed();
                            return;
                        }
                        else
                        {
                            CurrentInfoViewer = MyInfoWMVideo;
                            MyInfoWMVideo.Play(((Teltevex.Signage.Signs.MediaStream)CurrentInfoSign.GetMedia()).Url, CurrentInfoSign.Duration, CurrentInfoSign.ForceDuration, true);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.QTVideo:
                        if (MyInfoQTVideo == null)
                        {
                            Completed();
                            return;
                        }
                        else
                        {
                            CurrentInfoViewer = MyInfoQTVideo;
                            // QuickTime gets only the file path, no duration, so the item lasts
                            // until the holder raises Ended.
                            MyInfoQTVideo.Play(SignageClient.MediaFolder() + CurrentInfoSign.Media);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.TextEffect:
                        // A text effect whose Effect is None has nothing to animate and is
                        // skipped.
                        if (((CustomMedia)CurrentInfoSign.GetMedia()).Effect == Teltevex.Signage.Signs.TextEffects.None)
                        {
                            Completed();
                            return;
                        }
                        CurrentInfoViewer = MyInfoEffect;
                        // The previous image is cleared before the new effect is added.
                        MyInfoEffect.CurrentImage = null;
                        MyInfoEffect.AddTextEffect((Teltevex.Signage.Signs.CustomMedia)CurrentInfoSign.GetMedia(), CurrentInfoSign.Duration);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.TimeDate:
                        CurrentInfoViewer = MyInfoTimeDate;
                        MyInfoTimeDate.CurrentImage = null;
                        MyInfoTimeDate.Load((Teltevex.Signage.Signs.TimeDateMedia)CurrentInfoSign.GetMedia(), CurrentInfoSign.Duration);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Weather:
                        // Weather is skipped only when the feed is null, while News and Web also
                        // skip an empty string; an empty weather feed is still loaded.
                        HTML = ((WeatherMedia)CurrentInfoSign.GetMedia()).GetFeed();
                        if (HTML == null)
                        {
                            Completed();
                            return;
                        }
                        CurrentInfoViewer = MyInfoWeather;
                        // The feed is keyed by the media's Name joined with its Index.
                        MyInfoWeather.LoadFeed(((WeatherMedia)CurrentInfoSign.GetMedia()).Name + ((WeatherMedia)CurrentInfoSign.GetMedia()).Index, HTML, CurrentInfoSign.Duration);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.News:
                        HTML = ((NewsMedia)CurrentInfoSign.GetMedia()).GetFeed();
                        if (string.IsNullOrEmpty(HTML))
                        {
                            Completed();
                            return;
                        }
                        CurrentInfoViewer = MyInfoNews;
                        MyInfoNews.LoadFeed(((NewsMedia)CurrentInfoSign.GetMedia()).Name, HTML, ((NewsMedia)CurrentInfoSign.GetMedia()).BackColor, ((NewsMedia)CurrentInfoSign.GetMedia()).MaxStories, CurrentInfoSign.Duration);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Web:
                        HTML = ((WebMedia)CurrentInfoSign.GetMedia()).GetFeed();
                        if (MyInfoWeb == null || string.IsNullOrEmpty(HTML))
                        {
                            Completed();
                            return;
                        }
                        CurrentInfoViewer = MyInfoWeb;
                        MyInfoWeb.LoadFeed(HTML, CurrentInfoSign.Duration);
                        break;
                }

                // Only signs that reached a viewer or a timer get here; the early returns have
                // already handed control to Completed.
                if (InvokeRequired)
                    Invoke(new VEmpty(StartInfoTransition));
                else
                    StartInfoTransition();
            }
        }
        /// <summary>
        /// Rotation path, called from Completed when no popup is active or queued, and public for
        /// starting rotation. IsPopup is cleared first so the next Completed advances rotation
        /// again.
        /// </summary>
        public void LoadNextInfoSign() 
        {
            Console.WriteLine("Load Next Info Sign");
            IsPopup = false;
            if (NextInfoTimer != null)
            {
                NextInfoTimer.Dispose();
                NextInfoTimer = null;
            }

            if (IsDisposed)
                return;
            Native.FlushMemory();

            CurrentInfoViewer = null;
            // With no playlist, or while asleep, no sign is drawn. The bar then polls every 10
            // seconds, and StartInfoTransition, with a null viewer, hides every viewer.
            if (Playlists.CurrentPlaylist != null && !Sleep.IsAsleep)
                CurrentInfoSign = Playlists.CurrentPlaylist.NextInfoSign();
            else
                CurrentInfoSign = null;
            if (CurrentInfoSign == null)
            {
                Console.WriteLine("No Info Sign");
                NextInfoTimer = new Timer(new TimerCallback(OnInfoTick), null, 10000, 10000);
            }
            else
            {
                Console.WriteLine(CurrentInfoSign.Name);
                SignageClient.Count("InfoSigns", CurrentInfoSign.Name);
                Bitmap TempImage = null;
                string HTML = null;
                // A sign that cannot be shown becomes a 10-second blank slot through
                // PlayInfoBlank, not an immediate skip as for popups. A None sign holds the bar
                // empty for its own Duration.
                switch (CurrentInfoSign.SignType)
                {
                    case Teltevex.Signage.Signs.SignTypes.None:
                        NextInfoTimer = new Timer(new TimerCallback(OnInfoTick), null, CurrentInfoSign.Duration * 1000, CurrentInfoSign.Duration * 1000);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Clock:
                        CurrentInfoViewer = MyInfoClock;
                        NextInfoTimer = new Timer(new TimerCallback(OnInfoTick), null, CurrentInfoSign.Duration * 1000, CurrentInfoSign.Duration * 1000);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Image:
                        TempImage = CurrentInfoSign.GetImage();
                        if (TempImage == null)
                            PlayInfoBlank();
                        else
                        {
                            MyInfoPicture.CurrentImage = TempImage;
                            CurrentInfoViewer = MyInfoPicture;
                            NextInfoTimer = new Timer(new TimerCallback(OnInfoTick), null, CurrentInfoSign.Duration * 1000, CurrentInfoSign.Duration * 1000);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Flash:
                        if (MyInfoFlash == null)
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoFlash;
                            MyInfoFlash.Play(SignageClient.MediaFolder() + CurrentInfoSign.Media, CurrentInfoSign.Duration, CurrentInfoSign.ForceDuration);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.WMVideo:
                        if (MyInfoWMVideo == null)
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoWMVideo;
                            MyInfoWMVideo.Play(SignageClient.MediaFolder() + CurrentInfoSign.Media, CurrentInfoSign.Duration, CurrentInfoSign.ForceDuration, false);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.MediaStream:
                        if (MyInfoWMVideo == null)
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoWMVideo;
                            MyInfoWMVideo.Play(((Teltevex.Signage.Signs.MediaStream)CurrentInfoSign.GetMedia()).Url, CurrentInfoSign.Duration, CurrentInfoSign.ForceDuration, true);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.QTVideo:
                        if (MyInfoQTVideo == null)
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoQTVideo;
                            MyInfoQTVideo.Play(SignageClient.MediaFolder() + CurrentInfoSign.Media);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.TextEffect:
                        if (((CustomMedia)CurrentInfoSign.GetMedia()).Effect == Teltevex.Signage.Signs.TextEffects.None)
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoEffect;
                            MyInfoEffect.CurrentImage = null;
                            MyInfoEffect.AddTextEffect((Teltevex.Signage.Signs.CustomMedia)CurrentInfoSign.GetMedia(), CurrentInfoSign.Duration);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.TimeDate:
                        CurrentInfoViewer = MyInfoTimeDate;
                        MyInfoTimeDate.CurrentImage = null;
                        MyInfoTimeDate.Load((Teltevex.Signage.Signs.TimeDateMedia)CurrentInfoSign.GetMedia(), CurrentInfoSign.Duration);
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Weather:
                        HTML = ((WeatherMedia)CurrentInfoSign.GetMedia()).GetFeed();
                        if (HTML == null)
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoWeather;
                            MyInfoWeather.LoadFeed(((WeatherMedia)CurrentInfoSign.GetMedia()).Name + ((WeatherMedia)CurrentInfoSign.GetMedia()).Index, HTML, CurrentInfoSign.Duration);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.News:
                        HTML = ((NewsMedia)CurrentInfoSign.GetMedia()).GetFeed();
                        if (string.IsNullOrEmpty(HTML))
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoNews;
                            MyInfoNews.LoadFeed(((NewsMedia)CurrentInfoSign.GetMedia()).Name, HTML, ((NewsMedia)CurrentInfoSign.GetMedia()).BackColor, ((NewsMedia)CurrentInfoSign.GetMedia()).MaxStories, CurrentInfoSign.Duration);
                        }
                        break;
                    case Teltevex.Signage.Signs.SignTypes.Web:
                        HTML = ((WebMedia)CurrentInfoSign.GetMedia()).GetFeed();
                        if (MyInfoWeb == null || string.IsNullOrEmpty(HTML))
                            PlayInfoBlank();
                        else
                        {
                            CurrentInfoViewer = MyInfoWeb;
                            MyInfoWeb.LoadFeed(HTML, CurrentInfoSign.Duration);
                        }
                        break;
                }
            }

            // Same hand-off to the UI thread as the popup path; a null argument array suits the
            // parameterless StartInfoTransition.
            if (InvokeRequired)
                Invoke(new VEmpty(StartInfoTransition), null);
            else
                StartInfoTransition();
        }
        /// <summary>
        /// Clearing the sign and viewer makes StartInfoTransition hide every viewer. Because
        /// CurrentInfoSign is then null, a popup arriving during the blank slot plays at once
        /// instead of queuing.
        /// </summary>
        private void PlayInfoBlank()
        {
            CurrentInfoSign = null;
            CurrentInfoViewer = null;
            NextInfoTimer = new Timer(new TimerCallback(OnInfoTick), null, 10000, 10000);
        }
        /// <summary>
        /// Repaints only the bottom clock band, using the same rectangle as OnPaint. With Height
        /// 800 and margin 10 that is y 605 with height 185, ending at 790.
        /// </summary>
        public void PaintClock()
        {
            Rectangle bounds;

            float InfoWidthPercent = 25;
            InfoWidthPercent = Playlists.CurrentPlaylist.InfoBarWidth;

            int w = (int)(Width * (InfoWidthPercent / 100));

            bounds = new Rectangle(0, 0, Width, Height);

            int margin = Style.DefaultMargin;
            int viewer_bottom = (int)(bounds.Height * 0.25 - margin * 1.5);
            Rectangle clockbounds = new Rectangle(bounds.Left + margin, bounds.Bottom - margin - viewer_bottom, bounds.Width - margin - margin, viewer_bottom);
            // Marshalled to the UI thread, since the call may come from another thread.
            if (InvokeRequired)
                Invoke(new VRec(Invalidate), new object[] { clockbounds });
            else
                Invalidate(clockbounds);
        }

        /// <summary>
        /// Draws the background layers; the visible viewer is a child control drawn on top in its
        /// own rectangle.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle bounds;

            bounds = new Rectangle(0, 0, Width, Height);
            int margin = Style.DefaultMargin;
            // With no current playlist there is nothing to draw but the background.
            if (Playlists.CurrentPlaylist == null)
                return;
            // An angle of 90 runs the gradient top to bottom from InfoBarColor to InfoBarColorFade.
            System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(bounds, Playlists.CurrentPlaylist.InfoBarColor, Playlists.CurrentPlaylist.InfoBarColorFade, 90);
            e.Graphics.FillRectangle(brush, bounds);
            brush.Dispose();

            // Uses the same formula as in OnResize; the two must match, or the viewers would
            // overlap the logo.
            Rectangle Logobounds = new Rectangle(bounds.Left + margin, bounds.Top + margin, bounds.Width - margin - margin, (int)(bounds.Height * 0.15 - margin * 1.5));
            if (Playlists.CurrentPlaylist.ShowInfoBarLogo)
            {
                string logo = Playlists.CurrentPlaylist.InfoBarLogo;
                // An empty logo name falls back to the built-in white logo, and so does a file
                // that ImageCache cannot return.
                if (string.IsNullOrEmpty(logo))
                    Art.DrawImageInMiddle(e.Graphics, AppSettings.LogoWhite, Logobounds, 0);
                else
                {
                    logo = SignageClient.MediaFolder() + logo;
                    System.Drawing.Bitmap img = ImageCache.GetImage(logo);
                    if (img != null)
                        Art.DrawImageInMiddle(e.Graphics, img, Logobounds, 0);
                    else
                        Art.DrawImageInMiddle(e.Graphics, AppSettings.LogoWhite, Logobounds, 0);
                }
            }

            // The clock band is computed as in PaintClock and drawn on every repaint. When the
            // style is "none", OnResize has placed the viewers over this area.
            int viewer_bottom = (int)(bounds.Height * 0.25 - margin * 1.5);
            Rectangle clockbounds = new Rectangle(bounds.Left + margin, bounds.Bottom - margin - viewer_bottom, bounds.Width - margin - margin, viewer_bottom);
            TimeDateViewer.DrawTimeDate(e.Graphics, clockbounds, Playlists.CurrentPlaylist.InfoClockStyle, true, Playlists.CurrentPlaylist.InfoTwentyFourHour);
        }
    }
}
