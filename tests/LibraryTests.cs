/*
 * Checks the library's non-visual rules one at a time. These cover text conversions in Tools and
 * Art, AppSettings persistence and change events, report variables and counts, the error log,
 * sleep hours, downloads from files and from a local HTTP listener, the image cache, drawing
 * helpers, and ending an older running instance. Tests create their own temp folders and
 * GUID-based names, so runs do not collide over files, registry keys or report entries. Tests that
 * change static AppSettings or Sleep state save the old value first and put it back in finally.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Utilities;
using Teltevex.Client.User;
using Xunit;

namespace Teltevex.Tests
{
	/// <summary>
	/// The library's rules: conversions, settings, reports, errors, sleep hours, downloads,
	/// drawing. AppSettings is static: tests touching it share the "AppSettings" collection and
	/// put back what they change.
	/// </summary>
	[Collection("AppSettings")]
	public class LibraryTests
	{
		/// <summary>
		/// Creates a new, uniquely named folder under the system temp path.
		/// </summary>
		private static string NewFolder()
		{
			string Folder = Path.Combine(Path.GetTempPath(), "lib-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			return Folder;
		}

		/// <summary>
		/// ToInt accepts surrounding spaces and a sign; fractions, letters, empty text and null
		/// throw rather than default.
		/// </summary>
		[Theory]
		[InlineData("42", 42)]
		[InlineData(" -7 ", -7)]
		public void ToIntReadsWholeNumbers(string Text, int Expected)
		{
			Assert.Equal(Expected, Tools.ToInt(Text));
		}

		[Theory]
		[InlineData("abc")]
		[InlineData("")]
		[InlineData("1.5")]
		[InlineData(null)]
		public void ToIntThrowsOnJunk(string Text)
		{
			Assert.ThrowsAny<Exception>(() => Tools.ToInt(Text));
		}

		/// <summary>
		/// Under German culture the decimal separator is a comma, yet 65.5 must still read as 65.5,
		/// and the trailing unit is ignored.
		/// </summary>
		[Fact]
		public void ToDoubleIsInvariant()
		{
			CultureInfo Old = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try { Assert.Equal(65.5, Tools.ToDouble("65.5°F")); }
			finally { Thread.CurrentThread.CurrentCulture = Old; }
		}

		[Fact]
		public void DateTimeRoundTrips()
		{
			DateTime Now = DateTime.Now;
			// The round trip must equal Now to the tick, so DateTimeToString has to keep full
			// precision.
			Assert.Equal(Now, Tools.StringToDateTime(Now.DateTimeToString()));
		}

		/// <summary>
		/// Missing or unparsable text maps to DateTime.MinValue instead of throwing, so a
		/// never-written timestamp reads as long past.
		/// </summary>
		[Theory]
		[InlineData(null)]
		[InlineData("")]
		[InlineData("not a date")]
		public void MissingDateTimeIsOld(string Text)
		{
			Assert.Equal(DateTime.MinValue, Tools.StringToDateTime(Text));
		}

		[Fact]
		public void MissingRegistryValueReadsAsOldDate()
		{
			// A fresh GUID key has never been written, so Read returns null, and null must convert
			// to MinValue.
			string Key = @"Tests\" + Guid.NewGuid().ToString("N");
			Assert.Null(Reg.Read(Key));
			Assert.Equal(DateTime.MinValue, Tools.StringToDateTime(Reg.Read(Key)));
			DateTime Now = DateTime.Now;
			Reg.Write(Key, Now.DateTimeToString());
			Assert.Equal(Now, Tools.StringToDateTime(Reg.Read(Key)));
		}

		/// <summary>
		/// Hours may have one digit, seconds are optional, and empty text reads as midnight; 25:00
		/// and words throw.
		/// </summary>
		[Theory]
		[InlineData("7:05", 7, 5, 0)]
		[InlineData("07:05:30", 7, 5, 30)]
		[InlineData("23:59", 23, 59, 0)]
		[InlineData("", 0, 0, 0)]
		public void StringToTimeReadsTimeOfDay(string Text, int H, int M, int S)
		{
			Assert.Equal(new TimeSpan(H, M, S), Tools.StringToTime(Text));
		}

		[Theory]
		[InlineData("25:00")]
		[InlineData("noon")]
		public void StringToTimeThrowsOnJunk(string Text)
		{
			Assert.ThrowsAny<Exception>(() => Tools.StringToTime(Text));
		}

		[Fact]
		public void TimeAndDateRoundTrip()
		{
			// TimeToString pads hours and minutes to two digits and drops seconds; DateToString
			// writes year-month-day.
			Assert.Equal("00:00", Tools.TimeToString(TimeSpan.Zero));
			Assert.Equal("07:05", Tools.TimeToString(new TimeSpan(7, 5, 0)));
			Assert.Equal(new TimeSpan(18, 30, 0), Tools.StringToTime(Tools.TimeToString(new TimeSpan(18, 30, 0))));
			DateTime Day = new DateTime(2024, 2, 29);
			Assert.Equal("2024-02-29", Tools.DateToString(Day));
			Assert.Equal(Day, Tools.StringToDate(Tools.DateToString(Day)));
			Assert.ThrowsAny<Exception>(() => Tools.StringToDate("junk"));
		}

		[Fact]
		public void XmlEncodeEscapesForAttributes()
		{
			Assert.Equal("", Tools.XmlEncode(null));
			string Text = "a&b<c>\"d'e";
			// All five XML special characters are escaped, including the apostrophe, so the result
			// is valid inside a quoted attribute; null gives empty text.
			Assert.Equal("a&amp;b&lt;c&gt;&quot;d&apos;e", Tools.XmlEncode(Text));
			System.Xml.XmlDocument X = new System.Xml.XmlDocument();
			X.LoadXml("<a v=\"" + Tools.XmlEncode(Text) + "\"/>");
			Assert.Equal(Text, X.DocumentElement.GetAttribute("v"));
		}

		/// <summary>
		/// ToColor reads known names and hex strings of six digits (opaque) or eight digits (alpha
		/// first), in either case. Anything else, including five digits, empty text and null,
		/// returns the fallback. For #8010Ff20: alpha 0x80 = 128, red 0x10 = 16, green 0xFF = 255,
		/// blue 0x20 = 32.
		/// </summary>
		[Theory]
		[InlineData("Red", 255, 255, 0, 0)]
		[InlineData("#00FF80", 255, 0, 255, 128)]
		[InlineData("#8010Ff20", 128, 16, 255, 32)]
		[InlineData("nonsense", 255, 1, 2, 3)]
		[InlineData("#12345", 255, 1, 2, 3)]
		[InlineData("", 255, 1, 2, 3)]
		[InlineData(null, 255, 1, 2, 3)]
		public void ToColorReadsNamesAndHexElseFallback(string Text, int A, int R, int G, int B)
		{
			Assert.Equal(Color.FromArgb(A, R, G, B).ToArgb(), Art.ToColor(Text, Color.FromArgb(1, 2, 3)).ToArgb());
		}

		[Fact]
		public void FromColorRoundTrips()
		{
			// Color equality also compares the named state, so for Color.Black to round-trip,
			// FromColor must write known colours by name; the translucent entry checks that alpha
			// survives.
			foreach (Color C in new[] { Color.Black, Color.CornflowerBlue, Color.FromArgb(1, 2, 3), Color.FromArgb(100, 200, 10, 20) })
			{
				Assert.Equal(C, Art.ToColor(Art.FromColor(C), Color.Empty));
			}
		}

		[Fact]
		public void SettingsSaveRaisesOnlyWhatChangedAndReadBack()
		{
			int Folder = 0, Top = 0, Screen = 0;
			SimpleEventHandler OnFolder = s => Folder++, OnTop = s => Top++, OnScreen = s => Screen++;
			string OldFolder = AppSettings.ContentFolder;
			bool OldTop = AppSettings.KeepOnTop;
			int OldDisplay = AppSettings.DisplayNumber;
			string OldLocation = AppSettings.Location;
			// Saves first so the baseline on disk matches memory, and each later Save raises only
			// what its own step changed.
			AppSettings.Save();
			AppSettings.OnContentFolderChanged += OnFolder;
			AppSettings.OnKeepOnTopChanged += OnTop;
			AppSettings.OnDisplayChanged += OnScreen;
			try
			{
				// Location has no change event, so saving it raises nothing.
				AppSettings.Location = "Lobby";
				AppSettings.Save();
				Assert.Equal(new[] { 0, 0, 0 }, new[] { Folder, Top, Screen });
				AppSettings.KeepOnTop = !OldTop;
				AppSettings.Save();
				Assert.Equal(new[] { 0, 1, 0 }, new[] { Folder, Top, Screen });
				AppSettings.DisplayNumber = OldDisplay + 1;
				AppSettings.Save();
				Assert.Equal(new[] { 0, 1, 1 }, new[] { Folder, Top, Screen });
				string NewContent = NewFolder();
				AppSettings.ContentFolder = NewContent;
				// The setter appends a directory separator, so comparisons must include it.
				Assert.Equal(NewContent + Path.DirectorySeparatorChar, AppSettings.ContentFolder);
				AppSettings.Save();
				// Each Save raises only the events for settings that differ from the last save;
				// earlier changes do not fire again.
				Assert.Equal(new[] { 1, 1, 1 }, new[] { Folder, Top, Screen });

				// Unsaved changes are lost on reading the file back.
				AppSettings.Location = "Elsewhere";
				AppSettings.KeepOnTop = OldTop;
				// Load discards the unsaved Location and KeepOnTop edits and restores what the
				// last Save wrote.
				AppSettings.Load();
				Assert.Equal("Lobby", AppSettings.Location);
				Assert.Equal(!OldTop, AppSettings.KeepOnTop);
				Assert.Equal(OldDisplay + 1, AppSettings.DisplayNumber);
				Assert.Equal(NewContent + Path.DirectorySeparatorChar, AppSettings.ContentFolder);
			}
			finally
			{
				AppSettings.OnContentFolderChanged -= OnFolder;
				AppSettings.OnKeepOnTopChanged -= OnTop;
				AppSettings.OnDisplayChanged -= OnScreen;
				AppSettings.ContentFolder = OldFolder;
				AppSettings.KeepOnTop = OldTop;
				AppSettings.DisplayNumber = OldDisplay;
				AppSettings.Location = OldLocation;
				AppSettings.Save();
			}
		}

		[Fact]
		public void SettingsDefaultWhenMissingOrUnreadable()
		{
			string Saved = File.Exists(AppSettings.SettingsFile) ? File.ReadAllText(AppSettings.SettingsFile) : null;
			try
			{
				// Transitions and DisplayNumber hold unparsable values and ContentFolder is empty,
				// so each must fall back to its default. Settings absent from the file also take
				// their defaults.
				File.WriteAllText(AppSettings.SettingsFile, "[Settings]\r\nTransitions=maybe\r\nDisplayNumber=two\r\nContentFolder=\r\n");
				AppSettings.Load();
				// The default content folder is Content inside the program's folder under
				// LocalApplicationData, with a trailing separator.
				string Content = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Teltevex"), "Content") + Path.DirectorySeparatorChar;
				Assert.Equal(Content, AppSettings.ContentFolder);
				Assert.True(AppSettings.Transitions && AppSettings.Smoothing && AppSettings.Celsius);
				Assert.False(AppSettings.KeepOnTop || AppSettings.AllowCopyLocal || AppSettings.AllowMultipleInstances || AppSettings.AutoUpdate);
				Assert.Equal("daily", AppSettings.DirectoryUpdate);
				Assert.Equal("", AppSettings.Location + AppSettings.Pin + AppSettings.SleepStart + AppSettings.SleepEnd);
				Assert.Equal(0, AppSettings.DisplayNumber);
			}
			finally
			{
				// Restores the original settings file, or deletes it if none existed, then reloads
				// so memory matches the file.
				if (Saved == null) File.Delete(AppSettings.SettingsFile); else File.WriteAllText(AppSettings.SettingsFile, Saved);
				AppSettings.Load();
			}
		}

		[Fact]
		public void TempContentFolderIsForThisRunOnly()
		{
			bool WasTemp = AppSettings.IsTempContent;
			string Before = AppSettings.ContentFolder;
			string Temp = NewFolder();
			// A temporary content folder lasts only for this run, so Save must not write its path
			// to the settings file.
			AppSettings.SetTempContentFolder(Temp);
			try
			{
				Assert.True(AppSettings.IsTempContent);
				Assert.Equal(Temp + Path.DirectorySeparatorChar, AppSettings.ContentFolder);
				AppSettings.Save();
				Assert.DoesNotContain(Temp, File.ReadAllText(AppSettings.SettingsFile));
				// Setting the same folder again (a preferences OK) keeps it temporary.
				AppSettings.ContentFolder = Temp;
				Assert.True(AppSettings.IsTempContent);
			}
			finally
			{
				// Restores the folder the same way it was set: a temporary one as temporary again,
				// a saved one through the normal setter.
				if (WasTemp) AppSettings.SetTempContentFolder(Before); else AppSettings.ContentFolder = Before;
			}
			// Setting another folder ended the temporary one.
			Assert.Equal(WasTemp, AppSettings.IsTempContent);
			Assert.Equal(Before, AppSettings.ContentFolder);
		}

		[Fact]
		public void ReportVariablesWorkBeforeStartAndPersist()
		{
			// A unique name ensures the variable is unset at the start and the file check matches
			// only this test.
			string Name = "Var" + Guid.NewGuid().ToString("N");
			Assert.Null(Reports.GetVariable(Name));
			Reports.SetVariable(Name, "Yes", new[] { "Yes", "No" });
			Assert.Equal("Yes", Reports.GetVariable(Name));
			// Setting null clears the variable, so GetVariable returns null again.
			Reports.SetVariable(Name, null, new[] { "Yes", "No" });
			Assert.Null(Reports.GetVariable(Name));
			Reports.SetVariable(Name, "No", new[] { "Yes", "No" });
			// Save writes variables to ReportsFile as name and value attributes, which the test
			// finds by substring.
			Reports.Save();
			Assert.Contains("name=\"" + Name + "\" value=\"No\"", File.ReadAllText(Reports.ReportsFile));
		}

		/// <summary>
		/// Points the back office at the given folder through the environment variable and logs in
		/// a new client; the assertion fails at once if login does not succeed.
		/// </summary>
		private static UserClient LoggedIn(string BackOffice)
		{
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", BackOffice);
			UserClient User = new UserClient();
			User.Login();
			Assert.True(User.IsLoggedIn);
			return User;
		}

		[Fact]
		public void VariableCommandFromBackOfficeRaisesOnVariableUpdate()
		{
			string BackOffice = NewFolder();
			string Name = "Var" + Guid.NewGuid().ToString("N");
			string Got = null;
			ManualResetEvent Raised = new ManualResetEvent(false);
			VariableUpdate Handler = (N, V) => { if (N == Name) { Got = V; Raised.Set(); } };
			// Set before Start, so the variable already holds a known old value when the command
			// arrives.
			Reports.SetVariable(Name, "Old", new[] { "Old", "New" });
			UserClient User = LoggedIn(BackOffice);
			Reports.OnVariableUpdate += Handler;
			try
			{
				Reports.Start(User);
				Directory.CreateDirectory(Path.Combine(BackOffice, "Commands"));
				// A command file in the back office's Commands folder carries the new value and is
				// picked up in the background, so the test waits up to 10 seconds on the event.
				File.WriteAllText(Path.Combine(BackOffice, "Commands", "a.xml"), "<variable name=\"" + Name + "\" value=\"New\"/>");
				Assert.True(Raised.WaitOne(10000));
				Assert.Equal("New", Got);
				Assert.Equal("New", Reports.GetVariable(Name));
			}
			finally
			{
				// Unhooked and logged out even on failure, so later tests neither receive this
				// handler nor share the session.
				Reports.OnVariableUpdate -= Handler;
				User.Logout();
			}
		}

		[Fact]
		public void SendReportsHandsCountsOverOnceWhenLoggedIn()
		{
			string BackOffice = NewFolder();
			string Sign = "Sign" + Guid.NewGuid().ToString("N");
			UserClient User = new UserClient();
			Reports.Start(User);
			// Two counts go under group Signs and one has no group, which is written as an empty
			// group attribute.
			Reports.Count("Signs", Sign);
			Reports.Count("Signs", Sign);
			Reports.Count(Sign);
			// With a client that has not logged in, this back office gets no Reports folder; the
			// counts stay pending for later.
			Reports.SendReports();
			Assert.False(Directory.Exists(Path.Combine(BackOffice, "Reports")));
			User = LoggedIn(BackOffice);
			try
			{
				Reports.Start(User);
				// After login the pending counts go out in one report file, with the repeated
				// value counted as 2.
				Reports.SendReports();
				string[] Sent = Directory.GetFiles(Path.Combine(BackOffice, "Reports"));
				string Text = File.ReadAllText(Sent[0]);
				Assert.Contains("group=\"Signs\" value=\"" + Sign + "\" count=\"2\"", Text);
				Assert.Contains("group=\"\" value=\"" + Sign + "\" count=\"1\"", Text);
				// A second send must not repeat them, and the local reports file must no longer
				// hold them.
				Reports.SendReports();
				foreach (string F in Directory.GetFiles(Path.Combine(BackOffice, "Reports")))
				{
					if (F != Sent[0]) Assert.DoesNotContain(Sign, File.ReadAllText(F));
				}
				Assert.DoesNotContain(Sign, File.ReadAllText(Reports.ReportsFile));
			}
			finally
			{
				User.Logout();
			}
		}

		[Fact]
		public void LogImportantErrorsWritesOnlyImportantOnesOnce()
		{
			string Important = "Imp" + Guid.NewGuid().ToString("N"), Minor = "Min" + Guid.NewGuid().ToString("N");
			// The third argument marks importance: only the important error reaches Errors.log,
			// and logging twice writes it only once.
			Errors.AddError(Important, "details", true);
			Errors.AddError(Minor, "details", false);
			Errors.LogImportantErrors();
			Errors.LogImportantErrors();
			string Log = File.ReadAllText(AppSettings.DataFolder + "Errors.log");
			// Splitting on the unique text counts its occurrences; one occurrence yields two
			// pieces.
			Assert.Equal(1, Log.Split(new[] { Important }, StringSplitOptions.None).Length - 1);
			Assert.DoesNotContain(Minor, Log);
		}

		/// <summary>
		/// End is exclusive, and when start is after end the window wraps past midnight: 22:00 to
		/// 06:00 covers 23:30 and 05:59 but not 06:00. Empty or unparsable times mean never asleep.
		/// </summary>
		[Theory]
		[InlineData("22:00", "06:00", "23:30", true)]
		[InlineData("22:00", "06:00", "05:59", true)]
		[InlineData("22:00", "06:00", "06:00", false)]
		[InlineData("22:00", "06:00", "12:00", false)]
		[InlineData("09:00", "17:00", "12:00", true)]
		[InlineData("09:00", "17:00", "08:59", false)]
		[InlineData("", "", "12:00", false)]
		[InlineData("junk", "06:00", "03:00", false)]
		public void SleepHoursWrapPastMidnight(string Start, string End, string Now, bool Asleep)
		{
			string OldStart = AppSettings.SleepStart, OldEnd = AppSettings.SleepEnd;
			AppSettings.SleepStart = Start;
			AppSettings.SleepEnd = End;
			try { Assert.Equal(Asleep, Sleep.IsAsleepAt(Tools.StringToTime(Now))); }
			finally { AppSettings.SleepStart = OldStart; AppSettings.SleepEnd = OldEnd; }
		}

		[Fact]
		public void SleepOnlyWhenOn()
		{
			string OldStart = AppSettings.SleepStart, OldEnd = AppSettings.SleepEnd;
			TimeSpan Now = DateTime.Now.TimeOfDay;
			// Builds a window from one hour before now to one hour after; adding a day keeps the
			// start from going negative just after midnight.
			AppSettings.SleepStart = Tools.TimeToString(Now.Subtract(TimeSpan.FromHours(1)).Add(TimeSpan.FromDays(1)));
			AppSettings.SleepEnd = Tools.TimeToString(Now.Add(TimeSpan.FromHours(1)));
			try
			{
				// IsAsleep is true only when Sleep.On is set and the current time lies inside the
				// window.
				Sleep.On = false;
				Assert.False(Sleep.IsAsleep);
				Sleep.On = true;
				Assert.True(Sleep.IsAsleep);
			}
			finally { Sleep.On = false; AppSettings.SleepStart = OldStart; AppSettings.SleepEnd = OldEnd; }
		}

		[Fact]
		public void DownloadsFromFileAndLocalHttp()
		{
			string Folder = NewFolder();
			string File1 = Path.Combine(Folder, "feed.xml");
			File.WriteAllText(File1, "<rss>é</rss>");
			// file: URIs are read as text with non-ASCII characters intact; with true as the
			// second argument, a missing file throws.
			Assert.Equal("<rss>é</rss>", Tools.DownloadText(new Uri(File1).AbsoluteUri, false));
			Assert.ThrowsAny<Exception>(() => Tools.DownloadText(new Uri(Path.Combine(Folder, "none.xml")).AbsoluteUri, true));

			// Binding to port 0 makes the OS choose a free port, which is released and then reused
			// for the HttpListener.
			TcpListener Free = new TcpListener(IPAddress.Loopback, 0);
			Free.Start();
			int Port = ((IPEndPoint)Free.LocalEndpoint).Port;
			Free.Stop();
			HttpListener Server = new HttpListener();
			Server.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			Server.Start();
			try
			{
				// Serves one request asynchronously, so DownloadText on this thread can fetch it.
				Server.BeginGetContext(R =>
				{
					HttpListenerContext C = Server.EndGetContext(R);
					byte[] Body = Encoding.UTF8.GetBytes("<weather/>");
					C.Response.OutputStream.Write(Body, 0, Body.Length);
					C.Response.Close();
				}, null);
				Assert.Equal("<weather/>", Tools.DownloadText("http://127.0.0.1:" + Port + "/feed", true));
			}
			finally { Server.Close(); }
		}

		[Fact]
		public void ImagesLoadWithoutLockingAndFailToNull()
		{
			string Folder = NewFolder();
			string Png = Path.Combine(Folder, "logo.png");
			using (Bitmap B = new Bitmap(4, 3)) B.Save(Png, System.Drawing.Imaging.ImageFormat.Png);
			// GetImage caches by path and returns the same Bitmap on a repeat call; after the file
			// is deleted or replaced by non-image text, it returns null instead of the cached
			// copy.
			Bitmap Cached = ImageCache.GetImage(Png);
			Assert.Equal(new Size(4, 3), Cached.Size);
			Assert.Same(Cached, ImageCache.GetImage(Png));
			// The delete requires that the cache does not keep the file open.
			File.Delete(Png);
			Assert.Null(ImageCache.GetImage(Png));
			File.WriteAllText(Png, "not an image");
			Assert.Null(ImageCache.GetImage(Png));
			using (Bitmap B = new Bitmap(5, 2)) B.Save(Png + "2", System.Drawing.Imaging.ImageFormat.Png);
			// GetImageFromUrl also reads file: URIs, and it returns null for a missing file.
			Assert.Equal(new Size(5, 2), ImageCache.GetImageFromUrl(new Uri(Png + "2").AbsoluteUri, true, true).Size);
			Assert.Null(ImageCache.GetImageFromUrl(new Uri(Png).AbsoluteUri, true, true));
		}

		[Fact]
		public void TextShrinksToStayInsideItsBox()
		{
			// A 100 by 20 box is too small for 60-point text, so DrawTextInMiddle must shrink the
			// text to fit; null text must not throw.
			Rectangle Box = new Rectangle(50, 40, 100, 20);
			using (Bitmap B = new Bitmap(200, 100))
			using (Graphics G = Graphics.FromImage(B))
			{
				G.Clear(Color.White);
				Art.DrawTextInMiddle(G, null, 60, Brushes.Black, Box);
				Art.DrawTextInMiddle(G, "Hello Hello Hello", 60, Brushes.Black, Box);
				// Drawn at full size it would be clipped, its strokes crossing the box's top and
				// bottom rows.
				bool Inside = false;
				// Every dark pixel must lie inside the box and off its top and bottom rows, and at
				// least one dark pixel must exist.
				for (int x = 0; x < B.Width; x++)
				{
					for (int y = 0; y < B.Height; y++)
					{
						bool Dark = B.GetPixel(x, y).R < 128;
						bool Edge = y == Box.Top || y == Box.Bottom - 1;
						if (Box.Contains(x, y) && !Edge) Inside |= Dark; else Assert.False(Dark, "ink at " + x + "," + y);
					}
				}
				Assert.True(Inside);
			}
		}

		[Fact]
		public void ImageInMiddleKeepsItsShape()
		{
			using (Bitmap Wide = new Bitmap(100, 50))
			using (Bitmap B = new Bitmap(100, 100))
			using (Graphics G = Graphics.FromImage(B))
			{
				using (Graphics W = Graphics.FromImage(Wide)) W.Clear(Color.Red);
				G.Clear(Color.White);
				// A 2:1 red image scaled into a 100 by 100 square keeps its ratio and fills a band
				// about 50 rows high around the middle, so row 50 is red while rows 10 and 90 stay
				// white.
				Art.DrawImageInMiddle(G, Wide, new Rectangle(0, 0, 100, 100), 0);
				Assert.Equal(Color.White.ToArgb(), B.GetPixel(50, 10).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), B.GetPixel(50, 50).ToArgb());
				Assert.Equal(Color.White.ToArgb(), B.GetPixel(50, 90).ToArgb());
			}
		}

		[Fact]
		public void CloseOldEndsOnlyTheRecordedOlderInstance()
		{
			string Name = "Test" + Guid.NewGuid().ToString("N");
			string PidFile = AppSettings.DataFolder + Name + ".pid";
			// Starts a child process running sleep for 30 seconds; its PID, written to the PID
			// file, is what CloseOld acts on.
			Process Old = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
			Process Stranger = null;
			try
			{
				// The pause ensures the PID file is written after the process has started, so the
				// file is not treated as stale.
				Thread.Sleep(200);
				File.WriteAllText(PidFile, Old.Id.ToString());
				// CloseOld ends the process named in the PID file and writes the current process's
				// PID in its place.
				Tools.CloseOld(Name);
				Assert.True(Old.WaitForExit(5000));
				Assert.Equal(Process.GetCurrentProcess().Id.ToString(), File.ReadAllText(PidFile));

				// A PID file older than the process holding that PID now is stale.
				Stranger = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
				File.WriteAllText(PidFile, Stranger.Id.ToString());
				// Back-dating the file by an hour makes it older than Stranger's start, so
				// CloseOld must leave that process running.
				File.SetLastWriteTime(PidFile, DateTime.Now.AddHours(-1));
				Tools.CloseOld(Name);
				Assert.False(Stranger.HasExited);
			}
			finally
			{
				// Kills any process still running so that no child outlives the test.
				if (!Old.HasExited) Old.Kill();
				if (Stranger != null && !Stranger.HasExited) Stranger.Kill();
				File.Delete(PidFile);
			}
		}
	}
}
