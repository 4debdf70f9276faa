/*
 * Fades the pilot selection panel in and out through its CanvasGroup over half a second, switching
 * the droid background along with it. Show caches the CanvasGroup that Hide's fade writes to, so
 * Show must run first. Hide deactivates the panel only when its fade completes, but it calls
 * hangar.ShipInfoShow immediately.
 */
using UnityEngine;
using DG.Tweening;

public class SelectPilot : MonoBehaviour
{
	public Hangar hangar;
	public DroidBackground droidBackground;
	private CanvasGroup canvasGroup;

	public void Hide() {
		droidBackground.gameObject.SetActive (false);
		LeanTween.value (gameObject, 1, 0, 0.5f).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float alpha)=>{
				canvasGroup.alpha = alpha;
				SoundManager.instance.fadeIn(SoundEvent.GENERAL_AMBIENT);
                SoundManager.instance.fadeOut(SoundEvent.TUNNELTEST_PILOT_SELECT_AMBIENT);
			}).setOnComplete((object param)=>{
				gameObject.SetActive(false);
			});
		hangar.ShipInfoShow ();
	}

	public void Show() {
		if (canvasGroup == null) {
			canvasGroup = GetComponent<CanvasGroup>();
		}

		droidBackground.gameObject.SetActive (true);
		droidBackground.show ();
		gameObject.SetActive (true);
		LeanTween.value (gameObject, 0, 1, 0.5f).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float alpha)=>{canvasGroup.alpha = alpha;});
        SoundManager.instance.playSound(SoundEvent.HANGAR_CHOOSE_PILOT_APPEAR);
    }
}
