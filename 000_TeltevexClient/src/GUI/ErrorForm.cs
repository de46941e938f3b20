using System;
using System.Windows.Forms;
using Teltevex.Client.User;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// Reports an unexpected error: logged as important and shown.
	/// </summary>
	public static class ErrorForm
	{
		/// <summary>
		/// Error: an Exception or any other object.
		/// </summary>
		public static void ShowError(object Error)
		{
			Exception Ex = Error as Exception;
			string Title = Ex != null ? Ex.Message : Convert.ToString(Error);
			string Details = Ex != null ? Ex.ToString() : Title;
			Errors.AddError(Title, Details, true);
			try
			{
				Messages.Show(null, Details, "Error", MessageBoxIcon.Error);
			}
			catch
			{
				// No display to show it on; it is logged.
			}
		}
	}
}
