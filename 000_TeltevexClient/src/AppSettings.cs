using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Teltevex.Client.GUI;

namespace Teltevex.Client
{
	/// <summary>
	/// The program's settings, kept in Settings.ini in its data folder
	/// (local application data, Teltevex\&lt;AppName&gt;\). Save writes them.
	/// </summary>
	public static class AppSettings
	{
		private static string MyContentFolder;
		private static string MyTempContentFolder = null;
		private static string MyDirectoryUpdate;
		private static string MyLocation;
		private static string MyPin;
		private static string MySleepStart;
		private static string MySleepEnd;
		// The values at the last load or save, to tell what Save changes.
		private static string SavedContentFolder;
		private static bool SavedKeepOnTop;
		private static int SavedDisplayNumber;

		public static event SimpleEventHandler OnContentFolderChanged;
		public static event SimpleEventHandler OnKeepOnTopChanged;
		public static event SimpleEventHandler OnDisplayChanged;

		static AppSettings()
		{
			Assembly Entry = Assembly.GetEntryAssembly();
			AppName = Entry == null ? "Teltevex" : Path.GetFileNameWithoutExtension(Entry.Location);
			DataFolder = Path.Combine(Path.Combine(LocalData, "Teltevex"), AppName) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(DataFolder);
			Load();
		}

		private static string LocalData
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
		}

		/// <summary>
		/// The entry program's file name without extension, e.g. TeltevexSignage.
		/// </summary>
		public static string AppName { get; private set; }
		/// <summary>
		/// The program's own folder for settings, logs and reports; ends with a separator.
		/// </summary>
		public static string DataFolder { get; private set; }
		internal static string SettingsFile { get { return DataFolder + "Settings.ini"; } }

		/// <summary>
		/// The folder holding Playlists, Media and FeedCache; always ends with a separator.
		/// Setting another folder also ends a temporary one.
		/// </summary>
		public static string ContentFolder
		{
			get { return MyTempContentFolder ?? MyContentFolder; }
			set
			{
				string Folder = WithSeparator(value);
				if (Folder == ContentFolder) return;
				MyContentFolder = Folder;
				MyTempContentFolder = null;
			}
		}
		/// <summary>
		/// Uses Folder as the content folder for this run only; it is never saved.
		/// </summary>
		public static void SetTempContentFolder(string Folder)
		{
			MyTempContentFolder = WithSeparator(Folder);
		}
		public static bool IsTempContent { get { return MyTempContentFolder != null; } }

		public static bool KeepOnTop { get; set; }
		public static bool Transitions { get; set; }
		public static bool Smoothing { get; set; }
		public static bool Celsius { get; set; }
		public static bool AllowCopyLocal { get; set; }
		public static bool AllowMultipleInstances { get; set; }
		public static bool AutoUpdate { get; set; }
		/// <summary>
		/// How often a plain content folder is reloaded: "hourly", "daily" or "weekly".
		/// </summary>
		public static string DirectoryUpdate { get { return MyDirectoryUpdate; } set { MyDirectoryUpdate = value ?? "daily"; } }
		/// <summary>
		/// The back-office location whose playlists are played.
		/// </summary>
		public static string Location { get { return MyLocation; } set { MyLocation = value ?? ""; } }
		/// <summary>
		/// The PIN that opens the control panel; empty for none.
		/// </summary>
		public static string Pin { get { return MyPin; } set { MyPin = value ?? ""; } }
		/// <summary>
		/// The display to use, from 1; 0 is the primary display.
		/// </summary>
		public static int DisplayNumber { get; set; }
		/// <summary>
		/// Sleep hours as "HH:mm"; empty for none.
		/// </summary>
		public static string SleepStart { get { return MySleepStart; } set { MySleepStart = value ?? ""; } }
		public static string SleepEnd { get { return MySleepEnd; } set { MySleepEnd = value ?? ""; } }

		public static Bitmap LogoWhite { get; set; }
		public static Bitmap LogoBlack { get; set; }
		public static PinpadPositions PinpadPosition { get; set; }

		// Which options the program offers in its preferences.
		public static bool HasPin { get; set; }
		public static bool HasBackOffice { get; set; }
		public static bool IsAutoHide { get; set; }
		public static bool HasTemperature { get; set; }
		public static bool HasTransitions { get; set; }
		public static bool HasMultiDisplay { get; set; }
		public static bool HasCopyLocal { get; set; }
		public static bool HasDirectoryUpdate { get; set; }
		public static bool HasKeyboard { get; set; }
		public static bool HasKeepOnTop { get; set; }

