/*
 * MakeScene resets the engine and adds an event system, a main camera and a ReactiveTouch, then
 * steps one frame. Each test sets mouse or touch state through Input's setters and reads one
 * stream: Click from a mouse press and release, Pinch from two touches, and the low-pass filter's
 * Vector and Magnitude from a steady drag.
 */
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
		// No click while the button is still held.
		Assert.Empty(clicks);
		Input.SetMouseButton(0, false);
		EngineHost.Run(2);

		// The click carries the position where the button went down and came up.
		Assert.Equal(new[] { new Vector2(100, 120) }, clicks);
	}

	[Fact]
	public void TwoFingersMovingApartPinchOut()
	{
		var touch = MakeScene();
		var pinch = touch.Pinch;
		EngineHost.Run(2);

		// Both fingers start 50 pixels from their centre at (150, 100).
		Input.SetTouches(new Touch { position = new Vector2(100, 100), phase = TouchPhase.Began },
			new Touch { position = new Vector2(200, 100), phase = TouchPhase.Began });
		EngineHost.Step();
		Input.SetTouches(new Touch { position = new Vector2(50, 100), phase = TouchPhase.Moved },
			new Touch { position = new Vector2(250, 100), phase = TouchPhase.Moved });
		EngineHost.Run(3); // the pinch is sent a frame after the frame that saw it (DelayFrame(1) begun at its end)

		// The mean distance of the fingers from their centre grew from 50 to 100 pixels.
		Assert.Equal(50f, pinch.Value);
	}

	[Fact]
	public void TheLowPassFilterFollowsTheDragSpeedAndSettlesAfterRelease()
	{
		var touch = MakeScene();
		var filter = new GameObject("Filter").AddComponent<ReactiveTouchLowPassFilter>();
		filter.reactiveTouch = touch;
		EngineHost.Step();

		Input.SetMousePosition(new Vector3(100, 100, 0));
		Input.SetMouseButton(0, true);
		for (int i = 1; i <= 60; i++)
		{
			Input.SetMousePosition(new Vector3(100 + 6 * i, 100, 0)); // 360 pixels a second
			EngineHost.Step();
		}
		// A tenth of 360 is 36, and the range allows 3 either side.
		Assert.InRange(filter.Vector.Value.x, 33f, 39f); // a tenth of the speed
		Assert.InRange(filter.Vector.Value.y, -0.5f, 0.5f);

		Input.SetMouseButton(0, false);
		EngineHost.Run(60);
		// After release the filtered magnitude falls below 0.1 within 60 frames.
		Assert.True(filter.Magnitude.Value < 0.1f);
	}
}
