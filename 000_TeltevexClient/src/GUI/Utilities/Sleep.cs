using System;

namespace Teltevex.Client.GUI.Utilities
{
	/// <summary>
	/// Sleep hours: the sign rests between AppSettings.SleepStart and SleepEnd.
	/// </summary>
	public static class Sleep
	{
		/// <summary>
		/// Whether sleep hours apply; set by the program's start.
		/// </summary>
		public static bool On { get; set; }

		/// <summary>
		/// True while On and the clock is inside the sleep hours (which may pass midnight).
		/// Without sleep hours, never.
		/// </summary>
		public static bool IsAsleep
		{
			get { return On && IsAsleepAt(DateTime.Now.TimeOfDay); }
		}

		internal static bool IsAsleepAt(TimeSpan Now)
		{
			if (string.IsNullOrEmpty(AppSettings.SleepStart) || string.IsNullOrEmpty(AppSettings.SleepEnd)) return false;
			TimeSpan Start, End;
			try
			{
				Start = Tools.StringToTime(AppSettings.SleepStart);
				End = Tools.StringToTime(AppSettings.SleepEnd);
			}
			catch (FormatException)
			{
				return false;
			}
			if (Start <= End) return Now >= Start && Now < End;
			return Now >= Start || Now < End;
		}
	}
}
