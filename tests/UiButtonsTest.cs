/*
 * Tests three button components built in code, each driven with pointer events delivered directly.
 * A Switch, whose Button is found on its object without the test adding one, flips state and
 * slides its parts. A DelayedButtonCallback fires its event once, after a delay counted from the
 * press. A MultiGraphicButton applies its colour state to its extra graphics as well.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Jobs 7 and 34 (settings switches, button behaviours): the game's own buttons, pressed the way the host delivers pointer events.
[Collection("Engine")]
public class UiButtonsTest
{
    static RectTransform Rect(string name, Vector2 size, Transform parent = null)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null) rt.SetParent(parent, false);
        rt.sizeDelta = size;
        return rt;
    }

    [Fact]
    public void SwitchFlipsOnClickAndSlidesItsKnobToTheEnd()
    {
        EngineHost.Reset();
        var root = Rect("Switch", new Vector2(100, 40));
        var sw = root.gameObject.AddComponent<Switch>();
        sw.knob = Rect("Knob", new Vector2(20, 20), root);
        sw.selectedBackground = Rect("On", new Vector2(0, 40), root);
        sw.notSelected = Rect("Off", new Vector2(0, 40), root);
        bool? reported = null;
        // Keeps the last value the switch reports, so each click can be checked.
        sw.switchUpdate = on => reported = on;
        EngineHost.Step();

        // The state and the callback change at once; only the sliding takes frames.
        root.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
        Assert.True(sw.on);
        Assert.Equal(true, reported);

        // After 60 frames of animation, the two backgrounds' widths, 95 and 5, add up to the
        // switch's 100.
        EngineHost.Run(60);
        // On: the knob ends a quarter of its width past the right edge; the filled part reaches its right side.
        Assert.InRange(sw.knob.anchoredPosition.x, 34.8f, 35.2f);
        Assert.InRange(sw.selectedBackground.sizeDelta.x, 94.8f, 95.2f);
        Assert.InRange(sw.notSelected.sizeDelta.x, 4.8f, 5.2f);

        root.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
        EngineHost.Run(60);
        Assert.False(sw.on);
        Assert.Equal(false, reported);
        // Switched off, the knob settles near -55, within 0.2.
        Assert.InRange(sw.knob.anchoredPosition.x, -55.2f, -54.8f);
    }

    [Fact]
    public void DelayedButtonFiresOnceWhenTheDelaySincePressHasPassed()
    {
        EngineHost.Reset();
        var go = Rect("Button", new Vector2(50, 50)).gameObject;
        var button = go.AddComponent<Button>();
        var delayed = go.AddComponent<DelayedButtonCallback>();
        // The delay is counted from pointer down, not from release or click.
        delayed.delayTime = 0.8f;
        delayed.buttonEvent = new Button.ButtonClickedEvent();
        var calls = 0;
        delayed.buttonEvent.AddListener(() => calls++);
        EngineHost.Step();

        var pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerDownHandler);
        EngineHost.Run(18); // released after 0.3 s
        ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerUpHandler);
        button.OnPointerClick(pointer);
        // Press at frame 0 and release after 18 frames; 24 more frames bring it to 0.7 s, short of
        // 0.8, so nothing has fired. 12 more frames bring it to 0.9 s, and the event fires once
        // despite two clicks.
        button.OnPointerClick(pointer); // ignored while the first call waits
        EngineHost.Run(24);
        Assert.Equal(0, calls);

        EngineHost.Run(12);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void MultiGraphicButtonTintsEveryGraphicWithItsState()
    {
        EngineHost.Reset();
        var go = Rect("Button", new Vector2(50, 50)).gameObject;
        var background = go.AddComponent<Image>();
        var icon = Rect("Icon", new Vector2(20, 20), go.transform).gameObject.AddComponent<Image>();
        go.AddComponent<AdditionalButtonGraphics>().additionalTargetGraphics = new Graphic[] { icon };
        var button = go.AddComponent<MultiGraphicButton>();
        button.targetGraphic = background;
        button.colors = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = Color.yellow,
            pressedColor = Color.red,
            disabledColor = Color.gray,
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
        EngineHost.Step();

        ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
        // The pressed colour shows at once on both graphics despite the 0.1 fade duration.
        Assert.Equal(Color.red, background.canvasRenderer.GetColor());
        Assert.Equal(Color.red, icon.canvasRenderer.GetColor());

        // Turning off interactable switches both graphics to the disabled colour straight away.
        button.interactable = false;
        Assert.Equal(Color.gray, background.canvasRenderer.GetColor());
        Assert.Equal(Color.gray, icon.canvasRenderer.GetColor());
    }
}
