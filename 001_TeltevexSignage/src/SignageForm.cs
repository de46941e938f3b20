/*
 * Runs a full-screen signage player that steps through the signs of the current playlist, one at a
 * time. Each sign is shown by one of several hidden viewer controls. The constructor builds the
 * menu, the viewers and the side and ticker bars, then calls LoadNextSign. Each sign then ends in
 * one of two ways: a viewer raises Ended, or a System.Threading.Timer fires OnTick. Both calls
 * re-enter LoadNextSign, so that one method drives the whole loop. The shared state is
 * CurrentSign, CurrentViewer, NextTimer and the Captured screenshot, and LoadNextSign hands it on
 * to StartTransition and HideControls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.GUI.Menus;
using Teltevex.Client.GUI.ThreadSafe;
using Teltevex.Client.GUI.Utilities;
using Teltevex.Client.TouchGUI;
using Teltevex.Signage.News;
using Teltevex.Signage.Players;
using Teltevex.Signage.Signs;
using Teltevex.Signage.TimeDate;
using Teltevex.Signage.Weather;

namespace Teltevex.Signage
{
	/// <summary>
	/// The main form for Signage.
	/// </summary>
	public class SignageForm : FullForm
	{
		#region Variables

		/// <summary>
		/// The sign now playing; null while the clock fallback is shown.
		/// </summary>
		private Sign MyCurrentSign = null;
		/// <summary>
		/// The viewer control showing the current sign; LoadNextSign sets it and StartTransition
		/// makes it visible.
		/// </summary>
		private SignViewer MyCurrentViewer = null;
		/// <summary>
		/// Timer that advances to the next sign; only one should exist at a time, because each new
		/// load disposes the previous one first.
		/// </summary>
		private System.Threading.Timer NextTimer = null;
		/// <summary>
		/// Screenshot painted behind the viewers by OnPaint while a transition is being set up;
		/// StartTransition clears it afterwards.
		/// </summary>
		private Bitmap MyCurrentImage = null;
		/// <summary>
		/// Screenshot of the previous sign, taken just before a new sign loads; it is the start
		/// frame for a transition, or the trigger for a popup sign.
		/// </summary>
		private Bitmap Captured;

		private WMPHolder MyWMVideo = null;
		private QTHolder MyQTVideo = null;
		private Clock MyClock = null;
		private Picture MyPicture = null;
		private TimeDateViewer MyTimeDate = null;
		private FlashHolder MyFlash = null;
		private WebHolder MyWeb = null;
		private Effect MyEffect = null;
		private WeatherViewer MyWeather = null;
		private NewsViewer MyNews = null;
		private Updating MyUpdating = null;
		/// <summary>
		/// Kept as a field so OnMenuPress can flip its check mark and save it to
		/// AppSettings.AutoUpdate.
		/// </summary>
		private MenuItemPlus AutoUpdate;

		// Infobar
		private InfoBarPostions MyShowInfoBar = InfoBarPostions.None;
		/// <summary>
		/// Ticker position currently in effect; the ShowTickerBar setter compares against it so
		/// repeated assignments do nothing.
		/// </summary>
		private TickerBarPostions MyShowTickerBar = TickerBarPostions.None;

		// Menu
		private ControlPanel MyControlPanel;

		// Bars
		private InfoBar MyInfoBar;
		/// <summary>
		/// Created hidden in the constructor; Dispose stops it and sets it to null.
		/// </summary>
		private TickerBar MyTickerBar;

		/// <summary>
		/// When true, the playlist's Screen setting is ignored and the form stays on the display it
		/// was given.
		/// </summary>
		private bool OverrideDisplay = false;

		#endregion

		#region Construction

		/// <summary>
		/// Constructs a new SignageForm
		/// </summary>
		/// <param name="NewDisplay">Initial display setting.</param>
		public SignageForm(Display NewDisplay, bool NewOverrideDisplay)
			: base("Teltevex Signage", new Icon(typeof(SignageForm), "SignageIcon.ico"), true, NewDisplay)
		{
			// Pin pad goes bottom right; OnCorrectPin then opens the control panel once the pin is
			// entered.
			AppSettings.PinpadPosition = PinpadPositions.BottomRight;
			OverrideDisplay = NewOverrideDisplay;

			// Style
			SetStyle(ControlStyles.ResizeRedraw, true);
			// Double buffering with all painting in WM_PAINT, together with the empty
			// OnPaintBackground, lets OnPaint draw the captured frame without a background erase
			// first.
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			BackColor = Color.Black;

			// Set topmost setting from INI File.
			TopMost = AppSettings.KeepOnTop;
			// Lets a settings change move the window in or out of the topmost layer while it is
			// running.
			AppSettings.OnKeepOnTopChanged += new SimpleEventHandler(AppSettings_OnKeepOnTopChanged);

			// Force Creation Now
			CreateControl();

			// Get Ready for Fun!
			ContextMenu = new ContextMenu();
			// Every item routes to OnMenuPress, which tells them apart only by their Text, so
			// renaming an item changes which case handles it.
			ContextMenu.MenuItems.Add(new MenuItemTitle("Teltevex Signage"));
			ContextMenu.MenuItems.Add(new MenuItemPlus("Preferences", Tico.Settings, new EventHandler(OnMenuPress), Shortcut.F3, "F3"));
			ContextMenu.MenuItems.Add(new MenuItemPlus("Refresh", Tico.Refresh, new EventHandler(OnMenuPress), Shortcut.F5, "F5"));
			ContextMenu.MenuItems.Add(new MenuItemPlus("Report", Tico.Report, new EventHandler(OnMenuPress)));
			ContextMenu.MenuItems.Add(new MenuItemPlus("License", Tico.License, new EventHandler(OnMenuPress)));
			ContextMenu.MenuItems.Add(new MenuItemPlus("About", Tico.About, new EventHandler(OnMenuPress), Shortcut.CtrlI, "Ctrl+I"));
			ContextMenu.MenuItems.Add(new MenuItemPlus("TELTEVEX.com", Tico.Web, new EventHandler(OnMenuPress)));
			// Has no click handler of its own; it only groups the two update items beneath it.
			MenuItem Updates = new MenuItemPlus("Updates", Tico.Update);
			ContextMenu.MenuItems.Add(Updates);
			AutoUpdate = new MenuItemPlus("Auto Update", Tico.AutoUpdate, new EventHandler(OnMenuPress), Shortcut.CtrlShiftW, "Ctrl+Shift+W");
			AutoUpdate.Checked = AppSettings.AutoUpdate;
			Updates.MenuItems.Add(AutoUpdate);
			Updates.MenuItems.Add(new MenuItemPlus("Check For Updates", Tico.Web, new EventHandler(OnMenuPress), Shortcut.CtrlW, "Ctrl+W"));

			ContextMenu.MenuItems.Add(new MenuItemPlus("Help", Tico.Help, new EventHandler(OnMenuPress), Shortcut.F1, "F1"));
			ContextMenu.MenuItems.Add(new MenuItemPlus("Quit", Tico.Quit, new EventHandler(OnMenuPress), Shortcut.CtrlQ, "Ctrl+Q"));

			// Create Menu Panel
			MyControlPanel = new ControlPanel(ContextMenu, Icon, 4, true);

			// Updating Holder
			MyUpdating = new Updating();
			// Shown by SignageClient_OnUpdating while the client reports an update in progress.
			MyUpdating.Visible = false;
			MyUpdating.Size = new Size(10, 10);
			Controls.Add(MyUpdating);

			#region Load Players
			// Load the players

			// Windows Media Player
			try
			{
				// Only this player is checked with IsLoaded; if it failed to load, the field goes
				// back to null and WMVideo and MediaStream signs fall back to the clock.
				MyWMVideo = new WMPHolder();
				if (MyWMVideo.IsLoaded)
				{
					MyWMVideo.Ended += new EventHandler(MyWMVideo_Ended);
					MyWMVideo.Visible = false;
					Controls.Add(MyWMVideo);
				}
				else
				{
					MyWMVideo = null;
				}
			}
			catch (Exception Ex)
			{
				// A failing player does not stop the form from starting; the error is recorded and
				// the sign types that need it later play the clock instead.
				SignageClient.AddError("Unable to create Windows Media Player.", Ex.Message, true);
			}

			// Quicktime
			try
			{
				// If construction throws, the field keeps its null initial value, and LoadNextSign
				// checks for that.
				MyQTVideo = new QTHolder();
				MyQTVideo.Ended += new EventHandler(MyQTVideo_Ended);
				MyQTVideo.Visible = false;
				Controls.Add(MyQTVideo);
			}
			catch (Exception Ex)
			{
				SignageClient.AddError("Unable to create Quicktime player.", Ex.Message, true);
			}

			// Flash
			try
			{
				MyFlash = new FlashHolder();
				MyFlash.Ended += new EventHandler(MyFlash_Ended);
				MyFlash.Visible = false;
				Controls.Add(MyFlash);
			}
			catch (Exception Ex)
			{
				SignageClient.AddError("Unable to create Flash player.", Ex.Message, true);
			}

			// Web
			try
			{
				MyWeb = new WebHolder();
				MyWeb.Ended += new EventHandler(MyWeb_Ended);
				MyWeb.Visible = false;
				Controls.Add(MyWeb);
			}
			catch (Exception Ex)
			{
				SignageClient.AddError("Unable to create web broswer.", Ex.Message, true);
			}
			#endregion

			// The clock, picture and the viewers below are created without try blocks, so
			// LoadNextSign uses them without null checks.
			MyClock = new Clock();
			Controls.Add(MyClock);
			MyClock.Visible = false;

			MyPicture = new Picture(false);
			Controls.Add(MyPicture);
			MyPicture.Visible = false;

			MyEffect = new Effect();
			Controls.Add(MyEffect);
			MyEffect.Visible = false;
			MyEffect.Ended += new EventHandler(MyEffect_Ended);

			MyTimeDate = new TimeDateViewer();
			Controls.Add(MyTimeDate);
			MyTimeDate.Visible = false;
			MyTimeDate.Ended += new EventHandler(MyTimeDate_Ended);

			MyWeather = new WeatherViewer(false);
			Controls.Add(MyWeather);
			MyWeather.Visible = false;
			MyWeather.Ended += new EventHandler(MyWeather_Ended);

			MyNews = new NewsViewer(false);
			Controls.Add(MyNews);
			MyNews.Visible = false;
			MyNews.Ended += new EventHandler(MyNews_Ended);

			#region Ticker & Info
			// Bars are brought to the front so that, when placed as popups over the main area,
			// they draw above the sign viewers.
			MyInfoBar = new InfoBar();
			Controls.Add(MyInfoBar);
			MyInfoBar.BringToFront();
			MyInfoBar.Visible = false;
			// Popup bars hide themselves here once their popup sign is finished.
			MyInfoBar.OnPopupComplete += new SimpleEventHandler(MyInfoBar_OnPopupComplete);

			MyTickerBar = new TickerBar();
			Controls.Add(MyTickerBar);
			MyTickerBar.BringToFront();
			MyTickerBar.Visible = false;
			MyTickerBar.OnPopupComplete += new SimpleEventHandler(MyTickerBar_OnPopupComplete);
			#endregion

			// Ready!
			OnResize(null);
			// Lays out every child while no playlist is loaded yet, so GetMainBounds uses its
			// defaults until the first sign.
			Application.DoEvents();

			// Load playlists
			Playlists.Load(null);

			// Raised above the bars added after it, so the update indicator stays on top.
			MyUpdating.BringToFront();
			// Handlers are attached before SignageClient.Start so events raised once the client
			// starts reach the form.
			AppSettings.OnDisplayChanged += new SimpleEventHandler(AppSettings_OnDisplayChanged);
			SignageClient.OnUpdating += new UpdatingHandler(SignageClient_OnUpdating);
			SignageClient.Start();
			Application.DoEvents();

			// Starts the sign loop; it then keeps going through Ended events and OnTick.
			LoadNextSign();

		}


		/// <summary>
		/// Follows the KeepOnTop setting while running.
		/// </summary>
		private void AppSettings_OnKeepOnTopChanged(object Sender)
		{
			TopMost = AppSettings.KeepOnTop;
		}

		/// <summary>
		/// The bar may raise this from another thread, so hiding it goes through Invoke when
		/// needed.
		/// </summary>
		private void MyInfoBar_OnPopupComplete(object Sender)
		{
			if (InvokeRequired)
			{
				Invoke(new VEmpty(TSInfoPopupComplete));
			}
			else
			{
				TSInfoPopupComplete();
			}
		}
		private void TSInfoPopupComplete()
		{
			MyInfoBar.Visible = false;
		}

		private void MyTickerBar_OnPopupComplete(object Sender)
		{
			if (InvokeRequired)
			{
				Invoke(new VEmpty(TSTickerPopupComplete));
			}
			else
			{
				TSTickerPopupComplete();
			}
		}
		private void TSTickerPopupComplete()
		{
			MyTickerBar.Visible = false;
		}



		/// <summary>
		/// Always moves to the bounds of display 0, whatever Screen the current playlist names.
		/// </summary>
		private void AppSettings_OnDisplayChanged(object Sender)
		{
			Bounds = AppSettings.GetDisplay(0).Bounds;
		}

		private void MyWeather_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}
		private void MyNews_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}

		/// <summary>
		/// Shows the cursor while the modal control panel is open, then UpdateCursor restores the
		/// usual cursor state before the base class runs.
		/// </summary>
		public override void OnCorrectPin()
		{
			ShowCursor(true);
			MyControlPanel.ShowDialog(this);
			UpdateCursor();
			base.OnCorrectPin();
		}

		/// <summary>
		/// Does nothing once the form is disposed. Otherwise it shows or hides the updating overlay
		/// on the UI thread, and when an update finishes it re-runs layout, because bar sizes and
		/// positions may have changed.
		/// </summary>
		private void SignageClient_OnUpdating(bool IsUpdating)
		{
			if (!this.IsDisposed)
			{
				if (InvokeRequired)
				{
					Invoke(new VBool(MyUpdating.SetVisible), new object[] { IsUpdating });
				}
				else
				{
					MyUpdating.SetVisible(IsUpdating);
				}
				Application.DoEvents();
				if (!IsUpdating)
				{
					if (InvokeRequired)
					{
						Invoke(new VEmpty(TSResize));
					}
					else
					{
						TSResize();
					}
				}
				Application.DoEvents();

			}
		}

		private void TSResize()
		{
			OnResize(null);
		}

		private void MyEffect_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}
		private void MyTimeDate_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}
		private void MyFlash_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}
		private void MyWeb_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}

		/// <summary>
		/// Plain wrapper around MyCurrentSign; no side effects.
		/// </summary>
		private Sign CurrentSign
		{
			get { return MyCurrentSign; }
			set { MyCurrentSign = value; }
		}

		private SignViewer CurrentViewer
		{
			get { return MyCurrentViewer; }
			set { MyCurrentViewer = value; }
		}

		private Bitmap CurrentImage
		{
			get { return MyCurrentImage; }
			set
			{
				MyCurrentImage = value;
			}
		}

		private void MyQTVideo_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}


		private void MyWMVideo_Ended(object sender, EventArgs e)
		{
			LoadNextSign();
		}

		#endregion

		#region Play

		/// <summary>
		/// Picks the next sign and starts showing it. It runs on the UI thread from Ended handlers
		/// and on a thread-pool thread from OnTick, which is why UI work below goes through Invoke
		/// when required. Order matters: dispose the timer, stop the old transition, choose the
		/// screen, take the next sign, sync the bars, capture the screen, pick the viewer, then
		/// StartTransition.
		/// </summary>
		private void LoadNextSign()
		{
			// Timers other than the popups' one-shot are created with a period equal to their due
			// time, so they keep firing until disposed here. This must come first so a pending tick
			// cannot start a second load.
			if (NextTimer != null)
			{
				NextTimer.Dispose();
				NextTimer = null;
			}


			// A tick or Ended event can still arrive after the form is closed; returning here
			// stops it touching disposed controls.
			if (IsDisposed)
			{
				return;
			}

			// Flush RAM
			Native.FlushMemory();

			// Stop Transition 
			if (CurrentViewer != null && AppSettings.Transitions == true)
			{
				CurrentViewer.StopTransition();
			}

			CurrentViewer = null;
			bool NewList = false;

			// Screen is a 1-based display number clamped into range: with two displays, "3"
			// becomes 2 and uses Displays[1], and "0" becomes 1 and uses Displays[0]. Any
			// conversion error is swallowed and the bounds stay as they were.
			if (OverrideDisplay == false && Playlists.CurrentPlaylist != null)
			{
				string NewScreenS = Playlists.CurrentPlaylist.Screen;
				if (NewScreenS != "Default" && !string.IsNullOrEmpty(NewScreenS))
				{
					try
					{
						int NewScreen = Tools.ToInt(NewScreenS);
						if (NewScreen < 1)
						{
							NewScreen = 1;
						}
						Display[] Displays = Display.GetAllDisplays();
						if (NewScreen > Displays.Length)
						{
							NewScreen = Displays.Length;
						}
						this.Bounds = Displays[NewScreen - 1].Bounds;
					}
					catch
					{ }
				}
			}


			if (Playlists.CurrentPlaylist != null && !Sleep.IsAsleep)
			{
				Playlist OldList = Playlists.CurrentPlaylist;
				// NextSign may move Playlists to a different playlist; comparing references
				// detects that so no transition is drawn from a frame of the old playlist.
				CurrentSign = Playlists.CurrentPlaylist.NextSign();
				if (Playlists.CurrentPlaylist != OldList)
				{
					NewList = true;
				}

				// Check infobar / Ticker bar
				if (InvokeRequired)
				{
					// Bars follow the playlist's bar settings each time a sign loads.
					Invoke(new VEmpty(TSInfoCheck));
				}
				else
				{
					TSInfoCheck();
				}
				if (InvokeRequired)
				{
					Invoke(new VEmpty(TSTickerCheck));
				}
				else
				{
					TSTickerCheck();
				}
			}
			else
			{
				// With no playlist, or while Sleep.IsAsleep, no sign plays and both bars are
				// turned off.
				Console.WriteLine("No Playlist");
				CurrentSign = null;
				NewList = true;

				// Check infobar / Ticker bar
				if (InvokeRequired)
				{
					Invoke(new VEmpty(TSInfoCheck));
				}
				else
				{
					TSInfoCheck();
				}
				if (InvokeRequired)
				{
					Invoke(new VEmpty(TSTickerCheck));
				}
				else
				{
					TSTickerCheck();
				}
			}

			Captured = null;

			// Invoke runs the capture on the UI thread even when called from a timer thread.
			// Captured stays null when transitions are off or the playlist just changed, which
			// disables both the transition and the popup path below.
			if (AppSettings.Transitions && NewList == false)
			{
				Invoke(new VEmpty(GetCapture));
			}

			// No sign plays the clock and retries every 10 seconds.
			if (CurrentSign == null)
			{
				Console.WriteLine("No Sign");
				CurrentViewer = MyClock;
				NextTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, 10000, 10000);
			}
			else
			{

				// A sign flagged for a popup bar does not replace the main viewer: it opens in the
				// bar, and the old viewer stays on screen. This only happens when a capture
				// exists. Without one the sign falls through and plays as a normal sign. The
				// ticker check is an else-if, so a sign flagged for both popups opens only in the
				// info bar when that bar is a popup.
				if (CurrentSign.InfoBar && (Playlists.CurrentPlaylist.ShowInfoBar == InfoBarPostions.PopupLeft || Playlists.CurrentPlaylist.ShowInfoBar == InfoBarPostions.PopupRight))
				{
					if (Captured != null)
					{
						// Show it and return;
						Captured.Dispose();
						Captured = null;

						if (InvokeRequired)
						{
							Invoke(new LoadPopupHandler(LoadInfoPopup), new object[] { CurrentSign });
						}
						else
						{
							LoadInfoPopup(CurrentSign);
						}
						// Returns before StartTransition, so the previous viewer keeps showing
						// under the popup.
						return;
					}
				}
				else if (CurrentSign.TickerBar && (Playlists.CurrentPlaylist.ShowTickerBar == TickerBarPostions.PopupTop || Playlists.CurrentPlaylist.ShowTickerBar == TickerBarPostions.PopupBottom))
				{
					if (Captured != null)
					{
						// Show it and return;
						Captured.Dispose();
						Captured = null;

						if (InvokeRequired)
						{
							Invoke(new LoadPopupHandler(LoadTickerPopup), new object[] { CurrentSign });
						}
						else
						{
							LoadTickerPopup(CurrentSign);
						}
						return;
					}
				}
				// Counted only for signs that reach the main viewer, not for popup signs.
				SignageClient.Count("Signs", CurrentSign.Name);
				Console.WriteLine("Play " + CurrentSign.SignType + " " + CurrentSign.Name);

				Bitmap NextImage = null;
				string NextFeed = null;

				// Clock, None and Image advance on NextTimer, where Duration is in seconds: 15
				// gives 15000 ms. Every other type sets no timer and waits for its viewer's Ended
				// event to call LoadNextSign.
				switch (CurrentSign.SignType)
				{
					case SignTypes.None:
					case SignTypes.Clock:
						CurrentViewer = MyClock;
						NextTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, CurrentSign.Duration * 1000, CurrentSign.Duration * 1000);
						break;
					case SignTypes.Image:
						NextImage = CurrentSign.GetImage();
						if (NextImage == null)
						{
							// An image that cannot be loaded drops to the clock instead of showing
							// an empty picture.
							PlayClock();
						}
						else
						{
							MyPicture.CurrentImage = NextImage;
							MyPicture.StretchImage = CurrentSign.StretchImage;
							CurrentViewer = MyPicture;
							NextTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, CurrentSign.Duration * 1000, CurrentSign.Duration * 1000);
						}
						break;
					case SignTypes.Flash:
						if (MyFlash == null)
						{
							PlayClock();
						}
						else
						{
							CurrentViewer = MyFlash;
							MyFlash.Play(SignageClient.MediaFolder() + CurrentSign.Media, CurrentSign.Duration, CurrentSign.ForceDuration);
						}
						break;
					case SignTypes.WMVideo:
						if (MyWMVideo == null)
						{
							PlayClock();
						}
						else
						{
							CurrentViewer = MyWMVideo;

							MyWMVideo.Play(SignageClient.MediaFolder() + CurrentSign.Media, CurrentSign.Duration, CurrentSign.ForceDuration, false);
						}
						break;
					case SignTypes.MediaStream:
						if (MyWMVideo == null)
						{
							PlayClock();
						}
						else
						{
							CurrentViewer = MyWMVideo;
							// Streams play from the media's Url, while files are read from the
							// local media folder; the last argument tells the player which kind it
							// is.
							MyWMVideo.Play(((MediaStream)CurrentSign.GetMedia()).Url, CurrentSign.Duration, CurrentSign.ForceDuration, true);
						}
						break;
					case SignTypes.QTVideo:
						if (MyQTVideo == null)
						{
							PlayClock();
						}
						else
						{
							CurrentViewer = MyQTVideo;
							MyQTVideo.Play(SignageClient.MediaFolder() + CurrentSign.Media);
						}
						break;
					case SignTypes.TextEffect:
						CurrentViewer = MyEffect;
						MyEffect.CurrentImage = null;
						MyEffect.AddTextEffect((CustomMedia)CurrentSign.GetMedia(), CurrentSign.Duration);
						break;
					case SignTypes.TimeDate:
						CurrentViewer = MyTimeDate;
						MyTimeDate.CurrentImage = null;
						MyTimeDate.Load((TimeDateMedia)CurrentSign.GetMedia(), CurrentSign.Duration);
						break;
					case SignTypes.Weather:
						// Weather is checked only for a null feed, while News and Web also treat
						// an empty feed as missing.
						NextFeed = ((WeatherMedia)CurrentSign.GetMedia()).GetFeed();
						if (NextFeed == null)
						{
							PlayClock();
						}
						else
						{
							CurrentViewer = MyWeather;
							// The viewer gets the media's Name and Index joined into one string,
							// plus the feed.
							MyWeather.LoadFeed(((WeatherMedia)CurrentSign.GetMedia()).Name + ((WeatherMedia)CurrentSign.GetMedia()).Index, NextFeed, CurrentSign.Duration);
						}
						break;
					case SignTypes.News:
						NextFeed = ((NewsMedia)CurrentSign.GetMedia()).GetFeed();
						if (String.IsNullOrEmpty(NextFeed))
						{
							PlayClock();
						}
						else
						{
							CurrentViewer = MyNews;
							MyNews.LoadFeed(((NewsMedia)CurrentSign.GetMedia()).Name, NextFeed, ((NewsMedia)CurrentSign.GetMedia()).BackColor, ((NewsMedia)CurrentSign.GetMedia()).MaxStories, CurrentSign.Duration);
						}
						break;
					case SignTypes.Web:
						NextFeed = ((WebMedia)CurrentSign.GetMedia()).GetFeed();
						if (MyWeb == null || String.IsNullOrEmpty(NextFeed))
						{
							PlayClock();
						}
						else
						{
							CurrentViewer = MyWeb;
							MyWeb.LoadFeed(NextFeed, CurrentSign.Duration);
						}
						break;
				}
			}
			if (InvokeRequired)
			{
				Invoke(new VEmpty(StartTransition));
			}
			else
			{
				StartTransition();
			}
		}

		private delegate void LoadPopupHandler(Sign NewSign);

		/// <summary>
		/// Puts the sign into the side bar as a popup; the main viewer is not changed.
		/// </summary>
		private void LoadInfoPopup(Sign NewSign)
		{
			// Show popup...
			if (MyInfoBar != null)
			{
				MyInfoBar.LoadPopupSign(CurrentSign);
				MyInfoBar.Visible = true;
				// The timer fires once after 1 ms, so the next sign loads almost at once while the
				// popup bar stays shown; the bar is hidden only when it raises OnPopupComplete.
				NextTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, 1, System.Threading.Timeout.Infinite);
			}
		}

		/// <summary>
		/// Same as LoadInfoPopup but for the ticker bar, with the same 1 ms one-shot timer.
		/// </summary>
		private void LoadTickerPopup(Sign NewSign)
		{
			// Show popup...
			if (MyTickerBar != null)
			{
				MyTickerBar.LoadPopupSign(CurrentSign);
				MyTickerBar.Visible = true;
				NextTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, 1, System.Threading.Timeout.Infinite);
			}
		}

		/// <summary>
		/// Fallback when a sign's player or data is missing. Clearing CurrentSign makes
		/// StartTransition skip the transition and makes HideControls treat the screen as the
		/// clock. It retries every 10 seconds.
		/// </summary>
		private void PlayClock()
		{
			CurrentSign = null;
			CurrentViewer = MyClock;
			NextTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, 10000, 10000);
		}

		/// <summary>
		/// Hides every viewer except the one matching the current sign type; a null sign counts as
		/// Clock. Each control is hidden through its own Invoke when required, so this works from
		/// any thread.
		/// </summary>
		public void HideControls()
		{

			// WMVideo and MediaStream share one player, so both types keep MyWMVideo visible.
			SignTypes Type = SignTypes.None;
			if (CurrentSign != null)
			{
				Type = CurrentSign.SignType;
			}
			else
			{
				Type = SignTypes.Clock;
			}

			if (Type != SignTypes.WMVideo && Type != SignTypes.MediaStream && MyWMVideo != null && MyWMVideo.Visible)
			{
				if (MyWMVideo.InvokeRequired)
				{
					MyWMVideo.Invoke(new VBool(MyWMVideo.SetVisible), new object[] { false });
				}
				else
				{
					MyWMVideo.SetVisible(false);
				}
			}

			if (Type != SignTypes.QTVideo && MyQTVideo != null && MyQTVideo.Visible)
			{
				if (MyQTVideo.InvokeRequired)
				{
					MyQTVideo.Invoke(new VBool(MyQTVideo.SetVisible), new object[] { false });
				}
				else
				{
					MyQTVideo.SetVisible(false);
				}
			}
			if (Type != SignTypes.Clock && MyClock.Visible)
			{
				if (MyClock.InvokeRequired)
				{
					MyClock.Invoke(new VBool(MyClock.SetVisible), new object[] { false });
				}
				else
				{
					MyClock.SetVisible(false);
				}
			}
			if (Type != SignTypes.Image && MyPicture.Visible)
			{
				if (MyPicture.InvokeRequired)
				{
					MyPicture.Invoke(new VBool(MyPicture.SetVisible), new object[] { false });
				}
				else
				{
					MyPicture.SetVisible(false);
				}
			}

			if (Type != SignTypes.TextEffect && MyEffect.Visible)
			{
				if (MyEffect.InvokeRequired)
				{
					MyEffect.Invoke(new VBool(MyEffect.SetVisible), new object[] { false });
				}
				else
				{
					MyEffect.SetVisible(false);
				}
			}

			if (Type != SignTypes.TimeDate && MyTimeDate.Visible)
			{
				if (MyTimeDate.InvokeRequired)
				{
					MyTimeDate.Invoke(new VBool(MyTimeDate.SetVisible), new object[] { false });
				}
				else
				{
					MyTimeDate.SetVisible(false);
				}
			}

			if (Type != SignTypes.Weather && MyWeather.Visible)
			{
				if (MyWeather.InvokeRequired)
				{
					MyWeather.Invoke(new VBool(MyWeather.SetVisible), new object[] { false });
				}
				else
				{
					MyWeather.SetVisible(false);
				}
			}

			if (Type != SignTypes.News && MyNews.Visible)
			{
				if (MyNews.InvokeRequired)
				{
					MyNews.Invoke(new VBool(MyNews.SetVisible), new object[] { false });
				}
				else
				{
					MyNews.SetVisible(false);
				}
			}
			if (Type != SignTypes.Web && MyWeb != null && MyWeb.Visible)
			{
				if (MyWeb.InvokeRequired)
				{
					MyWeb.Invoke(new VBool(MyWeb.SetVisible), new object[] { false });
				}
				else
				{
					MyWeb.SetVisible(false);
				}
			}
			if (Type != SignTypes.Flash && MyFlash != null && MyFlash.Visible)
			{

				if (MyFlash.InvokeRequired)
				{
					MyFlash.Invoke(new VBool(MyFlash.SetVisible), new object[] { false });
				}
				else
				{
					MyFlash.SetVisible(false);
				}
			}
		}

		/// <summary>
		/// Must run on the UI thread; LoadNextSign calls it through Invoke.
		/// </summary>
		private void GetCapture()
		{
			Captured = CaptureScreen.Capture();
		}

		/// <summary>
		/// Shows the new viewer before HideControls hides the others, so the screen never goes
		/// blank between signs. With transitions on, it loads the captured frame into the viewer as
		/// the starting image and sets it as the form's background while the viewer is brought up.
		/// Without a transition type it stops any old transition.
		/// </summary>
		private void StartTransition()
		{
			if (AppSettings.Transitions && CurrentSign != null && CurrentViewer != null)
			{
				CurrentImage = Captured;
				if (Captured != null && CurrentSign != null && CurrentSign.TransitionType != TransitionTypes.None)
				{
					CurrentViewer.LoadTransition(Captured, CurrentSign.TransitionType);
				}
				else
				{
					CurrentViewer.StopTransition();
				}
				Application.DoEvents();
			}
			if (CurrentViewer != null)
			{
				CurrentViewer.SetVisible(true);
			}

			Application.DoEvents();
			HideControls();
			Application.DoEvents();

			// Text effects do not start on load; they begin once their viewer is visible.
			if (CurrentViewer is Effect)
			{
				MyEffect.StartEffect();
			}

			if (AppSettings.Transitions && Captured != null && CurrentSign != null && CurrentSign.TransitionType != TransitionTypes.None)
			{
				// Run Transition
				if (CurrentViewer != null)
				{
					CurrentViewer.RunTransition();
				}
				// In this branch Captured is not disposed here; it was passed to the viewer in
				// LoadTransition.
				CurrentImage = null;
			}
			else
			{
				CurrentImage = null;
				// Captured is only non-null when transitions are on, so this disposes the
				// screenshot that no transition used.
				if (Captured != null && AppSettings.Transitions)
				{
					Captured.Dispose();
					Captured = null;
				}
				if (CurrentViewer != null)
				{
					if (CurrentViewer.InvokeRequired)
					{
						CurrentViewer.Invoke(new VEmpty(CurrentViewer.Invalidate));
					}
					else
					{
						CurrentViewer.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread; LoadNextSign marshals its UI work as needed.
		/// </summary>
		private void OnTick(object State)
		{
			LoadNextSign();
		}

		/// <summary>
		/// The timer is disposed first so no tick starts a new load during teardown.
		/// SignageClient.Stop runs only for an explicit dispose, not from the finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (NextTimer != null)
			{
				NextTimer.Dispose();
				NextTimer = null;
			}
			if (MyInfoBar != null)
			{
				MyInfoBar.Stop();
				MyInfoBar = null;
			}
			if (MyTickerBar != null)
			{
				MyTickerBar.Stop();
				MyTickerBar = null;
			}

			if (disposing)
			{
				SignageClient.Stop();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Paint

		/// <summary>
		/// Lays out the bars and gives every viewer the same main rectangle. The info bar uses the
		/// main area's Top and Height, so it sits beside a docked ticker, and the ticker spans the
		/// full width. Popup positions still place the bar, overlapping the main area, because
		/// GetMainBounds does not shrink for them.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			// Get Bars.
			int InfoSize = 0;
			int TickerSize = 0;
			Rectangle Current = GetMainBounds(ref InfoSize, ref TickerSize);

			// Figure out the size.
			if (ShowInfoBar != InfoBarPostions.None)
			{
				if (ShowInfoBar == InfoBarPostions.Left || ShowInfoBar == InfoBarPostions.PopupLeft)
				{
					MyInfoBar.Bounds = new Rectangle(0, Current.Top, InfoSize, Current.Height);
				}
				else
				{
					MyInfoBar.Bounds = new Rectangle(Width - InfoSize, Current.Top, InfoSize, Current.Height);
				}
			}

			if (ShowTickerBar != TickerBarPostions.None)
			{
				if (ShowTickerBar == TickerBarPostions.Top || ShowTickerBar == TickerBarPostions.PopupTop)
				{
					MyTickerBar.Bounds = new Rectangle(0, 0, Width, TickerSize);
				}
				else
				{
					MyTickerBar.Bounds = new Rectangle(0, Height - TickerSize, Width, TickerSize);
				}
			}

			// Main Size
			if (MyWMVideo != null)
			{
				MyWMVideo.Bounds = Current;
			}

			if (MyQTVideo != null)
			{
				MyQTVideo.Bounds = Current;
			}
			if (MyClock != null)
			{
				MyClock.Bounds = Current;
			}
			if (MyPicture != null)
			{
				MyPicture.Bounds = Current;
			}
			if (MyEffect != null)
			{
				MyEffect.Bounds = Current;
			}
			if (MyTimeDate != null)
			{
				MyTimeDate.Bounds = Current;
			}
			if (MyWeather != null)
			{
				MyWeather.Bounds = Current;
			}
			if (MyNews != null)
			{
				MyNews.Bounds = Current;
			}

			// Flash
			if (MyFlash != null)
			{
				MyFlash.Bounds = Current;
			}
			if (MyWeb != null)
			{
				MyWeb.Bounds = Current;
			}

			base.OnResize(e);
		}

		/// <summary>
		/// Left empty so no background erase happens before OnPaint; the viewers cover the area
		/// anyway.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Bar sizes are percentages of the form size, given by the playlist, or 25% wide and 10%
		/// high without one. Example: 1920x1080 with a Left info bar and a Top ticker gives
		/// InfoSize 480, TickerSize 108 and a main area of (480, 108, 1440, 972). Only docked
		/// positions shrink the main area.
		/// </summary>
		private Rectangle GetMainBounds(ref int InfoSize, ref int TickerSize)
		{
			Rectangle Main = new Rectangle(0, 0, Width, Height);

			int InfoWidth = 25;
			int TickerHeight = 10;

			if (Playlists.CurrentPlaylist != null)
			{
				InfoWidth = Playlists.CurrentPlaylist.InfoBarWidth;
				TickerHeight = Playlists.CurrentPlaylist.TickerBarWidth;
			}
			InfoSize = (int)(Width * (((float)InfoWidth) / 100));
			TickerSize = (int)(Height * (((float)TickerHeight) / 100));

			int Margin = Style.DefaultMargin;

			// Get Bar
			switch (ShowInfoBar)
			{
				case InfoBarPostions.Left:
					Main = new Rectangle(InfoSize, 0, Width - InfoSize, Height);
					break;
				case InfoBarPostions.Right:
					Main = new Rectangle(0, 0, Width - InfoSize, Height);
					break;
			}

			switch (ShowTickerBar)
			{
				case TickerBarPostions.Top:
					Main = new Rectangle(Main.Left, TickerSize, Main.Width, Main.Height - TickerSize);
					break;
				case TickerBarPostions.Bottom:
					Main = new Rectangle(Main.Left, 0, Main.Width, Main.Height - TickerSize);
					break;
			}
			return Main;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// Get Bars.
			int InfoSize = 0;
			int TickerSize = 0;
			Rectangle Current = GetMainBounds(ref InfoSize, ref TickerSize);

			// The captured frame is drawn stretched over the whole form but clipped to the main
			// area, so the bars are left untouched.
			e.Graphics.SetClip(Current);

			// Draw the image.
			if (CurrentImage != null)
			{
				try
				{
					e.Graphics.DrawImage(CurrentImage, 0, 0, Width, Height);
				}
				catch
				{
					// A bitmap that fails to draw, for example one already disposed, is dropped so
					// later paints skip it.
					CurrentImage = null;
				}
			}
		}

		#endregion

		#region Menu

		/// <summary>
		/// The base class handles the other items; only these three are handled here, matched by
		/// item Text.
		/// </summary>
		public override void OnMenuPress(object Sender, EventArgs e)
		{
			base.OnMenuPress(Sender, e);
			switch (((MenuItem)Sender).Text)
			{
				case "Auto Update":
					AutoUpdate.Checked = !AutoUpdate.Checked;
					AppSettings.AutoUpdate = AutoUpdate.Checked;
					AppSettings.Save();
					break;
				case "Refresh":
					SignageClient.Refresh();
					break;
				case "Report":
					SignageClient.SendReports();
					break;
			}
		}

		#endregion

		#region Infobar
		/// <summary>
		/// Changing the position stops the bar and detaches the per-second handler before re-laying
		/// out, and attaches it again only for docked or popup positions. Detaching first keeps the
		/// handler from being added twice. Setting the same value does nothing.
		/// </summary>
		public InfoBarPostions ShowInfoBar
		{
			get { return MyShowInfoBar; }
			set
			{
				if (MyShowInfoBar != value)
				{
					MyInfoBar.Stop();
					Timers.OnSecond -= new SimpleEventHandler(InfoTimers_OnSecond);

					MyShowInfoBar = value;
					Application.DoEvents();
					OnResize(null);
					Invalidate();
					if (MyShowInfoBar == InfoBarPostions.Left || MyShowInfoBar == InfoBarPostions.Right)
					{
						Timers.OnSecond += new SimpleEventHandler(InfoTimers_OnSecond);
						MyInfoBar.Visible = true;
						MyInfoBar.LoadNextInfoSign();
					}
					else if (MyShowInfoBar == InfoBarPostions.PopupLeft || MyShowInfoBar == InfoBarPostions.PopupRight)
					{
						Timers.OnSecond += new SimpleEventHandler(InfoTimers_OnSecond);
						// Popup positions keep the per-second check running but stay hidden until
						// LoadInfoPopup shows a sign.
						MyInfoBar.Visible = false;
					}
					else
					{
						MyInfoBar.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Syncs the bar with the current playlist; with no playlist or while asleep the bar is set
		/// to None.
		/// </summary>
		private void TSInfoCheck()
		{
			if (Playlists.CurrentPlaylist != null && !Sleep.IsAsleep)
			{
				ShowInfoBar = Playlists.CurrentPlaylist.ShowInfoBar;
			}
			else
			{
				ShowInfoBar = InfoBarPostions.None;
			}
		}
		#endregion
		#region tickerbar
		/// <summary>
		/// Same pattern as ShowInfoBar, for the ticker: only a real change stops, re-lays out and
		/// re-attaches.
		/// </summary>
		public TickerBarPostions ShowTickerBar
		{
			get { return MyShowTickerBar; }
			set
			{
				if (MyShowTickerBar != value)
				{
					MyTickerBar.Stop();
					Timers.OnSecond -= new SimpleEventHandler(TickerTimers_OnSecond);

					MyShowTickerBar = value;
					Application.DoEvents();
					OnResize(null);
					Invalidate();
					if (MyShowTickerBar == TickerBarPostions.Top || MyShowTickerBar == TickerBarPostions.Bottom)
					{
						Timers.OnSecond += new SimpleEventHandler(TickerTimers_OnSecond);
						MyTickerBar.Visible = true;
						MyTickerBar.LoadNextTickerSign();
					}
					else if (MyShowTickerBar == TickerBarPostions.PopupTop || MyShowTickerBar == TickerBarPostions.PopupBottom)
					{
						Timers.OnSecond += new SimpleEventHandler(TickerTimers_OnSecond);
						MyTickerBar.Visible = false;
					}
					else
					{
						MyTickerBar.Visible = false;
					}
				}
			}
		}

		private void TSTickerCheck()
		{
			if (Playlists.CurrentPlaylist != null && !Sleep.IsAsleep)
			{
				ShowTickerBar = Playlists.CurrentPlaylist.ShowTickerBar;
			}
			else
			{
				ShowTickerBar = TickerBarPostions.None;
			}
		}
		#endregion

		/// <summary>
		/// Called each second while the info bar is docked or a popup. It re-checks the playlist's
		/// bar setting, then repaints the bar's clock if a bar is still shown.
		/// </summary>
		private void InfoTimers_OnSecond(object Sender)
		{
			if (InvokeRequired)
			{
				Invoke(new VEmpty(TSInfoCheck));
			}
			else
			{
				TSInfoCheck();
			}
			if (ShowInfoBar != InfoBarPostions.None)
			{
				if (Playlists.CurrentPlaylist != null)
				{
					if (MyInfoBar != null)
					{
						MyInfoBar.PaintClock();
					}
				}
			}
		}

		/// <summary>
		/// The ticker counterpart of InfoTimers_OnSecond; the re-check can turn the ticker off, and
		/// that also detaches this handler.
		/// </summary>
		private void TickerTimers_OnSecond(object Sender)
		{
			if (InvokeRequired)
			{
				Invoke(new VEmpty(TSTickerCheck));
			}
			else
			{
				TSTickerCheck();
			}
			if (ShowTickerBar != TickerBarPostions.None)
			{
				if (Playlists.CurrentPlaylist != null)
				{
					if (MyTickerBar != null)
					{
						MyTickerBar.PaintClock();
					}
				}
			}
		}

	}
}
