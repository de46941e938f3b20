using System.Drawing;
using System.Windows.Forms;

namespace Teltevex.Client.GUI
{
	/// <summary>
	/// Captures what the screen shows.
	/// </summary>
	public static class CaptureScreen
	{
		/// <summary>
		/// The screen area of the active form (else the first open form); null when there is none
		/// or the capture fails. The caller disposes it.
		/// </summary>
		public static Bitmap Capture()
		{
			Form Target = Form.ActiveForm;
			if (Target == null && Application.OpenForms.Count > 0)
			{
				Target = Application.OpenForms[0];
			}
			if (Target == null)
			{
				return null;
			}
			Rectangle Area = Target.Bounds;
			Bitmap Result = null;
			try
			{
				Result = new Bitmap(Area.Width, Area.Height);
				using (Graphics G = Graphics.FromImage(Result))
				{
					G.CopyFromScreen(Area.Location, Point.Empty, Area.Size);
				}
				return Result;
			}
			catch
			{
				if (Result != null)
				{
					Result.Dispose();
				}
				return null;
			}
		}
	}
}
