using System;
using System.Threading;

namespace Teltevex.Client
{
	/// <summary>
	/// One shared clock: OnSecond is raised once a second on a pool thread.
	/// </summary>
	public static class Timers
	{
		private static SimpleEventHandler MyOnSecond;
		private static Timer MyTimer;
		private static readonly object MyLock = new object();

		/// <summary>
		/// Raised every second with a null sender; the timer starts with the first handler.
		/// </summary>
		public static event SimpleEventHandler OnSecond
		{
			add
			{
				lock (MyLock)
				{
					MyOnSecond += value;
					if (MyTimer == null) MyTimer = new Timer(Tick, null, 1000, 1000);
				}
			}
			remove
			{
				lock (MyLock) { MyOnSecond -= value; }
			}
		}

		private static void Tick(object State)
		{
			SimpleEventHandler Handlers = MyOnSecond;
			if (Handlers == null) return;
			try
			{
				Handlers(null);
			}
			catch (Exception Ex)
			{
				Console.WriteLine(Ex);
			}
		}
	}
}
