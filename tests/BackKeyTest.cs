using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 34 (back key): Escape presses the close button of the screen shown last, and only buttons on a visible canvas;
// buttons that allow it are pressed together; Android's back presses its target button or quits.
[Collection("Engine")]
public class BackKeyTest
{
    // A screen with a close button, built hidden as the scenes hold it.
    static Button CloseButton(string screen)
    {
        var canvas = new GameObject(screen).AddComponent<Canvas>();
        canvas.gameObject.SetActive(false);
        var button = new GameObject("Close").AddComponent<Image>().gameObject.AddComponent<Button>();
        button.transform.SetParent(canvas.transform, false);
        button.gameObject.AddComponent<ButtonKeyCode>();
        return button;
    }

    static void Show(Button close, bool shown = true)
    {
        close.transform.parent.gameObject.SetActive(shown);
        EngineHost.Run(10);
    }

    static void PressBack()
    {
        Input.SetKey(KeyCode.Escape, true);
        EngineHost.Step();
        Input.SetKey(KeyCode.Escape, false);
        EngineHost.Run(30);
    }

    [Fact]
    public void BackPressesTheNewestVisibleCloseButton()
    {
        EngineHost.Reset();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var first = CloseButton("First Screen");
        var second = CloseButton("Second Screen");
        // Shown once and hidden (as the scene starts), then shown again in order; the time of each showing ranks the buttons.
        Show(first);
        Show(second);
        Show(first, false);
        Show(second, false);
        Show(first);
        Show(second);
        int firstClicks = 0, secondClicks = 0;
        first.onClick.AddListener(() => firstClicks++);
        second.onClick.AddListener(() => secondClicks++);

        PressBack();
        Assert.Equal(0, firstClicks);
        Assert.Equal(1, secondClicks);

        second.GetComponentInParent<Canvas>().enabled = false;
        PressBack();
        Assert.Equal(1, firstClicks);
        Assert.Equal(1, secondClicks);
    }

    [Fact]
    public void ButtonsThatAllowItArePressedTogether()
    {
        EngineHost.Reset();
        var first = CloseButton("First Screen");
        var second = CloseButton("Second Screen");
        Show(first);
        Show(second);
        first.GetComponent<ButtonKeyCode>().m_allowTriggerMultiple = true;
        second.GetComponent<ButtonKeyCode>().m_allowTriggerMultiple = true;
        int clicks = 0;
        first.onClick.AddListener(() => clicks++);
        second.onClick.AddListener(() => clicks++);

        PressBack();
        Assert.Equal(2, clicks);
    }

    [Fact]
    public void AndroidBackPressesItsTargetOrQuits()
    {
        EngineHost.Reset();
        new GameObject("Canvas").AddComponent<Canvas>();
        int closed = 0, events = 0;
        var close = new GameObject("Close", typeof(RectTransform)).AddComponent<Button>();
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
        Assert.Equal(2, events);
        Assert.True(EngineHost.QuitRequested);
    }
}
