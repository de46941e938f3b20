using Microsoft.Win32;

namespace Teltevex.Client
{
	/// <summary>
	/// Small per-program values under HKCU\Software\Teltevex\&lt;AppName&gt;; a key such as
	/// @"Signage\LastUpdate" is the sub key "Signage" and the value "LastUpdate".
	/// </summary>
	public static class Reg
	{
		/// <summary>
		/// The stored text, or null when it is absent.
		/// </summary>
		public static string Read(string Key)
		{
			string Path, Name;
			Split(Key, out Path, out Name);
			using (RegistryKey K = Registry.CurrentUser.OpenSubKey(Path))
			{
				if (K == null) return null;
				object Value = K.GetValue(Name);
				return Value == null ? null : Value.ToString();
			}
		}

		public static void Write(string Key, string Value)
		{
			string Path, Name;
			Split(Key, out Path, out Name);
			using (RegistryKey K = Registry.CurrentUser.CreateSubKey(Path))
			{
				K.SetValue(Name, Value);
			}
		}

		private static void Split(string Key, out string Path, out string Name)
		{
			Path = @"Software\Teltevex\" + AppSettings.AppName;
			int i = Key.LastIndexOf('\\');
			if (i > -1) Path += @"\" + Key.Substring(0, i);
			Name = Key.Substring(i + 1);
		}
	}
}
