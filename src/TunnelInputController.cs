/*
 * Turns touches and keys into swipe, click and press callbacks that other scripts assign to the
 * public delegates. A touch that begins records its time and position and reports a press. When it
 * ends, it reports a release and is classed as a swipe if it was quick and long enough, or as a
 * click if it barely moved. Keyboard keys raise the same callbacks in parallel, and any touch also
 * hides the tutorial.
 */
using UnityEngine;

public class TunnelInputController : MonoBehaviour
{
	public delegate void InputDelegate();
	public delegate void InputPressedDelegate(bool pressed);

	public InputDelegate OnSwipeUp;
	public InputDelegate OnSwipeDown;
	public InputDelegate OnSwipeLeft;
	public InputDelegate OnSwipeRight;
	public InputDelegate OnClick;
	public InputPressedDelegate OnPressed;


    private Vector2 fingerStartPos = Vector2.zero;

    float fingerStartTime;
    /// <summary>
    /// Cleared when a touch is canceled, so that touch cannot count as a swipe.
    /// </summary>
    bool isSwipe;
    /// <summary>
    /// Screen distance in pixels that a touch must exceed to be a swipe; a touch shorter than this
    /// counts as a click.
    /// </summary>
    private float minSwipeDist = 50;

    /// <summary>
    /// Seconds within which a swipe must end.
    /// </summary>
    private float maxSwipeTime = .5f;

    void Update()
    {
        if (Input.touchCount > 0)
        {
			TunnelTutorial.instance.HideTutorial();
            // All touches share one start time and position, so a new touch restarts the gesture
            // of any other touch.
            foreach (var touch in Input.touches)
            {
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        /* this is a new touch */
                        isSwipe = true;
                        fingerStartTime = Time.time;
                        fingerStartPos = touch.position;
                        OnPressed(true);
                        break;

                    case TouchPhase.Canceled:
                        /* The touch is being canceled */
                        isSwipe = false;
                        break;

                    case TouchPhase.Ended:

                        OnPressed(false);


                        float gestureTime = Time.time - fingerStartTime;
                        float gestureDist = (touch.position - fingerStartPos).magnitude;

                        // For example, 80 pixels in 0.3 s is a swipe, while 80 pixels in 0.7 s is
                        // neither a swipe nor a click; a movement of exactly 50 is also neither.
                        if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist)
                        {
                            Vector2 direction = touch.position - fingerStartPos;
                            Vector2 swipeType = Vector2.zero;

                            // The larger axis decides, e.g. a movement of (60, -40) is a right
                            // swipe; a tie counts as vertical.
                            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                            {
                                // the swipe is horizontal:
                                swipeType = Vector2.right * Mathf.Sign(direction.x);
                            }
                            else {
                                // the swipe is vertical:
                                swipeType = Vector2.up * Mathf.Sign(direction.y);
                            }

                            if (swipeType.x != 0.0f)
                            {
                                if (swipeType.x > 0.0f)
                                {
                                    OnSwipeRight();
                                }
                                else {
                                    OnSwipeLeft();
                                }

                            }

                            if (swipeType.y != 0.0f)
                            {
                                if (swipeType.y > 0.0f)
                                {
                                    OnSwipeUp();
                                }
                                else {
                                    OnSwipeDown();
                                }

                            }
                        } else if (gestureDist < minSwipeDist) {
                            OnClick();
                        }

                        break;

                }
            }

        }


        // The else-if chain handles at most one key action per frame, with the space release
        // checked first; pressing space both clicks and reports a press.
        if (Input.GetKeyUp("space"))
            OnPressed(false);
		else if (Input.GetKeyDown("space"))
        {
            OnClick();
            OnPressed(true);
        }
        else if (Input.GetKeyDown("a") || Input.GetKeyDown("left"))
			OnSwipeLeft();
		else if (Input.GetKeyDown("d") || Input.GetKeyDown("right"))
			OnSwipeRight ();
		else if (Input.GetKeyDown("s") || Input.GetKeyDown("down"))
			OnSwipeDown ();
		else if (Input.GetKeyDown("w") || Input.GetKeyDown("up"))
			OnSwipeUp ();
    }
}
