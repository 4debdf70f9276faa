public partial class MultiTouchForceController
{
	/// <summary>
	/// A fling gesture, as sent through OnFling; no caller reads anything from it.
	/// </summary>
	public struct FlingEvent
	{
	}
}
