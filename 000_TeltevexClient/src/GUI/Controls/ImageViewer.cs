using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace Teltevex.Client.GUI.Controls
{
	/// <summary>
	/// Shows one image at Zoom percent; the control sizes itself to the zoomed image.
	/// </summary>
	public class ImageViewer : Control
	{
		private Image MyImage = null;
		private int MyZoom = 100;

		public ImageViewer()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// Percent of the image's size, kept between 20 and 400.
		/// </summary>
		public int Zoom
		{
			get { return MyZoom; }
			set
			{
				MyZoom = System.Math.Max(20, System.Math.Min(400, value));
				Fit();
			}
		}

		/// <summary>
		/// Shows the file, read into memory so the file stays free; null clears the view.
		/// </summary>
		public void Load(string Filename)
		{
			if (MyImage != null) MyImage.Dispose();
			MyImage = null;
			if (Filename != null)
			{
				using (MemoryStream Stream = new MemoryStream(File.ReadAllBytes(Filename)))
				using (Image Loaded = Image.FromStream(Stream))
				{
					MyImage = new Bitmap(Loaded);
				}
			}
			Fit();
		}

		private void Fit()
		{
			Size = MyImage == null ? Size.Empty : new Size(MyImage.Width * MyZoom / 100, MyImage.Height * MyZoom / 100);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (MyImage == null) return;
			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			e.Graphics.DrawImage(MyImage, 0, 0, Width, Height);
		}
	}
}
