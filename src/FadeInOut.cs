using UnityEngine;

public class FadeInOut : MonoBehaviour {
	private CanvasGroup _canvasGroup;
	private int sign = 1;
	// Use this for initialization
	void Start () {
		_canvasGroup = gameObject.GetComponent<CanvasGroup>();
	}
	
	// Update is called once per frame
	void Update () {

		// Flips direction at either bound, so alpha pulses between 0 and 1 at 0.005 per frame,
		// making the speed frame-rate dependent.
		if( _canvasGroup.alpha >= 1F || _canvasGroup.alpha <= 0F)
		{
			sign = sign * -1;
		}

		// With sign starting at 1, the first step lowers alpha, so a panel starting opaque fades
		// out first.
		_canvasGroup.alpha -= 0.005F * sign;
	}
}
