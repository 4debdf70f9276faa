/*
 * Draws a progress value as a bar. The fill is tinted with one of four colours chosen by band, and
 * the mask is widened to 1560 units times the value clamped to 0..1. Each assignment to progress
 * redraws at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class TunnelHitPointBar : MonoBehaviour {
    public RectTransform rectTransform;
    public RectTransform maskTransform;
    public Image fillImage;

    float _progress;
    public float progress {
        get { return _progress; }
        set {
            _progress = value;
            UpdateForProgress();
        }
    }

    void UpdateForProgress() {
        // The bands are below 0.33, below 0.66, below 0.99, and anything else; e.g. 0.5 picks the
        // second colour and a mask 780 wide.
        if (progress < 0.33f) {            
            fillImage.color = new Color(0.949f,0.329f,0.337f,1);        
        } else if (progress < 0.66f) {            
            fillImage.color = new Color(0.894f,0.800f,0.278f,1);    
        } else  if (progress < 0.99f) {            
            fillImage.color = new Color(0.22f,0.831f,0.525f,1);        
        } else {            
            fillImage.color = new Color(1f,1f,1f,1);    
        }
        float value = Mathf.Clamp01(progress);

        maskTransform.sizeDelta = new Vector2(1560 * value, maskTransform.sizeDelta.y);
    }
}
