using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Modal yes/no overlay built in code. Either button closes it and then runs its callback; a
/// null callback just closes.
/// </summary>
public class ConfirmationScreen : MonoBehaviour {

	bool answered;

	public static ConfirmationScreen showConfirmation(string message, Action onConfirm, Action onCancel) {

		GameObject host = new GameObject();
		host.name = "Canvas: ConfirmationScreen";
		ConfirmationScreen screen = host.AddComponent<ConfirmationScreen>();

		// The background only blocks taps on what is behind it.
		InfoText.buildOverlay(host, message, 64, new Vector2(1400f, 400f), new Vector2(0f, 150f));

		screen.createButton("ConfirmButton", new Vector2(-200f, -200f), new Color(90f / 255f, 1f, 90f / 255f), onConfirm);
		screen.createButton("CancelButton", new Vector2(200f, -200f), new Color(1f, 60f / 255f, 60f / 255f), onCancel);

		return screen;
	}

	void createButton(string buttonName, Vector2 position, Color color, Action callback) {
		Image image = new GameObject().AddComponent<Image>();
		image.transform.SetParent(transform, false);
		image.name = buttonName;
		image.color = color;
		image.rectTransform.sizeDelta = new Vector2(200f, 200f);
		image.rectTransform.anchoredPosition = position;
		Button button = image.gameObject.AddComponent<Button>();
		button.onClick.AddListener(() => {
			// Only the first answer counts; the overlay is gone at the end of the frame.
			if (answered) {
				return;
			}
			answered = true;
			Destroy(gameObject);
			if (callback != null) {
				callback();
			}
		});
	}
}
