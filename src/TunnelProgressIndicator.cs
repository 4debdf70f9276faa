/*
 * Shows tunnel progress from 0 to 1 as a dot travelling round a circle of radius 96, with a radial
 * track filled to the same amount. Each assignment to progress repositions the dot at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class TunnelProgressIndicator : MonoBehaviour
{
    private float _progress;
    public float progress
    {
        get
        {
            return _progress;
        }
        set
        {
            _progress = value;
            UpdateForProgress();
        }
    }
    public Image track;
    public RectTransform dotTransform;
    private RectTransform rectTransform;
    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // Assigning through the property draws the initial state. It has to come after
        // rectTransform is fetched, because UpdateForProgress reads it.
        progress = 0;
    }
    private void UpdateForProgress()
    {
        // Progress 0 starts the dot at the top, (0, 96), and runs clockwise: 0.25 gives (96, 0).
        // Both coordinates are then shifted by half the rect's size.
        var dotX = Mathf.Sin(_progress * Mathf.PI * 2) * 96;
        var dotY = Mathf.Cos(_progress * Mathf.PI * 2) * 96;
        dotTransform.localPosition = new Vector2(dotX - rectTransform.sizeDelta.x / 2, dotY - rectTransform.sizeDelta.y / 2);
        track.fillAmount = progress;
    }
}
