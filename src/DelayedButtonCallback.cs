/*
 * Re-fires a Button's click as buttonEvent no sooner than delayTime after the pointer went down,
 * ignoring clicks while one is pending.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DelayedButtonCallback:MonoBehaviour, IPointerDownHandler {
	public Button.ButtonClickedEvent buttonEvent;
	public float delayTime = 0.8f;
	float downTimeStamp;
	bool isInDelayedCall = false;
	
	public void OnPointerDown(PointerEventData eventData) {
		downTimeStamp = Time.time;
	}

	void Start() {
		Button myButton = GetComponent<Button>();
		myButton.onClick.AddListener(() => {
			if (!isInDelayedCall){
				isInDelayedCall = true;
				// With delayTime 0.8, a release 0.3 s after down waits the remaining 0.5 s.
				float deltaTime = Time.time - downTimeStamp;
				LeanTween.delayedCall(deltaTime>delayTime?0f:delayTime-deltaTime,() => {
					buttonEvent.Invoke();
					isInDelayedCall = false;
				});
			}
		});
	}
}
