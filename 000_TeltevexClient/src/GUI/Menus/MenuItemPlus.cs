using System;
using System.Windows.Forms;

namespace Teltevex.Client.GUI.Menus
{
	/// <summary>
	/// A menu item with an icon name and a shortcut. Text stays the exact caption; the click handler
	/// (null for a submenu parent) gets the item as Sender.
	/// </summary>
	public class MenuItemPlus : MenuItem
	{
		private Tico MyIcon;
		private string MyShortcutText = "";

		public MenuItemPlus(string NewText, Tico NewIcon)
			: this(NewText, NewIcon, null)
		{
		}

		public MenuItemPlus(string NewText, Tico NewIcon, EventHandler OnClick)
			: base(NewText, OnClick)
		{
			MyIcon = NewIcon;
		}

		public MenuItemPlus(string NewText, Tico NewIcon, EventHandler OnClick, bool IsDefault)
			: this(NewText, NewIcon, OnClick)
		{
			DefaultItem = IsDefault;
		}

		public MenuItemPlus(string NewText, Tico NewIcon, EventHandler OnClick, Shortcut NewShortcut, string NewShortcutText)
			: this(NewText, NewIcon, OnClick)
		{
			Shortcut = NewShortcut;
			MyShortcutText = NewShortcutText;
		}

		/// <summary>
		/// The item's icon, drawn from Icons.Get (e.g. on the control panel's buttons).
		/// </summary>
		public Tico Icon
		{
			get { return MyIcon; }
		}

		/// <summary>
		/// The shortcut as shown to the user, e.g. "Ctrl+Q".
		/// </summary>
		public string ShortcutText
		{
			get { return MyShortcutText; }
		}
	}
}
