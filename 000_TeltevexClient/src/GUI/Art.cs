using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// Shapes drawn by GetSymbols.
	/// </summary>
	public enum Symbols
	{
		West
	}

	/// <summary>
	/// Colours, fonts, formats and drawing helpers shared by the programs.
	/// </summary>
	public static class Art
	{
		/// <summary>
		/// Typographic format: no padding around measured or drawn text.
		/// </summary>
		public static StringFormat SFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
		/// <summary>
		/// Text centred both ways on its point or box.
		/// </summary>
		public static StringFormat SCFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		public static Font TitleFont = new Font("Arial", 9f, FontStyle.Bold);
		/// <summary>
		/// Translucent black for shadows.
		/// </summary>
		public static Color ShadowColor = Color.FromArgb(50, 0, 0, 0);
		public static Brush ShadowBrush = new SolidBrush(ShadowColor);

		private static StringFormat LeftFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };

		/// <summary>
		/// A colour name ("Red") or "#RRGGBB" / "#AARRGGBB"; anything else gives Fallback.
		/// </summary>
		public static Color ToColor(string Value, Color Fallback)
		{
			if (string.IsNullOrEmpty(Value)) return Fallback;
			Value = Value.Trim();
			int Argb;
			if (Value.StartsWith("#") && (Value.Length == 7 || Value.Length == 9)
				&& int.TryParse(Value.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out Argb))
			{
				return Value.Length == 7 ? Color.FromArgb(255, Color.FromArgb(Argb)) : Color.FromArgb(Argb);
			}
			Color Named = Color.FromName(Value);
			return Named.IsKnownColor ? Named : Fallback;
		}

		/// <summary>
		/// The text ToColor reads back: a known colour's name, else "#RRGGBB" ("#AARRGGBB" when
		/// not opaque).
		/// </summary>
		public static string FromColor(Color Value)
		{
			if (Value.IsKnownColor) return Value.Name;
			if (Value.A == 255) return "#" + (Value.ToArgb() & 0xFFFFFF).ToString("X6");
			return "#" + Value.ToArgb().ToString("X8");
		}

		/// <summary>
		/// Draws Text centred in Box at Size pixels, shrinking it until it fits; null draws nothing.
		/// </summary>
		public static void DrawTextInMiddle(Graphics g, string Text, float Size, Brush B, Rectangle Box)
		{
			DrawFitted(g, Text, Size, B, Box, SCFormat);
		}

		/// <summary>
		/// As DrawTextInMiddle, but the text starts at the box's left edge.
		/// </summary>
		public static void DrawTextInBox(Graphics g, string Text, float Size, Brush B, Rectangle Box)
		{
			DrawFitted(g, Text, Size, B, Box, LeftFormat);
		}

		private static void DrawFitted(Graphics g, string Text, float Size, Brush B, Rectangle Box, StringFormat Format)
		{
			if (string.IsNullOrEmpty(Text) || Box.Width <= 0 || Box.Height <= 0) return;
			Font F = Style.GetFont(Size);
			SizeF Needed = g.MeasureString(Text, F, Box.Width, Format);
			while ((Needed.Width > Box.Width || Needed.Height > Box.Height) && F.Size > 2)
			{
				float Smaller = F.Size * 0.9f;
				F.Dispose();
				F = Style.GetFont(Smaller);
				Needed = g.MeasureString(Text, F, Box.Width, Format);
			}
			g.DrawString(Text, F, B, Box, Format);
			F.Dispose();
		}

		/// <summary>
		/// Draws the image as large as fits in Box, keeping its shape, centred. Mode 1 leaves a
		/// margin round it, 2 draws a shadow behind it. A null image draws nothing.
		/// </summary>
		public static void DrawImageInMiddle(Graphics g, Image Img, Rectangle Box, int Mode)
		{
			if (Img == null || Img.Width == 0 || Img.Height == 0) return;
			int Shadow = Math.Max(2, Math.Min(Box.Width, Box.Height) / 40);
			if (Mode == 1) Box.Inflate(-Math.Min(Box.Width, Box.Height) / 10, -Math.Min(Box.Width, Box.Height) / 10);
			if (Mode == 2) Box = new Rectangle(Box.Left, Box.Top, Box.Width - Shadow, Box.Height - Shadow);
			if (Box.Width <= 0 || Box.Height <= 0) return;
			float Scale = Math.Min((float)Box.Width / Img.Width, (float)Box.Height / Img.Height);
			int W = (int)(Img.Width * Scale);
			int H = (int)(Img.Height * Scale);
			Rectangle Target = new Rectangle(Box.Left + (Box.Width - W) / 2, Box.Top + (Box.Height - H) / 2, W, H);
			if (Mode == 2) g.FillRectangle(ShadowBrush, Target.Left + Shadow, Target.Top + Shadow, W, H);
			g.DrawImage(Img, Target);
		}

		/// <summary>
		/// Fills Box with corners rounded by Radius times its shorter side.
		/// </summary>
		public static void FillRoundRectangle(Graphics g, Brush B, Rectangle Box, float Radius)
		{
			int D = (int)(Math.Min(Box.Width, Box.Height) * Radius * 2);
			if (D <= 0)
			{
				g.FillRectangle(B, Box);
				return;
			}
			using (GraphicsPath P = new GraphicsPath())
			{
				P.AddArc(Box.Left, Box.Top, D, D, 180, 90);
				P.AddArc(Box.Right - D, Box.Top, D, D, 270, 90);
				P.AddArc(Box.Right - D, Box.Bottom - D, D, D, 0, 90);
				P.AddArc(Box.Left, Box.Bottom - D, D, D, 90, 90);
				P.CloseFigure();
				g.FillPath(B, P);
			}
		}

		/// <summary>
		/// The colour halfway between A and B.
		/// </summary>
		public static Color MixColors(Color A, Color B)
		{
			return Color.FromArgb((A.A + B.A) / 2, (A.R + B.R) / 2, (A.G + B.G) / 2, (A.B + B.B) / 2);
		}

		/// <summary>
		/// Lighter by Amount (darker when negative) in each of red, green and blue.
		/// </summary>
		public static Color Adjust(Color Value, int Amount)
		{
			return Color.FromArgb(Value.A, Clamp(Value.R + Amount), Clamp(Value.G + Amount), Clamp(Value.B + Amount));
		}

		private static int Clamp(int Value)
		{
			return Math.Max(0, Math.Min(255, Value));
		}

		/// <summary>
		/// The symbol's outline filling Box; West is an arrow pointing left.
		/// </summary>
		public static GraphicsPath GetSymbols(Symbols Symbol, RectangleF Box)
		{
			GraphicsPath P = new GraphicsPath();
			float Head = Box.Left + Box.Width * 0.5f;
			float MidY = Box.Top + Box.Height / 2;
			float Shaft = Box.Height * 0.2f;
			P.AddPolygon(new PointF[] {
				new PointF(Box.Left, MidY),
				new PointF(Head, Box.Top),
				new PointF(Head, MidY - Shaft),
				new PointF(Box.Right, MidY - Shaft),
				new PointF(Box.Right, MidY + Shaft),
				new PointF(Head, MidY + Shaft),
				new PointF(Head, Box.Bottom)
			});
			return P;
		}
	}
}
