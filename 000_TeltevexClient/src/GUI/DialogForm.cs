using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// A fixed, topmost dialog with the program's icon, centred on its owner.
	/// </summary>
	public class DialogForm : Form
	{
		internal DialogForm(string Title, Icon NewIcon)
		{
			Text = Title;
			if (NewIcon != null)
			{
				Icon = NewIcon;
			}
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			TopMost = true;
		}
	}
}
