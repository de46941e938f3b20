/*
 * Fixed delegate signatures for wrapping methods in cross-thread calls; all return void except
 * BoolEmpty, which takes nothing and returns bool.
 */
using System.Drawing;

namespace Teltevex.Client.GUI.ThreadSafe
{
	// Delegates for Control.Invoke from other threads.
	public delegate void VEmpty();
	public delegate void VBool(bool Value);
	public delegate void VRec(Rectangle Value);
	public delegate void VString(string Value);
	public delegate void VStringString(string Value1, string Value2);
	public delegate bool BoolEmpty();
}
