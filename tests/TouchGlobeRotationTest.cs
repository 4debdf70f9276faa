/*
 * Globe resets the engine and adds an event system, a main camera 10 back on z, and a
 * TouchGlobeRotation at the origin. Drag holds the mouse at the screen centre, then moves it 10 px
 * right per frame for ten frames. It returns the globe's front direction, the rotated Vector3.back
 * facing the camera, just before release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Job 34: dragging across a globe turns it so the grabbed point follows the pointer; it spins on after release
// and settles; with rotation not allowed it stays.
[Collection("Engine")]
public class TouchGlobeRotationTest
{
	static TouchGlobeRotation Globe()
	{
		EngineHost.Reset();
		new GameObject("EventSystem").AddComponent<EventSystem>();
		var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -10);
		var globe = new GameObject("Globe").AddComponent<TouchGlobeRotation>();
		EngineHost.Step();
		return globe;
	}

	static Vector3 Drag(TouchGlobeRotation globe)
	{
		Input.SetMousePosition(new Vector3(640, 360, 0));
		Input.SetMouseButton(0, true);
		// Two frames held on the start point register the press before any movement.
		EngineHost.Run(2);
		for (int i = 1; i <= 10; i++)
		{
			Input.SetMousePosition(new Vector3(640 + 10 * i, 360, 0));
			EngineHost.Step();
		}
		// Read before the button is released, so it shows only the turn made during the drag.
		Vector3 front = globe.transform.rotation * Vector3.back;
		Input.SetMouseButton(0, false);
		return front;
	}

	[Fact]
	public void TheGrabbedPointFollowsAndTheSpinSettles()
	{
		TouchGlobeRotation globe = Globe();
		Vector3 front = Drag(globe);
		Assert.True(front.x > 0.05f, "the front of the globe turned towards the pointer: " + front);
		// The pointer moved only along x, so the front should stay level.
		Assert.InRange(front.y, -0.01f, 0.01f);

		EngineHost.Run(10);
		Vector3 after = globe.transform.rotation * Vector3.back;
		Assert.True(after.x > front.x, "it spins on after release");
		EngineHost.Run(120);
		Quaternion settled = globe.transform.rotation;
		EngineHost.Run(10);
		// After 120 settling frames, ten more frames turn the globe by less than 0.01 degrees.
		Assert.True(Quaternion.Angle(settled, globe.transform.rotation) < 0.01f);
	}

	[Fact]
	public void NoRotationWhenNotAllowed()
	{
		TouchGlobeRotation globe = Globe();
		globe.AllowRotation.Value = false;
		Drag(globe);
		EngineHost.Run(10);
		// An exact identity: not even a small turn is allowed.
		Assert.Equal(Quaternion.identity, globe.transform.rotation);
	}
}
