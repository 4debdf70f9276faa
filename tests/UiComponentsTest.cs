using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The project's own UI components: a power bar's pieces against its threshold, an info text that blocks
// behaviours while open.
[Collection("Engine")]
public class UiComponentsTest
{
	public class Probe : MonoBehaviour { }

	public UiComponentsTest()
	{
		EngineHost.Reset();
	}

	static Color PieceColor(PowerBar bar, int i)
	{
		return bar.transform.Find("Piece " + i).GetComponent<Image>().color;
	}

	[Fact]
	public void PowerBarLightsPiecesForPowerAgainstItsThreshold()
	{
		var parent = new GameObject().AddComponent<RectTransform>();
		var bar = PowerBar.InstantiateBar(10, "", 0.6f, parent, PowerBar.DisplayMode.ThresholdDisplay, false);

		bar.power = 0.35f;
		var below = PieceColor(bar, 0);
		for (int i = 1; i < 4; i++) Assert.Equal(below, PieceColor(bar, i));
		var missing = PieceColor(bar, 4);
		Assert.NotEqual(below, missing);
		Assert.Equal(missing, PieceColor(bar, 5));
		var unlit = PieceColor(bar, 6);
		Assert.NotEqual(missing, unlit);
		Assert.Equal(unlit, PieceColor(bar, 9));
		Assert.True(bar.transform.Find("Threshold").gameObject.activeSelf);

		bar.power = 0.6f;
		var reached = PieceColor(bar, 5);
		Assert.NotEqual(below, reached);
		Assert.Equal(reached, PieceColor(bar, 0));
		Assert.Equal(unlit, PieceColor(bar, 6));
	}

	[Fact]
	public void ClosingInfoTextRestoresDisabledBehavioursAndRaisesOnClose()
	{
		var shown = InfoText.showing;
		var enabledOne = new GameObject().AddComponent<Probe>();
		var disabledOne = new GameObject().AddComponent<Probe>();
		disabledOne.enabled = false;

		var info = InfoText.showMessage("TUTORIALNEW/HELP");
		int closed = 0;
		info.OnClose += () => closed++;
		info.disabledDuringTutorial = new MonoBehaviour[] { enabledOne, null, disabledOne };
		Assert.False(enabledOne.enabled);
		Assert.Equal(shown + 1, InfoText.showing);

		// A tap on the message, in the screen's centre, reaches the tinted background that closes the tip.
		var hits = new System.Collections.Generic.List<RaycastResult>();
		new GameObject("EventSystem").AddComponent<EventSystem>().RaycastAll(new PointerEventData(null) { position = new Vector2(640, 360) }, hits);
		ExecuteEvents.Execute<IPointerClickHandler>(hits[0].gameObject, null, (h, d) => h.OnPointerClick(new PointerEventData(null)));
		Assert.Equal(1, closed);
		Assert.True(enabledOne.enabled);
		Assert.False(disabledOne.enabled);
		Assert.Equal(shown, InfoText.showing);
		EngineHost.Step();
		Assert.True(info == null);
	}
}
