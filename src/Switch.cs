/*
 * Implements a toggle switch that adds its own Button in Awake. Each click flips on, which fires
 * switchUpdate, and then sets a target position for the knob. While animating, Update moves the
 * knob toward that target and resizes the two background rects so that they follow it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Switch : MonoBehaviour
{
    public delegate void SwitchUpdate(bool on);
    public SwitchUpdate switchUpdate;

    private bool _on;
    /// <summary>
    /// Every assignment fires switchUpdate, even when the value is unchanged. Setting on does not
    /// move the knob; UpdateForState has to be called for that.
    /// </summary>
    public bool on { get { return _on; } set { _on = value; if (switchUpdate != null) { switchUpdate(_on); } } }

    public RectTransform knob;
    public RectTransform selectedBackground;
    public RectTransform notSelected;

    private bool animating;
    private Vector2 knobTargetPosition;
    private float animationSpeed = 0.4f;

    void Awake()
    {
        var button = gameObject.AddComponent<Button>();
        button.onClick.AddListener(() =>
        {
            Toggle();
        });
    }

    void Start()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        // The selected width runs from the left edge to the knob's right edge, and notSelected
        // takes the rest. With a width of 100, a knob x of 20 and a knob width of 30, this gives
        // 50 + 20 + 15 = 85, leaving 15.
        selectedBackground.sizeDelta = new Vector2(rectTransform.sizeDelta.x / 2.0f + knob.anchoredPosition.x + knob.sizeDelta.x / 2.0f, selectedBackground.sizeDelta.y);
        notSelected.sizeDelta = new Vector2(rectTransform.sizeDelta.x - selectedBackground.sizeDelta.x, notSelected.sizeDelta.y);
    }

    void Update()
    {
        if (animating)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            // Each frame covers a fraction of the remaining distance: 40% when animated, and all
            // of it at 1.0, which lands the knob in a single frame.
            float knobX = Mathf.Lerp(knob.anchoredPosition.x, knobTargetPosition.x, animationSpeed);
            knob.anchoredPosition = new Vector2(knobX, knob.anchoredPosition.y);
            selectedBackground.sizeDelta = new Vector2(rectTransform.sizeDelta.x / 2.0f + knob.anchoredPosition.x + knob.sizeDelta.x / 2.0f, selectedBackground.sizeDelta.y);
            notSelected.sizeDelta = new Vector2(rectTransform.sizeDelta.x - selectedBackground.sizeDelta.x, notSelected.sizeDelta.y);
            // Animation stops once the knob is within 0.1 units of the target.
            if (knobX < knobTargetPosition.x + .1 && knobX > knobTargetPosition.x - .1)
            {
                animating = false;
            }
        }
    }

    private void Toggle()
    {
        on = !on;
        UpdateForState();
    }

    public void UpdateForState(bool animated = true)
    {
        animating = true;
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (animated)
        {
            animationSpeed = 0.4f;
        }
        else
        {
            animationSpeed = 1.0f;
        }
        if (on)
        {
            // With a width of 100 and a knob width of 20, the on target is 50 − 15 = 35 and the
            // off target is −50 − 5 = −55.
            knobTargetPosition = new Vector2(rectTransform.sizeDelta.x / 2.0f - knob.sizeDelta.x * 0.75f, 0);
        }
        else
        {
            knobTargetPosition = new Vector2(-rectTransform.sizeDelta.x / 2.0f - knob.sizeDelta.x * 0.25f, 0);
        }
    }
}
