using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Menus;

namespace Teltevex.Client.TouchGUI
{
	/// <summary>
	/// A modal touch panel of a menu: one large button per visible, enabled item (titles and
	/// separators skipped, submenus flattened in), in columns. A press closes the panel and performs
	/// the item's click.
	/// </summary>
	public class ControlPanel : DialogForm
	{
		private const int ButtonWidth = 180;
		private const int ButtonHeight = 90;
		private const int Gap = 10;
		private ContextMenu MyMenu;
		private int MyColumns;
		private bool MyCloseButton;
		private MenuItem MyPressed;

		/// <summary>
		/// NewCloseButton: add a Close button that leaves the panel without choosing.
		/// </summary>
		public ControlPanel(ContextMenu NewMenu, Icon NewIcon, int NewColumns, bool NewCloseButton)
			: base("Control Panel", NewIcon)
		{
			MyMenu = NewMenu;
			MyColumns = Math.Max(1, NewColumns);
			MyCloseButton = NewCloseButton;
			foreach (MenuItem Item in NewMenu.MenuItems)
			{
				if (Item is MenuItemTitle)
				{
					Text = Item.Text;
					break;
				}
			}
			Font = new Font(FontFamily.GenericSansSerif, 14);
		}

		/// <summary>
		/// The items that get a button, in menu order.
		/// </summary>
		internal static List<MenuItem> GetItems(Menu Parent)
		{
			List<MenuItem> Items = new List<MenuItem>();
			foreach (MenuItem Item in Parent.MenuItems)
			{
				if (!Item.Visible || !Item.Enabled || Item is MenuItemTitle || Item.Text == "-")
				{
					continue;
				}
				if (Item.MenuItems.Count > 0)
				{
					Items.AddRange(GetItems(Item));
				}
				else
				{
					Items.Add(Item);
				}
			}
			return Items;
		}

		/// <summary>
		/// Lays out a button per item, from the menu as it is now (checks and visibility change).
		/// </summary>
		internal void BuildButtons()
		{
			while (Controls.Count > 0)
			{
				Controls[0].Dispose();
			}
			List<MenuItem> Items = GetItems(MyMenu);
			for (int i = 0; i < Items.Count; i++)
			{
				MenuItem Item = Items[i];
				Button Press = new Button();
				Press.Text = (Item.Checked ? "\u2713 " : "") + Item.Text;
				if (Item is MenuItemPlus)
				{
					Press.Image = Icons.Get(((MenuItemPlus)Item).Icon);
					Press.TextImageRelation = TextImageRelation.ImageAboveText;
				}
				Press.Tag = Item;
				Press.Bounds = new Rectangle(Gap + (i % MyColumns) * (ButtonWidth + Gap), Gap + (i / MyColumns) * (ButtonHeight + Gap), ButtonWidth, ButtonHeight);
				Press.Click += new EventHandler(Press_Click);
				Controls.Add(Press);
			}
			int Rows = (Items.Count + MyColumns - 1) / MyColumns;
			int Height = Gap + Rows * (ButtonHeight + Gap);
			if (MyCloseButton)
			{
				Button Close = new Button();
				Close.Text = "Close";
				Close.DialogResult = DialogResult.Cancel;
				Close.Bounds = new Rectangle(Gap, Height, MyColumns * (ButtonWidth + Gap) - Gap, ButtonHeight / 2);
				Controls.Add(Close);
				CancelButton = Close;
				Height += ButtonHeight / 2 + Gap;
			}
			ClientSize = new Size(Gap + MyColumns * (ButtonWidth + Gap), Height);
		}

		/// <summary>
		/// Shows the panel modally, then performs the pressed item's click once its dialog is over
		/// (under Mono, a form closed from inside the modal loop leaves the program's run going).
		/// </summary>
		public new DialogResult ShowDialog(IWin32Window Owner)
		{
			MyPressed = null;
			DialogResult Result = base.ShowDialog(Owner);
			if (MyPressed != null)
			{
				MyPressed.PerformClick();
			}
			return Result;
		}

		/// <summary>
		/// Closes the panel; ShowDialog then performs the item's click.
		/// </summary>
		internal void Press(MenuItem Item)
		{
			MyPressed = Item;
			DialogResult = DialogResult.OK;
		}

		private void Press_Click(object Sender, EventArgs e)
		{
			Press((MenuItem)((Control)Sender).Tag);
		}

		protected override void SetVisibleCore(bool Value)
		{
			// Built before showing, so the panel is sized before it is placed.
			if (Value)
			{
				BuildButtons();
			}
			base.SetVisibleCore(Value);
		}
	}
}
