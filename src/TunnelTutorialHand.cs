/*
 * Plays a looping hand animation for one gesture. Time builds up in animationProgress and wraps
 * over a cycle of startDelay + animationDuration + endDelay, which is 1.2 s with the defaults. For
 * swipes, the canvas group fades in during startDelay, the hand moves with an eased motion during
 * animationDuration, and then it fades out during endDelay. For a tap, the hand stays still while
 * the swipe image grows and fades over the whole cycle.
 */
using UnityEngine;

public class TunnelTutorialHand : MonoBehaviour
{
    public UnityEngine.UI.Image swipeImage;
    public RectTransform swipeContainerImage;
    private RectTransform handImage;
    private float animationProgress;
    public float animationDuration = 0.6f;
    public float startDelay = 0.3f;
    public float endDelay = 0.3f;
    
    public enum Gesture
    {
        SwipeLeft,
        SwipeRight,
        SwipeUp,
        SwipeDown,
        Tap,
        None
    }
    public Gesture gesture;
    
    // Use this for initialization
    void Start()
    {
        handImage = GetComponent<RectTransform>();
        // The CanvasGroup must be on the same object; Update writes its alpha for every gesture
        // except taps.
        canvasGroup = GetComponent<CanvasGroup>();
    }
    
    float fullAnimationDuration
    {
        get
        {
            return (animationDuration + startDelay + endDelay);
        }
    }
    CanvasGroup canvasGroup;
    void Update()
    {
        if( !gameObject.activeSelf )
        {
            return;
        }
        animationProgress += Time.deltaTime;
        
        // Subtracts whole cycles, so a large frame delta still lands inside the cycle: 1.3 s with
        // a 1.2 s cycle becomes 0.1 s.
        while( animationProgress > fullAnimationDuration )
        {
            animationProgress -= fullAnimationDuration;
        }

        // Taps skip the fade, so the group's alpha is left at whatever it already holds.
        if (gesture != Gesture.Tap)
        {
            if( animationProgress < startDelay )
            {
                canvasGroup.alpha = MathsHelper.Map( animationProgress, 0, startDelay, 0, 1 );
            }
            else if (animationProgress > startDelay + animationDuration)
            {
                canvasGroup.alpha = MathsHelper.Map(animationProgress, startDelay + animationDuration, fullAnimationDuration, 1, 0);
            }
        }

        
        // Worked example with the defaults: at 0.6 s, (0.6 − 0.3) / 0.6 = 0.5, and squaring gives
        // 0.25 for an ease-in. The clamp holds the hand at its start pose during startDelay and at
        // its end pose during endDelay.
        var multiplier = MathsHelper.Map( animationProgress - startDelay, 0, animationDuration, 0, 1 );
        multiplier = Mathf.Clamp01( multiplier );
        multiplier = multiplier * multiplier;
        if( gesture == Gesture.SwipeLeft )
        {
            // As multiplier goes from 0 to 1, the hand's x runs from 350 to −350; at 0.25 it is
            // 175.
            handImage.localPosition = new Vector3( -700 * (multiplier - 0.5f), 0, 0 );
            // The swipe image goes from x = 100 to x = −300. All four swipe branches use this same
            // horizontal path.
            swipeImage.GetComponent<RectTransform>().localPosition = new Vector3( -400 * (multiplier - 0.5f) - 100, 0, 0 );
        }
        else if( gesture == Gesture.SwipeRight )
        {
            handImage.localPosition = new Vector3(700 * (multiplier - 0.5f), 0, 0);
            swipeImage.GetComponent<RectTransform>().localPosition = new Vector3(-400 * (multiplier - 0.5f) -100, 0, 0);
        }
        else if( gesture == Gesture.SwipeUp )
        {
            // The hand stays at x = 200 while y rises from −350 to 150; the down branch below
            // mirrors this from 150 to −350.
            handImage.localPosition = new Vector3( 200, 500 * (multiplier - 0.5f) - 100, 0 );
            swipeImage.GetComponent<RectTransform>().localPosition = new Vector3(-400 * (multiplier - 0.5f) - 100, 0, 0);
        }
        else if( gesture == Gesture.SwipeDown )
        {
            handImage.localPosition = new Vector3( 200, -500 * (multiplier - 0.5f) - 100, 0 );
            swipeImage.GetComponent<RectTransform>().localPosition = new Vector3(-400 * (multiplier - 0.5f) - 100, 0, 0);
        }
        else if( gesture == Gesture.Tap )
        {
            handImage.localPosition = new Vector3(200, -200, 0);
            // A tap replaces the eased value with a linear one across the whole cycle, so the
            // image's scale grows from 0 to 1. Its alpha goes from full at half scale down to zero
            // at full scale.
            multiplier = MathsHelper.Map(animationProgress, 0, fullAnimationDuration, 0, 1);
            swipeImage.GetComponent<RectTransform>().localScale = new Vector3(multiplier, multiplier, multiplier);
            var newColor = swipeImage.color;
            newColor.a = MathsHelper.Map(multiplier, 0.5f, 1, 1, 0);
            swipeImage.color = newColor;
        }
    }
}
