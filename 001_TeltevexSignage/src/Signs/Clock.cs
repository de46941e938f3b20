/*
 * Draws an analogue wall clock with a red rim, a faint reflection below it, a small day-and-night
 * window showing a sun and moon, and hour, minute and second hands worked out from the local time
 * of day. GetBrushes builds the gradient brushes that depend on the control's size, and it runs
 * again on every resize. Each paint creates and disposes its own paths, pens and window gradient.
 * While the control is visible, a thread-pool timer asks for a repaint once a second, so all
 * drawing happens in OnPaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Threading;
using System.Windows.Forms;

namespace Teltevex.Signage.Signs {
    class Clock : SignViewer {

        /// <summary>
        /// Loaded from an embedded resource named relative to this type, and drawn centred above
        /// the dial on each paint.
        /// </summary>
        private Bitmap Logo;
        /// <summary>
        /// Exists only while the control is visible, and is replaced whenever visibility changes.
        /// </summary>
        private System.Threading.Timer ClockTimer;

        /// <summary>
        /// Same translucent black as Shadow, used for the pens that draw the offset shadow copies
        /// of the hands.
        /// </summary>
        private Color ShadowColor = Color.FromArgb(50, 0, 0, 0);
        private Brush Shadow = new SolidBrush(Color.FromArgb(50, 0, 0, 0));
        /// <summary>
        /// A shared stock brush, so GetBrushes checks the reference before disposing ClockBack.
        /// </summary>
        private Brush ClockBack = Brushes.White;
        private Brush DarkClockBack = new SolidBrush(Color.FromArgb(100, 100, 100));
        /// <summary>
        /// GetBrushes, which the constructor runs, disposes RedBrush, DarkRedBrush and
        /// DarkClockBack and replaces each with a gradient, so OnPaint never sees these solid
        /// colours.
        /// </summary>
        private Brush RedBrush = new SolidBrush(Color.FromArgb(204, 0, 0));
        private Brush DarkRedBrush = new SolidBrush(Color.FromArgb(100, 0, 0));
        /// <summary>
        /// Fills the twelve hour dots.
        /// </summary>
        private Brush GreyBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
        private Brush Gold = Brushes.Gold;

        private string[] Numerals = new string[] { "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "1", "2" };
        private Font ClockNumbers = new Font("Times New Roman", 12f);

        /// <summary>
        /// GetBrushes sizes its gradients to the control's Width and Height at construction time,
        /// and OnResize refreshes them later.
        /// </summary>
        public Clock() {
            Logo = new Bitmap(GetType(), "SmallTeltevexLogo.png");
            GetBrushes();
        }

        /// <summary>
        /// Disposing the old timer first keeps at most one timer per control: hiding the control
        /// stops the ticks, and showing it starts a new timer whose first tick comes after one
        /// second.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) {
            if (ClockTimer != null) {
                ClockTimer.Dispose();
                ClockTimer = null;
            }
            if (Visible) {
                ClockTimer = new System.Threading.Timer(OnTick, null, 1000, 1000);
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Builds gradients over the same 300-pixel square that OnPaint computes, centred
        /// horizontally and lifted 50 pixels above the vertical centre; both calculations must stay
        /// in step or the gradients will not line up with the dial. For a 600 by 500 control the
        /// square starts at (150, 50).
        /// </summary>
        private void GetBrushes() {

            int BoxSize = 300;
            Rectangle MyBox = new Rectangle((Width - BoxSize) / 2, (Height - BoxSize) / 2 - 50,
                BoxSize, BoxSize);

            RedBrush.Dispose();
            // An angle of 90 runs the gradient from top to bottom, so the rim is brightest at the
            // top.
            RedBrush = new LinearGradientBrush(
                MyBox, Color.FromArgb(230, 0, 0), Color.FromArgb(120, 0, 0), 90f);
            // Brushes.White is a shared stock brush that must not be disposed here, so only a
            // gradient made by an earlier call is released.
            if (ClockBack != Brushes.White) {
                ClockBack.Dispose();
            }
            ClockBack = new LinearGradientBrush(
                MyBox, Color.White, Color.FromArgb(200, 200, 200), 90f);

            // The reflection gradients span only a strip one fifth of the box height directly
            // below the dial, which is the part of the reflection that OnPaint leaves unclipped.
            Rectangle ShadowBox = new Rectangle(MyBox.Left, MyBox.Bottom, MyBox.Width, MyBox.Height / 5);
            DarkRedBrush.Dispose();
            DarkRedBrush = new LinearGradientBrush(
                ShadowBox, Color.FromArgb(100, 0, 0), Color.FromArgb(0, 0, 0), 90f);
            DarkClockBack.Dispose();
            DarkClockBack = new LinearGradientBrush(
                ShadowBox, Color.FromArgb(150, 150, 150), Color.Black, 90f);

        }

        /// <summary>
        /// Runs on a timer thread, so it only marks the control for repainting and leaves the
        /// drawing to OnPaint.
        /// </summary>
        private void OnTick(Object State) {
            Invalidate();
        }

        /// <summary>
        /// Draws back to front: dial face, reflection face, reflection rim, drop shadow, red rim,
        /// logo, hour dots, the day-and-night window and then the hands, with each later fill
        /// covering parts of earlier ones.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            // Read once so that every hand and the window show the same instant.
            TimeSpan Now = DateTime.Now.TimeOfDay;

            e.Graphics.Clear(BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            int BoxSize = 300;
            Rectangle MyBox = new Rectangle((Width - BoxSize) / 2, (Height - BoxSize) / 2 - 50,
                BoxSize, BoxSize);
            // The reflection is a full-size copy of the dial moved down by one box height.
            Rectangle ShadowBox = new Rectangle(MyBox.Left, MyBox.Bottom, MyBox.Width, MyBox.Height);

            // Limits drawing to the dial plus a fifth of its height below it, so only the top
            // slice of the reflection shows.
            using (Region Face = new Region(new Rectangle(MyBox.Left, MyBox.Top, MyBox.Width, MyBox.Height + MyBox.Height / 5))) {
                e.Graphics.Clip = Face;
            }
            GraphicsPath path = new GraphicsPath();

            // For the 300-pixel box, the rim is 30 thick, ClockRadius is 195 and ClockCentre is 9,
            // which only scales the hand widths.
            int ShadowThickness = (int)(MyBox.Width * 0.1);
            int ClockRadius = (int)(MyBox.Width * 0.65);
            float ClockCentre = MyBox.Width * 0.03f;

            // Inset by 5 pixels so the face sits inside the rim that is drawn later.
            path.AddEllipse(MyBox.Left + 5, MyBox.Top + 5, MyBox.Width - 10, MyBox.Height - 10);
            e.Graphics.FillPath(ClockBack, path);

            path.Dispose();
            path = new GraphicsPath();
            path.AddEllipse(ShadowBox.Left + 5, ShadowBox.Top + 5, ShadowBox.Width - 10, ShadowBox.Height - 10);
            e.Graphics.FillPath(DarkClockBack, path);

            path.Dispose();
            path = new GraphicsPath();
            // Two ellipses in one path, under the default alternate fill, leave the inner one as a
            // hole and give a ring 30 pixels thick; the shadow and rim rings below are made the
            // same way.
            path.AddEllipse(ShadowBox.Left, ShadowBox.Top, ShadowBox.Width, ShadowBox.Height);
            path.AddEllipse(ShadowBox.Left + ShadowThickness, ShadowBox.Top + ShadowThickness,
                ShadowBox.Width - ShadowThickness - ShadowThickness,
                ShadowBox.Height - ShadowThickness - ShadowThickness);
            e.Graphics.FillPath(DarkRedBrush, path);

            path.Dispose();
            path = new GraphicsPath();
            // Shifted 5 pixels right and down and then mostly covered by the red rim, leaving only
            // thin translucent edges where the offset ring shows past the rim.
            path.AddEllipse(MyBox.Left + 5, MyBox.Top + 5, MyBox.Width, MyBox.Height);
            path.AddEllipse(MyBox.Left + 5 + ShadowThickness, MyBox.Top + 5 + ShadowThickness,
                MyBox.Width - ShadowThickness - ShadowThickness,
                MyBox.Height - ShadowThickness - ShadowThickness);
            e.Graphics.FillPath(Shadow, path);

            path.Dispose();
            path = new GraphicsPath();
            path.AddEllipse(MyBox.Left, MyBox.Top, MyBox.Width, MyBox.Height);
            path.AddEllipse(MyBox.Left + ShadowThickness, MyBox.Top + ShadowThickness,
                MyBox.Width - ShadowThickness - ShadowThickness,
                MyBox.Height - ShadowThickness - ShadowThickness);
            e.Graphics.FillPath(RedBrush, path);

            // The logo's top edge sits 65 pixels above the dial centre.
            int CentreX = MyBox.Left + MyBox.Width / 2;
            int CentreY = MyBox.Top + MyBox.Height / 2;
            e.Graphics.DrawImage(Logo, CentreX - Logo.Width / 2, CentreY - 65, Logo.Width, Logo.Height);

            float x = ClockRadius * 0.54f;
            float nx = 0;
            float ny = 0;
            int n = 0;

            // Angle 0 points to 3 o'clock and grows clockwise because y runs downward, so n=0 is
            // the 3 o'clock dot. The dot radius is 195*0.54, about 105.
            for (n = 0; n < 12; n++) {
                nx = CentreX + (float)(x * Math.Cos(2.0 * Math.PI * (n / 12f)));
                ny = CentreY + (float)(x * Math.Sin(2.0 * Math.PI * (n / 12f)));
                // Each grey dot is followed by a translucent copy one box height lower, inside the
                // reflection; under the face clip only the dots nearest 12 o'clock land in the
                // visible slice.
                e.Graphics.FillEllipse(GreyBrush, nx - 3f, ny - 3f, 6f, 6f);

                // Shadow part
                e.Graphics.FillEllipse(Shadow, nx - 3f, ny - 3f + MyBox.Height, 6f, 6f);
            }

            // For the 300-pixel box, the disk radius is 60, the inner radius is 30, and the disk
            // centre is 15 pixels below the dial centre.
            int DiskThickness = (int)(MyBox.Width * 0.2);
            int DiskYDisplacement = (int)(MyBox.Width * 0.05);
            // Keeps the face clip so it can be restored for the hands after the window clip
            // replaces it.
            Region Previous = e.Graphics.Clip;
            int InnerRadius = DiskThickness / 2;
            path.Dispose();
            path = new GraphicsPath();
            // Black frame: its arcs lie 2.25 pixels outside the window on both edges and run a few
            // degrees wider (47 to 133 against 50 to 130 on the outer edge). They join into one
            // closed band below the centre, because 90 degrees points down.
            path.AddArc(CentreX - DiskThickness - ClockCentre / 4f, CentreY + DiskYDisplacement - DiskThickness - ClockCentre / 4f,
                DiskThickness + DiskThickness + ClockCentre / 2f, DiskThickness + DiskThickness + ClockCentre / 2f, 47f, 86f);
            path.AddArc(CentreX - InnerRadius + ClockCentre / 4f, CentreY + DiskYDisplacement - InnerRadius + ClockCentre / 4f,
                InnerRadius + InnerRadius - ClockCentre / 2f, InnerRadius + InnerRadius - ClockCentre / 2f, 130f, -80f);
            e.Graphics.FillPath(Brushes.Black, path);

            path.Dispose();
            path = new GraphicsPath();
            // Window: an outer arc from 50 to 130 degrees and an inner arc back from 125 to 55,
            // closed into a curved slot under the dial centre.
            path.AddArc(CentreX - DiskThickness, CentreY + DiskYDisplacement - DiskThickness,
                DiskThickness + DiskThickness, DiskThickness + DiskThickness, 50f, 80f);
            path.AddArc(CentreX - InnerRadius, CentreY + DiskYDisplacement - InnerRadius,
                InnerRadius + InnerRadius, InnerRadius + InnerRadius, 125f, -70f);

            // From here on, the sky, sun and moon are clipped to the slot.
            using (Region Window = new Region(path)) {
                e.Graphics.Clip = Window;
            }
            // The gradient angle turns 15 degrees an hour. At 00:00 it is 90, running pale at the
            // top of the rectangle to black at the bottom where the slot lies, so the slot looks
            // dark; at 12:00 it is 270 and the slot looks pale.
            LinearGradientBrush DayBrush = new LinearGradientBrush(
                new Rectangle(CentreX - DiskThickness, 20 + CentreY - DiskThickness, 
                    DiskThickness + DiskThickness, DiskThickness + DiskThickness),
                Color.FromArgb(220, 220, 255), Color.FromArgb(0, 0, 0), (Now.Hours + 6 + Now.Minutes / 60f) * 15);
            e.Graphics.FillEllipse(DayBrush, CentreX - DiskThickness, CentreY + DiskYDisplacement - DiskThickness, DiskThickness + DiskThickness,
                    DiskThickness + DiskThickness);

            // The sun makes one turn per 24 hours around the disk centre at radius 43, between the
            // slot's edges. Subtracting 6 puts 12:00 at 90 degrees, straight down in the middle of
            // the slot, and 06:00 at 0 degrees, outside the slot and clipped.
            float Xs = CentreX + (float)(43 * Math.Cos(2.0 * Math.PI * ((Now.Hours - 6 + (Now.Minutes / 60f)) / 24f)));
            float Ys = CentreY + DiskYDisplacement + (float)(43 * Math.Sin(2.0 * Math.PI * ((Now.Hours - 6 + (Now.Minutes / 60f)) / 24f)));
            e.Graphics.FillEllipse(Brushes.Yellow, Xs - 6, Ys - 6, 12, 12);
            // Eight rays at 45-degree steps, each running from 8 to 12 pixels out from the sun's
            // centre.
            for (n = 0; n < 8; n++) {
                e.Graphics.DrawLine(Pens.Yellow, Xs + (float)(8 * Math.Cos(2.0 * Math.PI * (n / 8f))),
                    Ys + (float)(8 * Math.Sin(2.0 * Math.PI * (n / 8f))),
                    Xs + (float)(12 * Math.Cos(2.0 * Math.PI * (n / 8f))),
                    Ys + (float)(12 * Math.Sin(2.0 * Math.PI * (n / 8f))));
            }

            // Adding 6 instead of subtracting it puts the moon half a turn from the sun, so it
            // sits mid-slot at 00:00.
            float Xm = CentreX + (float)(43 * Math.Cos(2.0 * Math.PI * ((Now.Hours + 6 + (Now.Minutes / 60f)) / 24f)));
            float Ym = CentreY + DiskYDisplacement + (float)(43 * Math.Sin(2.0 * Math.PI * ((Now.Hours + 6 + (Now.Minutes / 60f)) / 24f)));
            e.Graphics.FillEllipse(Brushes.LightGray, Xm - 5, Ym - 5, 10, 10);

            // Clock Hands
            e.Graphics.Clip = Previous;
            // Each hand gets a translucent pen for its shadow and a solid pen for the hand; at the
            // 300-pixel size the widths are 7.2 for hour and minute and 3.6 for seconds.
            Pen HourHand = new Pen(ShadowColor, ClockCentre * 0.8f);
            Pen HourHandBlack = new Pen(Color.Black, ClockCentre * 0.8f);
            HourHand.EndCap = LineCap.ArrowAnchor;
            HourHandBlack.EndCap = LineCap.ArrowAnchor;
            HourHand.StartCap = LineCap.RoundAnchor;
            HourHandBlack.StartCap = LineCap.RoundAnchor;


            // Angle 0 points to 3 o'clock, so subtracting 3 hours lines hour 3 up with it, and
            // 24-hour values need no wrap because cosine and sine repeat. At 15:30 the fraction is
            // 12.5/12, which lands 15 degrees past 3 o'clock, halfway to 4, at length 58.5.
            float HourHandX = CentreX + (float)(ClockRadius *
                0.3 * Math.Cos(2.0 * Math.PI * ((Now.Hours - 3 + (Now.Minutes / 60f)) / 12f)));
            float HourHandY = CentreY + (float)(ClockRadius *
                0.3 * Math.Sin(2.0 * Math.PI * ((Now.Hours - 3 + (Now.Minutes / 60f)) / 12f)));

            Pen MinuteHand = new Pen(ShadowColor, ClockCentre * 0.8f);
            Pen MinuteHandBlack = new Pen(Color.Black, ClockCentre * 0.8f);
            MinuteHand.EndCap = LineCap.ArrowAnchor;
            MinuteHandBlack.EndCap = LineCap.ArrowAnchor;
            MinuteHand.StartCap = LineCap.Round;
            MinuteHandBlack.StartCap = LineCap.Round;


            // Uses the same quarter-turn shift, 15 minutes, with the seconds moving the hand
            // smoothly between minutes; its length is 93.6.
            float MinuteHandX = CentreX + (float)(ClockRadius *
                0.48 * Math.Cos(2.0 * Math.PI * ((Now.Minutes - 15 + (Now.Seconds / 60f)) / 60f)));
            float MinuteHandY = CentreY + (float)(ClockRadius *
                0.48 * Math.Sin(2.0 * Math.PI * ((Now.Minutes - 15 + (Now.Seconds / 60f)) / 60f)));

            Pen SecondHand = new Pen(ShadowColor, ClockCentre * 0.4f);
            Pen SecondHandRed = new Pen(Color.Red, ClockCentre * 0.4f);
            SecondHand.EndCap = LineCap.Round;
            SecondHandRed.EndCap = LineCap.Round;
            SecondHand.StartCap = LineCap.Round;
            SecondHandRed.StartCap = LineCap.Round;




            // Milliseconds are included, but the hand only moves when a repaint happens, normally
            // once a second from the timer.
            float SecondHandX = CentreX + (float)(ClockRadius *
                0.50 * Math.Cos(2.0 * Math.PI * ((Now.Seconds - 15 + (Now.Milliseconds / 1000f)) / 60f)));
            float SecondHandY = CentreY + (float)(ClockRadius *
                0.50 * Math.Sin(2.0 * Math.PI * ((Now.Seconds - 15 + (Now.Milliseconds / 1000f)) / 60f)));

            // The shadows go first, one pixel right and down, so the solid hands cover them; the
            // minute hand is drawn last and sits above the hour hand.
            e.Graphics.DrawLine(SecondHand, CentreX + 1, CentreY + 1, SecondHandX + 1, SecondHandY + 1);
            e.Graphics.DrawLine(HourHand, CentreX + 1, CentreY + 1, HourHandX + 1, HourHandY + 1);
            e.Graphics.DrawLine(MinuteHand, CentreX + 1, CentreY + 1, MinuteHandX + 1, MinuteHandY + 1);

            e.Graphics.DrawLine(SecondHandRed, CentreX, CentreY, SecondHandX, SecondHandY);
            e.Graphics.DrawLine(HourHandBlack, CentreX, CentreY, HourHandX, HourHandY);
            e.Graphics.DrawLine(MinuteHandBlack, CentreX, CentreY, MinuteHandX, MinuteHandY);

            // The last path, Previous, the window brush and all six pens are disposed on every
            // paint, so repainting once a second does not pile them up.
            path.Dispose();
            Previous.Dispose();
            DayBrush.Dispose();
            HourHand.Dispose();
            HourHandBlack.Dispose();
            MinuteHand.Dispose();
            MinuteHandBlack.Dispose();
            SecondHand.Dispose();
            SecondHandRed.Dispose();
        }

        /// <summary>
        /// The gradient rectangles depend on Width and Height, so they are rebuilt before the base
        /// resize handling runs.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            GetBrushes();
            base.OnResize(e);
        }
    }
}
