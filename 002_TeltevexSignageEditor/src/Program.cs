using System;
using System.Windows.Forms;
using Teltevex.Client;

namespace Teltevex.SignageEditor
{
	public static class Program
	{
		/// <summary>
		/// The main entry point. An existing folder given as an argument is the content folder
		/// for this run only.
		/// </summary>
		[STAThread]
		static void Main(string[] Args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			for (int i = 0; i < Args.Length; i++)
			{
				Args[i] = Args[i].Replace("\"", "");
				if (System.IO.Directory.Exists(Args[i])) AppSettings.SetTempContentFolder(Args[i]);
			}
			Application.Run(new SignageEditor());
		}
	}
}
