using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// One monitor.
	/// </summary>
	public class Display
	{
		private Screen MyScreen;

		public Display(Screen NewScreen)
		{
			MyScreen = NewScreen;
		}

		/// <summary>
		/// The monitor's area on the desktop.
		/// </summary>
		public Rectangle Bounds { get { return MyScreen.Bounds; } }

		/// <summary>
		/// Every monitor, in the system's order.
		/// </summary>
		public static Display[] GetAllDisplays()
		{
			Screen[] All = Screen.AllScreens;
			Display[] Result = new Display[All.Length];
			for (int i = 0; i < All.Length; i++) Result[i] = new Display(All[i]);
			return Result;
		}
	}
}
