using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attention marker on a button: ShowAfter shows it after a delay, and pressing the button hides
/// it again.
/// </summary>
public class ButtonMarker : MonoBehaviour {

	public GameObject marker;

	void Start() {
		Button button = GetComponent<Button>();
		if (button != null) {
			button.onClick.AddListener(hideMarker);
		}
	}

	public void ShowAfter(float seconds) {
		CancelInvoke("showMarker");
		Invoke("showMarker", seconds);
	}

	void showMarker() {
		if (marker != null) {
			marker.SetActive(true);
			if (SoundManager.instance != null) {
				SoundManager.instance.playSound(SoundEvent.BUTTON_APPEAR);
			}
		}
	}

	void hideMarker() {
		CancelInvoke("showMarker");
		if (marker != null) {
			marker.SetActive(false);
		}
	}
}
