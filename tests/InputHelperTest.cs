using UnityEngine;
using Xunit;

[Collection("Engine")]
public class InputHelperTest
{
	class TapCounter : MonoBehaviour
	{
		public int taps;
		void Update() { if (InputHelper.didTap()) taps++; }
	}

	static int Press(Vector2 from, Vector2 to, int heldFrames)
	{
		EngineHost.Reset();
		var counter = new GameObject("taps").AddComponent<TapCounter>();
		Input.SetMousePosition(from);
		Input.SetMouseButton(0, true);
		EngineHost.Run(heldFrames);
		Input.SetMousePosition(to);
		Input.SetMouseButton(0, false);
		EngineHost.Run(2);
		return counter.taps;
	}

	[Fact]
	public void AShortStillPressIsOneTap()
	{
		Assert.Equal(1, Press(new Vector2(100, 100), new Vector2(102, 101), 5));
	}

	[Fact]
	public void ADragOrALongPressIsNoTap()
	{
		Assert.Equal(0, Press(new Vector2(100, 100), new Vector2(400, 100), 5));
		Assert.Equal(0, Press(new Vector2(100, 100), new Vector2(100, 100), 60));
	}
}
