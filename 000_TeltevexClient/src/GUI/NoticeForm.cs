/*
 * Builds a fixed 420 by 260 white-on-black dialog that stacks an optional zoomed logo, a centred
 * message and an OK button returning DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// A small notice: an optional logo above a text and an OK button.
	/// </summary>
	internal class NoticeForm : DialogForm
	{
		internal NoticeForm(string Title, string Message, Image Logo, Icon NewIcon)
			: base(Title, NewIcon)
		{
			StartPosition = FormStartPosition.CenterScreen;
			BackColor = Color.Black;
			ForeColor = Color.White;
			ClientSize = new Size(420, 260);

			int Top = 10;
			if (Logo != null)
			{
				PictureBox Picture = new PictureBox();
				Picture.Image = Logo;
				Picture.SizeMode = PictureBoxSizeMode.Zoom;
				Picture.Bounds = new Rectangle(10, Top, 400, 80);
				Controls.Add(Picture);
				Top += 90;
			}
			Label Words = new Label();
			Words.Text = Message;
			Words.TextAlign = ContentAlignment.MiddleCenter;
			// The label ends at 210 to leave room for the button at 220: with a logo Top is 100
			// and the label is 110 high, without one Top is 10 and it is 200 high.
			Words.Bounds = new Rectangle(10, Top, 400, 210 - Top);
			Controls.Add(Words);

			Button Ok = new Button();
			Ok.Text = "OK";
			// The button would take the form's white ForeColor, so it is set back to black on the
			// light button face.
			Ok.ForeColor = Color.Black;
			Ok.BackColor = SystemColors.Control;
			Ok.DialogResult = DialogResult.OK;
			Ok.Bounds = new Rectangle(170, 220, 80, 30);
			Ok.Click += delegate { Close(); };
			Controls.Add(Ok);
			AcceptButton = Ok;
		}
	}
}
