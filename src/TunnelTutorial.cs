/*
 * Drives the tunnel's gesture hints, with one hint object for each gesture kind. Awake publishes
 * the instance statically. ShowTutorialForGesture activates the hint for a gesture and remembers
 * it in currentTransform. HideTutorial deactivates that hint, and it also runs when obstaclePassed
 * turns from false to true. Per-gesture completion flags live in PlayerPrefs as 1 or 0 and persist
 * between sessions. Reset clears all five flags.
 */
using UnityEngine;

public class TunnelTutorial : MonoBehaviour
{
    public static TunnelTutorial instance;
    public RectTransform leftSwipeTransform;
    public RectTransform rightSwipeTransform;
    public RectTransform upSwipeTransform;
    public RectTransform downSwipeTransform;
    public RectTransform tapTransform;
    public bool showTutorial = true;
    /// <summary>
    /// Starts true, so the setter hides nothing until the value has first been set to false.
    /// </summary>
    private bool _obstaclePassed = true;
    public bool obstaclePassed
    {
        get
        {
            return _obstaclePassed;
        }
        set
        {
            // Only a false-to-true change hides the hint. Repeated true assignments, or any change
            // to false, leave it as it is.
            if( _obstaclePassed == false && value == true)
            {
                HideTutorial();
            }
            _obstaclePassed = value;
        }
    }

    public bool leftSwipePassed
    {
        get
        {
            // A key that was never written reads as 0, so on a fresh install every gesture counts
            // as not passed.
            return PlayerPrefs.GetInt("tunnel_tutorial_left_swipe_passed") == 1 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt("tunnel_tutorial_left_swipe_passed", value == true ? 1 : 0);
        }
    }
    public bool rightSwipePassed
    {
        get
        {
            return PlayerPrefs.GetInt("tunnel_tutorial_right_swipe_passed") == 1 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt("tunnel_tutorial_right_swipe_passed", value == true ? 1 : 0);
        }
    }
    public bool downSwipePassed
    {
        get
        {
            return PlayerPrefs.GetInt("tunnel_tutorial_down_swipe_passed") == 1 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt("tunnel_tutorial_down_swipe_passed", value == true ? 1 : 0);
        }
    }
    public bool upSwipePassed
    {
        get
        {
            return PlayerPrefs.GetInt("tunnel_tutorial_up_swipe_passed") == 1 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt("tunnel_tutorial_up_swipe_passed", value == true ? 1 : 0);
        }
    }
    public bool tapPassed
    {
        get
        {
            return PlayerPrefs.GetInt("tunnel_tutorial_tap_passed") == 1 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt("tunnel_tutorial_tap_passed", value == true ? 1 : 0);
        }
    }
    /// <summary>
    /// Covers the four swipes only; tapPassed is not part of this check.
    /// </summary>
    public bool passedAllSwipe
    {
        get
        {
            return leftSwipePassed && rightSwipePassed && upSwipePassed && downSwipePassed;
        }
    }

    public TunnelTutorialHand.Gesture currentGesture = TunnelTutorialHand.Gesture.None;
    public RectTransform currentTransform;
    
    
    private void Awake()
    {
        // Whichever instance runs Awake last is the one other code reaches through instance.
        instance = this;
    }
    
    
    void Start()
    {
        
    }

    /// <summary>
    /// Writes 0 to each key, which reads back the same as a key that was never set.
    /// </summary>
    public void Reset()
    {
        tapPassed = false;
        upSwipePassed = false;
        downSwipePassed = false;
        rightSwipePassed = false;
        leftSwipePassed = false;
        
    }
    
    /// <summary>
    /// Gesture.None matches no branch, so currentTransform keeps its previous value and that
    /// earlier hint is activated again.
    /// </summary>
    public void ShowTutorialForGesture( TunnelTutorialHand.Gesture gesture )
    {
        if( gesture == TunnelTutorialHand.Gesture.SwipeLeft )
        {
            currentTransform = leftSwipeTransform;
        }
        else if( gesture == TunnelTutorialHand.Gesture.SwipeRight )
        {
            currentTransform = rightSwipeTransform;
        }
        else if( gesture == TunnelTutorialHand.Gesture.SwipeDown )
        {
            currentTransform = downSwipeTransform;
        }
        else if( gesture == TunnelTutorialHand.Gesture.SwipeUp )
        {
            currentTransform = upSwipeTransform;
        }
        else if( gesture == TunnelTutorialHand.Gesture.Tap )
        {
            currentTransform = tapTransform;
        }
        currentTransform.gameObject.SetActive( true );
    }
    
    public void HideTutorial()
    {
        // Guards the case where no hint has been shown yet.
        if( currentTransform != null )
        {
            currentTransform.gameObject.SetActive( false );
        }
    }
}
