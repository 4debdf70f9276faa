using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Droid tip overlay built in code from a localisation key. A tap anywhere closes it. While it is
/// open, showing counts it and the behaviours given in disabledDuringTutorial are switched off;
/// closing restores their previous enabled state, raises OnClose and destroys the overlay.
/// </summary>
public class InfoText : MonoBehaviour {

	public static int showing = 0;

	public event Action OnClose;

	MonoBehaviour[] _disabledDuringTutorial = new MonoBehaviour[0];
	bool[] _wasEnabled = new bool[0];
	bool closed;

	public MonoBehaviour[] disabledDuringTutorial {
		get { return _disabledDuringTutorial; }
		set {
			restoreBehaviours();
			_disabledDuringTutorial = value ?? new MonoBehaviour[0];
			_wasEnabled = new bool[_disabledDuringTutorial.Length];
			for (int i = 0; i < _disabledDuringTutorial.Length; i++) {
				// Entries may be missing (an empty inspector slot or a GetComponent miss).
				if (_disabledDuringTutorial[i] != null) {
					_wasEnabled[i] = _disabledDuringTutorial[i].enabled;
					_disabledDuringTutorial[i].enabled = false;
				}
			}
		}
	}

	public static InfoText showMessage(string localizationKey) {

		GameObject host = new GameObject();
		host.name = "Canvas: InfoText";
		InfoText infoText = host.AddComponent<InfoText>();

		// The tinted background is the close button, so a tap anywhere closes the tip.
		Button closeButton = buildOverlay(host, LocalizationManager.Instance.Translate(localizationKey), 48, new Vector2(1400f, 600f), Vector2.zero).gameObject.AddComponent<Button>();
		closeButton.onClick.AddListener(infoText.close);

		showing++;

		if (SoundManager.instance != null) {
			SoundManager.instance.fadeIn(SoundEvent.INFO_TEXT_AMBIENT);
		}

		return infoText;
	}

	// The overlays built in code (this tip, ConfirmationScreen): a screen-space canvas above the rest
	// (above the ForceMeterInfo overlay), a tinted background over the whole screen and the message.
	internal static Image buildOverlay(GameObject host, string message, int fontSize, Vector2 textSize, Vector2 textPosition) {
		Canvas canvas = host.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		canvas.sortingOrder = 10000;
		host.AddComponent<GraphicRaycaster>();

		CanvasScaler scaler = host.AddComponent<CanvasScaler>();
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		scaler.referenceResolution = new Vector2(2560, 1440);

		Image background = new GameObject().AddComponent<Image>();
		background.transform.SetParent(canvas.transform, false);
		background.name = "Background";
		background.rectTransform.anchorMin = Vector2.zero;
		background.rectTransform.anchorMax = Vector2.one;
		background.rectTransform.sizeDelta = Vector2.zero;
		background.color = new Color(0, 4f / 255f, 50f / 255f, 0.7019608f);

		Text text = new GameObject().AddComponent<Text>();
		text.transform.SetParent(canvas.transform, false);
		text.name = "Message";
		text.raycastTarget = false;
		text.text = message;
		text.font = Resources.Load<Font>("Fonts/BladiTwoCondensed4F-Bold");
		text.fontSize = fontSize;
		text.color = new Color(184f / 255f, 246f / 255f, 1f);
		text.alignment = TextAnchor.MiddleCenter;
		text.horizontalOverflow = HorizontalWrapMode.Wrap;
		text.rectTransform.sizeDelta = textSize;
		text.rectTransform.anchoredPosition = textPosition;
		return background;
	}

	public void close() {
		if (closed) {
			return;
		}
		closed = true;
		showing--;

		if (SoundManager.instance != null) {
			SoundManager.instance.fadeOut(SoundEvent.INFO_TEXT_AMBIENT);
		}

		restoreBehaviours();
		Destroy(gameObject);

		if (OnClose != null) {
			OnClose();
		}
	}

	void OnDestroy() {
		// A scene change destroys an open tip without a tap; it no longer counts as showing.
		if (!closed) {
			closed = true;
			showing--;
		}
	}

	void restoreBehaviours() {
		for (int i = 0; i < _disabledDuringTutorial.Length; i++) {
			if (_disabledDuringTutorial[i] != null) {
				_disabledDuringTutorial[i].enabled = _wasEnabled[i];
			}
		}
		_disabledDuringTutorial = new MonoBehaviour[0];
		_wasEnabled = new bool[0];
	}
}
