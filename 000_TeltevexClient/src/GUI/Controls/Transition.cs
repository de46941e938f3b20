using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace Teltevex.Client.GUI.Controls
{
	/// <summary>
	/// Animates a captured outgoing frame away over about a second. It sits at the top left of its
	/// host, the host's size: shown over the host it draws itself; in a self-drawing host the host's
	/// OnPaint calls Render. RunTransition may run on a worker thread.
	/// </summary>
	public class Transition : Control
	{
		internal const int Steps = 20;
		internal const int StepTime = 50;

		private Bitmap MyFrame = null;
		private TransitionTypes MyType = TransitionTypes.None;
		private volatile int MyStep = Steps;
		private volatile bool MyStopped = false;

		/// <summary>
		/// Raised at each step, from the thread running the transition.
		/// </summary>
		public event SimpleEventHandler OnSelf;
		/// <summary>
		/// Raised at each step; a handler returning true has repainted, so this control does not invalidate itself.
		/// </summary>
		public event ThreadSafe.BoolEmpty OnInvalidate;

		public Transition()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.Black;
		}

		/// <summary>
		/// Keeps OldFrame (the whole form, as CaptureScreen takes it) to animate away with NewType.
		/// </summary>
		public void StartTransition(TransitionTypes NewType, Bitmap OldFrame)
		{
			MyType = NewType;
			MyFrame = OldFrame;
			MyStopped = false;
			MyStep = 0;
		}

		/// <summary>
		/// Animates the frame away step by step, then hides this control. Returns when done.
		/// </summary>
		public void RunTransition()
		{
			for (int i = 1; i <= Steps && !MyStopped && MyFrame != null && MyType != TransitionTypes.None; i++)
			{
				Thread.Sleep(StepTime);
				MyStep = i;
				if (OnSelf != null)
				{
					OnSelf(this);
				}
				if (OnInvalidate == null || !OnInvalidate())
				{
					OnUi(new MethodInvoker(Invalidate), false);
				}
				// On the UI thread nothing paints unless messages are handled.
				if (Ui.IsHandleCreated && !Ui.InvokeRequired)
				{
					Application.DoEvents();
				}
			}
			StopTransition();
		}

		/// <summary>
		/// Ends the transition at once and hides this control.
		/// </summary>
		public void StopTransition()
		{
			MyStopped = true;
			MyStep = Steps;
			MyFrame = null;
			OnUi(new MethodInvoker(Hide), true);
		}

		/// <summary>
		/// Draws the current step of the old frame on a self-drawing host's surface.
		/// </summary>
		public void Render(PaintEventArgs e)
		{
			Draw(e.Graphics, Ui);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Draw(e.Graphics, this);
			base.OnPaint(e);
		}

		/// <summary>
		/// The host whose thread owns this control.
		/// </summary>
		private Control Ui
		{
			get { return Parent != null ? Parent : this; }
		}

		private void OnUi(MethodInvoker Call, bool Wait)
		{
			Control Host = Ui;
			if (Host.IsHandleCreated && Host.InvokeRequired)
			{
				if (Wait)
				{
					Host.Invoke(Call);
				}
				else
				{
					Host.BeginInvoke(Call);
				}
			}
			else
			{
				Call();
			}
		}

		private void Draw(Graphics G, Control Surface)
		{
			Bitmap Frame = MyFrame;
			int Step = MyStep;
			if (Frame == null || MyType == TransitionTypes.None || Step >= Steps)
			{
				return;
			}
			float Done = (float)Step / Steps;
			Size Area = Surface.ClientSize;
			// Where the surface lies in the captured form.
			Point Offset = Point.Empty;
			Form Owner = Surface.FindForm();
			if (Owner != null && Surface.IsHandleCreated)
			{
				Point Screen = Surface.PointToScreen(Point.Empty);
				Offset = new Point(Screen.X - Owner.Left, Screen.Y - Owner.Top);
			}
			Rectangle Target = new Rectangle(Point.Empty, Area);
			switch (MyType)
			{
				case TransitionTypes.SlideLeft:
					Target.X = -(int)(Area.Width * Done);
					break;
				case TransitionTypes.SlideRight:
					Target.X = (int)(Area.Width * Done);
					break;
				case TransitionTypes.SlideUp:
					Target.Y = -(int)(Area.Height * Done);
					break;
				case TransitionTypes.SlideDown:
					Target.Y = (int)(Area.Height * Done);
					break;
			}
			using (ImageAttributes Attributes = new ImageAttributes())
			{
				if (MyType == TransitionTypes.Fade)
				{
					ColorMatrix Matrix = new ColorMatrix();
					Matrix.Matrix33 = 1 - Done;
					Attributes.SetColorMatrix(Matrix);
				}
				G.DrawImage(Frame, Target, Offset.X, Offset.Y, Area.Width, Area.Height, GraphicsUnit.Pixel, Attributes);
			}
		}
	}
}
