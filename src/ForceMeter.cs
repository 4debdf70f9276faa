/*
 * Shows the player's force level as a progress bar, badge and title. updateForceMeter first draws
 * the state from before the last acquired points, then, when points were gained and a
 * ScreenTransition exists, tweens the displayed number up to the current total after 0.7 seconds.
 * Every intermediate value passes through updatePoints, which resizes the bar and, when the level
 * changes, swaps sprites and plays a badge spin, a pulsing circle and a title cross-fade.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceMeter : MonoBehaviour {

    public CameraSwipeController cameraSwipeController;
    public DroidMenu droidMenu;

    public Text forceNumber;
    public Text forceTitle;

    public Image badgeIcon;
    public Image badgeFrame;
    public Image badgeCircle;
    public Image animationIcon;

    public Image infoIcon;

    public RectTransform forceBarTransform;
    public AudioSource levelupSound;

    /// <summary>
    /// Bar width at 0 and 100 percent progress.
    /// </summary>
    private float minWidth = 30;
    private float maxWidth = 900;

    /// <summary>
    /// Static, so it is shared by every instance; updatePoints compares against it to detect a
    /// level change.
    /// </summary>
    static private ForceLevel previousForceLevel;
    private int oldPoints;

	// Use this for initialization
	void Start () {
        updateForceMeter();
	}

    public void updateForceMeter()
    {

        badgeCircle.gameObject.SetActive(false);
        animationIcon.gameObject.SetActive(false);
        // Points before the latest gain, e.g. a total of 1500 with 300 acquired gives 1200.
        oldPoints = ForcePointsManager.Instance.totalForcePoints() - ForcePointsManager.Instance.getAcquiredPoints();
        previousForceLevel = ForcePointsManager.Instance.forceLevelForPoints(oldPoints);

        badgeFrame.sprite = previousForceLevel.badgeFrameSprite;
        badgeIcon.sprite = previousForceLevel.badgeIconSprite;
        infoIcon.sprite = previousForceLevel.iconSprite;
        forceTitle.text = previousForceLevel.displayName.ToUpper();
        // Animates only when points were gained and a ScreenTransition object exists; the meter is
        // drawn at oldPoints either way.
        if (oldPoints != ForcePointsManager.Instance.totalForcePoints() && FindObjectsOfType(typeof(ScreenTransition)).Length > 0)
        {
            Invoke("increasePoints", 0.7f);
        }
        updatePoints(oldPoints);
    }

    private void increasePoints()
    {

        SoundManager.instance.playSound(SoundEvent.FORCE_METER_INCREASE);

        // Tweens from oldPoints to the total over one second; each value is truncated to int
        // before drawing.
        LeanTween.value(gameObject, x =>
        {
            updatePoints((int)x);
        },
            (float)oldPoints, (float)ForcePointsManager.Instance.totalForcePoints(), 1f).setEase(LeanTweenType.easeOutQuad);
    }

    private void updatePoints(int points)
    {
        forceNumber.text = points.ToString();

        ForceLevel level = ForcePointsManager.Instance.forceLevelForPoints(points);
        ForceLevel nextLevel = ForcePointsManager.Instance.nextForceLevel(level);

        // Fraction of the way from this level's threshold to the next, clamped to 0..1; e.g.
        // thresholds 1000 and 2000 with 1500 points give 0.5, so the width is 0.5 × 870 + 30 =
        // 465.
        float width_percentage = (points - level.requiredPoints) / (float)(nextLevel.requiredPoints - level.requiredPoints);
        width_percentage = Mathf.Clamp(width_percentage, 0f, 1f);
        forceBarTransform.sizeDelta = new Vector2(width_percentage * (maxWidth - minWidth) + minWidth, forceBarTransform.sizeDelta.y);

        ForceLevel newLevel = ForcePointsManager.Instance.forceLevelForPoints(points);

        // Runs only when a value lands in a different level than the one last drawn, so a single
        // tween can trigger it several times.
        if (previousForceLevel != newLevel)
        {
            previousForceLevel = newLevel;
            badgeFrame.sprite = newLevel.badgeFrameSprite;
            badgeIcon.sprite = newLevel.badgeIconSprite;
            infoIcon.sprite = newLevel.iconSprite;
            badgeCircle.gameObject.SetActive(true);
            animationIcon.gameObject.SetActive(true);
            // Enabled but fully transparent; updateBadgeCircle brings the alpha up once its
            // delayed tween starts.
            badgeCircle.canvasRenderer.SetAlpha(0f);
            animationIcon.canvasRenderer.SetAlpha(0f);

            float duration = 0.8f;

            animationIcon.sprite = newLevel.badgeIconSprite;

            forceTitle.CrossFadeAlpha(0, 0.3f, true);
            // Spins the badge frame two full turns about Y over 0.8 seconds.
            LeanTween.value(gameObject, x =>
                            {
                                updateBadgeRotation(x);
                            },
                            0, 360 * 2, duration).setEase(LeanTweenType.easeOutQuad);

            // Starts at 0.48 seconds, which is 0.6 of the duration, and hides the circle and icon
            // when it finishes.
            LeanTween.value(gameObject, x =>
                            {
                                updateBadgeCircle(x);
                            },
                            0, 1, duration).setEase(LeanTweenType.easeInOutSine).setDelay(duration * 0.6f).setOnComplete(() =>
                            {
                                completedBadgeAnimation();
                            });
            // Empty tween used as a timer: after 0.75 seconds, when the 0.3-second fade-out is
            // over, it sets the new title and fades it back in.
            LeanTween.value(gameObject, x =>
                            {
                            },
                            0, 0, 0f).setDelay(
                              0.75f
                            ).setOnComplete(_ =>
                            {
                                forceTitle.text = newLevel.displayName.ToUpper();
                                forceTitle.CrossFadeAlpha(1, 0.3f, true);
                            });

            levelupSound.Play();
        }
    }

    private void completedBadgeAnimation()
    {
        badgeCircle.gameObject.SetActive(false);
        animationIcon.gameObject.SetActive(false);
    }

    private void updateBadgeRotation(float rotation)
    {
        badgeFrame.rectTransform.localRotation = Quaternion.Euler(new Vector3(0, rotation, 0));
    }

    private void updateBadgeCircle(float value)
    {
        // Value 0 gives scale 0.7 and alpha 0.5; value 1 gives scale 2.7 and alpha -0.5, so the
        // alpha reaches zero near value 0.71.
        float scale = value * 2 + 0.7f;
        float alpha = -value * value + 0.5f;
        badgeCircle.rectTransform.localScale = new Vector3(scale, scale, 1);
        animationIcon.rectTransform.localScale = new Vector3(scale, scale, 1);
        badgeCircle.canvasRenderer.SetAlpha(alpha);
        animationIcon.canvasRenderer.SetAlpha(alpha);
    }


    public void showInfoScreen()
    {
        // Blocks camera swipes and the droid menu while the info screen is open; its
        // OnDestroyCallBack re-enables them.
        enableCameraAndDroid(false);
        ForceMeterInfo.showForceMeterInfo().OnDestroyCallBack = delegate()
        {
            enableCameraAndDroid(true);
        };

        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_PROGRESS_SCREEN, null, true, true);
    }


    public void testMeter()
    {
        // Adds 1200 points, redraws, then animates to the new total directly, without the
        // ScreenTransition check.
        ForcePointsManager.Instance.addForcePoints(1200);
        updateForceMeter();
        LeanTween.value(gameObject, x =>
        {
            updatePoints((int)x);
        },
            (float)oldPoints, (float)ForcePointsManager.Instance.totalForcePoints(), 1f).setEase(LeanTweenType.easeOutQuad);
    }

    private void enableCameraAndDroid(bool b)
    {
        // Either reference may be unassigned; null ones are skipped.
        if (cameraSwipeController != null)
        {
            cameraSwipeController.enabled = b;
        }
        if (droidMenu != null)
        {
            droidMenu.canBeShown = b;
        }
    }
}
