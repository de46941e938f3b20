using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Teltevex.Client.GUI.Utilities
{
	public static class Native
	{
		[DllImport("kernel32.dll")]
		private static extern bool SetProcessWorkingSetSize(IntPtr Process, IntPtr Min, IntPtr Max);

		/// <summary>
		/// Frees unused memory: a full collection, and on Windows the working set is trimmed.
		/// </summary>
		public static void FlushMemory()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
			}
		}
	}
}
