using UnityEngine;

public class DroidHappyState : StateMachineBehaviour {

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// Clears the flag set by showHappy so the state does not restart.
		animator.SetBool ("happy", false);
	}

}

public class DroidSpinIntroComplete : StateMachineBehaviour {

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// Expects a DroidSpinner on the animator's parent; spinning starts once the intro state
		// exits.
		var droidSpinner = animator.transform.parent.GetComponent<DroidSpinner> ();
		droidSpinner.startRotating ();
	}

}
