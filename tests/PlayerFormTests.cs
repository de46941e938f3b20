extern alias player;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using player::Teltevex.Signage;
using player::Teltevex.Signage.Signs;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Utilities;
using Teltevex.Client.TouchGUI;
using Teltevex.Client.User;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Teltevex.Tests
{
	/// <summary>
	/// The player's start and form jobs as Program and SignageForm join them: the start arguments,
	/// the right-click menu, PIN and control panel, the menu items, sleep hours, and (in player
	/// processes started here) the zip check, single instance and the start notice. Message boxes
	/// and dialogs are answered by the library's hooks.
	/// </summary>
	[Collection("AppSettings")]
	public class PlayerFormTests : IDisposable
	{
		private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
		private const BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;

		private readonly string Temp = Path.Combine(Path.GetTempPath(), "PlayerForm" + Guid.NewGuid().ToString("N"));
		private readonly string Content, OldContent, OldSleepStart, OldSleepEnd;
		private readonly bool WasTemp, OldTop, OldAutoUpdate;
		private readonly int OldDisplay;
		private readonly List<string> Shown = new List<string>();
		private readonly List<Process> Players = new List<Process>();

		public PlayerFormTests()
		{
			Content = MakeContent("content", "Bars", "showinfobar=\"Right\" showtickerbar=\"Bottom\" screen=\"1\"", "Shown");
			OldContent = AppSettings.ContentFolder;
			WasTemp = AppSettings.IsTempContent;
			OldTop = AppSettings.KeepOnTop;
			OldDisplay = AppSettings.DisplayNumber;
			OldAutoUpdate = AppSettings.AutoUpdate;
			OldSleepStart = AppSettings.SleepStart;
			OldSleepEnd = AppSettings.SleepEnd;
			// As Main does with a content folder argument.
			AppSettings.SetTempContentFolder(Content);
			ResetFolders();
			Playlists.Clear();
			Playlists.PlaylistForce = null;
			Reports.SetVariable("PlaylistName", null, new string[0]);
			Reg.Write(@"Signage\LastUpdate", DateTime.Now.DateTimeToString());
			Messages.Hook = delegate(string Text, string Caption) { Shown.Add(Text); return DialogResult.OK; };
		}

		public void Dispose()
		{
			foreach (Process P in Players)
			{
				if (!P.HasExited) P.Kill();
			}
			Messages.Hook = null;
			Messages.DialogHook = null;
			Sleep.On = false;
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", null);
			AppSettings.KeepOnTop = OldTop;
			AppSettings.DisplayNumber = OldDisplay;
			AppSettings.AutoUpdate = OldAutoUpdate;
			AppSettings.SleepStart = OldSleepStart;
			AppSettings.SleepEnd = OldSleepEnd;
			if (WasTemp) AppSettings.SetTempContentFolder(OldContent); else AppSettings.ContentFolder = OldContent;
			AppSettings.Save();
			FileSystemWatcher W = (FileSystemWatcher)typeof(Playlists).GetField("FSW", Hidden).GetValue(null);
			if (W != null) W.Dispose();
			typeof(Playlists).GetField("FSW", Hidden).SetValue(null, null);
			Playlists.Clear();
			Playlists.PlaylistForce = null;
			ResetFolders();
			Directory.Delete(Temp, true);
		}

		#region Helpers

		/// <summary>
		/// A content folder under Temp with one playlist of one image sign; returns it.
		/// </summary>
		private string MakeContent(string Folder, string Playlist, string Attributes, string Sign)
		{
			string Root = Path.Combine(Temp, Folder) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(Root + "Playlists");
			Directory.CreateDirectory(Root + "Media");
			using (Bitmap Image = new Bitmap(32, 24)) Image.Save(Root + "Media" + Path.DirectorySeparatorChar + "a.png", ImageFormat.Png);
			File.WriteAllText(Root + "Playlists" + Path.DirectorySeparatorChar + Playlist + ".xml",
				"<playlist name=\"" + Playlist + "\" " + Attributes + "><sign name=\"" + Sign + "\" media=\"a.png\" duration=\"600\" /></playlist>");
			return Root;
		}

		private static void ResetFolders()
		{
			foreach (string Name in new[] { "MyPlaylistsFolder", "MyMediaFolder", "MyFeedCacheFolder" }) typeof(SignageClient).GetField(Name, Hidden).SetValue(null, null);
		}

		private static bool Pump(Func<bool> Condition)
		{
			for (int i = 0; i < 200 && !Condition(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			return Condition();
		}

		/// <summary>
		/// Runs the player's form on the content folder, shown, hands it to Check, then ends it and
		/// takes back what it added to static events (the program has one form; tests make many).
		/// </summary>
		private void RunForm(bool ScreenSet, Action<SignageForm> Check)
		{
			SignageForm F = new SignageForm(AppSettings.GetDisplay(1), ScreenSet);
			try
			{
				F.Show();
				Application.DoEvents();
				Check(F);
			}
			finally
			{
				F.Dispose();
				Timers.OnSecond -= (SimpleEventHandler)Delegate.CreateDelegate(typeof(SimpleEventHandler), F, typeof(SignageForm).GetMethod("InfoTimers_OnSecond", Field));
				Timers.OnSecond -= (SimpleEventHandler)Delegate.CreateDelegate(typeof(SimpleEventHandler), F, typeof(SignageForm).GetMethod("TickerTimers_OnSecond", Field));
				AppSettings.OnKeepOnTopChanged -= (SimpleEventHandler)Delegate.CreateDelegate(typeof(SimpleEventHandler), F, typeof(SignageForm).GetMethod("AppSettings_OnKeepOnTopChanged", Field));
				AppSettings.OnDisplayChanged -= (SimpleEventHandler)Delegate.CreateDelegate(typeof(SimpleEventHandler), F, typeof(SignageForm).GetMethod("AppSettings_OnDisplayChanged", Field));
				SignageClient.OnUpdating -= (UpdatingHandler)Delegate.CreateDelegate(typeof(UpdatingHandler), F, typeof(SignageForm).GetMethod("SignageClient_OnUpdating", Field));
				AppSettings.OnContentFolderChanged -= (SimpleEventHandler)Delegate.CreateDelegate(typeof(SimpleEventHandler), typeof(SignageClient).GetMethod("AppSettings_OnContentFolderChanged", Hidden));
				Reports.OnVariableUpdate -= (VariableUpdate)Delegate.CreateDelegate(typeof(VariableUpdate), typeof(SignageClient).GetMethod("Reports_OnVariableUpdate", Hidden));
				Pump(() => !(bool)typeof(SignageClient).GetField("MyChanging", Hidden).GetValue(null));
			}
		}

		/// <summary>
		/// The item with this text in the form's menu or its submenus.
		/// </summary>
		private static MenuItem Item(Menu Parent, string Text)
		{
			foreach (MenuItem I in Parent.MenuItems)
			{
				if (I.Text == Text) return I;
				MenuItem Found = Item(I, Text);
				if (Found != null) return Found;
			}
			return null;
		}

		private static IEnumerable<Control> All(Control Parent)
		{
			foreach (Control C in Parent.Controls)
			{
				yield return C;
				foreach (Control D in All(C)) yield return D;
			}
		}

		/// <summary>
		/// Raised from the menu's Popup so a test sees the menu shown without its modal tracking.
		/// </summary>
		private class MenuShown : Exception
		{
			public readonly object Menu;
			public MenuShown(object NewMenu) { Menu = NewMenu; }
		}

		/// <summary>
		/// Starts the player's program (Program.Main) in its own process with its own home.
		/// </summary>
		private Process StartPlayer(string Exe, string Home, StringBuilder Output, params string[] Args)
		{
			ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", Args));
			Info.UseShellExecute = false;
			Info.RedirectStandardOutput = true;
			Info.EnvironmentVariables["HOME"] = Home;
			Info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Home, "data");
			Info.EnvironmentVariables.Remove("TELTEVEX_BACKOFFICE");
			Process P = Process.Start(Info);
			Players.Add(P);
			P.OutputDataReceived += delegate(object S, DataReceivedEventArgs e) { lock (Output) Output.AppendLine(e.Data); };
			P.BeginOutputReadLine();
			return P;
		}

		private static bool WaitFor(Func<bool> Condition, int Seconds)
		{
			for (int i = 0; i < Seconds * 10 && !Condition(); i++) Thread.Sleep(100);
			return Condition();
		}

		private static string Text(StringBuilder Output)
		{
			lock (Output) return Output.ToString();
		}

		#endregion

		#region Start

		[Fact]
		public void StartTakesScreenPlaylistAndFolderAndTheNoticeDoesNotBlock()
		{
			string Other = MakeContent("args", "Alpha", "", "First");
			File.WriteAllText(Other + "Playlists" + Path.DirectorySeparatorChar + "Beta.xml", "<playlist name=\"Beta\"><sign name=\"Chosen\" media=\"a.png\" duration=\"600\" /></playlist>");
			string Home = Path.Combine(Temp, "home");
			StringBuilder Output = new StringBuilder();
			// Quotes are removed from every argument.
			StartPlayer(typeof(SignageForm).Assembly.Location, Home, Output, "Screen=1", "'\"Playlist=Beta\"'", "\"" + Other.TrimEnd(Path.DirectorySeparatorChar) + "\"");
			// Playing before the start notice closes itself: the notice does not hold the start up.
			Assert.True(WaitFor(() => Text(Output).Contains("Play Image Chosen"), OnceForm.CloseSeconds), Text(Output));
			// The home was new, so the notice was shown (and remembered).
			Assert.True(File.Exists(Path.Combine(Home, "data", "Teltevex", "TeltevexSignage", "Once.txt")));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ScreenArgumentPicksTheDisplayFullScreenAndHoldsIt(bool ScreenSet)
		{
			Rectangle Full = Display.GetAllDisplays()[0].Bounds;
			RunForm(ScreenSet, delegate(SignageForm F)
			{
				Assert.Equal(Full, F.Bounds);
				Assert.Equal(FormBorderStyle.None, F.FormBorderStyle);
				// The playlist asks for screen 1; a display chosen on the command line wins.
				F.Bounds = new Rectangle(10, 10, 300, 200);
				typeof(SignageForm).GetMethod("LoadNextSign", Field).Invoke(F, null);
				Assert.Equal(ScreenSet ? new Rectangle(10, 10, 300, 200) : Full, F.Bounds);
			});
		}

		[Fact]
		public void SecondStartEndsTheFirst()
		{
			string Home = Path.Combine(Temp, "single");
			StringBuilder First = new StringBuilder(), Second = new StringBuilder();
			string Exe = typeof(SignageForm).Assembly.Location;
			Process Old = StartPlayer(Exe, Home, First, "\"" + Content.TrimEnd(Path.DirectorySeparatorChar) + "\"");
			Assert.True(WaitFor(() => Text(First).Contains("Play Image Shown"), 60), Text(First));
			Process New = StartPlayer(Exe, Home, Second, "\"" + Content.TrimEnd(Path.DirectorySeparatorChar) + "\"");
			Assert.True(Old.WaitForExit(30000));
			Assert.True(WaitFor(() => Text(Second).Contains("Play Image Shown"), 60), Text(Second));
			Assert.False(New.HasExited);
		}

		[Fact]
		public void RunFromInsideAZipShowsNoForm()
		{
			string Zip = Path.Combine(Path.GetTempPath(), "Temp1_" + Guid.NewGuid().ToString("N") + ".zip");
			Directory.CreateDirectory(Zip);
			try
			{
				string Bin = Path.GetDirectoryName(typeof(SignageForm).Assembly.Location);
				foreach (string Name in new[] { "TeltevexSignage.exe", "Teltevex.Client.dll", "Teltevex.Stubs.dll" }) File.Copy(Path.Combine(Bin, Name), Path.Combine(Zip, Name));
				StringBuilder Output = new StringBuilder();
				Process P = StartPlayer(Path.Combine(Zip, "TeltevexSignage.exe"), Path.Combine(Temp, "zip"), Output, "\"" + Content.TrimEnd(Path.DirectorySeparatorChar) + "\"");
				// It waits on the notice to extract the files, and never loads the playlists.
				Assert.False(WaitFor(() => Text(Output).Contains("Loaded"), 10), Text(Output));
				Assert.False(P.HasExited);
				P.Kill();
				P.WaitForExit();
			}
			finally
			{
				Directory.Delete(Zip, true);
			}
		}

		#endregion

		#region Menu, PIN and control panel

		[Fact]
		public void RightClickShowsTheMenu()
		{
			RunForm(false, delegate(SignageForm F)
			{
				Control Viewer = F.Controls.Cast<Control>().First(C => C.Visible);
				F.ContextMenu.Popup += delegate(object Sender, EventArgs e) { throw new MenuShown(Sender); };
				Message Click = Message.Create(Viewer.Handle, 0x205, IntPtr.Zero, IntPtr.Zero);
				MenuShown Menu = Assert.Throws<MenuShown>(() => new RightClick().PreFilterMessage(ref Click));
				Assert.Same(F.ContextMenu, Menu.Menu);
				Assert.Equal("Teltevex Signage,Preferences,Refresh,Report,License,About,TELTEVEX.com,Updates,Help,Quit", string.Join(",", F.ContextMenu.MenuItems.Cast<MenuItem>().Select(I => I.Text)));
				Assert.Equal("Auto Update,Check For Updates", string.Join(",", Item(F.ContextMenu, "Updates").MenuItems.Cast<MenuItem>().Select(I => I.Text)));
			});
		}

		[Fact]
		public void CorrectPinOpensTheControlPanelWhosePressRunsTheItem()
		{
			string OldPin = AppSettings.Pin;
			AppSettings.Pin = "1234";
			try
			{
				RunForm(false, delegate(SignageForm F)
				{
					// Mono's engineless WebBrowser may throw when the modal panel disables its form, once a
					// process has made and dropped several (as tests do; the running player does not).
					foreach (WebBrowser Web in All(F).OfType<WebBrowser>().ToList())
					{
						Web.Parent.Controls.Remove(Web);
						Web.Dispose();
					}
					Messages.DialogHook = delegate(Form Dialog) { ((PinPad)Dialog).Entry = "1234"; return DialogResult.OK; };
					ControlPanel Panel = null;
					Timer Presser = new Timer();
					Presser.Interval = 200;
					Presser.Tick += delegate
					{
						// Quit once; should the run go on, a few seconds later it ends with a failure.
						if (Panel != null) { Presser.Stop(); throw new TimeoutException("Quit from the control panel left the form's run going"); }
						Panel = Application.OpenForms.OfType<ControlPanel>().FirstOrDefault(P => P.Visible);
						if (Panel == null) return;
						Presser.Interval = 5000;
						Panel.Controls.OfType<Button>().First(B => B.Text == "Quit").PerformClick();
					};
					Presser.Start();
					F.BeginInvoke(new MethodInvoker(F.ShowPinPad));
					// As in Main: the run ends when the form closes.
					Application.Run(F);
					Presser.Dispose();
					Assert.NotNull(Panel);
					Assert.False(Panel.Visible);
					Assert.True(F.IsDisposed);
				});
			}
			finally
			{
				AppSettings.Pin = OldPin;
			}
		}

		[Theory]
		[InlineData("License", "licensed to you")]
		[InlineData("About", "Teltevex Signage\nVersion ")]
		[InlineData("TELTEVEX.com", "Unable to open http://www.teltevex.com/\n")]
		[InlineData("Help", "Unable to open http://www.teltevex.com/help/\n")]
		[InlineData("Check For Updates", "A newer version, 99.0, is available.")]
		public void MenuItemsShowTheirNotice(string Text, string Expected)
		{
			string Office = Path.Combine(Temp, "office");
			Directory.CreateDirectory(Office);
			File.WriteAllText(Path.Combine(Office, "Version.txt"), "99.0");
			string Empty = Path.Combine(Temp, "nopath");
			Directory.CreateDirectory(Empty);
			string OldPath = Environment.GetEnvironmentVariable("PATH");
			RunForm(false, delegate(SignageForm F)
			{
				Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", Office);
				// No program to open an address with, so no run reaches the internet.
				Environment.SetEnvironmentVariable("PATH", Empty);
				try
				{
					Item(F.ContextMenu, Text).PerformClick();
				}
				finally
				{
					Environment.SetEnvironmentVariable("PATH", OldPath);
				}
				Assert.Contains(Expected, Shown.Single());
				Assert.False(F.IsDisposed);
			});
		}

		[Fact]
		public void PreferencesSavedMoveTopMostBoundsAndContent()
		{
			string Other = MakeContent("other", "Other", "", "Elsewhere");
			Rectangle Full = Display.GetAllDisplays()[0].Bounds;
			// As Main offers them.
			AppSettings.HasKeepOnTop = AppSettings.HasMultiDisplay = true;
			RunForm(true, delegate(SignageForm F)
			{
				Assert.Equal("Bars", Playlists.CurrentPlaylist.Name);
				F.Bounds = new Rectangle(10, 10, 300, 200);
				Messages.DialogHook = delegate(Form Dialog)
				{
					PreferencesForm Preferences = (PreferencesForm)Dialog;
					Preferences.ContentFolderBox.Text = Other;
					Preferences.KeepOnTopBox.Checked = !OldTop;
					Preferences.DisplayBox.SelectedIndex = OldDisplay == 1 ? 0 : 1;
					return DialogResult.OK;
				};
				Item(F.ContextMenu, "Preferences").PerformClick();
				Assert.Equal(!OldTop, F.TopMost);
				Assert.Equal(Full, F.Bounds);
				Assert.True(Pump(() => Playlists.CurrentPlaylist != null && Playlists.CurrentPlaylist.Name == "Other"));
			});
		}

		[Fact]
		public void AutoUpdateTogglesItsCheckAndIsKept()
		{
			RunForm(false, delegate(SignageForm F)
			{
				MenuItem Auto = Item(F.ContextMenu, "Auto Update");
				Assert.Equal(OldAutoUpdate, Auto.Checked);
				Auto.PerformClick();
				Assert.Equal(!OldAutoUpdate, Auto.Checked);
				Assert.Equal(!OldAutoUpdate, AppSettings.AutoUpdate);
				Assert.Contains("AutoUpdate=" + !OldAutoUpdate, File.ReadAllText(AppSettings.SettingsFile));
				Auto.PerformClick();
				Assert.Equal(OldAutoUpdate, AppSettings.AutoUpdate);
			});
		}

		/// <summary>
		/// With Auto Update on, the start says so when the back office has a newer version; off, or
		/// up to date, it says nothing.
		/// </summary>
		[Theory]
		[InlineData(true, "99.0", true)]
		[InlineData(false, "99.0", false)]
		[InlineData(true, null, false)]
		public void AutoUpdateChecksAtStart(bool Auto, string Version, bool Said)
		{
			string Office = Path.Combine(Temp, "office");
			Directory.CreateDirectory(Office);
			File.WriteAllText(Path.Combine(Office, "Version.txt"), Version ?? FullForm.GetVersion().ToString());
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", Office);
			AppSettings.AutoUpdate = Auto;
			RunForm(false, delegate(SignageForm F)
			{
				Assert.Equal(Said ? new[] { "A newer version, 99.0, is available. This is version " + FullForm.GetVersion() + "." } : new string[0], Shown.ToArray());
			});
		}

		[Fact]
		public void QuitClosesTheFormAndEndsItsRun()
		{
			RunForm(false, delegate(SignageForm F)
			{
				bool Forced = false;
				Timer Quitter = new Timer();
				Quitter.Interval = 200;
				Quitter.Tick += delegate
				{
					// Quit once; should the form stay, it is closed after a few seconds anyway.
					if (Quitter.Interval == 200) Item(F.ContextMenu, "Quit").PerformClick(); else { Forced = true; F.Close(); }
					Quitter.Interval = 5000;
				};
				Quitter.Start();
				// As in Main: the run ends when the form closes, then the shutdown steps follow.
				Application.Run(F);
				Quitter.Dispose();
				Assert.False(Forced);
				Assert.True(F.IsDisposed);
			});
		}

		#endregion

		#region Sleep

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SleepHoursShowTheClockWithoutBars(bool Asleep)
		{
			Sleep.On = true;
			AppSettings.SleepStart = Asleep ? DateTime.Now.AddHours(-1).ToString("HH:mm") : "";
			AppSettings.SleepEnd = Asleep ? DateTime.Now.AddHours(1).ToString("HH:mm") : "";
			RunForm(true, delegate(SignageForm F)
			{
				Assert.Equal(Asleep, F.Controls.OfType<Clock>().Single().Visible);
				Assert.Equal(!Asleep, F.Controls.OfType<Picture>().Single().Visible);
				Assert.Equal(Asleep ? InfoBarPostions.None : InfoBarPostions.Right, F.ShowInfoBar);
				Assert.Equal(Asleep ? TickerBarPostions.None : TickerBarPostions.Bottom, F.ShowTickerBar);
			});
		}

		#endregion
	}
}
