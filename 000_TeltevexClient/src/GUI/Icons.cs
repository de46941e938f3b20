using System.Collections.Generic;
using System.Drawing;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// The image of each icon. The art is missing: each is a blank 32x32 transparent placeholder.
	/// </summary>
	public static class Icons
	{
		private static readonly Dictionary<Tico, Image> MyIcons = new Dictionary<Tico, Image>();

		/// <summary>
		/// The icon's image, made once and shared; the caller must not dispose it.
		/// </summary>
		public static Image Get(Tico Name)
		{
			lock (MyIcons)
			{
				Image Icon;
				if (!MyIcons.TryGetValue(Name, out Icon))
				{
					Icon = new Bitmap(32, 32);
					MyIcons[Name] = Icon;
				}
				return Icon;
			}
		}

		/// <summary>
		/// Makes the icons ready before they are needed.
		/// </summary>
		public static void LoadIcons(params Tico[] Names)
		{
			foreach (Tico Name in Names) Get(Name);
		}
	}
}
