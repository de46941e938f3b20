/*
 * Drives the library's forms through their public entry points, with message boxes and modal
 * dialogs answered by static hooks so that no test waits on a user. The constructor points
 * Messages.Hook at a delegate that records the last shown text in Shown, and the tests assert on
 * that field. Dispose clears both hooks, the back-office environment variable and the per-instance
 * temp folder. xUnit builds a fresh instance for each test, so Shown starts null every time. Tests
 * that change the static AppSettings save the old values first and restore them in finally.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.GUI.Menus;
using Teltevex.Client.GUI.Zip;
using Teltevex.Client.TouchGUI;
using Teltevex.Client.User;
using Xunit;

namespace Teltevex.Tests
{
	/// <summary>
	/// The library's forms: FullForm's menu, PIN and preferences, the control panel, transitions,
	/// the zip check and the error report. Message boxes and dialogs are answered by the hooks.
	/// </summary>
	[Collection("AppSettings")]
	public class FormsTests : IDisposable
	{
		/// <summary>
		/// Minimal FullForm on the first display that counts successful PIN entries, so tests can
		/// tell whether EnterPin or the pin pad reached OnCorrectPin.
		/// </summary>
		private class TestForm : FullForm
		{
			/// <summary>
			/// Incremented once per OnCorrectPin call; the tests expect either 0 or 1.
			/// </summary>
			public int Pins = 0;

			public TestForm()
				: base("Test Sign", SystemIcons.Application, true, Display.GetAllDisplays()[0])
			{
			}

			public override void OnCorrectPin()
			{
				Pins++;
				// The base call keeps the form's own correct-PIN handling running alongside the
				// count.
				base.OnCorrectPin();
			}
		}

		/// <summary>
		/// Text of the last message box, written by the hook; null means nothing was shown.
		/// </summary>
		private string Shown = null;
		/// <summary>
		/// A GUID in the name keeps each instance's folder separate; Dispose deletes it
		/// recursively.
		/// </summary>
		private readonly string Temp = Path.Combine(Path.GetTempPath(), "FormsTests" + Guid.NewGuid().ToString("N"));

		public FormsTests()
		{
			Directory.CreateDirectory(Temp);
			// Each message box answers OK and records its text instead of opening a real window.
			Messages.Hook = delegate(string Text, string Caption) { Shown = Text; return DialogResult.OK; };
		}

		public void Dispose()
		{
			Messages.Hook = null;
			Messages.DialogHook = null;
			// Cleared because two of the tests set it, and environment variables are process-wide.
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", null);
			Directory.Delete(Temp, true);
		}

		[Fact]
		public void QuitClosesTheForm()
		{
			using (TestForm Form = new TestForm())
			{
				bool Closed = false;
				// Closing the form raises FormClosed, which sets this flag.
				Form.FormClosed += delegate { Closed = true; };
				// Shown first, so that there is an open window for Quit to close.
				Form.Show();
				Form.OnMenuPress(new MenuItem("Quit"), EventArgs.Empty);
				Assert.True(Closed);
			}
		}

		/// <summary>
		/// Each menu text maps to a fragment expected in the message box, or to null when the item
		/// must show nothing. An unknown text is ignored, and Refresh shows no message.
		/// </summary>
		[Theory]
		[InlineData("Unknown", null)]
		[InlineData("Refresh", null)]
		[InlineData("License", "licensed to you")]
		[InlineData("About", "Test Sign\nVersion ")]
		[InlineData("Check For Updates", "Could not reach the back office")]
		public void MenuTextsAreDispatched(string Text, string Expected)
		{
			// Points the back office at a folder that does not exist, so Check For Updates reports
			// that it could not reach it.
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", Path.Combine(Temp, "missing"));
			using (TestForm Form = new TestForm())
			{
				Form.Show();
				Form.OnMenuPress(new MenuItem(Text), EventArgs.Empty);
				// Unlike Quit, none of these items may close the form.
				Assert.False(Form.IsDisposed);
				if (Expected == null)
				{
					Assert.Null(Shown);
				}
				else
				{
					Assert.Contains(Expected, Shown);
				}
			}
		}

		[Fact]
		public void CheckForUpdatesAsksTheBackOffice()
		{
			// Version.txt in the back-office folder holds the current version; the expected text
			// shows that 999.0 is treated as newer than the running build.
			File.WriteAllText(Path.Combine(Temp, "Version.txt"), "999.0\n");
			Environment.SetEnvironmentVariable("TELTEVEX_BACKOFFICE", Temp);
			using (TestForm Form = new TestForm())
			{
				// The form is never shown, yet the menu command still runs.
				Form.OnMenuPress(new MenuItem("Check For Updates"), EventArgs.Empty);
			}
			Assert.StartsWith("A newer version, 999.0, is available.", Shown);
		}

		[Theory]
		[InlineData("2.0", "1.0.0.0", "A newer version")]
		[InlineData("1.0.0.0", "1.0.0.0", "is up to date")]
		[InlineData("0.9", "1.0.0.0", "is up to date")]
		[InlineData(null, "1.0.0.0", "Could not reach")]
		[InlineData("not a version", "1.0.0.0", "Could not reach")]
		public void UpdateTextComparesVersions(string Current, string Mine, string Expected)
		{
			Assert.Contains(Expected, FullForm.UpdateText(Current, new Version(Mine)));
		}

		/// <summary>
		/// Each accepted entry must call OnCorrectPin exactly once, and a refused entry must not
		/// call it. An empty stored PIN matches only an empty entry.
		/// </summary>
		[Theory]
		[InlineData("1234", "1234", true)]
		[InlineData("1234", "", false)]
		[InlineData("1234", "4321", false)]
		[InlineData("", "", true)]
		[InlineData("", "1", false)]
		public void PinIsAcceptedOrRefused(string Pin, string Entry, bool Right)
		{
			// AppSettings is static, so the old PIN is restored in finally for the other tests.
			string OldPin = AppSettings.Pin;
			AppSettings.Pin = Pin;
			try
			{
				using (TestForm Form = new TestForm())
				{
					Assert.Equal(Right, Form.EnterPin(Entry));
					Assert.Equal(Right ? 1 : 0, Form.Pins);
				}
			}
			finally
			{
				AppSettings.Pin = OldPin;
			}
		}

		[Fact]
		public void CornerPinPadCallsOnCorrectPin()
		{
			string OldPin = AppSettings.Pin;
			AppSettings.Pin = "42";
			try
			{
				using (TestForm Form = new TestForm())
				{
					// The PIN corner covers the form's bottom-right pixel, which is Right - 1
					// because Right is exclusive, but not its centre.
					Assert.True(Form.PinCorner.Contains(new Point(Form.Right - 1, Form.Bottom - 1)));
					Assert.False(Form.PinCorner.Contains(new Point(Form.Left + Form.Width / 2, Form.Top + Form.Height / 2)));

					// The dialog hook replaces ShowDialog: it fills the pad's Entry and returns
					// the chosen result. A wrong entry answered with OK must not count.
					Messages.DialogHook = delegate(Form Dialog) { Assert.IsType<PinPad>(Dialog); ((PinPad)Dialog).Entry = "41"; return DialogResult.OK; };
					Form.ShowPinPad();
					Assert.Equal(0, Form.Pins);
					// The right entry answered with Cancel must not count either; both OK and the
					// correct PIN are required.
					Messages.DialogHook = delegate(Form Dialog) { ((PinPad)Dialog).Entry = "42"; return DialogResult.Cancel; };
					Form.ShowPinPad();
					Assert.Equal(0, Form.Pins);
					Messages.DialogHook = delegate(Form Dialog) { ((PinPad)Dialog).Entry = "42"; return DialogResult.OK; };
					Form.ShowPinPad();
					Assert.Equal(1, Form.Pins);
				}
			}
			finally
			{
				AppSettings.Pin = OldPin;
			}
		}

		[Theory]
		[InlineData(DialogResult.OK)]
		[InlineData(DialogResult.Cancel)]
		public void PreferencesApplyAndRaiseTheChangeEvents(DialogResult Answer)
		{
			// Snapshots each setting that the dialog edits, so that finally can restore and save
			// them.
			string OldFolder = AppSettings.ContentFolder;
			bool OldTop = AppSettings.KeepOnTop;
			int OldDisplay = AppSettings.DisplayNumber;
			bool OldCelsius = AppSettings.Celsius;
			string NewFolder = Path.Combine(Temp, "Content");
			int Raised = 0;
			SimpleEventHandler Count = delegate { Raised++; };
			AppSettings.HasKeepOnTop = AppSettings.HasMultiDisplay = AppSettings.HasTemperature = true;
			AppSettings.OnContentFolderChanged += Count;
			AppSettings.OnKeepOnTopChanged += Count;
			AppSettings.OnDisplayChanged += Count;
			try
			{
				// The hook edits all four controls as a user would and then answers OK or Cancel;
				// only OK may apply the edits.
				Messages.DialogHook = delegate(Form Dialog)
				{
					PreferencesForm Preferences = (PreferencesForm)Dialog;
					Preferences.ContentFolderBox.Text = NewFolder;
					Preferences.KeepOnTopBox.Checked = !OldTop;
					// Chooses a display index different from the current one, so the
					// display-changed event has a change to report.
					Preferences.DisplayBox.SelectedIndex = OldDisplay == 0 ? 1 : 0;
					Preferences.CelsiusBox.Checked = !OldCelsius;
					return Answer;
				};
				using (TestForm Form = new TestForm())
				{
					Form.OnMenuPress(new MenuItem("Preferences"), EventArgs.Empty);
				}
				bool Applied = Answer == DialogResult.OK;
				// On OK three events fire, one each for folder, keep-on-top and display; Celsius
				// has no counted event. On Cancel no event fires and no setting changes.
				Assert.Equal(Applied ? 3 : 0, Raised);
				// The stored ContentFolder carries an appended trailing directory separator.
				Assert.Equal(Applied ? NewFolder + Path.DirectorySeparatorChar : OldFolder, AppSettings.ContentFolder);
				Assert.Equal(Applied ? !OldTop : OldTop, AppSettings.KeepOnTop);
				Assert.Equal(Applied ? !OldCelsius : OldCelsius, AppSettings.Celsius);
			}
			finally
			{
				AppSettings.OnContentFolderChanged -= Count;
				AppSettings.OnKeepOnTopChanged -= Count;
				AppSettings.OnDisplayChanged -= Count;
				AppSettings.ContentFolder = OldFolder;
				AppSettings.KeepOnTop = OldTop;
				AppSettings.DisplayNumber = OldDisplay;
				AppSettings.Celsius = OldCelsius;
				// Saved so that the settings file matches the restored values.
				AppSettings.Save();
			}
		}

		[Fact]
		public void ControlPanelPressPerformsTheItemsClick()
		{
			// Records which item the shared Click handler received as its sender.
			object Sender = null;
			EventHandler Click = delegate(object S, EventArgs e) { Sender = S; };
			ContextMenu Menu = new ContextMenu();
			Menu.MenuItems.Add(new MenuItemTitle("Title"));
			MenuItemPlus First = new MenuItemPlus("First", Tico.Settings, Click, Shortcut.F3, "F3");
			Menu.MenuItems.Add(First);
			Menu.MenuItems.Add(new MenuItemBreak());
			Menu.MenuItems.Add(new MenuItem("Disabled", Click) { Enabled = false });
			Menu.MenuItems.Add(new MenuItem("Hidden", Click) { Visible = false });
			MenuItemPlus Parent = new MenuItemPlus("Updates", Tico.Update);
			MenuItemPlus Child = new MenuItemPlus("Child", Tico.Web, Click);
			Parent.MenuItems.Add(Child);
			Menu.MenuItems.Add(Parent);

			using (ControlPanel Panel = new ControlPanel(Menu, SystemIcons.Application, 2, true))
			{
				// GetItems keeps only clickable leaf items. The title, the break, the disabled and
				// hidden items and the parent with children are left out, while Child is reached
				// through Updates.
				Assert.Equal(new MenuItem[] { First, Child }, ControlPanel.GetItems(Menu).ToArray());
				// ShowDialog blocks, so a WinForms timer on the same message loop presses the
				// Child button 200 ms after the dialog opens.
				Timer Presser = new Timer();
				Presser.Interval = 200;
				Presser.Tick += delegate
				{
					// Stopped first so that the tick runs only once.
					Presser.Stop();
					foreach (Control C in Panel.Controls)
					{
						if (C.Text == "Child") ((Button)C).PerformClick();
					}
				};
				Presser.Start();
				// Pressing a button must end the dialog with OK, hide the panel and pass the menu
				// item itself as the sender.
				Assert.Equal(DialogResult.OK, Panel.ShowDialog(null));
				Presser.Dispose();
				Assert.Same(Child, Sender);
				Assert.False(Panel.Visible);
				Assert.Equal(3, Panel.Controls.Count);
			}
		}

		/// <summary>
		/// Each row picks one point in each half of a 100 by 50 frame. For SlideLeft, (25,25) in
		/// the left half still shows the old red frame at mid-transition, and (75,25) shows the
		/// host's blue new content. The other rows mirror this horizontally, or vertically with y
		/// 12 and 37.
		/// </summary>
		[Theory]
		[InlineData(TransitionTypes.SlideLeft, 25, 25, 75, 25)]
		[InlineData(TransitionTypes.SlideRight, 75, 25, 25, 25)]
		[InlineData(TransitionTypes.SlideUp, 50, 12, 50, 37)]
		[InlineData(TransitionTypes.SlideDown, 50, 37, 50, 12)]
		public void TransitionRunsToItsEndAndHides(TransitionTypes Type, int OldX, int OldY, int NewX, int NewY)
		{
			using (Control Host = new Control())
			using (Transition Move = new Transition())
			using (Bitmap Frame = new Bitmap(100, 50))
			using (Bitmap Screen = new Bitmap(100, 50))
			{
				// The control must match the frame size, so that the midway split falls at x 50 or
				// y 25.
				Host.Size = Move.Size = Frame.Size;
				Host.Controls.Add(Move);
				using (Graphics G = Graphics.FromImage(Frame)) G.Clear(Color.Red);
				int Steps = 0;
				Color Old = Color.Empty, New = Color.Empty;
				// OnSelf fires once per step; the handler counts the steps and samples the screen
				// at step Transition.Steps / 2.
				Move.OnSelf += delegate
				{
					// Halfway the old frame covers one half and the new content shows in the other.
					if (++Steps == Transition.Steps / 2)
					{
						Paint(Move, Screen);
						Old = Screen.GetPixel(OldX, OldY);
						New = Screen.GetPixel(NewX, NewY);
					}
				};
				Move.StartTransition(Type, Frame);
				Move.Visible = true;
				// Before the run, the old red frame covers the whole control, including where the
				// new content will appear.
				Paint(Move, Screen);
				Assert.Equal(Color.Red.ToArgb(), Screen.GetPixel(NewX, NewY).ToArgb());

				// RunTransition completes synchronously. Afterwards every step has fired and the
				// control is hidden and renders nothing, so the host's blue shows through.
				Move.RunTransition();
				Assert.Equal(Transition.Steps, Steps);
				Assert.Equal(Color.Red.ToArgb(), Old.ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), New.ToArgb());
				Assert.False(Move.Visible);
				Paint(Move, Screen);
				Assert.Equal(Color.Blue.ToArgb(), Screen.GetPixel(OldX, OldY).ToArgb());
			}
		}

		[Fact]
		public void TransitionNoneOrStoppedDrawsNothing()
		{
			using (Transition Move = new Transition())
			using (Bitmap Frame = new Bitmap(10, 10))
			using (Bitmap Screen = new Bitmap(10, 10))
			{
				Move.Size = Frame.Size;
				int Steps = 0;
				Move.OnSelf += delegate { Steps++; };
				using (Graphics G = Graphics.FromImage(Frame)) G.Clear(Color.Red);
				// None runs no steps at all.
				Move.StartTransition(TransitionTypes.None, Frame);
				Move.RunTransition();
				Assert.Equal(0, Steps);
				Move.StartTransition(TransitionTypes.Fade, Frame);
				// Stopping straight after starting must leave nothing drawn, so the centre pixel
				// stays the host's blue.
				Move.StopTransition();
				Paint(Move, Screen);
				Assert.Equal(Color.Blue.ToArgb(), Screen.GetPixel(5, 5).ToArgb());
			}
		}

		/// <summary>
		/// What a self-drawing host shows: its new content (blue) with the transition rendered over it.
		/// </summary>
		private static void Paint(Transition Move, Bitmap Screen)
		{
			using (Graphics G = Graphics.FromImage(Screen))
			{
				G.Clear(Color.Blue);
				// The clip rectangle is the whole screen, so Render may draw anywhere on it.
				Move.Render(new PaintEventArgs(G, new Rectangle(Point.Empty, Screen.Size)));
			}
		}

		/// <summary>
		/// IsInsideZip takes the program path and the temp folder. A path counts as inside a zip
		/// when it lies under the temp folder and either a folder name ends in .zip, in any case,
		/// or a folder is named Temp followed by digits. A .zip folder outside temp, or a plain
		/// folder, does not count.
		/// </summary>
		[Theory]
		[InlineData("/tmp/Temp1_Signage.zip/TeltevexSignage.exe", true)]
		[InlineData("/tmp/x/Signage.ZIP/bin/TeltevexSignage.exe", true)]
		[InlineData("/tmp/Temp12/TeltevexSignage.exe", true)]
		[InlineData("/tmp/build/TeltevexSignage.exe", false)]
		[InlineData("/tmp/TeltevexSignage.exe", false)]
		[InlineData("/home/u/Signage.zip/TeltevexSignage.exe", false)]
		public void ZipRuleFindsAProgramRunInsideAZip(string Program, bool Inside)
		{
			Assert.Equal(Inside, ZipChecker.IsInsideZip(Program, "/tmp/"));
		}

		[Fact]
		public void ZipCheckPassesOutsideAZip()
		{
			// The test host is expected to pass the check without any message being shown.
			Assert.True(ZipChecker.Check(SystemIcons.Application));
			Assert.Null(Shown);
		}

		[Fact]
		public void ErrorIsShownAndLogged()
		{
			string Title = "Forms test failure " + Guid.NewGuid();
			// The GUID makes the title unique, so the log search cannot match an entry from an
			// earlier run.
			ErrorForm.ShowError(new InvalidOperationException(Title));
			Assert.Contains(Title, Shown);
			// The error from ShowError must be written to Errors.log in the data folder when
			// important errors are logged.
			Errors.LogImportantErrors();
			Assert.Contains(Title, File.ReadAllText(AppSettings.DataFolder + "Errors.log"));
		}
	}
}
