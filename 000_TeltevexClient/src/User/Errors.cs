using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Teltevex.Client.User
{
	/// <summary>
	/// The errors of this run: each is kept and written to the console; the important ones go to
	/// Errors.log in the data folder when LogImportantErrors is called.
	/// </summary>
	public static class Errors
	{
		private class Error
		{
			public DateTime Time;
			public string Title;
			public string Details;
			public bool Important;
			public bool Logged;
		}

		private static readonly List<Error> MyErrors = new List<Error>();

		internal static string LogFile { get { return AppSettings.DataFolder + "Errors.log"; } }

		public static void AddError(string Title, string Details, bool Important)
		{
			lock (MyErrors)
			{
				MyErrors.Add(new Error { Time = DateTime.Now, Title = Title, Details = Details, Important = Important });
			}
			Console.WriteLine("Error: " + Title + ": " + Details);
		}

		/// <summary>
		/// Appends the important errors not logged yet to Errors.log, one line each.
		/// </summary>
		public static void LogImportantErrors()
		{
			StringBuilder S = new StringBuilder();
			lock (MyErrors)
			{
				foreach (Error E in MyErrors)
				{
					if (!E.Important || E.Logged) continue;
					S.Append(E.Time.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + E.Title + "\t" + (E.Details ?? "").Replace("\r", " ").Replace("\n", " ") + Environment.NewLine);
					E.Logged = true;
				}
			}
			if (S.Length > 0) File.AppendAllText(LogFile, S.ToString());
		}
	}
}
