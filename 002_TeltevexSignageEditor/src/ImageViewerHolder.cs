/*
 * Hosts an image viewer in a scrolling area below a 40-pixel title bar that shows a picture icon,
 * the loaded file's name and the current zoom percentage between two zoom buttons. Each button
 * changes the viewer's zoom by 20 and repaints the bar, and resizing lays out the scroller and
 * buttons against the right edge.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;


namespace Teltevex.SignageEditor
{
	internal class ImageViewerHolder: System.Windows.Forms.Control
	{
		//Controls
		private ScrollControl MyScroll	= new ScrollControl();
		private ImageViewer MyViewer	= new ImageViewer();
		private IconButton ZoomIn		= new IconButton();
		private IconButton ZoomOut		= new IconButton();


		public ImageViewerHolder(): base()
		{
			// 
			// Init
			//
			BackColor = SystemColors.Control;

			//Event style
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			// ResizeRedraw repaints the whole control on every resize, which the zoom box needs
			// because its position depends on Width.
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);


			// 
			// Setup scroller
			// 
			Controls.Add(MyScroll);
			MyScroll.Control = MyViewer;
			MyScroll.Bars = ScrollControlBars.Both;
			MyScroll.AutoCenter = true;


			// 
			// Setup buttons
			// 
			Controls.Add(ZoomIn);
			ZoomIn.IconName = Tico.ZoomIn;
			ZoomIn.IconNamePress = Tico.ZoomIn_press;
			ZoomIn.Click += new EventHandler(ZoomIn_Click);

			Controls.Add(ZoomOut);
			ZoomOut.IconName = Tico.ZoomOut;
			ZoomOut.IconNamePress = Tico.ZoomOut_press;
			ZoomOut.Click += new EventHandler(ZoomOut_Click);
		}


		private void ZoomOut_Click(object sender, EventArgs e)
		{
			MyViewer.Zoom -= 20;
			// Only the bar's zoom text changes here; false keeps child controls out of the
			// invalidation.
			Invalidate(false);
		}


		private void ZoomIn_Click(object sender, EventArgs e)
		{
			MyViewer.Zoom += 20;
			Invalidate(false);
		}


		public void Load(string Filename)
		{
			MyViewer.Load(Filename);
			// The title bar draws Text, so a path like media\logo.png shows as logo.png.
			Text = Path.GetFileName(Filename);
			Invalidate();
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			// 
			// Clear and paint the title bar
			// 
			e.Graphics.Clear(BackColor);
			int BarHeight = 40;
			e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, Width, BarHeight);
			e.Graphics.DrawLine(SystemPens.ControlDark, 0, BarHeight, Width, BarHeight);

			int BarMiddle = BarHeight / 2;
			e.Graphics.DrawImage(Icons.Get(Tico.Picture), 0, BarMiddle - 12, 24, 24);
			e.Graphics.DrawString(Text, Art.TitleFont, SystemBrushes.WindowText, 25, BarMiddle - 9);

			// The box spans Width-76 to Width-34, between ZoomIn (Width-100 to Width-76) and
			// ZoomOut (Width-32 to Width-8); the label is drawn at Width-55, the box's middle.
			e.Graphics.FillRectangle(SystemBrushes.ControlLightLight, Width - 76, 10, 42, 19);
			e.Graphics.DrawRectangle(SystemPens.ControlDark, Width - 76, 10, 42, 19);
			e.Graphics.DrawString(MyViewer.Zoom + "%", Art.TitleFont, SystemBrushes.WindowText, Width - 55, BarMiddle - 7, Art.SCFormat);
		}


		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The scroller starts at y=41, just below the separator line at y=40.
			MyScroll.Bounds = new System.Drawing.Rectangle(0, 0 + 41, Width, Height - 41);
			ZoomOut.Bounds = new System.Drawing.Rectangle(Width - 32, 0 + 8, 24, 24);
			ZoomIn.Bounds = new System.Drawing.Rectangle(Width - 32 - 68, 0 + 8, 24, 24);
		}
	}
}
