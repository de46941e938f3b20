/*
 * A plain 10×10 green control that SetVisible shows or hides.
 */
using System.Drawing;
using System.Windows.Forms;



namespace Teltevex.Signage
{
	class Updating:Control
	{
		public Updating()
		{
			BackColor=Color.Green;
			MinimumSize=new Size(10, 10);
			Size=new Size(10,10);
		}

		public void SetVisible(bool Visibility)
		{
			Visible=Visibility;
		}
	}


}
