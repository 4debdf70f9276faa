using System.Collections;
using UnityEngine;

/// <summary>
/// Droid hologram backdrop behind menus and error panels. show() plays its flickering intro from
/// the start; hide() makes it invisible at once, so hide() then show() restarts the intro.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class DroidBackground : MonoBehaviour {

	public float flickerDuration = 0.5f;

	public void show() {
		gameObject.SetActive(true);
		StopAllCoroutines();
		StartCoroutine(flickerIn());
	}

	public void hide() {
		StopAllCoroutines();
		canvasGroup.alpha = 0f;
	}

	CanvasGroup canvasGroup {
		get { return GetComponent<CanvasGroup>(); }
	}

	IEnumerator flickerIn() {
		CanvasGroup group = canvasGroup;
		float start = Time.time;
		while (Time.time - start < flickerDuration) {
			// Random dips over a rising level, like a hologram warming up.
			float level = (Time.time - start) / flickerDuration;
			group.alpha = Random.value < 0.3f ? level * 0.3f : level;
			yield return null;
		}
		group.alpha = 1f;
	}
}
