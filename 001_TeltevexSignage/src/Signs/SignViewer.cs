/*
 * Shows a sign and plays transitions through one child Transition control that is kept the same
 * size as the viewer. When SelfTransition is false, LoadTransition shows the child on top of
 * everything else. When SelfTransition is true, the child stays hidden: its OnSelf event causes a
 * repaint, and OnPaint has it render into this control's paint. The child's invalidate callback is
 * answered by the virtual OnInvalidate, so subclasses decide the answer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using ThreadSafe = Teltevex.Client.GUI.ThreadSafe;

namespace Teltevex.Signage.Signs
{
    class SignViewer: Control
    {
        private Transition MyTransition = null;
        private bool MySelfTransition = false;
        public SignViewer()
        {
            // Double-buffered, fully user-painted drawing that repaints on resize avoids flicker
            // while transition frames are redrawn.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            BackColor = Color.Black;
            MyTransition = new Transition();
            MyTransition.Visible = false;
            MyTransition.OnSelf += new SimpleEventHandler(MyTransition_OnSelf);
            MyTransition.OnInvalidate += new ThreadSafe.BoolEmpty(MyTransition_OnInvalidate);
            Controls.Add(MyTransition);
        }
        private bool MyTransition_OnInvalidate()
        {
            return OnInvalidate();
        }
        /// <summary>
        /// The base answer is false; subclasses override this to answer the transition's invalidate
        /// request.
        /// </summary>
        public virtual bool OnInvalidate()
        {
            return false;
        }
        private void MyTransition_OnSelf(object Sender)
        {
            if (SelfTransition)
            {
                // OnSelf can arrive off the UI thread, so Invalidate is marshalled through Invoke
                // when needed.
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
        public bool SelfTransition
        {
            get {return MySelfTransition;}
            set { MySelfTransition = value; }
        }
        public void SetVisible(bool Visibility)
        {
            Visible = Visibility;
        }
        public void StopTransition()
        {
            MyTransition.StopTransition();
        }
        /// <summary>
        /// The capture and type are handed to the child first; only outside self mode is the child
        /// made visible and raised above other controls.
        /// </summary>
        public virtual void LoadTransition(Bitmap NewCapture, TransitionTypes NewTransition)
        {
            MyTransition.StartTransition(NewTransition, NewCapture);
            if (!SelfTransition)
            {
                MyTransition.Visible = true;
                MyTransition.BringToFront();
            }
        }
        public void RunTransition()
        {
            MyTransition.RunTransition();
        }
        protected override void OnResize(EventArgs e)
        {
            // MyTransition stays null until the constructor creates it, and a resize before that
            // is skipped.
            if (MyTransition != null)
            {
                MyTransition.Size = new Size(Width, Height);
            }

            base.OnResize(e);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // A partly transparent colour goes to the base painter. An opaque one is cleared here,
            // because Mono keeps a control's back buffer, and so its last frame, between paints.
            if (BackColor.A < 255)
            {
                base.OnPaintBackground(pevent);
            }
            else
            {
                pevent.Graphics.Clear(BackColor);
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Only self mode draws here; otherwise the visible child control paints the transition
            // itself.
            if (SelfTransition)
            {
                MyTransition.Render(e);
            }
        }
    }
}
