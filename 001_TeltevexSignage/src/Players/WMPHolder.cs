/*
 * Wraps a Windows Media Player ActiveX control in a sign viewer that plays one file or URL at a
 * time and raises Ended when playback stops, fails or runs past a forced duration. Play stores the
 * settings, sets the control's URL and starts a 100 ms timer. OnTick, the play-state handler and
 * both error handlers share Playing, MyFilename and VideoTimer, and each of them disposes the
 * timer before raising Ended. Playing turns true only once the control reports the playing state,
 * so the tick, the stop branch and MediaError do nothing before playback has begun.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Teltevex.Signage.Signs;

namespace Teltevex.Signage.Players
{
	internal class WMPHolder : SignViewer
	{
		AxWMPLib.AxWindowsMediaPlayer MyWMVideo;
		public event EventHandler Ended;

		private bool Playing
		{
			set
			{
				MyPlaying = value;
				Console.WriteLine("Playing " + MyPlaying);
			}
			get
			{
				return MyPlaying;
			}
		}
		bool MyPlaying = false;
		/// <summary>
		/// Set only after Create and the display settings succeed. If any of them throws, the empty
		/// catch leaves this false, and Play then reports the player unavailable and raises Ended
		/// at once.
		/// </summary>
		bool Loaded = false;

		public WMPHolder()
		{
			MyWMVideo = new AxWMPLib.AxWindowsMediaPlayer();
			this.Controls.Add(MyWMVideo);
			try
			{

				MyWMVideo.Create();
				MyWMVideo.enableContextMenu = false;
				MyWMVideo.uiMode = "none";
				MyWMVideo.stretchToFit = true;
				Loaded = true;

				MyWMVideo.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(MyVideo_PlayStateChange);
				MyWMVideo.ErrorEvent += new EventHandler(MyVideo_ErrorEvent);
				MyWMVideo.MediaError += new AxWMPLib._WMPOCXEvents_MediaErrorEventHandler(MyVideo_MediaError);

				MyWMVideo.Size = ClientSize;
			}
			catch
			{
			}

		}

		string MyFilename = null;

		bool ForceDuration = false;
		int Duration = 0;
		bool IsUrl = false;
		System.Threading.Timer VideoTimer;
		DateTime StartPlay;

		/// <summary>
		/// Runs on a thread-pool thread every 100 ms and marshals itself onto the UI thread, where
		/// the player is changed and Ended raised; the type lock keeps ticks from overlapping.
		/// With Duration 30 playback ends at the first tick at or past 30 s, so up to about 100 ms
		/// late.
		/// </summary>
		private void OnTick(object State)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new TimerCallback(OnTick), new object[] { State });
				return;
			}
			lock (typeof(WMPHolder))
			{
				if (Playing)
				{
					try
					{
						if (ForceDuration)
						{
							// StartPlay is taken when Play sets the URL, so loading time counts.
							// With Duration 30 and a 2 s load, about 28 s of video is shown.
							if ((DateTime.Now - StartPlay).TotalSeconds >= Duration)
							{
								Console.WriteLine("Duration done");
								Playing = false;
								if (VideoTimer != null)
								{
									VideoTimer.Dispose();
									VideoTimer = null;
								}
								// Clearing MyFilename means a later Playing state from the control
								// can't set Playing true again.
								MyFilename = null;
								MyWMVideo.URL = null;
								if (Ended != null)
									Ended(this, null);
							}
						
						}
					}
					catch
					{
						SignageClient.AddError("Windows Media", "File failed to play correctly '" + Path.GetFileName(MyFilename) + "'.", true);

						if (VideoTimer != null)
						{
							VideoTimer.Dispose();
							VideoTimer = null;
						}
						if (Ended != null)
							Ended(this, null);
					}
				}
			}
		
		}

		private void MyVideo_MediaError(object sender,
			AxWMPLib._WMPOCXEvents_MediaErrorEvent e)
		{
			if (Playing)
			{
				SignageClient.AddError("Windows Media", "General Error " + e.pMediaObject + " while playing '" + Path.GetFileName(MyFilename) + "'.", true);
				try
				{
					Playing = false;
				}
				catch
				{
				}

                if (VideoTimer != null)
				{
					VideoTimer.Dispose();				
					VideoTimer = null;
				}
				if (Ended != null)
					Ended(this, null);
			}
		}

	
		private void MyVideo_ErrorEvent(object sender, EventArgs e)
		{			
			// Unlike MediaError, this handler reports the error and raises Ended even when
			// playback never started.
			SignageClient.AddError("Windows Media", "Media Error while playing '" + Path.GetFileName(MyFilename) + "'.", true);
			if (Playing)
			{
				try
				{
					Playing = false;
				}
				catch
				{
				}
			}

			if (VideoTimer != null)
			{
				VideoTimer.Dispose();				
				VideoTimer = null;
			}
			if (Ended != null)
				Ended(this, null);
		}

		private void MyVideo_PlayStateChange(object sender,
			AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
		{
			Console.WriteLine("New State = " + e.newState +" "+MyWMVideo.Ctlcontrols.currentPosition);
			// A Stopped state counts as the end of the item only while Playing. A stop before the
			// playing state was reached falls through to the play() call below.
			if (e.newState == (int)WMPLib.WMPPlayState.wmppsStopped && Playing)  // user must have press key - play next
			{
				if (VideoTimer != null)
				{
					VideoTimer.Dispose();				
					VideoTimer = null;
				}
				Console.WriteLine("Playstate done");
				if (Ended != null)
					Ended(this, null);
			}
			else
				if (e.newState != (int)WMPLib.WMPPlayState.wmppsReady || Playing)
				{
					MyWMVideo.Ctlcontrols.play();
				}

			// This is the only place Playing becomes true. It also needs MyFilename set, which the
			// duration timeout clears.
			if (e.newState == (int)WMPLib.WMPPlayState.wmppsPlaying)
			{
				if (MyFilename != null)
					Playing = true;
			}

		}

		public bool IsLoaded
		{
			get
			{
				return Loaded;
			}
		}

		public void Play(string Filename, int NewDuration, bool NewForceDuration, bool NewIsUrl)
		{
			Console.WriteLine("Play "+Filename);
			IsUrl = NewIsUrl;

			ForceDuration = NewForceDuration;
			Duration = NewDuration;

			MyFilename = Filename;
			if (Loaded == false)
			{
				SignageClient.AddError("Windows Media", "Media Player unavailable.", true);
				if (Ended != null)
					Ended(this, null);
				return;
			}

			// Cleared before the URL changes, so a Stopped state from the previous media arrives
			// while Playing is false and doesn't raise Ended.
			Playing = false;

			// URLs skip the existence check; only local paths must exist on disk.
			if (NewIsUrl || File.Exists(Filename) == true)
			{
				MyWMVideo.URL = Filename;  
				StartPlay = DateTime.Now;
				VideoTimer = new System.Threading.Timer(new TimerCallback(OnTick), null, 100, 100);

			}
			else
			{
				SignageClient.AddError("Windows Media", "File not found '"+Path.GetFileName(Filename)+"'.", true);
				if (Ended != null)
					Ended(this, null);
			}          
		}


		protected override void OnResize(EventArgs e)
		{
			// Without Loaded the control was never created, so it isn't resized.
			if (Loaded)
				MyWMVideo.Size = ClientSize;
			base.OnResize(e);
		}
	}
}
