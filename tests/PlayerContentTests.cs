/*
 * Tests the signage player's playback and content handling by driving Playlists, Playlist, Sign
 * and SignageClient directly, and reaches their private static members through reflection. Each
 * test gets a fresh temporary folder whose "content" subfolder becomes AppSettings.ContentFolder.
 * The constructor saves the settings it changes, clears the static playlist state and stamps the
 * registry's LastUpdate with now; Dispose restores them and deletes the folder. Tests that need
 * the client call StartClient, which points TELTEVEX_BACKOFFICE at the temporary "backoffice"
 * folder and parks the client's timer, so a tick happens only when OnTick is invoked by hand. The
 * tested classes keep static state, so the class sits in the "AppSettings" collection, and xUnit
 * does not run members of one collection in parallel.
 */
extern alias player;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;
using player::Teltevex.Signage;
using player::Teltevex.Signage.Signs;
using Teltevex.Client;
using Teltevex.Client.User;
using Xunit;

namespace Teltevex.Tests
{
	/// <summary>
	/// The player's content and back-office jobs through Playlists, Playlist, Sign and
	/// SignageClient: playing signs within their windows, all playlists in turn, reloads, the
	/// back-office update and variables, copy-local, play counts and the error log. SignageClient
	/// is started where a job needs it, its timer held, and what the timer calls is called here.
	/// </summary>
	[Collection("AppSettings")]
	public class PlayerContentTests : IDisposable
	{
		/// <summary>
		/// Binding flags for the private static fields and methods of Playlists and SignageClient,
		/// which the tests read, set or invoke through reflection.
		/// </summary>
		private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
		/// <summary>
		/// Monday-first order, matching the Today index computed in
		/// SignsPlayOnlyInsideTheirWindows.
		/// </summary>
		private static readonly string[] Days = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

		/// <summary>
		/// xUnit makes a new instance for each test, so the Guid gives every test its own folder,
		/// and a folder left behind by an earlier run cannot collide with it.
		/// </summary>
		private readonly string Temp = Path.Combine(Path.GetTempPath(), "PlayerContent" + Guid.NewGuid().ToString("N"));
		private readonly string Content, BackOffice;
		/// <summary>
		/// The constructor captures these settings before changing them, and Dispose writes them
		/// back.
		/// </summary>
		private readonly string OldContent, OldLocation, OldDirectoryUpdate;
		private readonly bool WasTemp, OldCopyLocal;
		/// <summary>
		/// Tells StopClient whether there is a client to stop; set by StartClient and by the form
		/// test.
		/// </summary>
		private bool Started = false;

		public PlayerContentTests()
		{
			// Ends with a separator so that subfolder and file names can be appended by plain
			// concatenation, as in Content + "Playlists".
			Content = Path.Combine(Temp, "content") + Path.DirectorySeparatorChar;
			BackOffice = Path.Combine(Temp, "backoffice");
			Directory.CreateDirectory(Content + "Playlists");
			Directory.CreateDirectory(Content + "Media");
			OldContent = AppSettings.ContentFolder;
			WasTemp = AppSettings.IsTempContent;
			OldLocation = AppSettings.Location;
			OldDirectoryUpdate = AppSettings.DirectoryUpdate;
			OldCopyLocal = AppSettings.AllowCopyLocal;
			AppSettings.ContentFolder = Content;
			// With "daily" and a LastUpdate of now (set below), no scheduled reload is due unless
			// a test moves LastUpdate back.
			AppSettings.DirectoryUpdate = "daily";
			AppSettings.AllowCopyLocal = false;
			// Must follow the ContentFolder change, or cached paths would still point at the
			// previous content folder.
			ResetFolders();
			Playlists.Clear();
			Playlists.PlaylistForce = null;
			// Clears any saved playlist name from an earlier test, so only names a test sets
			// choose the playlist.
			Reports.SetVariable("PlaylistName", null, new string[0]);
			SignageClient.PlayAllPlaylists = false;
			Reg.Write(@"Signage\LastUpdate", DateTime.Now.DateTimeToString());
		}

