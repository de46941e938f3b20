using System.Drawing;

namespace Teltevex.Client
{
	/// <summary>
	/// Shared sizes and the display font.
	/// </summary>
	public static class Style
	{
		/// <summary>
		/// Space in pixels between a bar's edge and its content.
		/// </summary>
		public static int DefaultMargin = 10;
		/// <summary>
		/// Height in pixels of a standard bar.
		/// </summary>
		public static int DefaultBarHeight = 40;

		/// <summary>
		/// The display font at Size pixels (at least 1).
		/// </summary>
		public static Font GetFont(float Size)
		{
			return new Font("Arial", System.Math.Max(1f, Size), FontStyle.Regular, GraphicsUnit.Pixel);
		}
	}
}
