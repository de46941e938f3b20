/*
 * A touch PIN dialog: a masked text box above a three-column grid of twelve buttons. Digit buttons
 * append to the box and C clears it. OK closes with DialogResult.OK so the caller can read Entry.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// A touch PIN pad: digits, clear and OK.
	/// </summary>
	internal class PinPad : DialogForm
	{
		private TextBox Box;

		internal PinPad(Icon NewIcon)
			: base("PIN", NewIcon)
		{
			ClientSize = new Size(250, 330);
			Font = new Font(FontFamily.GenericSansSerif, 16);

			Box = new TextBox();
			Box.UseSystemPasswordChar = true;
			Box.Bounds = new Rectangle(10, 10, 230, 40);
			Controls.Add(Box);

			string[] Keys = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "C", "0", "OK" };
			for (int i = 0; i < Keys.Length; i++)
			{
				Button Key = new Button();
				Key.Text = Keys[i];
				// Keys fill rows of three, 80 pixels apart across and 67 down: i = 10 ("0") is in
				// column 1, row 3, at (90, 261).
				Key.Bounds = new Rectangle(10 + (i % 3) * 80, 60 + (i / 3) * 67, 70, 60);
				Key.Click += new System.EventHandler(Key_Click);
				Controls.Add(Key);
				if (Keys[i] == "OK")
				{
					Key.DialogResult = DialogResult.OK;
					AcceptButton = Key;
				}
			}
		}

		/// <summary>
		/// The digits entered.
		/// </summary>
		internal string Entry
		{
			get { return Box.Text; }
			set { Box.Text = value; }
		}

		private void Key_Click(object Sender, System.EventArgs e)
		{
			string Key = ((Button)Sender).Text;
			if (Key == "C")
			{
				Box.Text = "";
			}
			else if (Key != "OK")
			{
				Box.Text += Key;
			}
		}
	}
}
