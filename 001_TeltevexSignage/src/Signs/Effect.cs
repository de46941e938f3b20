/*
 * Plays a text sign. StartEffect copies the settings saved by AddTextEffect, splits the text into
 * trimmed, non-empty lines and starts a 50 ms timer. Each tick runs on the control's thread and
 * adds to the elapsed time. From that time it works out which line should show and how far through
 * that line the effect is, and calls NextText to move on and size the font. OnPaint draws the
 * background image or colour, then the current line and its shadow, placed and coloured by the
 * chosen TextEffects value from that shared progress. When the lines run out the timer is disposed
 * and Ended is raised.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Threading;

using Teltevex.Client;
using Teltevex.Client.GUI;
using System.Collections;

namespace Teltevex.Signage.Signs
{
    /// <summary><para>
    /// This handles the text based media.
    /// </para></summary>
    class Effect : SignViewer
    {
        // Contains the Image for the signs.
        private Bitmap MyCurrentImage = null;

        /// <summary>
        /// Setting a new image disposes the previous one first, so a bitmap passed in is owned by
        /// this control from then on; OnPaint copies the reference into a local before drawing.
        /// </summary>
        public Bitmap CurrentImage
        {
            get { return MyCurrentImage; }
            set
            {
                if (MyCurrentImage != null)
                {
                    MyCurrentImage.Dispose();
                    MyCurrentImage = null;
                }
                MyCurrentImage = value;
            }
        }

        /// <summary>
        /// Trimmed, non-empty lines built by StartEffect; TextPos indexes into this array.
        /// </summary>
        private string[] EffectText;
        /// <summary>
        /// Placeholder until NextText disposes it and builds the font sized for the first line.
        /// </summary>
        private Font EffectFont = new Font("Arial", 200);
        private Brush MyEffectBrush = Brushes.White;
        /// <summary>
        /// Default shadow: black at alpha 50 of 255, drawn under the text and offset by
        /// ShadowOffset.
        /// </summary>
        private Brush MyShadow = new SolidBrush(Color.FromArgb(50, Color.Black));

        // Assigning a new brush disposes the old one unless it is a stock brush, because a paint
        // replaces them every 50 ms and, in fade across, once per letter.
        private Brush EffectBrush
        {
            get { return MyEffectBrush; }
            set
            {
                if (MyEffectBrush != Brushes.White && MyEffectBrush != Brushes.Transparent) { MyEffectBrush.Dispose(); }
                MyEffectBrush = value;
            }
        }

        private Brush Shadow
        {
            get { return MyShadow; }
            set
            {
                if (MyShadow != Brushes.Transparent) { MyShadow.Dispose(); }
                MyShadow = value;
            }
        }

        /// <summary>
        /// Kept so fade and blink effects can rebuild the text brush at a chosen alpha.
        /// </summary>
        private Color ForeColor = Color.White;
        private TextEffects MyEffect = TextEffects.None;

        /// <summary>
        /// Words such as small or x-large; NextText maps them to point sizes and anything
        /// unrecognised to 150.
        /// </summary>
        private string FontSize = "medium";
        private string FontName = "Arial";
        /// <summary>
        /// Lower-cased in StartEffect; top and bottom put the line's middle at one fifth and four
        /// fifths of the height, and anything else centres it.
        /// </summary>
        private string TextPosition = "center";

        /// <summary>
        /// Set by AddTextEffect and read by StartEffect, so AddTextEffect must be called first.
        /// </summary>
        private CustomMedia SavedMedia;

        /// <summary>
        /// Index of the line on screen; -1 means none yet, and a value equal to the line count
        /// means the effect has ended.
        /// </summary>
        private int TextPos = -1;
        /// <summary>
        /// Pixels the shadow sits right of and below the text, one thirtieth of the font size.
        /// </summary>
        private int ShadowOffset = 2;
        /// <summary>
        /// Total play time in seconds, copied from SavedDuration with a floor of 2.
        /// </summary>
        private int Duration = 20;
        /// <summary>
        /// Milliseconds since StartEffect, raised by 50 on each tick.
        /// </summary>
        private int EffectTime = 0;
        private System.Threading.Timer EffectTimer = null;
        /// <summary>
        /// Progress through the current line, from 0 at its start toward 1 at its end; every effect
        /// in OnPaint takes its position or alpha from this value.
        /// </summary>
        private float EffectPercent = 0.0f;
        /// <summary>
        /// Constants for Bend: SHalf is the square root of 0.5, so both of its curves map 0.5 to
        /// 0.5.
        /// </summary>
        private float SHalf = (float)Math.Sqrt(0.5);
        private float QHalf = 0.5f;
        private int SavedDuration = 0;

        /// <summary>
        /// Raised on the control's thread, with null event data, once NextText runs past the last
        /// line.
        /// </summary>
        public event EventHandler Ended;


        /// <summary>
        /// Double buffering, with all painting done in OnPaint, keeps the 50 ms repaints from
        /// flickering; SelfTransition makes OnPaint also call the base paint.
        /// </summary>
        public Effect()
            : base()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.UserPaint, true);
            BackColor = Color.Black;
            SelfTransition = true;
        }

        /// <summary>
        /// Only stores the media and the duration in seconds; nothing shows until StartEffect reads
        /// them.
        /// </summary>
        public void AddTextEffect(CustomMedia NewMedia, int NewDuration)
        {
            SavedMedia = NewMedia;
            SavedDuration = NewDuration;
        }

        /// <summary>
        /// Called from OnTick on the control's thread. Past the last line it stops the timer,
        /// repaints and raises Ended; otherwise it picks a font size for the new line.
        /// </summary>
        private void NextText()
        {
            TextPos++;
            if (TextPos >= EffectText.Length)
            {
                if (EffectTimer != null)
                {
                    EffectTimer.Dispose();
                    EffectTimer = null;
                }
                Invalidate();
                if (Ended != null) { Ended(this, null); }
            }
            else
            {
                // 150 is the size for medium and for any unrecognised FontSize value.
                int NewSize = 150;

                switch (FontSize.ToLower())
                {
                    case "x-small":
                        NewSize = 50;
                        break;
                    case "x-large":
                        NewSize = 300;
                        break;
                    case "small":
                        NewSize = 100;
                        break;
                    case "large":
                        NewSize = 200;
                        break;
                }

                // if the height is less than half the width, reduce text.
                if (Width > Height * 2)
                {
                    // Integer division: large on a strip more than twice as wide as it is tall
                    // becomes 200 / 3 = 66.
                    NewSize /= 3;
                }

                // for a marquee, just set the text - don't worry about size
                if (MyEffect == TextEffects.Marquee ||
                    MyEffect == TextEffects.MarqueeBlink ||
                    MyEffect == TextEffects.MarqueeSlowBlink ||
                    MyEffect == TextEffects.MarqueeWave)
                {
                    // Marquee lines scroll across the whole width, so they keep the full size and
                    // are not fitted.
                    EffectFont.Dispose();
                    EffectFont = new Font(FontName, NewSize);
                    ShadowOffset = NewSize / 30;
                }
                else
                {
                    // make the text size fit.
                    Graphics g = CreateGraphics();
                    Size OldSize;
                    do
                    {
                        EffectFont.Dispose();
                        EffectFont = new Font(FontName, NewSize);
                        if (TextPos < EffectText.Length)
                        {
                            OldSize = new Size((int)g.MeasureString(EffectText[TextPos], EffectFont, 10000, Art.SFormat).Width,
                                (int)g.MeasureString(EffectText[TextPos], EffectFont, 10000, Art.SFormat).Height);
                        }
                        else
                        {
                            OldSize = new Size(10, 10);
                        }

                        // Taken from the size just built, before it is lowered, so it matches the
                        // font that is kept: 150 gives 5.
                        ShadowOffset = NewSize / 30;
                        NewSize -= 10;
                    }
                    while ((OldSize.Width > Width - 100) && (NewSize > 20));

                    // The Graphics from CreateGraphics is only for measuring and is released here.
                    g.Dispose();
                }
            }
        }

        /// <summary>
        /// Resets timing and line state, reloads every setting from SavedMedia, and starts the
        /// timer if none runs; a running timer is kept and sees EffectTime start again at 0.
        /// </summary>
        public void StartEffect()
        {
            EffectTime = 0;
            Duration = SavedDuration;
            // A floor of 2 seconds keeps the line time in OnTick positive, since OnTick subtracts
            // 1.1 seconds.
            if (Duration < 2) { Duration = 2; }
            
            // Get all the information about the sign.
            // figure out the time position so the text moves in unison.
            TextPos = -1;
            MyEffect = SavedMedia.Effect;

            // Lines are split on carriage returns; Trim then removes any line feed left from CR LF
            // pairs along with spaces, and blank lines are dropped.
            EffectText = SavedMedia.Text.Split('\r');

            System.Collections.ArrayList NewArray = new System.Collections.ArrayList();
            for (int a = 0; a < EffectText.Length; a++)
            {
                EffectText[a] = EffectText[a].Trim();
                if (!string.IsNullOrEmpty(EffectText[a]))
                {
                    NewArray.Add(EffectText[a]);
                }
            }
            EffectText = new string[NewArray.Count];
            for (int a = 0; a < NewArray.Count; a++)
            {
                EffectText[a] = (string)NewArray[a];
            }

            // The property setter disposes the previous brush unless it is a stock one.
            EffectBrush = new SolidBrush(SavedMedia.ForeColor);
            ForeColor = SavedMedia.ForeColor;

            BackColor = SavedMedia.BackColor;

            FontSize = SavedMedia.FontSize;
            FontName = SavedMedia.Font;
            TextPosition = SavedMedia.Position.ToLower();

            // Goes through the CurrentImage setter, which disposes the previous bitmap.
            CurrentImage = SavedMedia.GetImage();
            // Resets the shadow in case the last run left it faded or transparent.
            Shadow = new SolidBrush(Color.FromArgb(50, Color.Black));

            // First tick after 50 ms, then one every 50 ms.
            if (EffectTimer == null)
            {
                EffectTimer = new System.Threading.Timer(OnTick, null, 50, 50);
            }
        }

        private void OnTick(object State)
        {
            // The timer calls back on a thread-pool thread, but the tick changes the line, font and
            // timing that OnPaint reads, so it runs on the control's thread, one tick at a time.
            if (InvokeRequired)
            {
                Invoke(new TimerCallback(OnTick), new object[] { State });
                return;
            }
            EffectTime += 50;

            // we will wait 1 second before then start shifting the letters.
            // note: (Duration - 1.1) * 1000 / lines = milliseconds for each line
            float LetterTime = (Duration - 1.1f) * 1000f / EffectText.Length;

            // Example: Duration 20 with 3 lines gives LetterTime 6300 ms. Before 1000 ms LineIndex
            // is -1 and nothing shows; at 1000 it is 0, at 7300 it is 1, and at 19900 it reaches
            // 3, which ends the effect just before 20 seconds. With no lines LetterTime is
            // infinite, LineIndex comes out 0, and the first tick ends the effect.
            int LineIndex = (int)Math.Floor((EffectTime - 1000) / LetterTime);
            // Fraction of LetterTime elapsed in the current line: at 4450 ms in the example above
            // it is 3450 / 6300 = 0.548.
            EffectPercent = (EffectTime - 1000 - LineIndex * LetterTime) / LetterTime;

            // Only one line is advanced per tick, even if LineIndex has moved further.
            if (TextPos < LineIndex)
            {
                NextText();
            }
            Invalidate();
        }
        /// <summary>
        /// Set while OnPaint runs, so a paint that starts during another returns without drawing.
        /// </summary>
        private bool MyBusy = false;
        private bool Busy
        {
            get { return MyBusy; }
            set { MyBusy = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Busy) { return; }
            Busy = true;
            try
            {
                // paint the background image.
                Bitmap NewImage = CurrentImage;
                // Scales the image to cover the client area at its own aspect ratio and centres
                // it, so the longer side overflows. Example: a 1600x900 image in an 800x800 client
                // is the wider one, so the multiplier is 800 / 900 = 0.889; it is drawn 1422 wide
                // with its left edge at -311.
                if (NewImage != null)
                {
                    try
                    {
                        float NewImageRatio = (float)NewImage.Width / (float)NewImage.Height;
                        float NewFormRatio = (float)ClientSize.Width / (float)ClientSize.Height;
                        float NewMultiplier = 1.0f;
                        if (NewImageRatio > NewFormRatio)
                        {
                            NewMultiplier = (float)ClientSize.Height / NewImage.Height;
                        }
                        else
                        {
                            NewMultiplier = (float)ClientSize.Width / NewImage.Width;
                        }

                        float NewDrawWidth = NewImage.Width * NewMultiplier;
                        float NewDrawHeight = NewImage.Height * NewMultiplier;

                        e.Graphics.DrawImage(NewImage,
                            (float)(ClientSize.Width - NewDrawWidth) / 2,
                            (float)(ClientSize.Height - NewDrawHeight) / 2,
                            NewDrawWidth,
                            NewDrawHeight);
                    }
                    catch { }
                }
                else
                {
                    // Without an image the whole surface is filled with the media's back colour.
                    e.Graphics.Clear(BackColor);
                }


                // draw current text.
                string EText = null;
                // Nothing is drawn before the first line (TextPos -1) or after the last.
                if (EffectText != null && TextPos >= 0 && TextPos < EffectText.Length)
                {
                    EText = EffectText[TextPos];
                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    // The line's full size, used to centre it and, for marquees, as the distance
                    // it must travel.
                    Size StringSize = e.Graphics.MeasureString(EText, EffectFont, 10000, Art.SFormat).ToSize();

                    int x = (Width - StringSize.Width) / 2;
                    int y = (Height - StringSize.Height) / 2;

                    switch (TextPosition)
                    {
                        case "top":
                            y = (Height / 5) - (StringSize.Height / 2);
                            break;
                        case "bottom":
                            y = (4 * Height / 5) - (StringSize.Height / 2);
                            break;
                    }

                    // Sets the line's position and, for fade and blink, replaces EffectBrush and
                    // Shadow; the brushes stay as set until changed again, and the drawing switch
                    // below uses them.
                    switch (MyEffect)
                    {
                        case TextEffects.Marquee:
                        case TextEffects.MarqueeWave:
                            x = (int)Math.Round(Width - EffectPercent * (StringSize.Width + Width));
                            break;
                        case TextEffects.MarqueePause:
                            // Slides in and slows to the centre by progress 0.5, then speeds up
                            // off to the left. At 0.5 the first branch gives Width - 0.5 * (line
                            // width + Width), which is the centred x; the second starts there and
                            // reaches minus the line width at 1.
                            float HalfTime = (StringSize.Width + Width) / 2f;
                            if (EffectPercent < 0.5)
                            {
                                x = (int)Math.Round(Width - (Bend(EffectPercent, false) * 2f * HalfTime));
                            }
                            else
                            {
                                x = (int)Math.Round((Width - StringSize.Width) / 2 - (Bend(EffectPercent - 0.5f, true) * 2f * HalfTime));
                            }
                            break;
                        case TextEffects.Shake:
                            Random r = new Random();
                            x += r.Next(StringSize.Height / 12) - (StringSize.Height / 24);
                            y += r.Next(StringSize.Height / 12) - (StringSize.Height / 24);
                            break;
                        case TextEffects.Fade:
                            // Fades in over the first quarter and out over the last. Example: at
                            // 0.1 the text alpha is 255 * 0.4 = 102; at 0.875 it is 255 - 127 =
                            // 128. The shadow follows on its 0 to 50 scale.
                            if (EffectPercent < 0.25)
                            {
                                EffectBrush = new SolidBrush(Color.FromArgb((int)(255f * (EffectPercent * 4f)), ForeColor));
                                Shadow = new SolidBrush(Color.FromArgb((int)(50f * (EffectPercent * 4f)), Color.Black));
                            }
                            else if (EffectPercent < 0.75)
                            {
                                EffectBrush = new SolidBrush(ForeColor);
                                Shadow = new SolidBrush(Color.FromArgb(50, Color.Black));
                            }
                            else
                            {
                                EffectBrush = new SolidBrush(Color.FromArgb(255 - (int)(255.0 * ((EffectPercent - 0.75) * 4.0)), ForeColor));
                                Shadow = new SolidBrush(Color.FromArgb(50 - (int)(50.0 * ((EffectPercent - 0.75) * 4.0)), Color.Black));
                            }
                            break;
                        case TextEffects.MarqueeBlink:
                            x = (int)Math.Round(Width - EffectPercent * (StringSize.Width + Width));
                            // The line's progress is cut into 30 steps, and every third step,
                            // starting with the first, hides the text, giving ten blinks per line;
                            // the slow versions use 12 steps and blink four times.
                            if ((int)(EffectPercent * 30) % 3 == 0)
                            {
                                EffectBrush = Brushes.Transparent;
                                Shadow = Brushes.Transparent;
                            }
                            else
                            {
                                EffectBrush = new SolidBrush(ForeColor);
                                Shadow = new SolidBrush(Color.FromArgb(50, Color.Black));
                            }
                            break;
                        case TextEffects.MarqueeSlowBlink:
                            x = (int)Math.Round(Width - EffectPercent * (StringSize.Width + Width));
                            if ((int)(EffectPercent * 12) % 3 == 0)
                            {
                                EffectBrush = Brushes.Transparent;
                                Shadow = Brushes.Transparent;
                            }
                            else
                            {
                                EffectBrush = new SolidBrush(ForeColor);
                                Shadow = new SolidBrush(Color.FromArgb(50, Color.Black));
                            }
                            break;
                        case TextEffects.Blink:
                            // Same on and off pattern as the marquee blink, without moving.
                            if ((int)(EffectPercent * 30) % 3 == 0)
                            {
                                EffectBrush = Brushes.Transparent;
                                Shadow = Brushes.Transparent;
                            }
                            else
                            {
                                EffectBrush = new SolidBrush(ForeColor);
                                Shadow = new SolidBrush(Color.FromArgb(50, Color.Black));
                            }
                            break;
                        case TextEffects.SlowBlink:
                            if ((int)(EffectPercent * 12) % 3 == 0)
                            {
                                EffectBrush = Brushes.Transparent;
                                Shadow = Brushes.Transparent;
                            }
                            else
                            {
                                EffectBrush = new SolidBrush(ForeColor);
                                Shadow = new SolidBrush(Color.FromArgb(50, Color.Black));
                            }
                            break;
                    }

                    // Only FadeAcross, Spring and the two wave effects draw letter by letter;
                    // every other effect draws the whole line once in the default case.
                    int LetterI = 0;
                    float EfPerTemp = 0.0f;
                    switch (MyEffect)
                    {
                        case TextEffects.FadeAcross:
                            // Letters start at the centred x, and each is placed after the
                            // measured width of the one before.
                            LetterI = x;
                            // Integer division: a 10-letter line gives steps of 25 and 5. In the first
                            // half, letter i starts to appear once EfPerTemp passes i, so the fade
                            // sweeps left to right. The second half fades the letters out in the same
                            // order. Clamping keeps alpha within 0 to 255 and the shadow within 0 to
                            // 50.
                            float AlphaStep = 255 / EText.Length;
                            float ShadowStep = 50 / EText.Length;
                            int Alpha = 255;
                            int ShadowAlpha = 255;
                            int NumFade = EText.Length * 2;
                            EfPerTemp = 0;
                            for (int i = 0; i < EText.Length; i++)
                            {
                                if (EffectPercent < 0.5)
                                {
                                    EfPerTemp = (EffectPercent) * NumFade * 2f;
                                    Alpha = (int)Math.Round(AlphaStep * (EfPerTemp - i));
                                    ShadowAlpha = (int)Math.Round(ShadowStep * (EfPerTemp - i));
                                }
                                else
                                {
                                    EfPerTemp = ((EffectPercent - 0.5f) * NumFade * 2f);
                                    Alpha = 255 - (int)Math.Round(AlphaStep * (EfPerTemp - i));
                                    ShadowAlpha = 50 - (int)Math.Round(ShadowStep * (EfPerTemp - i));
                                }
                                if (Alpha > 255)
                                {
                                    Alpha = 255;
                                }
                                else if (Alpha < 0)
                                {
                                    Alpha = 0;
                                }
                                if (ShadowAlpha > 50)
                                {
                                    ShadowAlpha = 50;
                                }
                                else if (ShadowAlpha < 0)
                                {
                                    ShadowAlpha = 0;
                                }

                                EffectBrush = new SolidBrush(Color.FromArgb(Alpha, ForeColor));
                                Shadow = new SolidBrush(Color.FromArgb(ShadowAlpha, Color.Black));

                                string Letter = EText[i].ToString();
                                Size LetterSize = e.Graphics.MeasureString(Letter, EffectFont, 1000, Art.SFormat).ToSize();
                                e.Graphics.DrawString(Letter, EffectFont, Shadow, (float)(LetterI + ShadowOffset),
                                        (float)(y + ShadowOffset), Art.SFormat);
                                e.Graphics.DrawString(Letter, EffectFont, EffectBrush, LetterI, y, Art.SFormat);
                                LetterI += LetterSize.Width;
                            }
                            break;
                        case TextEffects.Spring:
                            // Letters ride the marquee position but are spread apart by an extra
                            // gap that closes by progress 0.5 and opens again after it.
                            NumFade = EText.Length;
                            int TempPos = 0;
                            x = (int)Math.Round(Width - EffectPercent * (StringSize.Width + Width));
                            LetterI = x;
                            for (int i = 0; i < EText.Length; i++)
                            {
                                if (EffectPercent < 0.5)
                                {
                                    EfPerTemp = Bend(EffectPercent, false) * NumFade;
                                    // Letter i sits i * (count - 2 * EfPerTemp) * 10 pixels right
                                    // of its normal place. Example: with 5 letters at progress 0,
                                    // letter 3 sits 150 pixels further right; at 0.5 EfPerTemp is
                                    // 2.5 and the gap is gone.
                                    TempPos = (int)Math.Round(LetterI + i * (NumFade - EfPerTemp * 2f) * 10.0f);
                                }
                                else
                                {
                                    // The gap grows back to count * 10 per letter by progress 1,
                                    // while the whole word shifts left by up to 10 * count * count
                                    // pixels.
                                    EfPerTemp = Bend(EffectPercent - 0.5f, true) * NumFade;
                                    TempPos = (int)Math.Round(LetterI + i * (EfPerTemp * 2f) * 10f -
                                        (10.0f * NumFade * (EfPerTemp * 2f)));
                                }
                                string Letter = EText[i].ToString();
                                Size LetterSize = e.Graphics.MeasureString(Letter, EffectFont, 1000, Art.SFormat).ToSize();
                                e.Graphics.DrawString(Letter, EffectFont, Shadow, (float)(TempPos + ShadowOffset),
                                    (float)(y + ShadowOffset), Art.SFormat);
                                e.Graphics.DrawString(Letter, EffectFont, EffectBrush, TempPos, y, Art.SFormat);
                                LetterI += LetterSize.Width;
                            }
                            break;
                        case TextEffects.MarqueeWave:
                        case TextEffects.Wave:
                            NumFade = EText.Length;
                            LetterI = x;
                            int TempYPos = 0;
                            for (int i = 0; i < EText.Length; i++)
                            {
                                string Letter = EText[i].ToString();
                                Size LetterSize = e.Graphics.MeasureString(Letter, EffectFont, 1000, Art.SFormat).ToSize();
                                // Each letter bobs by up to a tenth of its height on a cosine.
                                // EffectTime / 50 is the tick count, so the phase steps once per
                                // tick, repeats every 15 ticks (750 ms), and neighbouring letters
                                // sit one step apart. A letter 200 high moves up to 20 pixels.
                                // MarqueeWave takes its x from the marquee case above.
                                TempYPos = y + (int)((LetterSize.Height * 0.10d) * Math.Cos((i + (EffectTime / 50) % 15) * 0.41653335f));
                                e.Graphics.DrawString(Letter, EffectFont, Shadow, (float)(LetterI + ShadowOffset),
                                    (float)(TempYPos + ShadowOffset), Art.SFormat);
                                e.Graphics.DrawString(Letter, EffectFont, EffectBrush, LetterI, TempYPos, Art.SFormat);
                                LetterI += LetterSize.Width;
                            }
                            break;
                        default:
                            // The shadow is drawn first so the text lands on top of it.
                            e.Graphics.DrawString(EText, EffectFont, Shadow, (float)(x + ShadowOffset), (float)(y + ShadowOffset), Art.SFormat);
                            e.Graphics.DrawString(EText, EffectFont, EffectBrush, x, y, Art.SFormat);
                            break;
                    }
                }
                // SelfTransition is set true in the constructor; while it stays true, the base
                // paint runs after the text.
                if (SelfTransition)
                {
                    base.OnPaint(e);
                }
            }
            finally
            {
                // An exception while drawing must not leave Busy set, or every later paint returns
                // early and the sign freezes.
                Busy = false;
            }
        }

        /// <summary>Shortcut for a half circle scale change</summary>
        private float Bend(float Value, bool Up)
        {
            // Two curves that map 0 to 0 and 0.5 to 0.5: Up gives 2 * v * v, slow then fast;
            // otherwise sqrt(v) * sqrt(0.5), fast then slow. Example: 0.25 gives 0.125 with Up and
            // 0.354 without.
            if (Up)
            {
                return Value * Value / QHalf;
            }
            else
            {
                return (float)Math.Sqrt(Value) * SHalf;
            }
        }
    }
}
