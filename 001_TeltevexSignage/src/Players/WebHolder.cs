/*
 * Shows a web page in a child browser for a set number of seconds, then raises Ended. LoadFeed
 * records the duration and starts navigation. Making the control visible starts a 100 ms
 * thread-pool timer, whose callback moves onto the UI thread and compares the time since
 * navigation with the duration. When that time is reached, or the check throws, the timer is
 * disposed and Ended fires. Hiding the control stops the timer.
 */
using System;
using System.Windows.Forms;

using Teltevex.Signage.Signs;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.GUI.ThreadSafe;
using System.Threading;

namespace Teltevex.Signage.Players
{
    internal class WebHolder : SignViewer
    {
        private WebBrowser MyBrowser;

        /// <summary>
        /// Raised when the page has been shown for its duration
        /// </summary>
        public event EventHandler Ended
        {
            add
            {
                MyEnded += value;
            }
            remove
            {
                MyEnded -= value;
            }
        }

        private string MyFilename = null;
        /// <summary>
        /// Display length in seconds. A value of 0 ends the page on the first tick, about 100 ms
        /// after the timer starts.
        /// </summary>
        private int Duration = 0;
        /// <summary>
        /// Handler list behind the Ended event. TSTick and LoadFeed both invoke it with null
        /// EventArgs.
        /// </summary>
        private EventHandler MyEnded;
        private System.Threading.Timer BrowserTimer;
        /// <summary>
        /// Set just after Navigate returns. Before the first LoadFeed it holds DateTime's default,
        /// so a tick then finds the elapsed time far past any Duration and ends at once.
        /// </summary>
        private DateTime StartPlay;

        public WebHolder()
        {
            MyBrowser = new WebBrowser();
            MyBrowser.ScriptErrorsSuppressed = true;
            this.Controls.Add(MyBrowser);
            // Fills the holder at its size at construction; OnResize keeps it filling the holder
            // afterwards.
            MyBrowser.Bounds = new System.Drawing.Rectangle(0,0,this.Width,this.Height);
            this.BackColor = System.Drawing.Color.White;
        }


        private void OnTick(object State)
        {
            // The timer callback runs on a thread-pool thread, so the check is marshalled to the
            // UI thread; Invoke waits until TSTick has finished.
            if (this.InvokeRequired)
            {
                this.Invoke(new VEmpty(this.TSTick));
            }
            else
            {
                this.TSTick();
            }
        }

        private void TSTick()
        {
            // Locks on the type object, so ticks from every WebHolder instance run one at a time.
            lock (typeof(WebHolder))
            {
                try
                {
                    // Example: with a navigation at t = 0 and Duration 15, ticks come every 0.1 s
                    // and the first one at t ≥ 15 s ends the page.
                    if ((DateTime.Now - StartPlay).TotalSeconds >= Duration)
                    {
                        if (this.BrowserTimer != null)
                        {
                            // The timer is disposed and cleared before Ended is raised, so the
                            // periodic check stops for this page.
                            this.BrowserTimer.Dispose();
                            this.BrowserTimer = null;
                        }
                        if (MyEnded != null)
                        {
                            MyEnded(this,null);
                        }
                    }
                }
                catch
                {
                    // Any exception during the check ends the page the same way as an expired
                    // duration.
                    if (this.BrowserTimer != null)
                    {
                        this.BrowserTimer.Dispose();
                        this.BrowserTimer = null;
                    }
                    if (MyEnded != null)
                    {
                        MyEnded(this,null);
                    }
                }
            }
        }

        /// <summary>
        /// Left empty so the holder paints no background of its own beneath the browser.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Any running timer is discarded first, so hiding stops the check and each show starts
            // exactly one new timer.
            if (this.BrowserTimer != null)
            {
                this.BrowserTimer.Dispose();
                this.BrowserTimer = null;
            }
            if (this.Visible)
            {
                // First tick after 100 ms, then every 100 ms.
                this.BrowserTimer = new System.Threading.Timer(new TimerCallback(OnTick), null, 100, 100);
            }
            base.OnVisibleChanged(e);
        }

        public override void LoadTransition(System.Drawing.Bitmap NewCapture, TransitionTypes NewTransition)
        {
            base.LoadTransition(NewCapture, NewTransition);
        }

        public void LoadFeed(string Filename,int NewDuration)
        {
            Duration = NewDuration;
            MyFilename = Filename;
            try
            {
                this.MyBrowser.Navigate(Filename);
                // StartPlay is set after Navigate returns, so the duration counts from the request
                // rather than from the page finishing loading.
                StartPlay = DateTime.Now;
            }
            catch
            {
                // When Navigate throws, only the file name is logged and Ended is raised at once,
                // without waiting for the timer. StartPlay is left unchanged.
                SignageClient.AddError("Browser","Page failed to load '" + System.IO.Path.GetFileName(Filename)+"'.",true);
                if (MyEnded != null)
                {
                    MyEnded(this,null);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
        }

        protected override void OnResize(EventArgs e)
        {
            MyBrowser.Bounds = new System.Drawing.Rectangle(0,0,this.Width,this.Height);
            base.OnResize (e);
        }
    }
}
