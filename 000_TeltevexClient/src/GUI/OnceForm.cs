using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// A small start-up notice shown once per machine (a marker file in AppSettings.DataFolder
	/// remembers it). It never blocks the start.
	/// </summary>
	public static class OnceForm
	{
		internal const int CloseSeconds = 15;

		internal static string MarkerFile
		{
			get { return AppSettings.DataFolder + "Once.txt"; }
		}

		/// <summary>
		/// Shows the notice without waiting. EveryStart: show it even when shown before. AutoClose: it closes itself after a few seconds.
		/// </summary>
		public static void Show(Icon NewIcon, bool EveryStart, bool AutoClose)
		{
			if (!EveryStart && File.Exists(MarkerFile))
			{
				return;
			}
			File.WriteAllText(MarkerFile, DateTime.Now.ToString("o"));
			try
			{
				NoticeForm Notice = new NoticeForm(AppSettings.AppName, "Welcome to " + AppSettings.AppName + ".\n\n"
					+ "Right-click anywhere for the menu, or touch the corner and enter the PIN.", AppSettings.LogoWhite, NewIcon);
				if (AutoClose)
				{
					Timer Closer = new Timer();
					Closer.Interval = CloseSeconds * 1000;
					Closer.Tick += delegate { Closer.Dispose(); Notice.Close(); };
					Closer.Start();
				}
				Notice.Show();
			}
			catch
			{
				// No display to show it on.
			}
		}
	}
}
