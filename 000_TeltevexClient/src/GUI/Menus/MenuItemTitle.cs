using System.Windows.Forms;

namespace Teltevex.Client.GUI.Menus
{
	/// <summary>
	/// A disabled, bold title at the top of a menu.
	/// </summary>
	public class MenuItemTitle : MenuItem
	{
		public MenuItemTitle(string NewText)
			: base(NewText)
		{
			Enabled = false;
			DefaultItem = true;
		}
	}

	/// <summary>
	/// A separator line.
	/// </summary>
	public class MenuItemBreak : MenuItem
	{
		public MenuItemBreak()
			: base("-")
		{
		}
	}
}
