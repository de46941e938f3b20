/*
 * Lays out one row per setting from the top down, and each helper moves the shared Row cursor 30
 * pixels. An optional control is added only when its AppSettings.Has* flag is set. The OK and
 * Cancel buttons and the client height follow the last row. Apply copies back only the controls
 * that exist, so a null field means that setting was not offered and stays as it was. Apply then
 * saves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// The preferences: the content folder and the settings the AppSettings Has* flags switch on.
	/// Apply sets them and saves.
	/// </summary>
	internal class PreferencesForm : DialogForm
	{
		internal TextBox ContentFolderBox;
		internal CheckBox TransitionsBox;
		internal CheckBox CelsiusBox;
		internal CheckBox KeepOnTopBox;
		internal CheckBox CopyLocalBox;
		internal ComboBox DirectoryUpdateBox;
		internal ComboBox DisplayBox;
		internal TextBox PinBox;
		internal TextBox LocationBox;
		/// <summary>
		/// Y of the next row; it starts at 10, and each AddRow or AddCheck adds 30.
		/// </summary>
		private int Row = 10;

		internal PreferencesForm(Icon NewIcon)
			: base("Preferences", NewIcon)
		{

			ContentFolderBox = (TextBox)AddRow("Content folder", new TextBox(), AppSettings.ContentFolder);
			// The box is narrowed from 240 to 200 so the Browse button fits beside it: the box
			// ends at 320 and the button spans 325 to 360 within the 370-wide client area.
			ContentFolderBox.Width = 200;
			Button Browse = new Button();
			Browse.Text = "...";
			Browse.Bounds = new Rectangle(ContentFolderBox.Right + 5, ContentFolderBox.Top, 35, 22);
			Browse.Click += new EventHandler(Browse_Click);
			Controls.Add(Browse);

			if (AppSettings.HasTransitions)
			{
				TransitionsBox = AddCheck("Transitions", AppSettings.Transitions);
			}
			if (AppSettings.HasTemperature)
			{
				CelsiusBox = AddCheck("Temperatures in Celsius", AppSettings.Celsius);
			}
			if (AppSettings.HasKeepOnTop)
			{
				KeepOnTopBox = AddCheck("Keep on top", AppSettings.KeepOnTop);
			}
			if (AppSettings.HasCopyLocal)
			{
				CopyLocalBox = AddCheck("Copy a remote content folder here", AppSettings.AllowCopyLocal);
			}
			if (AppSettings.HasDirectoryUpdate)
			{
				DirectoryUpdateBox = AddCombo("Reload content", new string[] { "hourly", "daily", "weekly" });
				// SelectedItem matches only an exact entry, so the stored value is lowered first;
				// any other value leaves the index at -1, and "daily" is chosen instead.
				DirectoryUpdateBox.SelectedItem = AppSettings.DirectoryUpdate.ToLower();
				if (DirectoryUpdateBox.SelectedIndex < 0)
				{
					DirectoryUpdateBox.SelectedItem = "daily";
				}
			}
			if (AppSettings.HasMultiDisplay)
			{
				// Item i is display number i; 0 is the primary display.
				int Count = Display.GetAllDisplays().Length;
				// With two displays the list is "Primary", "1", "2"; a stored number outside
				// 0..Count falls back to Primary.
				string[] Names = new string[Count + 1];
				Names[0] = "Primary";
				for (int i = 1; i <= Count; i++)
				{
					Names[i] = i.ToString();
				}
				DisplayBox = AddCombo("Display", Names);
				DisplayBox.SelectedIndex = AppSettings.DisplayNumber >= 0 && AppSettings.DisplayNumber <= Count ? AppSettings.DisplayNumber : 0;
			}
			if (AppSettings.HasPin)
			{
				PinBox = (TextBox)AddRow("PIN", new TextBox(), AppSettings.Pin);
			}
			if (AppSettings.HasBackOffice)
			{
				LocationBox = (TextBox)AddRow("Location", new TextBox(), AppSettings.Location);
			}

			Button Ok = new Button();
			Ok.Text = "OK";
			Ok.DialogResult = DialogResult.OK;
			// The buttons sit 10 pixels below the last row, and the height adds 50 to fit them.
			// With no optional rows, Row is 40, the buttons span 50 to 78 and the client height is
			// 90.
			Ok.Bounds = new Rectangle(190, Row + 10, 80, 28);
			Controls.Add(Ok);
			Button Cancel = new Button();
			Cancel.Text = "Cancel";
			Cancel.DialogResult = DialogResult.Cancel;
			Cancel.Bounds = new Rectangle(280, Row + 10, 80, 28);
			Controls.Add(Cancel);
			AcceptButton = Ok;
			CancelButton = Cancel;
			ClientSize = new Size(370, Row + 50);
		}

		/// <summary>
		/// Sets the settings shown and saves them (raising the change events).
		/// </summary>
		internal void Apply()
		{
			// A blank box keeps the current folder rather than clearing it.
			if (ContentFolderBox.Text.Trim() != "")
			{
				AppSettings.ContentFolder = ContentFolderBox.Text.Trim();
			}
			if (TransitionsBox != null)
			{
				AppSettings.Transitions = TransitionsBox.Checked;
			}
			if (CelsiusBox != null)
			{
				AppSettings.Celsius = CelsiusBox.Checked;
			}
			if (KeepOnTopBox != null)
			{
				AppSettings.KeepOnTop = KeepOnTopBox.Checked;
			}
			if (CopyLocalBox != null)
			{
				AppSettings.AllowCopyLocal = CopyLocalBox.Checked;
			}
			if (DirectoryUpdateBox != null)
			{
				// The constructor always selects one of the three strings, and DropDownList allows
				// no typed text, so this is never free text.
				AppSettings.DirectoryUpdate = (string)DirectoryUpdateBox.SelectedItem;
			}
			if (DisplayBox != null)
			{
				// The index is the display number, 0 meaning the primary display.
				AppSettings.DisplayNumber = DisplayBox.SelectedIndex;
			}
			if (PinBox != null)
			{
				// The PIN is stored untrimmed, since FullForm.EnterPin compares it exactly; an
				// empty box makes the empty entry the right PIN.
				AppSettings.Pin = PinBox.Text;
			}
			if (LocationBox != null)
			{
				AppSettings.Location = LocationBox.Text.Trim();
			}
			AppSettings.Save();
		}

		/// <summary>
		/// Puts the caption at x 10 and the value control at x 120, 240 wide, on the current row,
		/// then sets the control's Text and advances Row; callers cast the returned control back to
		/// its type.
		/// </summary>
		private Control AddRow(string Caption, Control Value, string Initial)
		{
			Label Name = new Label();
			Name.Text = Caption;
			Name.Bounds = new Rectangle(10, Row + 3, 110, 20);
			Controls.Add(Name);
			Value.Bounds = new Rectangle(120, Row, 240, 22);
			Value.Text = Initial;
			Controls.Add(Value);
			Row += 30;
			return Value;
		}

		/// <summary>
		/// The check box carries its caption as its own text, so it sits in the value column with
		/// no separate label.
		/// </summary>
		private CheckBox AddCheck(string Caption, bool Checked)
		{
			CheckBox Box = new CheckBox();
			Box.Text = Caption;
			Box.Checked = Checked;
			Box.Bounds = new Rectangle(120, Row, 240, 22);
			Controls.Add(Box);
			Row += 30;
			return Box;
		}

		private ComboBox AddCombo(string Caption, string[] Items)
		{
			// Uses AddRow with empty text; the items are added after that, and callers choose the
			// selection after the items are in.
			ComboBox Box = (ComboBox)AddRow(Caption, new ComboBox(), "");
			Box.DropDownStyle = ComboBoxStyle.DropDownList;
			Box.Items.AddRange(Items);
			return Box;
		}

		private void Browse_Click(object Sender, EventArgs e)
		{
			using (FolderBrowserDialog Dialog = new FolderBrowserDialog())
			{
				// The browser starts at the folder typed so far; Cancel leaves the box unchanged.
				Dialog.SelectedPath = ContentFolderBox.Text;
				if (Dialog.ShowDialog(this) == DialogResult.OK)
				{
					ContentFolderBox.Text = Dialog.SelectedPath;
				}
			}
		}
	}
}
