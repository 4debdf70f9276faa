using UnityEngine;

public partial class MultiTouchForceController
{
	/// <summary>
	/// A fling gesture: its screen direction and its power scaled to 0..1.
	/// </summary>
	public struct FlingEvent
	{
		public Vector2 Direction;
		public float Power;
	}
}
