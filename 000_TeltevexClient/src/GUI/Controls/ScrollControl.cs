using System;
using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI.Controls
{
	/// <summary>
	/// Which scroll bars a ScrollControl may show.
	/// </summary>
	[Flags]
	public enum ScrollControlBars
	{
		None = 0,
		Horizontal = 1,
		Vertical = 2,
		Both = 3
	}

	/// <summary>
	/// Hosts one control and scrolls it when it is larger than the view; a smaller one sits at
	/// the top left, or in the middle with AutoCenter.
	/// </summary>
	public class ScrollControl : System.Windows.Forms.Control
	{
		private System.Windows.Forms.Control MyControl = null;
		private ScrollControlBars MyBars = ScrollControlBars.Both;
		private bool MyAutoCenter = false;
		private HScrollBar HBar = new HScrollBar();
		private VScrollBar VBar = new VScrollBar();

		public ScrollControl()
		{
			Controls.Add(HBar);
			Controls.Add(VBar);
			HBar.Scroll += delegate { Arrange(); };
			VBar.Scroll += delegate { Arrange(); };
		}

		public System.Windows.Forms.Control Control
		{
			get { return MyControl; }
			set
			{
				if (MyControl != null)
				{
					MyControl.Resize -= Child_Resize;
					Controls.Remove(MyControl);
				}
				MyControl = value;
				if (MyControl != null)
				{
					Controls.Add(MyControl);
					MyControl.Resize += Child_Resize;
				}
				Arrange();
			}
		}

		public ScrollControlBars Bars
		{
			get { return MyBars; }
			set { MyBars = value; Arrange(); }
		}

		public bool AutoCenter
		{
			get { return MyAutoCenter; }
			set { MyAutoCenter = value; Arrange(); }
		}

		private void Child_Resize(object sender, EventArgs e)
		{
			// Placed once the size change is over: under Mono, a move made inside it is undone.
			if (IsHandleCreated) BeginInvoke(new MethodInvoker(Arrange)); else Arrange();
		}

		protected override void OnResize(EventArgs e)
		{
			Arrange();
			base.OnResize(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (VBar.Visible)
			{
				VBar.Value = Math.Max(0, Math.Min(VBar.Maximum - VBar.LargeChange + 1, VBar.Value - e.Delta));
				Arrange();
			}
			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Shows the bars the child needs (and Bars allows) and places the child.
		/// </summary>
		private void Arrange()
		{
			bool ShowH = false, ShowV = false;
			if (MyControl != null)
			{
				bool CanH = (MyBars & ScrollControlBars.Horizontal) != 0, CanV = (MyBars & ScrollControlBars.Vertical) != 0;
				ShowH = CanH && MyControl.Width > Width;
				ShowV = CanV && MyControl.Height > Height - (ShowH ? HBar.Height : 0);
				ShowH = CanH && MyControl.Width > Width - (ShowV ? VBar.Width : 0);
			}
			int ViewWidth = Width - (ShowV ? VBar.Width : 0), ViewHeight = Height - (ShowH ? HBar.Height : 0);
			HBar.Visible = ShowH;
			VBar.Visible = ShowV;
			if (MyControl == null) return;
			HBar.Bounds = new Rectangle(0, ViewHeight, Math.Max(0, ViewWidth), HBar.Height);
			VBar.Bounds = new Rectangle(ViewWidth, 0, VBar.Width, Math.Max(0, ViewHeight));
			int X = Place(HBar, ShowH, MyControl.Width, ViewWidth);
			int Y = Place(VBar, ShowV, MyControl.Height, ViewHeight);
			MyControl.Location = new Point(X, Y);
		}

		private int Place(ScrollBar Bar, bool Shown, int Size, int View)
		{
			if (!Shown)
			{
				Bar.Value = 0;
				return MyAutoCenter && Size < View ? (View - Size) / 2 : 0;
			}
			Bar.Maximum = Size - 1;
			Bar.LargeChange = Math.Max(1, View);
			Bar.SmallChange = 20;
			if (Bar.Value > Size - View) Bar.Value = Math.Max(0, Size - View);
			return -Bar.Value;
		}
	}
}