		public void Dispose()
		{
			// Goes first so that no client work is still reloading playlists while the watcher is
			// taken down.
			StopClient();
			// The watcher must go before its folder does, also one a late reload made again.
			for (bool Found = true; Found; )
			{
				// Taken on the same lock the playlists use, so a reload cannot install a new
				// watcher between reading the field and clearing it.
				lock (typeof(Playlists))
				{
					FileSystemWatcher W = (FileSystemWatcher)typeof(Playlists).GetField("FSW", Hidden).GetValue(null);
					Found = W != null;
					if (Found) W.Dispose();
					typeof(Playlists).GetField("FSW", Hidden).SetValue(null, null);
				}
				// Gives a reload that is in progress time to create its watcher again, so the next
				// pass catches it; the loop ends only after a pass finds none.
				if (Found) Thread.Sleep(200);
			}
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", null);
			Playlists.Clear();
			Playlists.PlaylistForce = null;
			SignageClient.PlayAllPlaylists = false;
			AppSettings.Location = OldLocation;
			AppSettings.DirectoryUpdate = OldDirectoryUpdate;
			AppSettings.AllowCopyLocal = OldCopyLocal;
			// A temporary content folder is restored through SetTempContentFolder, so
			// IsTempContent returns to its saved value as well.
			if (WasTemp) AppSettings.SetTempContentFolder(OldContent); else AppSettings.ContentFolder = OldContent;
			ResetFolders();
			// Runs last, after the watcher and client are gone and nothing holds files in the
			// folder.
			Directory.Delete(Temp, true);
		}

		#region Helpers

		/// <summary>
		/// Drops the cached content paths, as a content folder change does.
		/// </summary>
		private static void ResetFolders()
		{
			// Nulls the three cached folder fields, so the next PlaylistsFolder() or MediaFolder()
			// call works the path out again from ContentFolder.
			foreach (string Name in new[] { "MyPlaylistsFolder", "MyMediaFolder", "MyFeedCacheFolder" }) typeof(SignageClient).GetField(Name, Hidden).SetValue(null, null);
		}

		private static bool WaitFor(Func<bool> Condition)
		{
			// Polls at most 200 times at 50 ms, about 10 seconds, then returns a final check, so a
			// condition that turns true at the very end still passes.
			for (int i = 0; i < 200 && !Condition(); i++) Thread.Sleep(50);
			return Condition();
		}

		private static void OnTick(object State)
		{
			// Runs one timer tick synchronously on the test thread, with the given state, through
			// the private OnTick method.
			typeof(SignageClient).GetMethod("OnTick", Hidden).Invoke(null, new[] { State });
		}

