namespace Teltevex.Client.GUI.Controls
{
	/// <summary>
	/// How the outgoing frame leaves the screen; names are read from playlist data.
	/// </summary>
	public enum TransitionTypes
	{
		None,
		Fade,
		SlideLeft,
		SlideRight,
		SlideUp,
		SlideDown
	}
}
