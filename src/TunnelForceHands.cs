/*
 * Raises and lowers an animated hand from a progress value that callers feed in and Update drains
 * by 0.01 each frame, firing forceStart/forceStop when it crosses 0.1.
 */
using UnityEngine;

public class TunnelForceHands : MonoBehaviour {

	public Animator animatorController;

	bool animating = false;
	float progress = 0;

	public void UpdateHandProgress(float progress){
		this.progress = Mathf.Lerp( this.progress, progress, .1f);
	}

	void Update () {
		progress-=.01f;
		progress = Mathf.Clamp01(progress);


		if (progress <= 0.1) {
			if(animating){
				animatorController.SetTrigger ("forceStop");
				animating =false;
			}
		} else if (progress>0.1  && !animating) {
			animatorController.SetTrigger ("forceStart");
			animating = true;
		}
		// Lerp clamps, so any progress of 0.25 or more holds y at -5, and 0.1 gives -40 + 35 × 0.4
		// = -26.
		transform.position = new Vector3(transform.position.x, Mathf.Lerp(-40, -5, progress*4), transform.position.z);

	}


}
