using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 34 (touch): the game's touch stream (camera swipes, pinch, builder drags) leaves out presses that start on the UI.
[Collection("Engine")]
public class TouchOverUiTest
{
    [Fact]
    public void APressOnAButtonIsIgnoredAndAPressBesideItIsTracked()
    {
        EngineHost.Reset();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var button = new GameObject("Button").AddComponent<Image>();
        button.gameObject.AddComponent<Button>();
        var rt = button.rectTransform;
        rt.SetParent(canvas.transform, false);
        rt.sizeDelta = new Vector2(200, 100);
        rt.anchoredPosition = new Vector2(-300, 0); // centred 340 px from the left edge of a 1280x720 screen
        var touch = new GameObject("Touch").AddComponent<ReactiveTouch>();
        EngineHost.Step();

        Input.SetMousePosition(new Vector3(340, 360, 0));
        Input.SetMouseButton(0, true);
        EngineHost.Step();
        Assert.False(touch.AnyActive.Value);
        Input.SetMouseButton(0, false);
        EngineHost.Step();

        Input.SetMousePosition(new Vector3(900, 360, 0));
        Input.SetMouseButton(0, true);
        EngineHost.Step();
        Assert.True(touch.AnyActive.Value);
        Assert.Equal(new Vector2(900, 360), touch.CurrentPosition.Value);
    }
}
