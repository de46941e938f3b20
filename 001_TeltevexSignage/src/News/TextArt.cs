/*
 * Flows words into rows around a rectangle kept free in the top-left corner of an area Width
 * pixels wide, stopping once another row would pass MaxHeight. Rows beside the box start at
 * BoxSize.Width; once the row offset passes BoxSize.Height, rows start at 0 with the full width.
 * MeasureAroundBox and DrawAroundBox walk the words by the same rules, so a measured size matches
 * what is drawn for the same arguments.
 */
using System;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace Teltevex.Signage.News

{
	class TextArt

	{

		#region MeasureAroundBox
		/// <summary>
		/// Tokens come from splitting on spaces, carriage returns and tabs. With AllowBreaks a
		/// newline is not a separator, so a token that is exactly "\n" (as from "\r\n " between
		/// words) ends the row, while other tokens are trimmed. Fitted becomes true only when every
		/// word was placed; an early return leaves it false.
		/// </summary>
		public static Size MeasureAroundBox(string Text, Font F, Graphics Canvas, Size BoxSize, int Width, bool AllowBreaks, int MaxHeight, ref bool Fitted)

		{
			Fitted=false;
			string [] AllWords=null;
			if (AllowBreaks)
				AllWords=Text.Split(new char[] {' ', '\r', '\t'});
			else
				AllWords=Text.Split(new char[] {' ', '\r', '\n', '\t'});
			int X=BoxSize.Width;
			int Y=0;
			int WidthLeft=Width-BoxSize.Width;
			// LineHeight and MaxHeightInRow hold the tallest word measured so far and are never
			// lowered, so row spacing only grows.
			int LineHeight=0;
			int MaxWidth=0;
			int MaxHeightInRow=0;
			bool LineBreak=true;
			for (int i=0;i<AllWords.Length;i++)

			{
				// A break only counts after a word on the row; a second "\n" in a row falls to the
				// else branch, trims to empty and is dropped, so blank lines collapse.
				if (!LineBreak && AllWords[i].Length==1 && AllWords[i]=="\n")

				{
					Y+=LineHeight;
					// A break token also ends the text where another row would not fit.
					if (Y+2>MaxHeight-MaxHeightInRow)
						return new Size(MaxWidth, Y);
					if (Y>BoxSize.Height)

					{
						if (WidthLeft!=Width)

						{
							WidthLeft=Width;
							SizeF W=Canvas.MeasureString(AllWords[i], F, WidthLeft, Teltevex.Client.GUI.Art.SFormat);

						}

						X=0;
					}
					else
						X=BoxSize.Width;
					LineBreak=true;
				}
				else
				{
					AllWords[i]=AllWords[i].Trim();
					if (AllWords[i].Length>0)

					{
						
						SizeF W=Canvas.MeasureString(AllWords[i], F, WidthLeft, Teltevex.Client.GUI.Art.SFormat);
				
					
					
						if (W.Height>MaxHeightInRow)
							MaxHeightInRow=(int)W.Height;

						// Wrap when the word would pass the right edge, except for a row's first
						// word at full width, which stays on its row even if too wide; beside the
						// box, a first word that does not fit moves down instead.
						if (X+W.Width>Width && (!LineBreak || WidthLeft<Width))

						{
							Y+=LineHeight;
							// Stop when the next row plus the tallest word plus 2 pixels would
							// exceed MaxHeight: with MaxHeight 100 and a tallest word of 20, Y 78
							// continues and Y 79 stops.
							if (Y+2>MaxHeight-MaxHeightInRow)

							{
								if (X>MaxWidth)
									MaxWidth=X;
								return new Size(MaxWidth, Y);
							}
							if (Y>BoxSize.Height)
							{
								if (WidthLeft!=Width)
								{
									WidthLeft=Width;
									W=Canvas.MeasureString(AllWords[i], F, WidthLeft, Teltevex.Client.GUI.Art.SFormat);

								}

								X=0;
							}
							else
								X=BoxSize.Width;
							LineBreak=true;
							
						}
					
						// Advance by the word width plus a gap of a fifth of the font height,
						// rounded up: width 40.3 with a 15-pixel font gives 43.3, so X grows by
						// 44.
						X+=(int)Math.Ceiling(W.Width+F.Height*0.2f);
						if (W.Height>LineHeight)
							LineHeight=(int)Math.Ceiling(W.Height);
						LineBreak=false;
						
						if (X>MaxWidth)
							MaxWidth=X;
					}


				}
			}
			Y+=LineHeight;
			Fitted=true;
			return new Size(MaxWidth, Y);

		}

		#endregion

		#region DrawAroundBox

		public static void DrawAroundBox(string Text, Font F, Brush B, Graphics Canvas, Point Location, Size BoxSize, int Width, bool AllowBreaks, int MaxHeight)

		{
			string [] AllWords=null;
			if (AllowBreaks)
				AllWords=Text.Split(new char[] {' ', '\r', '\t'});
			else
				AllWords=Text.Split(new char[] {' ', '\r', '\n', '\t'});
			int X=BoxSize.Width;
			int Y=0;
			int WidthLeft=Width-BoxSize.Width;
			int LineHeight=0;
			int MaxHeightInRow=0;
			bool LineBreak=true;
			for (int i=0;i<AllWords.Length;i++)

			{
				if (!LineBreak && AllWords[i].Length==1 && AllWords[i]=="\n")

				{
					Y+=LineHeight;
					if (Y+2>MaxHeight-MaxHeightInRow)
					{
						// On overflow "..." goes at the current pen position on the row just
						// finished (Y less the line height), then drawing stops.
						Canvas.DrawString("...", F, B, Location.X+X, Location.Y+Y-LineHeight, Teltevex.Client.GUI.Art.SFormat);
						return;
					}
					if (Y>BoxSize.Height)

					{
						if (WidthLeft!=Width)

						{
							WidthLeft=Width;
							SizeF W=Canvas.MeasureString(AllWords[i], F, WidthLeft, Teltevex.Client.GUI.Art.SFormat);

						}

						X=0;
					}
					else
						X=BoxSize.Width;
					LineBreak=true;
				}
				else
				{
					AllWords[i]=AllWords[i].Trim();
					if (AllWords[i].Length>0)

					{
						
						SizeF W=Canvas.MeasureString(AllWords[i], F, WidthLeft, Teltevex.Client.GUI.Art.SFormat);
				
					
					
						if (W.Height>MaxHeightInRow)
							MaxHeightInRow=(int)W.Height;

						if (X+W.Width>Width && (!LineBreak || WidthLeft<Width))

						{
							Y+=LineHeight;
							if (Y+2>MaxHeight-MaxHeightInRow)
							{
								Canvas.DrawString("...", F, B, Location.X+X, Location.Y+Y-LineHeight, Teltevex.Client.GUI.Art.SFormat);
								return;
							}
							if (Y>BoxSize.Height)
							{
								if (WidthLeft!=Width)
								{
									WidthLeft=Width;
									W=Canvas.MeasureString(AllWords[i], F, WidthLeft, Teltevex.Client.GUI.Art.SFormat);

								}

								X=0;
							}
							else
								X=BoxSize.Width;
							LineBreak=true;
							
						}
					
						Canvas.DrawString(AllWords[i], F, B, Location.X+X, Location.Y+Y, Teltevex.Client.GUI.Art.SFormat);
						X+=(int)Math.Ceiling(W.Width+F.Height*0.2f);
						if (W.Height>LineHeight)
							LineHeight=(int)Math.Ceiling(W.Height);
						LineBreak=false;
						
					}


				}
			}
			Y+=LineHeight;

		}

		#endregion

	}
}
