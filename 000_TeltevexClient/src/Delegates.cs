namespace Teltevex.Client
{
	/// <summary>
	/// An event with only its sender (null for static events).
	/// </summary>
	public delegate void SimpleEventHandler(object Sender);

	/// <summary>
	/// Raised when an update starts (true) and ends (false).
	/// </summary>
	public delegate void UpdatingHandler(bool IsUpdating);
}
