using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Teltevex.Client.User;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// A borderless form filling its display, with the corner PIN pad, the idle cursor hiding and
	/// the standard menu items.
	/// </summary>
	public class FullForm : Form
	{
		internal const string WebAddress = "http://www.teltevex.com/";
		internal const string HelpAddress = "http://www.teltevex.com/help/";
		internal const string LicenseText = "This software is licensed to you, not sold, under the terms of its maker's licence agreement. "
			+ "You may install and use it under those terms; all other rights are reserved by the maker.\n\n"
			+ "The software is provided as is, without warranty of any kind.";

		/// <summary>Side in pixels of the corner square that opens the PIN pad.</summary>
		internal const int CornerSize = 100;
		/// <summary>Idle seconds before the cursor hides where AppSettings.IsAutoHide.</summary>
		internal const int HideSeconds = 3;

		private bool MyUsePinpad;
		private bool MyPinOpen = false;
		private PinFilter MyFilter;
		private Timer CursorTimer;
		private bool? MyForcedCursor = null;
		private bool MyCursorHidden = false;
		private Point MyLastMouse;
		private int MyIdleSeconds = 0;

		/// <summary>
		/// Constructs the form on NewDisplay. NewUsePinpad: a click in the PinpadPosition corner opens the PIN pad.
		/// </summary>
		public FullForm(string Title, Icon NewIcon, bool NewUsePinpad, Display NewDisplay)
		{
			Text = Title;
			Icon = NewIcon;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			Bounds = NewDisplay.Bounds;
			MyUsePinpad = NewUsePinpad;
			if (MyUsePinpad)
			{
				MyFilter = new PinFilter(this);
				Application.AddMessageFilter(MyFilter);
			}
			CursorTimer = new Timer();
			CursorTimer.Interval = 1000;
			CursorTimer.Tick += new EventHandler(CursorTimer_Tick);
			CursorTimer.Start();
			// The window exists from the start, so the program may Invoke on it while it builds.
			CreateHandle();
		}

		#region PIN

		/// <summary>
		/// Called after the right PIN was entered.
		/// </summary>
		public virtual void OnCorrectPin()
		{
		}

		/// <summary>
		/// The corner area, in screen coordinates, that opens the PIN pad.
		/// </summary>
		internal Rectangle PinCorner
		{
			get
			{
				// PinpadPositions.BottomRight is the only position there is.
				return new Rectangle(Right - CornerSize, Bottom - CornerSize, CornerSize, CornerSize);
			}
		}

		/// <summary>
		/// Compares Entry with AppSettings.Pin (none set: the empty entry) and calls OnCorrectPin when right.
		/// </summary>
		internal bool EnterPin(string Entry)
		{
			string Pin = AppSettings.Pin == null ? "" : AppSettings.Pin;
			if (Entry != Pin)
			{
				return false;
			}
			OnCorrectPin();
			return true;
		}

		internal void ShowPinPad()
		{
			if (MyPinOpen || IsDisposed)
			{
				return;
			}
			MyPinOpen = true;
			ShowCursor(true);
			try
			{
				using (PinPad Pad = new PinPad(Icon))
				{
					if (Messages.ShowDialog(Pad, this) == DialogResult.OK)
					{
						UpdateCursor();
						EnterPin(Pad.Entry);
					}
				}
			}
			finally
			{
				MyPinOpen = false;
				UpdateCursor();
			}
		}

		/// <summary>
		/// Watches left clicks on this form and its children (players included) for the PIN corner.
		/// </summary>
		private class PinFilter : IMessageFilter
		{
			private const int WM_LBUTTONUP = 0x202;
			private FullForm MyForm;

			public PinFilter(FullForm NewForm)
			{
				MyForm = NewForm;
			}

			public bool PreFilterMessage(ref Message m)
			{
				if (m.Msg == WM_LBUTTONUP && MyForm.MyUsePinpad && MyForm.IsHandleCreated)
				{
					Control Target = Control.FromChildHandle(m.HWnd);
					if (Target != null && Target.FindForm() == MyForm && MyForm.PinCorner.Contains(Control.MousePosition))
					{
						// The pad opens after this click is handled.
						MyForm.BeginInvoke(new MethodInvoker(MyForm.ShowPinPad));
					}
				}
				return false;
			}
		}

		#endregion

		#region Cursor

		/// <summary>
		/// Forces the cursor shown or hidden until UpdateCursor.
		/// </summary>
		public void ShowCursor(bool Show)
		{
			MyForcedCursor = Show;
			SetCursorHidden(!Show);
		}

		/// <summary>
		/// Back to the normal rule: shown, and hidden after a few idle seconds where AppSettings.IsAutoHide.
		/// </summary>
		public void UpdateCursor()
		{
			MyForcedCursor = null;
			MyIdleSeconds = 0;
			SetCursorHidden(false);
		}

		internal bool CursorHidden
		{
			get { return MyCursorHidden; }
		}

		private void CursorTimer_Tick(object Sender, EventArgs e)
		{
			if (MyForcedCursor != null)
			{
				return;
			}
			Point Mouse = Cursor.Position;
			if (Mouse != MyLastMouse || ActiveForm != this || !AppSettings.IsAutoHide)
			{
				MyLastMouse = Mouse;
				MyIdleSeconds = 0;
				SetCursorHidden(false);
			}
			else if (++MyIdleSeconds >= HideSeconds)
			{
				SetCursorHidden(true);
			}
		}

		private void SetCursorHidden(bool Hide)
		{
			if (Hide != MyCursorHidden)
			{
				MyCursorHidden = Hide;
				if (Hide)
				{
					Cursor.Hide();
				}
				else
				{
					Cursor.Show();
				}
			}
		}

		#endregion

		#region Menu

		/// <summary>
		/// Handles the standard menu items by their Text; Sender is the MenuItem. Other texts are ignored.
		/// </summary>
		public virtual void OnMenuPress(object Sender, EventArgs e)
		{
			MenuItem Item = Sender as MenuItem;
			if (Item == null)
			{
				return;
			}
			switch (Item.Text)
			{
				case "Preferences":
					using (PreferencesForm Preferences = new PreferencesForm(Icon))
					{
						if (Messages.ShowDialog(Preferences, this) == DialogResult.OK)
						{
							Preferences.Apply();
						}
					}
					break;
				case "License":
					Messages.Show(this, LicenseText, Text + " License", MessageBoxIcon.Information);
					break;
				case "About":
					Bitmap Logo = AppSettings.LogoWhite != null ? AppSettings.LogoWhite : AppSettings.LogoBlack;
					Messages.Show(this, Text + "\nVersion " + GetVersion(), "About " + Text, MessageBoxIcon.Information, Logo);
					break;
				case "TELTEVEX.com":
					OpenAddress(WebAddress);
					break;
				case "Help":
					OpenAddress(HelpAddress);
					break;
				case "Check For Updates":
					CheckForUpdates(false);
					break;
				case "Quit":
					Close();
					break;
			}
		}

		/// <summary>
		/// Asks the back office for its current version and says what UpdateText gives for it;
		/// OnlyNewer: only when that version is newer than this one.
		/// </summary>
		private void CheckForUpdates(bool OnlyNewer)
		{
			UserClient Client = new UserClient();
			Client.Login();
			string Current = Client.IsLoggedIn ? Client.GetCurrentVersion() : null;
			if (Client.IsLoggedIn)
			{
				Client.Logout();
			}
			Version Latest;
			if (!OnlyNewer || (Version.TryParse(Current, out Latest) && GetVersion() < Latest))
			{
				Messages.Show(this, UpdateText(Current, GetVersion()), "Check For Updates", MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// The entry program's version.
		/// </summary>
		internal static Version GetVersion()
		{
			Assembly Entry = Assembly.GetEntryAssembly();
			return Entry != null ? Entry.GetName().Version : new Version(0, 0);
		}

		/// <summary>
		/// What Check For Updates says, given the back office's current version (null: not reached).
		/// </summary>
		internal static string UpdateText(string Current, Version Mine)
		{
			Version Latest;
			if (Current == null || !Version.TryParse(Current, out Latest))
			{
				return "Could not reach the back office to check for updates.";
			}
			if (Mine < Latest)
			{
				return "A newer version, " + Latest + ", is available. This is version " + Mine + ".";
			}
			return "This version, " + Mine + ", is up to date.";
		}

		private void OpenAddress(string Address)
		{
			try
			{
				Process.Start(Address);
			}
			catch (Exception Ex)
			{
				Errors.AddError("Unable to open " + Address, Ex.Message, false);
				Messages.Show(this, "Unable to open " + Address + "\n" + Ex.Message, Text, MessageBoxIcon.Warning);
			}
		}

		#endregion

		/// <summary>
		/// With Auto Update on, checks for updates once the form is first shown, saying only of a newer version.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (AppSettings.AutoUpdate)
			{
				CheckForUpdates(true);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e == null ? EventArgs.Empty : e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CursorTimer.Dispose();
				if (MyFilter != null)
				{
					Application.RemoveMessageFilter(MyFilter);
					MyFilter = null;
				}
				UpdateCursor();
			}
			base.Dispose(disposing);
		}
	}
}
