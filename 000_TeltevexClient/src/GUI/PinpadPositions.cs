namespace Teltevex.Client.GUI
{
	/// <summary>
	/// The corner of a full-screen form whose click opens the PIN pad.
	/// </summary>
	public enum PinpadPositions
	{
		BottomRight
	}
}
