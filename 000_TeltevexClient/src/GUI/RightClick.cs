using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// A message filter that shows the form's context menu on a right click anywhere on it, also
	/// over child controls and players. A control with its own context menu keeps it.
	/// </summary>
	public class RightClick : IMessageFilter
	{
		private const int WM_RBUTTONUP = 0x205;

		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg != WM_RBUTTONUP)
			{
				return false;
			}
			Control Target = Control.FromChildHandle(m.HWnd);
			Form Owner = Target != null ? Target.FindForm() : null;
			if (Owner == null)
			{
				Owner = Form.ActiveForm;
			}
			if (Owner == null || Owner.ContextMenu == null)
			{
				return false;
			}
			for (Control C = Target; C != null && C != Owner; C = C.Parent)
			{
				if (C.ContextMenu != null)
				{
					return false;
				}
			}
			Owner.ContextMenu.Show(Owner, Owner.PointToClient(Control.MousePosition));
			return true;
		}
	}
}
