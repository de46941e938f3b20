/*
 * Plays a single media file full-size inside a sign viewer and raises Ended when playback stops,
 * fails or cannot start. QTHolder drives a QuickTime ActiveX control and learns of the end from a
 * movie-did-end event listener or an Error event. FlashHolder drives an f_in_box Flash control and
 * polls it with a 100 ms thread-pool timer marshalled onto the UI thread. It stops the movie on a
 * forced duration, on reaching the last frames, after a ten-minute cap, on a "complete" FSCommand
 * or on any exception. Each of these stops disposes the timer before Ended is raised.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

using f_in_box__lib;
using AxQTOControlLib;

using Teltevex.Client.GUI.Controls;
using Teltevex.Client.GUI.ThreadSafe;
using Teltevex.Signage.Signs;

namespace Teltevex.Signage
{
    namespace Players
    {
        /// <summary>
        /// Viewer hosting one QuickTime control that is kept the size of the client area; callers
        /// give it a file through Play and wait for Ended.
        /// </summary>
        internal class QTHolder : SignViewer
        {
            private AxQTControl MyQTVideo;
            public event EventHandler Ended;
            /// <summary>
            /// Remembered only so error reports can name the file that was playing.
            /// </summary>
            private string CurrentFilename = null;


            public QTHolder()
            {
                MyQTVideo = new AxQTControl();

                // The control is parented and created before any of its properties are set.
                Controls.Add(MyQTVideo);
                MyQTVideo.Create();
                // Autoplay is off, so a movie starts only from Play, after looping is disabled and
                // the end listener is registered.
                MyQTVideo.AutoPlay = "FALSE";
                MyQTVideo.MovieControllerVisible = false;
                MyQTVideo.Sizing = QTOControlLib.QTSizingModeEnum.qtMovieFitsControl;

                // Both handlers raise Ended, so a finished movie and a failing one end the same
                // way for the caller.
                MyQTVideo.QTEvent += new _IQTControlEvents_QTEventEventHandler(MyQTVideo_QTEvent);
                MyQTVideo.Error += new _IQTControlEvents_ErrorEventHandler(MyQTVideo_Error);
                // Matches the current client area; OnResize keeps it matched afterwards.
                MyQTVideo.Size = this.ClientSize;
            }

            /// <summary>
            /// Play registers only the movie-did-end state-change listener, so this runs when a
            /// movie finishes; the movie is stopped first so it does not sit on its last frame
            /// still running.
            /// </summary>
            private void MyQTVideo_QTEvent(object sender, _IQTControlEvents_QTEventEvent e)
            {

                MyQTVideo.Movie.Stop();
                if (Ended != null)
                {
                    Ended(this, null);
                }
            }

            private void MyQTVideo_Error(object sender, _IQTControlEvents_ErrorEvent e)
            {
                // The code is also written to the console before the fuller report below.
                Console.WriteLine(e.errorCode);

                SignageClient.AddError("Quicktime", "Error " + e.errorCode + " from " + e.origin + " while playing " + CurrentFilename, true);

                // Stop may throw on a movie that failed to load, so any exception is swallowed to
                // make sure Ended is still raised.
                if (MyQTVideo.Movie != null)
                {
                    try
                    {
                        MyQTVideo.Movie.Stop();
                    }
                    catch
                    {
                    }
                }
                if (Ended != null)
                {
                    Ended(this, null);
                }
            }

            /// <summary>
            /// Setting URL loads the file; looping, the end listener and playback are applied only
            /// when the loaded Movie reports the same URL. When Movie is null or carries another
            /// URL, nothing more happens here.
            /// </summary>
            public void Play(string Filename)
            {
                CurrentFilename = Filename;
                MyQTVideo.URL = Filename;
                if (MyQTVideo.Movie != null)
                {
                    if (MyQTVideo.Movie.URL == Filename)
                    {
                        // Both loop modes are cleared so the movie runs once and actually reaches
                        // its end event.
                        MyQTVideo.Movie.Loop = false;
                        MyQTVideo.Movie.LoopIsPalindrome = false;
                        // Registers the end-of-movie listener that MyQTVideo_QTEvent responds to.
                        MyQTVideo.Movie.EventListeners.Add(QTOLibrary.QTEventClassesEnum.qtEventClassStateChange, QTOLibrary.QTEventIDsEnum.qtEventMovieDidEnd, 0, 2);
                        MyQTVideo.Movie.Play(1);
                    }
                }
            }

            protected override void OnResize(EventArgs e)
            {
                MyQTVideo.Size = this.ClientSize;
                base.OnResize(e);
            }
        }
    


        /// <summary>
        /// Viewer hosting one Flash control; Play loads or rewinds the movie and the polling timer
        /// decides when it has ended.
        /// </summary>
        internal class FlashHolder : SignViewer
        {
            private f_in_box__control MyFlash;
            public event EventHandler Ended;
            /// <summary>
            /// Polling timer, null while stopped; each stop path disposes it so no further ticks
            /// arrive.
            /// </summary>
            System.Threading.Timer FlashTimer;
            /// <summary>
            /// Taken by Play after loading; both the forced duration and the ten-minute cap count
            /// from it.
            /// </summary>
            DateTime StartPlay;

            public FlashHolder()
            {
                MyFlash = new f_in_box__control();

                MyFlash.Context = "00000000-0000-0000-0000-000000000000";

                // Assign Controles
                this.Controls.Add(MyFlash);
                // Lets the movie itself signal completion through an FSCommand.
                MyFlash.OnFSCommand += new f_in_box__lib.f_in_box__control.OnFSCommandEventHandler(MyFlash_OnFSCommand);

                // Fills the holder; OnResize keeps the bounds in step.
                MyFlash.Bounds = new Rectangle(0, 0, this.Width, this.Height);
                this.BackColor = Color.White;
            }

            /// <summary>
            /// Set by Play; while true, every tick that runs with Playing set invalidates the Flash
            /// control.
            /// </summary>
            private bool NewFile = false;
            private bool MyPlaying = false;
            public bool Playing
            {
                get { return MyPlaying; }
                set { MyPlaying = value; }
            }



            /// <summary>
            /// Runs on a thread-pool thread, so the work is marshalled to the control's thread with
            /// Invoke before touching the Flash control.
            /// </summary>
            private void OnTick(object State)
            {
                if (this.InvokeRequired) { this.Invoke(new VEmpty(TSTick)); } else { TSTick(); }
            }

            private void TSTick()
            {
                // The lock is on the type, so ticks from all FlashHolder instances are serialised
                // against each other.
                lock (typeof(FlashHolder))
                {
                    // Once Playing is false, ticks that are still queued do nothing.
                    if (Playing)
                    {
                        try
                        {
                            if (ForceDuration)
                            {
                                // With Duration 15, playback ends on the first tick at or after 15
                                // s, so no more than about 100 ms late.
                                if ((DateTime.Now - StartPlay).TotalSeconds >= Duration)
                                {
                                    MyFlash.FlashMethod_Stop();
                                    this.Playing = false;
                                    if (FlashTimer != null)
                                    {
                                        FlashTimer.Dispose();
                                        FlashTimer = null;
                                    }
                                    if (Ended != null)
                                    {
                                        Ended(this, null);
                                    }
                                }
                            }
                            else
                            {
                                // Ends within three frames of the last frame: with 120 total
                                // frames it stops once FrameNum reaches 117.
                                if (MyFlash.FlashProperty_FrameNum >= MyFlash.FlashProperty_TotalFrames - 3)
                                {
                                    MyFlash.FlashMethod_Stop();
                                    this.Playing = false;
                                    if (FlashTimer != null)
                                    {
                                        FlashTimer.Dispose();
                                        FlashTimer = null;
                                    }
                                    if (Ended != null)
                                    {
                                        Ended(this, null);
                                    }
                                }
                                else if ((DateTime.Now - StartPlay).TotalMinutes >= 10)
                                {
                                    // Without a forced duration, a movie still running ten minutes
                                    // after StartPlay is stopped anyway.
                                    MyFlash.FlashMethod_Stop();
                                    this.Playing = false;
                                    if (FlashTimer != null)
                                    {
                                        FlashTimer.Dispose();
                                        FlashTimer = null;
                                    }
                                    if (Ended != null)
                                    {
                                        Ended(this, null);
                                    }
                                }
                            }

                            if (NewFile)
                            {
                                if (this.InvokeRequired) { this.Invoke(new VEmpty(Redraw)); } else { Redraw(); }
                            }
                        }
                        catch
                        {
                            // Any exception from the Flash calls or from an Ended handler is
                            // reported by file name, and playback is treated as ended.
                            SignageClient.AddError("Flash", "File failed to play correctly '" + Path.GetFileName(MyFilename) + "'.", true);
                            if (FlashTimer != null)
                            {
                                FlashTimer.Dispose();
                                FlashTimer = null;
                            }
                            if (Ended != null)
                            {
                                Ended(this, null);
                            }
                        }
                    }
                }
            }

            private void Redraw()
            {
                MyFlash.Invalidate();
            }

            /// <summary>
            /// Left empty so the holder never paints a background over the area the Flash control
            /// covers.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs pevent)
            {
            }

            /// <summary>
            /// Hiding the holder drops the timer; showing it starts a fresh 100 ms timer so polling
            /// resumes.
            /// </summary>
            protected override void OnVisibleChanged(EventArgs e)
            {
                if (FlashTimer != null)
                {
                    FlashTimer.Dispose();
                    FlashTimer = null;
                }
                if (Visible)
                {
                    FlashTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, 100, 100);
                }
                base.OnVisibleChanged(e);
            }

            /// <summary>
            /// The command name is compared case-insensitively; "complete" ends playback like the
            /// timer paths do, and failures are swallowed.
            /// </summary>
            void MyFlash_OnFSCommand(object sender, string command, string args)
            {
                try
                {
                    if (command.ToLower() == "complete")
                    {
                        MyFlash.FlashMethod_Stop();
                        this.Playing = false;
                        if (FlashTimer != null)
                        {
                            FlashTimer.Dispose();
                            FlashTimer = null;
                        }
                        if (this.Ended != null)
                        {
                            Ended(this, null);
                        }
                    }
                }
                catch { }
            }



            /// <summary>
            /// Only passes through to SignViewer.
            /// </summary>
            public override void LoadTransition(Bitmap NewCapture, TransitionTypes NewTransition)
            {
                base.LoadTransition(NewCapture, NewTransition);
            }

            /// <summary>
            /// ForceDuration chooses between the fixed Duration in seconds and end-of-frames
            /// detection, which keeps the ten-minute cap.
            /// </summary>
            bool ForceDuration = false;
            int Duration = 0;
            string MyFilename = null;
            /// <summary>
            /// The settings are stored before the existence check, so MyFilename names the file in
            /// later error reports.
            /// </summary>
            public void Play(string Filename, int NewDuration, bool NewForceDuration)
            {
                // Set a combination of duration and Force Duration
                ForceDuration = NewForceDuration;
                Duration = NewDuration;

                MyFilename = Filename;

                if (File.Exists(Filename))
                {
                    if (this.InvokeRequired)
                    {
                        // Loading must happen on the control's thread.
                        this.Invoke(new VString(TSPlay), new object[] { Filename });
                    }
                    else
                    {
                        this.TSPlay(Filename);
                    }

                    // The flags are set and StartPlay is taken only after loading returns, so
                    // durations count from that moment.
                    Playing = true;
                    NewFile = true;


                    StartPlay = DateTime.Now;
                    // Any earlier timer is disposed before the new one starts, so only one ever
                    // polls.
                    if (FlashTimer != null)
                    {
                        FlashTimer.Dispose();
                    }
                    FlashTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTick), null, 100, 100);
                }
                else
                {
                    // A missing file is reported and ends at once, synchronously inside Play.
                    SignageClient.AddError("Flash", "File not found '" + Path.GetFileName(Filename) + "'.", true);
                    if (Ended != null)
                    {
                        Ended(this, null);
                    }
                }
            }

            private void TSPlay(string Filename)
            {
                // A new path is assigned to load that movie; the same path is not reassigned but
                // rewound to frame 0 and played again.
                if (MyFlash.FlashProperty_Movie != Filename)
                {
                    MyFlash.FlashProperty_Movie = Filename;
                }
                else
                {
                    MyFlash.FlashMethod_GotoFrame(0);
                    MyFlash.FlashMethod_Play();
                }
            }

            /// <summary>
            /// Empty so the holder draws nothing itself over the Flash control.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
            }

            protected override void OnResize(EventArgs e)
            {
                // Keeps the Flash control covering the whole holder.
                MyFlash.Bounds = new Rectangle(0, 0, this.Width, this.Height);

                base.OnResize(e);
            }
        }
    }
}
