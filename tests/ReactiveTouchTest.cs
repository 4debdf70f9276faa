using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("Engine")]
public class ReactiveTouchTest
{
	static ReactiveTouch MakeScene()
	{
		EngineHost.Reset();
		new GameObject("EventSystem").AddComponent<EventSystem>();
		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		var touch = new GameObject("Touch").AddComponent<ReactiveTouch>();
		EngineHost.Step();
		return touch;
	}

	[Fact]
	public void AQuickPressAndReleaseInPlaceIsAClick()
	{
		var touch = MakeScene();
		var clicks = new List<Vector2>();
		UniRx.ObservableExtensions.Subscribe(touch.Click, x => clicks.Add(x));

		Input.SetMousePosition(new Vector3(100, 120, 0));
		Input.SetMouseButton(0, true);
		EngineHost.Run(3);
		Assert.Empty(clicks);
		Input.SetMouseButton(0, false);
		EngineHost.Run(2);

		Assert.Equal(new[] { new Vector2(100, 120) }, clicks);
	}

	[Fact]
	public void TwoFingersMovingApartPinchOut()
	{
		var touch = MakeScene();
		var pinch = touch.Pinch;
		EngineHost.Run(2);

		Input.SetTouches(new Touch { position = new Vector2(100, 100), phase = TouchPhase.Began },
			new Touch { position = new Vector2(200, 100), phase = TouchPhase.Began });
		EngineHost.Step();
		Input.SetTouches(new Touch { position = new Vector2(50, 100), phase = TouchPhase.Moved },
			new Touch { position = new Vector2(250, 100), phase = TouchPhase.Moved });
		EngineHost.Run(2);

		// The mean distance of the fingers from their centre grew from 50 to 100 pixels.
		Assert.Equal(50f, pinch.Value);
	}
}