		/// <summary>
		/// Starts the client (logged in when the back-office folder exists) and holds its timer.
		/// </summary>
		private void StartClient()
		{
			// Set before Start, which logs in to this folder when it exists.
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", BackOffice);
			SignageClient.Start();
			// Set before the timer is held, so Dispose still stops the client if reading MyTimer
			// fails; the timer is then changed to Infinite, Infinite, so ticks come only from
			// OnTick.
			Started = true;
			((Timer)typeof(SignageClient).GetField("MyTimer", Hidden).GetValue(null)).Change(Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Stops the client and takes back the handlers Start added, once its work is done.
		/// </summary>
		private void StopClient()
		{
			// Makes the call safe to repeat; a test's finally block and Dispose may both call it.
			if (!Started) return;
			Started = false;
			SignageClient.Stop();
			// Delegates to the same static method compare equal, so a newly built delegate removes
			// the handler Start added.
			AppSettings.OnContentFolderChanged -= (SimpleEventHandler)Delegate.CreateDelegate(typeof(SimpleEventHandler), typeof(SignageClient).GetMethod("AppSettings_OnContentFolderChanged", Hidden));
			Reports.OnVariableUpdate -= (VariableUpdate)Delegate.CreateDelegate(typeof(VariableUpdate), typeof(SignageClient).GetMethod("Reports_OnVariableUpdate", Hidden));
			// Waits up to about 10 seconds for a running update or content change to finish before
			// folders are removed; a timeout is ignored.
			WaitFor(() => !SignageClient.Updating && !(bool)typeof(SignageClient).GetField("MyChanging", Hidden).GetValue(null));
		}

		private void Write(string Relative, string Text)
		{
			// Relative is under Temp, for example "content/Playlists/A.xml", and any missing
			// folders are made first.
			string FileName = Path.Combine(Temp, Relative);
			Directory.CreateDirectory(Path.GetDirectoryName(FileName));
			File.WriteAllText(FileName, Text);
		}

		private void WritePlaylist(string Name, string Signs)
		{
			// The file name is the playlist name plus ".xml"; the name goes into the XML
			// unescaped.
			Write("content/Playlists/" + Name + ".xml", "<playlist name=\"" + Name + "\">" + Signs + "</playlist>");
		}

		private Playlist LoadPlaylist(string Attributes, string Signs)
		{
			// Written under a random name at the Temp root, outside the Playlists folder, so
			// Playlists.Load never picks it up; the playlist is always named "P".
			string FileName = Path.Combine(Temp, Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(FileName, "<playlist name=\"P\"" + Attributes + ">" + Signs + "</playlist>");
			Playlist P = new Playlist();
			P.Load(FileName);
			return P;
		}

		private static string SignXml(string Name, string Extra = "")
		{
			// The media is always the sign name plus ".png"; Extra must start with a space, as in
			// " duration=\"5\"".
			return "<sign name=\"" + Name + "\" media=\"" + Name + ".png\"" + Extra + " />";
		}

		/// <summary>
		/// The names of the next N signs of the current playlist, "-" for none, as the form asks.
		/// </summary>
		private static string Play(Func<Sign> Next, int N)
		{
			// Calls Next N times, so with N = 3 and a due window sign the result reads "A,W,A".
			return string.Join(",", Enumerable.Range(0, N).Select(i => { Sign S = Next(); return S == null ? "-" : S.Name; }));
		}

		private static StringDictionary Record(params string[] Pairs)
		{
			StringDictionary D = new StringDictionary();
			// Pairs alternate key and value, so their count must be even.
			for (int i = 0; i < Pairs.Length; i += 2) D[Pairs[i]] = Pairs[i + 1];
			return D;
		}

		/// <summary>
		/// Compared with the value a test wrote beforehand; a change shows that an update or reload
		/// ran.
		/// </summary>
		private string LastUpdate { get { return Reg.Read(@"Signage\LastUpdate"); } }

		#endregion

		#region Play

		[Fact]
		public void PlaysSignsInOrderWithTheirDurations()
		{
			Playlist P = LoadPlaylist("", SignXml("A", " duration=\"5\"") + SignXml("B", " duration=\"10\"") + SignXml("C", " duration=\"15\""));
			// Four calls over three signs, so the fourth call wraps back to A with A's duration of
			// 5.
			Sign[] Played = Enumerable.Range(0, 4).Select(i => P.NextSign()).ToArray();
			Assert.Equal("A,B,C,A", string.Join(",", Played.Select(S => S.Name)));
			Assert.Equal(new[] { 5, 10, 15, 5 }, Played.Select(S => S.Duration));
		}

		/// <summary>
		/// A window is given relative to now (minutes, days or dates); a start later than its end
		/// wraps past midnight or across the week's end.
		/// </summary>
		[Theory]
		[InlineData("time", 0, 0, true)]
		[InlineData("time", -1, 1, true)]
		[InlineData("time", 2, 3, false)]
		[InlineData("time", 0, -1, true)]
		[InlineData("time", 2, -1, false)]
		[InlineData("day", 0, 0, true)]
		[InlineData("day", 1, 1, false)]
		[InlineData("day", 0, -1, true)]
		[InlineData("day", -1, 1, true)]
		[InlineData("day", 1, -1, false)]
		[InlineData("date", 0, 0, true)]
		[InlineData("date", 1, 2, false)]
		[InlineData("date", -2, -1, false)]
		public void SignsPlayOnlyInsideTheirWindows(string Kind, int From, int To, bool Due)
		{
			DateTime Now = DateTime.Now;
			// DayOfWeek counts Sunday as 0; adding 6 mod 7 makes Monday 0 to match Days, so Sunday
			// gives 6, "Sunday".
			int Today = ((int)Now.DayOfWeek + 6) % 7;
			// Double modulo wraps into range: at 00:00 an offset of -1 gives ((-1) % 1440 + 1440)
			// % 1440 = 1439, that is 23:59; days wrap the same way over 7.
			Func<int, string> Value = Offset =>
				Kind == "time" ? Tools.TimeToString(TimeSpan.FromMinutes(((Now.Hour * 60 + Now.Minute + Offset) % 1440 + 1440) % 1440))
				: Kind == "day" ? Days[((Today + Offset) % 7 + 7) % 7]
				: Tools.DateToString(Now.Date.AddDays(Offset));
			// W follows A, so a due window yields "A,W,A" and a skipped one "A,A,A"; for "time" 2,
			// -1 the window wraps from now+2 round to now-1 and leaves now outside.
			Playlist P = LoadPlaylist("", SignXml("A") + SignXml("W", " start" + Kind + "=\"" + Value(From) + "\" end" + Kind + "=\"" + Value(To) + "\""));
			Assert.Equal(Due ? "A,W,A" : "A,A,A", Play(P.NextSign, 3));
		}

		[Fact]
		public void NothingDueGivesNull()
		{
			// Info belongs to a non-popup bar, so it stays out of the main rotation, and Later
			// starts in three days, so no sign is due; an empty playlist gives null too.
			Playlist P = LoadPlaylist(" showinfobar=\"Right\"", SignXml("Info", " infobar=\"true\"") + SignXml("Later", " startdate=\"" + Tools.DateToString(DateTime.Now.AddDays(3)) + "\""));
			Assert.Equal("-,-", Play(P.NextSign, 2));
			Assert.Null(LoadPlaylist("", "").NextSign());
		}

		[Theory]
		[InlineData("Right", "Bottom", "A,B,A,B", "I")]
		[InlineData("PopupRight", "Top", "A,I,B,A", "-")]
		[InlineData("Left", "PopupBottom", "A,B,T,A", "I")]
		[InlineData("PopupLeft", "PopupTop", "A,I,B,T", "-")]
		public void BarSignsStayOutOfTheMainRotationUnlessTheirBarPopsUp(string Info, string Ticker, string Main, string InfoBar)
		{
			// A bar sign joins the main rotation only when its bar is a Popup kind, and then
			// leaves the bar: with PopupRight, main is "A,I,B,A" and the info bar gets "-".
			Playlist P = LoadPlaylist(" showinfobar=\"" + Info + "\" showtickerbar=\"" + Ticker + "\"", SignXml("A") + SignXml("I", " infobar=\"true\"") + SignXml("B") + SignXml("T", " tickerbar=\"true\""));
			Assert.Equal(Main, Play(P.NextSign, 4));
			Assert.Equal(InfoBar, Play(P.NextInfoSign, 1));
			Assert.Equal(Ticker.StartsWith("Popup") ? "-" : "T", Play(P.NextTickerSign, 1));
		}

		[Theory]
		[InlineData(false, "A:a1,A:a2,A:a1,A:a2")]
		[InlineData(true, "A:a1,A:a2,B:b1,A:a1")]
		public void PlayAllPlaylistsPlaysEachPlaylistInTurn(bool PlayAll, string Expected)
		{
			WritePlaylist("A", SignXml("a1") + SignXml("a2"));
			WritePlaylist("B", SignXml("b1"));
			Reports.SetVariable("PlaylistName", "A", new string[0]);
			SignageClient.PlayAllPlaylists = PlayAll;
			// PlayAll false stays on A, giving a1,a2,a1,a2; true moves to B after A's last sign
			// and back to A after b1.
			Playlists.Load(null);
			Assert.Equal(Expected, string.Join(",", Enumerable.Range(0, 4).Select(i => { Sign S = Playlists.CurrentPlaylist.NextSign(); return Playlists.CurrentPlaylist.Name + ":" + S.Name; })));
		}

		/// <summary>
		/// Playlist=name wins over the saved name and never overwrites it; a later switch is kept
		/// on reload.
		/// </summary>
		[Theory]
		[InlineData(null, "A")]
		[InlineData("B", "B")]
		public void PlaylistForceChoosesThePlaylist(string Force, string Expected)
		{
			WritePlaylist("A", SignXml("a1"));
			WritePlaylist("B", SignXml("b1"));
			Reports.SetVariable("PlaylistName", "A", new string[0]);
			// Force stays set for the rest of the test, including the reload after ChangeName.
			Playlists.PlaylistForce = Force;
			Playlists.Load(null);
			Assert.Equal(Expected, Playlists.CurrentPlaylist.Name);
			// The saved name stays "A" even when Force picked "B".
			Assert.Equal("A", Reports.GetVariable("PlaylistName"));
			string Other = Expected == "A" ? "B" : "A";
			// The switch to the other playlist must survive Clear and Load, even though Force may
			// still name "B".
			Playlists.ChangeName(Other);
			Playlists.Clear();
			Playlists.Load(null);
			Assert.Equal(Other, Playlists.CurrentPlaylist.Name);
		}

		/// <summary>
		/// A playlist made from back-office records, saved and loaded again, keeps its bars and
		/// signs; a bar that is off keeps nothing.
		/// </summary>
		[Theory]
		[InlineData("Right", "Bottom")]
		[InlineData("None", "Top")]
		[InlineData("PopupLeft", "None")]
		[InlineData("None", "None")]
		public void PlaylistsSurviveSaveAndLoad(string Info, string Ticker)
		{
			// The "&" in the name checks escaping both in the file name and in the XML.
			Playlist Original = new Playlist(Record("Name", "Lobby & Hall", "Screen", "2", "ShowInfoBar", Info, "InfoBarWidth", "30",
				"InfoBarColor", "#102030", "InfoBarColorFade", "Navy", "InfoBarLogo", "logo.png", "ShowInfoBarLogo", "False", "ClockStyle", "Digital",
				"InfoClockTwentyFourHour", "False", "ShowTickerBar", Ticker, "TickerBarWidth", "12", "TickerBarColor", "#708090", "TickerBarColorFade", "#010203",
				"TickerBarLogo", "ticker.png", "ShowTickerBarLogo", "False", "TickerBarClockStyle", "None", "TickerClockTwentyFourHour", "False"));
			UserClient User = new UserClient();
			// The quotes in the name check attribute escaping on save and load.
			Original.AddSign(new Sign(Record("Name", "Welcome \"1\"", "Media", "w.png", "Duration", "20", "Transition", "Fade", "StartTime", "08:00",
				"EndTime", "18:30", "StartDay", "Tuesday", "EndDay", "Friday", "StartDate", "2020-01-02", "EndDate", "2030-03-04",
				"TickerBar", "True", "ForceDuration", "True", "StretchImage", "True"), User));
			Original.AddSign(new Sign(Record("Name", "Bar", "Media", "b.jpg", "InfoBar", "True"), User));
			// Saves under PlaylistsFolder() as the name plus ".xml", the path loaded below.
			Original.Save();

			Playlist Loaded = new Playlist();
			Loaded.Load(SignageClient.PlaylistsFolder() + "Lobby & Hall.xml");
			// Equal ToXml output means every saved attribute was read back.
			Assert.Equal(Original.ToXml(), Loaded.ToXml());
			Assert.Contains("forceduration=\"True\" stretchimage=\"True\"", Loaded.ToXml());
			Assert.Equal(Info, Loaded.ShowInfoBar.ToString());
			Assert.Equal(Ticker, Loaded.ShowTickerBar.ToString());
			// A bar set to None comes back at 10 (ticker) or 25 (info), not at the width in the
			// records.
			Assert.Equal(Ticker == "None" ? 10 : 12, Loaded.TickerBarWidth);
			Assert.Equal(Info == "None" ? 25 : 30, Loaded.InfoBarWidth);
		}

		#endregion

		#region Reload

		[Fact]
		public void AChangedPlaylistFileReloads()
		{
			WritePlaylist("A", SignXml("a1"));
			Playlists.Load(null);
			Assert.Equal("a1", Playlists.CurrentPlaylist.GetCurrentName());
			// The reload waits while playback holds the playlists, as LoadNextSign does.
			lock (typeof(Playlists))
			{
				WritePlaylist("A", SignXml("a2"));
				Thread.Sleep(1000);
				Assert.NotNull(Playlists.CurrentPlaylist);
			}
			Assert.True(WaitFor(() => Playlists.CurrentPlaylist != null && Playlists.CurrentPlaylist.GetCurrentName() == "a2"));
		}

		[Fact]
		public void AContentFolderChangeReloads()
		{
			WritePlaylist("A", SignXml("a1"));
			Write("other/Playlists/Other.xml", "<playlist name=\"Other\">" + SignXml("o1") + "</playlist>");
			StartClient();
			Playlists.Load(null);
			// AppSettings.Save writes this file, so its prior text is kept to write back in
			// finally, and a file that did not exist is deleted.
			string Settings = File.Exists(AppSettings.SettingsFile) ? File.ReadAllText(AppSettings.SettingsFile) : null;
			try
			{
				AppSettings.ContentFolder = Path.Combine(Temp, "other");
				AppSettings.Save();
				// The reload comes through the content-folder handler Start added, not from a call
				// in the test.
				Assert.True(WaitFor(() => Playlists.CurrentPlaylist != null && Playlists.CurrentPlaylist.Name == "Other"));
			}
			finally
			{
				StopClient();
				// AppSettings.Load then rereads the restored file, so later tests see the old
				// settings.
				if (Settings == null) File.Delete(AppSettings.SettingsFile); else File.WriteAllText(AppSettings.SettingsFile, Settings);
				AppSettings.Load();
			}
		}

		/// <summary>
		/// Without a back office the content folder reloads on its schedule, checked by the timer.
		/// </summary>
		[Theory]
		[InlineData("daily", -24 * 60, true)]
		[InlineData("daily", 0, false)]
		[InlineData("hourly", -61, true)]
		[InlineData("hourly", -30, false)]
		[InlineData("weekly", -7 * 24 * 60, true)]
		[InlineData("weekly", -6 * 24 * 60, false)]
		public void TheContentFolderReloadsOnItsSchedule(string Schedule, int LastMinutes, bool Due)
		{
			// Playlists.Load is not called and no back-office folder exists, so CurrentPlaylist
			// stays null unless the tick reloads the content folder.
			WritePlaylist("A", SignXml("a1"));
			StartClient();
			AppSettings.DirectoryUpdate = Schedule;
			// For "hourly", 61 minutes back is due and 30 is not; for "weekly", 7 days back is due
			// and 6 is not.
			string Before = DateTime.Now.AddMinutes(LastMinutes).DateTimeToString();
			Reg.Write(@"Signage\LastUpdate", Before);
			OnTick(null);
			Assert.Equal(Due, LastUpdate != Before);
			if (Due) Assert.True(WaitFor(() => Playlists.CurrentPlaylist != null));
			else Assert.Null(Playlists.CurrentPlaylist);
		}

		#endregion

		#region Back office

		private void MakeBackOffice()
		{
			// Each playlist entry points by SubId at a back-office Playlists file, 1.xml and
			// 2.xml.
			Write("backoffice/Locations/Lobby.xml", "<location><playlist Name=\"Welcome\" SubId=\"1\" ShowInfoBar=\"Right\" InfoBarLogo=\"Logo.png\" />"
				+ "<playlist Name=\"Extra\" SubId=\"2\" ShowTickerBar=\"Bottom\" /></location>");
			Write("backoffice/Playlists/1.xml", "<playlist><sign Name=\"Welcome\" Media=\"Welcome.png\" Duration=\"10\" StretchImage=\"True\" />"
				+ "<sign Name=\"Card\" Media=\"card.xml\" /></playlist>");
			Write("backoffice/Playlists/2.xml", "<playlist><sign Name=\"Tick\" Media=\"tick.png\" TickerBar=\"True\" /><sign Name=\"Solo\" Media=\"Welcome.png\" /></playlist>");
			// unused.png is referenced by no sign, so it is expected to stay out of the content
			// Media folder.
			foreach (string Media in new[] { "Welcome.png", "Logo.png", "tick.png", "pic.png", "unused.png" }) Write("backoffice/Media/" + Media, Media);
			// A custom media file naming pic.png, which the update is expected to copy as well.
			Write("backoffice/Media/card.xml", "<custommedia><type>TextEffect</type><text>Hi</text><image>pic.png</image></custommedia>");
			// Creating Commands also creates the back-office folder, so StartClient logs in.
			Directory.CreateDirectory(Path.Combine(BackOffice, "Commands"));
			AppSettings.Location = "Lobby";
			// A content playlist not in the location; loading it gives a current playlist that the
			// update is expected to replace and delete.
			WritePlaylist("Stale", SignXml("s1"));
			Playlists.Load(null);
		}

		private static string Files(string Folder)
		{
			// The ordinal sort puts capitals first, as in "Logo.png,Welcome.png,card.xml", so the
			// expected strings are fixed.
			return string.Join(",", Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(N => N, StringComparer.Ordinal));
		}

		/// <summary>
		/// The location's playlists, signs and media come from the back office and are saved; the
		/// stale playlist file goes. The timer does it once a day, Refresh and "update" at once.
		/// </summary>
		[Theory]
		[InlineData("timer", -1, true)]
		[InlineData("timer", 0, false)]
		[InlineData("refresh", 0, true)]
		[InlineData("command", 0, true)]
		public void TheBackOfficeUpdateDownloadsTheLocation(string Trigger, int LastDays, bool Due)
		{
			MakeBackOffice();
			StartClient();
			// One day back makes the timer's daily update due; zero days does not.
			string Before = DateTime.Now.AddDays(LastDays).DateTimeToString();
			Reg.Write(@"Signage\LastUpdate", Before);
			// The timer path runs on this thread and is checked at once; Refresh and the command
			// run elsewhere, so they are polled.
			if (Trigger == "timer") OnTick(null);
			else if (Trigger == "refresh") SignageClient.Refresh();
			else
			{
				Write("update.xml", "<update/>");
				// Written outside and then moved in, so the command file appears in Commands
				// whole.
				File.Move(Path.Combine(Temp, "update.xml"), Path.Combine(BackOffice, "Commands", "update.xml"));
			}
			Assert.Equal(Due, Trigger == "timer" ? LastUpdate != Before : WaitFor(() => LastUpdate != Before && !SignageClient.Updating));
			if (!Due)
			{
				// When no update runs, the content folder keeps only the stale playlist.
				Assert.Equal("Stale.xml", Files(Content + "Playlists"));
				return;
			}
			Assert.Equal("Extra.xml,Welcome.xml", Files(Content + "Playlists"));
			Assert.Equal("Logo.png,Welcome.png,card.xml,pic.png,tick.png", Files(Content + "Media"));
			Assert.Equal("Welcome", Playlists.CurrentPlaylist.Name);
			Assert.Equal("Logo.png", Playlists.CurrentPlaylist.InfoBarLogo);
			Sign[] Played = { Playlists.CurrentPlaylist.NextSign(), Playlists.CurrentPlaylist.NextSign() };
			Assert.Equal("Welcome,Card", Played[0].Name + "," + Played[1].Name);
			// StretchImage came from the back-office playlist file, and Card is a TextEffect
			// because of card.xml.
			Assert.True(Played[0].StretchImage);
			Assert.Equal(SignTypes.TextEffect, Played[1].SignType);
		}

		/// <summary>
		/// Refresh (F5) in the player's menu updates at once, also after the timer's first update
		/// ran on a pool thread and showed the form's updating mark from there.
		/// </summary>
		[Fact]
		public void RefreshAndReportInTheMenuReachTheBackOffice()
		{
			MakeBackOffice();
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", BackOffice);
			// Yesterday, so the first timer update after the form is shown is due.
			Reg.Write(@"Signage\LastUpdate", DateTime.Now.AddDays(-1).DateTimeToString());
			SignageForm F = new SignageForm(AppSettings.GetDisplay(1), false);
			// Set so Dispose runs StopClient for the client this form works with.
			Started = true;
			try
			{
				F.Show();
				// Runs the message loop while polling, so work handed to the form's thread can go
				// on.
				Func<Func<bool>, bool> Pump = Condition => WaitFor(() => { Application.DoEvents(); return Condition(); });
				// Waits until the first update has stamped today and finished.
				Assert.True(Pump(() => DateTime.Now.Date == Tools.StringToDateTime(LastUpdate).Date && !SignageClient.Updating));
				// Deleting Welcome.xml makes the refresh visible when it writes the file back.
				File.Delete(Content + "Playlists" + Path.DirectorySeparatorChar + "Welcome.xml");
				string Before = LastUpdate;
				F.ContextMenu.MenuItems.Cast<MenuItem>().First(I => I.Text == "Refresh").PerformClick();
				Assert.True(Pump(() => LastUpdate != Before && !SignageClient.Updating));
				Assert.Equal("Extra.xml,Welcome.xml", Files(Content + "Playlists"));
				// One count before Report, so the single report file must hold count 1 for "Menu".
				SignageClient.Count("Signs", "Menu");
				F.ContextMenu.MenuItems.Cast<MenuItem>().First(I => I.Text == "Report").PerformClick();
				Assert.Contains("value=\"Menu\" count=\"1\"", File.ReadAllText(Directory.GetFiles(Path.Combine(BackOffice, "Reports")).Single()));
			}
			finally
			{
				F.Dispose();
				// Builds delegates bound to F for the form's private handlers, UpdatingHandler for
				// names ending in "Updating" and SimpleEventHandler otherwise, so they can be
				// removed from the static events.
				Func<string, Delegate> Of = Name => Delegate.CreateDelegate(Name.EndsWith("Updating") ? typeof(UpdatingHandler) : typeof(SimpleEventHandler), F, typeof(SignageForm).GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance));
				Timers.OnSecond -= (SimpleEventHandler)Of("InfoTimers_OnSecond");
				Timers.OnSecond -= (SimpleEventHandler)Of("TickerTimers_OnSecond");
				AppSettings.OnKeepOnTopChanged -= (SimpleEventHandler)Of("AppSettings_OnKeepOnTopChanged");
				AppSettings.OnDisplayChanged -= (SimpleEventHandler)Of("AppSettings_OnDisplayChanged");
				SignageClient.OnUpdating -= (UpdatingHandler)Of("SignageClient_OnUpdating");
			}
		}

		/// <summary>
		/// A &lt;variable name=".." value=".."/&gt; command sets PlaylistName or PlayAllPlaylists (kept
		/// as Yes or No); a name no playlist carries keeps the current one.
		/// </summary>
		[Theory]
		[InlineData("PlaylistName", "B", "B,B,No")]
		[InlineData("PlaylistName", "Missing", "A,A,No")]
		[InlineData("PlayAllPlaylists", "true", "A,A,Yes")]
		[InlineData("PlayAllPlaylists", "maybe", "A,A,No")]
		public void TheBackOfficeSetsPlaylistNameAndPlayAllPlaylists(string Name, string Value, string Expected)
		{
			// The back-office folder must exist before StartClient, and Commands is where the
			// command file goes.
			Directory.CreateDirectory(Path.Combine(BackOffice, "Commands"));
			WritePlaylist("A", SignXml("a1"));
			WritePlaylist("B", SignXml("b1"));
			Reports.SetVariable("PlaylistName", "A", new string[0]);
			Playlists.Load(null);
			StartClient();
			ManualResetEvent Done = new ManualResetEvent(false);
			// Set on any variable update, and the wait below gives up after 10 seconds.
			VariableUpdate Handled = delegate { Done.Set(); };
			Reports.OnVariableUpdate += Handled;
			try
			{
				Write("variable.xml", "<variable name=\"" + Name + "\" value=\"" + Value + "\"/>");
				File.Move(Path.Combine(Temp, "variable.xml"), Path.Combine(BackOffice, "Commands", "variable.xml"));
				Assert.True(Done.WaitOne(10000));
			}
			finally
			{
				Reports.OnVariableUpdate -= Handled;
			}
			// Reads current playlist, saved PlaylistName and PlayAllPlaylists; "Missing" leaves
			// both names "A", and "maybe" is kept as No.
			Assert.Equal(Expected, Playlists.CurrentPlaylist.Name + "," + Reports.GetVariable("PlaylistName") + "," + Reports.GetVariable("PlayAllPlaylists"));
			Assert.Equal(Expected.EndsWith("Yes"), SignageClient.PlayAllPlaylists);
		}

		#endregion

		#region Copy-local

		/// <summary>
		/// A content folder whose path root differs from the program's is mirrored into the data
		/// folder (new and newer files copied, others deleted). On Linux every absolute path has
		/// the root "/", so only a relative path counts as remote; an absolute one is used in place.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CopyLocalMirrorsARemoteContentFolder(bool Relative)
		{
			WritePlaylist("A", SignXml("a1"));
			Write("content/Media/one.png", "1");
			string Local = Path.Combine(AppSettings.DataFolder, "Playlists") + Path.DirectorySeparatorChar;
			string LocalMedia = Path.Combine(AppSettings.DataFolder, "Media") + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(Local);
			// A local file with no source; mirroring deletes it, while the absolute case leaves
			// it.
			File.WriteAllText(Local + "Gone.xml", "<playlist name=\"Gone\"/>");
			// Holds one ".." for each part of the current directory, enough to climb to the root.
			string Up = string.Concat(Enumerable.Repeat(".." + Path.DirectorySeparatorChar, Environment.CurrentDirectory.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Length));
			// Substring(1) drops Content's first character, on Linux its leading "/", so the
			// relative path names the same folder.
			AppSettings.ContentFolder = Relative ? Up + Content.Substring(1) : Content;
			AppSettings.AllowCopyLocal = true;
			try
			{
				Assert.Equal(Relative ? Local : Content + "Playlists" + Path.DirectorySeparatorChar, SignageClient.PlaylistsFolder());
				Assert.Equal(Relative ? LocalMedia : Content + "Media" + Path.DirectorySeparatorChar, SignageClient.MediaFolder());
				Assert.Equal(Relative ? "A.xml" : "Gone.xml", Files(Local));
				Playlists.Load(null);
				Assert.Equal("A", Playlists.CurrentPlaylist.Name);
			}
			finally
			{
				// These folders sit in the shared DataFolder, so they are removed even if an
				// assert fails.
				Directory.Delete(Local, true);
				if (Directory.Exists(LocalMedia)) Directory.Delete(LocalMedia, true);
			}
		}

		#endregion

		#region Reports and errors

		[Fact]
		public void PlayCountsAreSentToTheBackOffice()
		{
			// A fresh name, so only this test's counts match the report text.
			string Name = Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(BackOffice);
			StartClient();
			SignageClient.Count("Signs", Name);
			SignageClient.Count("Signs", Name);
			// Without a group the count goes into group "".
			SignageClient.Count(Name);
			SignageClient.SendReports();
			string[] Sent = Directory.GetFiles(Path.Combine(BackOffice, "Reports"));
			Assert.Single(Sent);
			string Report = File.ReadAllText(Sent[0]);
			Assert.Contains("group=\"Signs\" value=\"" + Name + "\" count=\"2\"", Report);
			Assert.Contains("group=\"\" value=\"" + Name + "\" count=\"1\"", Report);
			// A second send with no new counts adds no file.
			SignageClient.SendReports();
			Assert.Single(Directory.GetFiles(Path.Combine(BackOffice, "Reports")));
		}

		[Fact]
		public void ImportantErrorsGoToTheLog()
		{
			string Missing = "missing" + Guid.NewGuid().ToString("N");
			Playlist P = LoadPlaylist("", SignXml(Missing));
			// The media file does not exist, so GetImage returns null and an image error is
			// recorded.
			Assert.Null(P.NextSign().GetImage());
			// Passed false, and the log below must not contain it.
			SignageClient.AddError("Minor " + Missing, "details", false);
			// A content folder whose Playlists is a file fails to reload.
			Write(Missing + "/Playlists", "");
			AppSettings.ContentFolder = Path.Combine(Temp, Missing);
			ResetFolders();
			// Invokes the private content-change handler directly; it fails because Playlists is a
			// file.
			typeof(SignageClient).GetMethod("TSChanged", Hidden).Invoke(null, null);
			// Writes the recorded important errors to Errors.log in the DataFolder, which is then
			// read back.
			Errors.LogImportantErrors();
			string Log = File.ReadAllText(Path.Combine(AppSettings.DataFolder, "Errors.log"));
			Assert.Contains("Unable to load image " + Missing + ".png\tFile not found.", Log);
			Assert.DoesNotContain("Minor " + Missing, Log);
			Assert.Matches("New Content\t.*" + Missing, Log);
		}

		#endregion
	}
}
