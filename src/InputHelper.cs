using UnityEngine;

/// <summary>
/// One pointer for mouse and touch: a single touch when there is one, the left mouse button
/// otherwise. A tap is a press released within TAP_MAX_DURATION seconds that moved less than
/// TAP_MAX_MOVE of the screen height.
/// </summary>
public static class InputHelper
{
    const float TAP_MAX_DURATION = 0.5f;
    const float TAP_MAX_MOVE = 0.05f;

    static Vector2 _pressPosition;
    static float _pressTime;
    static bool _pressTracked;

    static bool IsTouch { get { return Input.touchCount == 1; } }

    public static bool inputIsDown()
    {
        if (IsTouch)
        {
            var phase = Input.touches[0].phase;
            return phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
        }
        return Input.touchCount == 0 && Input.GetMouseButton(0);
    }

    public static bool inputStarted()
    {
        if (IsTouch)
        {
            return Input.touches[0].phase == TouchPhase.Began;
        }
        return Input.touchCount == 0 && Input.GetMouseButtonDown(0);
    }

    public static bool inputEnded()
    {
        if (IsTouch)
        {
            var phase = Input.touches[0].phase;
            return phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
        }
        return Input.touchCount == 0 && Input.GetMouseButtonUp(0);
    }

    public static Vector2 inputPosition()
    {
        return Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
    }

    /// <summary>
    /// True in the frame a tap ends. The press is seen only by a caller asking every frame.
    /// </summary>
    public static bool didTap()
    {
        Track();
        return _pressTracked && inputEnded()
            && Time.unscaledTime - _pressTime <= TAP_MAX_DURATION
            && (inputPosition() - _pressPosition).magnitude < TAP_MAX_MOVE * Screen.height;
    }

    static void Track()
    {
        if (inputStarted())
        {
            _pressTracked = true;
            _pressPosition = inputPosition();
            _pressTime = Time.unscaledTime;
        }
        else if (!inputIsDown() && !inputEnded())
        {
            _pressTracked = false;
        }
    }
}
