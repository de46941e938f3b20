using System;
using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// Shows the library's message boxes and modal dialogs. The hooks let tests answer them without
	/// a modal loop.
	/// </summary>
	internal static class Messages
	{
		/// <summary>
		/// When set, called with (text, caption) instead of showing a message box; its answer is returned.
		/// </summary>
		internal static Func<string, string, DialogResult> Hook;

		/// <summary>
		/// When set, called with the dialog instead of ShowDialog; its answer is returned.
		/// </summary>
		internal static Func<Form, DialogResult> DialogHook;

		internal static DialogResult Show(IWin32Window Owner, string Text, string Caption, MessageBoxIcon Icon = MessageBoxIcon.None, Image Logo = null)
		{
			if (Hook != null)
			{
				return Hook(Text, Caption);
			}
			if (Logo != null)
			{
				using (NoticeForm Notice = new NoticeForm(Caption, Text, Logo, null))
				{
					return Notice.ShowDialog(Owner);
				}
			}
			return MessageBox.Show(Owner, Text, Caption, MessageBoxButtons.OK, Icon);
		}

		internal static DialogResult ShowDialog(Form Dialog, IWin32Window Owner)
		{
			if (DialogHook != null)
			{
				return DialogHook(Dialog);
			}
			return Dialog.ShowDialog(Owner);
		}
	}
}
