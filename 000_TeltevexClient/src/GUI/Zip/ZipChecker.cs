using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Teltevex.Client.GUI.Zip
{
	/// <summary>
	/// Checks that the program is not run from inside a zip archive, i.e. from the temporary folder
	/// a zip viewer extracted it to.
	/// </summary>
	public static class ZipChecker
	{
		/// <summary>
		/// False, after telling the user to extract the files first, when run from inside a zip archive; else true.
		/// </summary>
		public static bool Check(Icon NewIcon)
		{
			Assembly Entry = Assembly.GetEntryAssembly();
			string Program = Entry != null ? Entry.Location : Application.ExecutablePath;
			if (!IsInsideZip(Program, Path.GetTempPath()))
			{
				return true;
			}
			Messages.Show(null, "This program is being run from inside a zip archive.\n\n"
				+ "Please extract all the files to a folder first, then run it from there.", "Extract the files first", MessageBoxIcon.Warning);
			return false;
		}

		/// <summary>
		/// The rule: the program lies under the temporary folder, in a folder whose name ends with
		/// ".zip" or starts with "Temp" and digits (as "Temp1_Signage.zip").
		/// </summary>
		internal static bool IsInsideZip(string ProgramPath, string TempPath)
		{
			string Full = Path.GetFullPath(ProgramPath);
			string Temp = Path.GetFullPath(TempPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Full.StartsWith(Temp, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			string[] Segments = Path.GetDirectoryName(Full).Substring(Temp.Length - 1).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			foreach (string Segment in Segments)
			{
				if (Segment.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || Regex.IsMatch(Segment, @"^Temp\d+", RegexOptions.IgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
