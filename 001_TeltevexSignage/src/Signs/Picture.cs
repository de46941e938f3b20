/*
 * Displays one bitmap as a sign. An opaque control stretches the image, or scales it to fill the
 * client area and centres it so the overflow is cropped. A transparent control draws it through
 * Art.DrawImageInMiddle and, after StartTicker, slides it in from the right, holds it, and slides
 * it out to the left before raising Ended. The ticker runs on a 100 ms thread-pool timer whose
 * callback sets TickerTrans and invalidates the control, and OnPaint reads TickerTrans to offset
 * the image.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Teltevex.Client;
using Teltevex.Client.GUI;
using ThreadSafe = Teltevex.Client.GUI.ThreadSafe;
using User = Teltevex.Client.User;
using Timer = System.Threading.Timer;

namespace Teltevex.Signage.Signs
{
    internal class Picture : SignViewer
    {
        private EventHandler _Ended;
        /// <summary>
        /// True when constructed transparent; selects the centred, sliding drawing path in OnPaint.
        /// </summary>
        private bool Info = false;
        private bool MyStretchImage = false;
        private int MyCurrentImageWidth = 0;
        private int MyCurrentImageHeight = 0;
        /// <summary>
        /// Owned by this control: the CurrentImage setter disposes the previous bitmap when another
        /// is assigned.
        /// </summary>
        private Bitmap MyCurrentImage = null;

        private int MyDuration = 0;

        private DateTime MyStart;

        private Timer MyTickerTimer = null;
        /// <summary>
        /// How far the image is shifted right, as a fraction of the width: 1 is fully off to the
        /// right, 0 is in place, and negative values move it off to the left.
        /// </summary>
        private float TickerTrans = 0.0f;


        public Picture(bool Trans)
            : base()
        {
            Info = Trans;
            if (Trans)
            {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                this.BackColor = Color.Transparent;
            }
            else
            {
                this.BackColor = Color.Black;
            }
            // With SelfTransition set, OnPaint also runs the base class painting at its end.
            SelfTransition = true;
        }

        public event EventHandler Ended
        {
            add { _Ended += value; }
            remove { _Ended -= value; }
        }

        public int CurrentImageWidth
        {
            get
            {
                return MyCurrentImageWidth;
            }
            set
            {
                MyCurrentImageWidth = value;
            }
        }

        public int CurrentImageHeight
        {
            get
            {
                return MyCurrentImageHeight;
            }
            set
            {
                MyCurrentImageHeight = value;
            }
        }

        public bool StretchImage
        {
            get
            {
                return MyStretchImage;
            }
            set
            {
                MyStretchImage = value;
            }
        }

        public Bitmap CurrentImage
        {
            get
            {
                return MyCurrentImage;
            }
            set
            {
                // Callers must not keep using a bitmap after assigning another one, because it is
                // disposed here.
                if (MyCurrentImage != null)
                {
                    MyCurrentImage.Dispose();
                    MyCurrentImage = null;
                }
                MyCurrentImage = value;

                // The cached size stays 0 when the image is null, which OnPaint treats as nothing
                // to draw.
                CurrentImageWidth = 0;
                CurrentImageHeight = 0;

                if (MyCurrentImage != null)
                {
                    CurrentImageWidth = MyCurrentImage.Width;
                    CurrentImageHeight = MyCurrentImage.Height;
                }

                // Resetting TickerTrans puts a new image in its resting place until the next
                // ticker tick.
                TickerTrans = 0.0f;
            }
        }

        /// <summary>
        /// Restarts the slide animation for Duration seconds from now. The direct OnTickerTick call
        /// sets the starting offset of 1, fully off to the right, before the first paint.
        /// </summary>
        public void StartTicker(int Duration)
        {
            MyDuration = Duration;
            if (MyTickerTimer != null)
            {
                MyTickerTimer.Dispose();
                MyTickerTimer = null;
            }

            MyStart = DateTime.Now;

            MyTickerTimer = new Timer(new TimerCallback(OnTickerTick), null, 100, 100);

            OnTickerTick(null);

        }

        private void OnTickerTick(object State)
        {
            // Unlike the news ticker, Ellapsed here is in milliseconds.
            int Ellapsed = (int)((DateTime.Now - MyStart).TotalMilliseconds);

            int FullTime = MyDuration * 1000;
            // Once the duration is past, the timer is disposed and Ended is raised on this timer
            // thread.
            if (Ellapsed > FullTime && MyTickerTimer != null)
            {
                if (MyTickerTimer != null)
                {
                    MyTickerTimer.Dispose();
                    MyTickerTimer = null;
                }

                if (_Ended != null)
                {
                    _Ended(this, null);
                }
            }
            else
            {
                float PrevTrans = TickerTrans;

                // Each slide takes a tenth of the time. Example: Duration 20 gives FullTime 20000
                // and SlideTime 2000. At 1000 ms TickerTrans is 0.5 (half a width to the right); at
                // 19000 ms it is -0.5.
                int SlideTime = FullTime / 10;

                if (Ellapsed < SlideTime)
                {
                    TickerTrans = 1.0f - ((float)Ellapsed / (float)SlideTime);
                }
                else if (Ellapsed > FullTime - SlideTime)
                {
                    TickerTrans = (float)(FullTime - Ellapsed) / (float)SlideTime - 1;
                }
                else
                {
                    TickerTrans = 0.0f;
                }
                // Repaints only when the offset changed, marshalling Invalidate to the UI thread
                // when called from the timer.
                if (PrevTrans != TickerTrans)
                {
                    if (InvokeRequired)
                    {
                        Invoke(new ThreadSafe.VEmpty(Invalidate));
                    }
                    else
                    {
                        Invalidate();
                    }
                }
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (CurrentImage != null &&
                CurrentImageWidth > 0 &&
                CurrentImageHeight > 0)
            {
                // The offset applies only while the ticker timer exists; afterwards the image is
                // drawn in place.
                if (Info)
                {
                    if (MyTickerTimer != null)
                    {
                        Art.DrawImageInMiddle(e.Graphics, CurrentImage, new Rectangle((int)(Width * TickerTrans), 0, Width, Height), 0);
                    }
                    else
                    {
                        Art.DrawImageInMiddle(e.Graphics, CurrentImage, new Rectangle(0, 0, Width, Height), 0);
                    }

                }
                else
                {
                    if (StretchImage)
                    {
                        try
                        {
                            e.Graphics.DrawImage(CurrentImage, 0, 0, ClientSize.Width, ClientSize.Height);
                        }
                        catch (Exception ex)
                        {
                            User.Errors.AddError("Draw Picture", ex.Message, false);
                        }
                    }
                    else
                    {
                        // Fill scaling: the image is scaled by whichever side makes it cover the
                        // client area, and the other side overflows and is cropped by centring.
                        // Example: 1600x900 on 800x600 gives Scale 0.667, so a 1067x600 image is
                        // drawn at x = -133.
                        float SrcRatio = ((float)CurrentImageWidth / (float)CurrentImageHeight);
                        float DestRatio = ((float)ClientSize.Width / (float)ClientSize.Height);

                        float Scale = 1.0f;

                        if (SrcRatio > DestRatio)
                        {
                            Scale = (float)ClientSize.Height / (float)CurrentImageHeight;
                        }
                        else
                        {
                            Scale = (float)ClientSize.Width / (float)CurrentImageWidth;
                        }

                        float w = CurrentImageWidth * Scale;
                        float h = CurrentImageHeight * Scale;

                        try
                        {
                            e.Graphics.DrawImage(CurrentImage, (ClientSize.Width - w) / 2, (ClientSize.Height - h) / 2, w, h);
                        }
                        catch (Exception ex)
                        {
                            User.Errors.AddError("Draw Picture", ex.Message, false);
                        }
                    }
                }
            }
            if (SelfTransition)
            {
                base.OnPaint(e);
            }
        }
    }
}
