using System;
using System.Windows.Forms;

namespace Teltevex.Client.GUI.Utilities
{
	public static class Power
	{
		/// <summary>
		/// Ends the program: closes its windows, then the process.
		/// </summary>
		public static void QuitToDesktop()
		{
			Application.Exit();
			Environment.Exit(0);
		}
	}
}
