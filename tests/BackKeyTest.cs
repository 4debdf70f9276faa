using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 34: the back key (Escape) presses the newest shown button that listens for it, or quits the game.
[Collection("Engine")]
public class BackKeyTest
{
	static Canvas canvas;

	static Button KeyButton(string name, bool allowMultiple, System.Action clicked)
	{
		var button = new GameObject(name, typeof(RectTransform)).AddComponent<Button>();
		button.transform.SetParent(canvas.transform, false);
		button.onClick.AddListener(() => clicked());
		button.gameObject.AddComponent<ButtonKeyCode>().m_allowTriggerMultiple = allowMultiple;
		return button;
	}

	static void PressBack()
	{
		Input.SetKey(KeyCode.Escape, true);
		EngineHost.Step();
		Input.SetKey(KeyCode.Escape, false);
		EngineHost.Run(12); // the tap is let go 0.1 s after it was pressed
	}

	[Fact]
	public void TheNewestButtonIsPressedUnlessEachAllowsMore()
	{
		EngineHost.Reset();
		canvas = new GameObject("Canvas").AddComponent<Canvas>();
		int older = 0, newer = 0, outside = 0;
		KeyButton("Older", true, () => older++);
		Button newest = KeyButton("Newer", false, () => newer++);
		newest.gameObject.SetActive(false);
		EngineHost.Run(2);
		newest.gameObject.SetActive(true); // a panel shown later
		var loose = new GameObject("NoCanvas", typeof(RectTransform)).AddComponent<Button>();
		loose.onClick.AddListener(() => outside++);
		loose.gameObject.AddComponent<ButtonKeyCode>();
		EngineHost.Step();

		PressBack();
		Assert.Equal(new[] { 0, 1, 0 }, new[] { older, newer, outside });

		newest.GetComponent<ButtonKeyCode>().m_allowTriggerMultiple = true;
		PressBack();
		Assert.Equal(new[] { 1, 2, 0 }, new[] { older, newer, outside });

		newest.interactable = false;
		PressBack();
		Assert.Equal(new[] { 2, 2, 0 }, new[] { older, newer, outside });
	}

	[Fact]
	public void AndroidBackPressesItsTargetOrQuits()
	{
		EngineHost.Reset();
		canvas = new GameObject("Canvas").AddComponent<Canvas>();
		int closed = 0, events = 0;
		Button close = new GameObject("Close", typeof(RectTransform)).AddComponent<Button>();
		close.onClick.AddListener(() => closed++);
		var back = new GameObject("Back").AddComponent<AndroidBackExit>();
		back.targetButton = close;
		back.pressEvents = new Button.ButtonClickedEvent();
		back.pressEvents.AddListener(() => events++);
		EngineHost.Step();

		PressBack();
		Assert.Equal(1, closed);
		Assert.Equal(1, events);
		Assert.False(EngineHost.QuitRequested);

		back.targetButton = null;
		PressBack();
		EngineHost.Run(10);
		Assert.Equal(2, events);
		Assert.True(EngineHost.QuitRequested);
	}
}
