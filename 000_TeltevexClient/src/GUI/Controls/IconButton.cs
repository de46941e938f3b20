/*
 * A control drawn only as an icon that fills its client area, swapping to the pressed icon between
 * mouse down and mouse up; setting either icon or the pressed state repaints it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI.Controls
{
	/// <summary>
	/// A button drawn as an icon, showing IconNamePress while the mouse is held down on it.
	/// </summary>
	public class IconButton : Control
	{
		private Tico MyIconName;
		private Tico MyIconNamePress;
		/// <summary>
		/// True from mouse down until mouse up; it picks which icon OnPaint draws.
		/// </summary>
		private bool Pressed = false;

		public IconButton()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
		}

		public Tico IconName
		{
			get { return MyIconName; }
			set { MyIconName = value; Invalidate(); }
		}

		public Tico IconNamePress
		{
			get { return MyIconNamePress; }
			set { MyIconNamePress = value; Invalidate(); }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Pressed = true;
			Invalidate();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			Pressed = false;
			Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The image is stretched to the whole client rectangle, so the control's size sets the
			// icon's drawn size.
			e.Graphics.DrawImage(Icons.Get(Pressed ? MyIconNamePress : MyIconName), ClientRectangle);
		}
	}
}