		/// <summary>
		/// Display Number (from 1) when it exists, else the configured display, else the primary;
		/// 0 gives the configured display.
		/// </summary>
		public static Display GetDisplay(int Number)
		{
			Display[] All = Display.GetAllDisplays();
			if (Number >= 1 && Number <= All.Length) return All[Number - 1];
			if (DisplayNumber >= 1 && DisplayNumber <= All.Length) return All[DisplayNumber - 1];
			return new Display(Screen.PrimaryScreen);
		}

		/// <summary>
		/// Reads the settings file; missing or unreadable values take their defaults.
		/// </summary>
		internal static void Load()
		{
			Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (File.Exists(SettingsFile))
			{
				foreach (string Line in File.ReadAllLines(SettingsFile))
				{
					int i = Line.IndexOf('=');
					if (i > 0) Values[Line.Substring(0, i).Trim()] = Line.Substring(i + 1).Trim();
				}
			}
			MyContentFolder = WithSeparator(Get(Values, "ContentFolder", Path.Combine(Path.Combine(LocalData, "Teltevex"), "Content")));
			KeepOnTop = Get(Values, "KeepOnTop", false);
			Transitions = Get(Values, "Transitions", true);
			Smoothing = Get(Values, "Smoothing", true);
			Celsius = Get(Values, "Celsius", true);
			AllowCopyLocal = Get(Values, "AllowCopyLocal", false);
			AllowMultipleInstances = Get(Values, "AllowMultipleInstances", false);
			AutoUpdate = Get(Values, "AutoUpdate", false);
			DirectoryUpdate = Get(Values, "DirectoryUpdate", "daily");
			Location = Get(Values, "Location", "");
			Pin = Get(Values, "Pin", "");
			int Number;
			DisplayNumber = int.TryParse(Get(Values, "DisplayNumber", "0"), out Number) ? Number : 0;
			SleepStart = Get(Values, "SleepStart", "");
			SleepEnd = Get(Values, "SleepEnd", "");
			Remember();
		}

		/// <summary>
		/// Writes the settings file, then raises the change events of the content folder, keep on
		/// top and display if they changed since the last load or save.
		/// </summary>
		public static void Save()
		{
			StringBuilder S = new StringBuilder("[Settings]\r\n");
			S.Append("ContentFolder=" + MyContentFolder + "\r\n");
			S.Append("KeepOnTop=" + KeepOnTop + "\r\n");
			S.Append("Transitions=" + Transitions + "\r\n");
			S.Append("Smoothing=" + Smoothing + "\r\n");
			S.Append("Celsius=" + Celsius + "\r\n");
			S.Append("AllowCopyLocal=" + AllowCopyLocal + "\r\n");
			S.Append("AllowMultipleInstances=" + AllowMultipleInstances + "\r\n");
			S.Append("AutoUpdate=" + AutoUpdate + "\r\n");
			S.Append("DirectoryUpdate=" + DirectoryUpdate + "\r\n");
			S.Append("Location=" + Location + "\r\n");
			S.Append("Pin=" + Pin + "\r\n");
			S.Append("DisplayNumber=" + DisplayNumber + "\r\n");
			S.Append("SleepStart=" + SleepStart + "\r\n");
			S.Append("SleepEnd=" + SleepEnd + "\r\n");
			File.WriteAllText(SettingsFile, S.ToString());

			bool FolderChanged = SavedContentFolder != MyContentFolder;
			bool TopChanged = SavedKeepOnTop != KeepOnTop;
			bool DisplayChanged = SavedDisplayNumber != DisplayNumber;
			Remember();
			if (FolderChanged && OnContentFolderChanged != null) OnContentFolderChanged(null);
			if (TopChanged && OnKeepOnTopChanged != null) OnKeepOnTopChanged(null);
			if (DisplayChanged && OnDisplayChanged != null) OnDisplayChanged(null);
		}

		private static void Remember()
		{
			SavedContentFolder = MyContentFolder;
			SavedKeepOnTop = KeepOnTop;
			SavedDisplayNumber = DisplayNumber;
		}

		private static string Get(Dictionary<string, string> Values, string Key, string Default)
		{
			string Value;
			return Values.TryGetValue(Key, out Value) && Value != "" ? Value : Default;
		}

		private static bool Get(Dictionary<string, string> Values, string Key, bool Default)
		{
			bool Value;
			return bool.TryParse(Get(Values, Key, ""), out Value) ? Value : Default;
		}

		private static string WithSeparator(string Folder)
		{
			if (!Folder.EndsWith(Path.DirectorySeparatorChar.ToString())) Folder += Path.DirectorySeparatorChar;
			return Folder;
		}
	}
}
