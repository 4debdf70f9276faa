/*
 * Drives the Animator's integer parameter NextState to pick random idle variations and reaction
 * animations. Update watches layer 0. After a random wait in the base idle state it picks a state
 * number. Once the animator leaves idle, it clears the wait and resets NextState to 0, so the next
 * return to idle starts a new wait. The play methods set NextState at once, and their loop flags
 * keep later idle picks in the same reaction group.
 */
using UnityEngine;
using System;

public class AnimatorControllerScript : MonoBehaviour
{
	private Animator anim;
	/// <summary>
	/// Zero is a sentinel meaning no wait is scheduled; Update schedules one on the next frame
	/// spent in base idle.
	/// </summary>
	private float targetIdleTime = 0;
	private int nextState = 0;
	private bool loopHappy = false;
	private bool loopForce = false;
	private bool loopDisappointed = false;

	public float minimumIdleTime = 1.0f;
	public float maximumIdleTime = 3.0f;

	int baseStateHash = Animator.StringToHash("Base Layer.Base Idle");

	private void Awake() {
		anim = GetComponent<Animator>();
		setNewTargetTime ();
	}

	private void Update() {

		AnimatorStateInfo currentBaseState = anim.GetCurrentAnimatorStateInfo(0);

		// The nextState == 0 check keeps a pick made by a play method or an earlier frame from
		// being replaced before the animator leaves idle. Integer Random.Range excludes its upper
		// bound, so the groups are 1–4, 5–7, 8–10 and 11–13. If several loop flags are set, happy
		// wins over disappointed, which wins over force.
		if(currentBaseState.fullPathHash == baseStateHash && Time.time > targetIdleTime && targetIdleTime != 0 && nextState == 0) {

			if (loopHappy) {
				nextState = UnityEngine.Random.Range (5, 8);
			} else if (loopDisappointed) {
				nextState = UnityEngine.Random.Range (8, 11);
			} else if (loopForce) {
				nextState = UnityEngine.Random.Range (11, 14);
			} else {
				nextState = UnityEngine.Random.Range (1, 5);
			}


			anim.SetInteger("NextState", nextState);
		}
		else if(currentBaseState.fullPathHash == baseStateHash && targetIdleTime == 0) {
			setNewTargetTime ();
		}
		else if(currentBaseState.fullPathHash != baseStateHash && targetIdleTime != 0) {
			targetIdleTime = 0;
			nextState = 0;
			anim.SetInteger("NextState", nextState);
		}
	}


	private void setNewTargetTime() {
		// Float Random.Range includes both ends, so at Time.time 10 with the default limits the
		// next pick comes between 11 and 13 seconds.
		targetIdleTime = Time.time + UnityEngine.Random.Range(minimumIdleTime, maximumIdleTime);
	}


	public void playHappyAnimation(bool shouldLoop) {
		loopHappy = shouldLoop;
		nextState = UnityEngine.Random.Range (5, 8);
		anim.SetInteger("NextState", nextState);

	}

	public void playDisappointedAnimation(bool shouldLoop) {
		loopDisappointed = shouldLoop;
		nextState = UnityEngine.Random.Range (8, 11);
		anim.SetInteger("NextState", nextState);

	}


	public void playForceReactAnimation(bool shouldLoop) {
		loopForce = shouldLoop;
		nextState = UnityEngine.Random.Range (11, 14);
		anim.SetInteger("NextState", nextState);

	}



	public void playFallForward() {
		anim.Play ("FallFront");
	}

	public void playFallForwardStandUp() {
		anim.Play("FallFrontStandUp");
	}

	public void playFallBack() {
		anim.Play("FallBack");
	}

	public void playFallBackStandUp() {
		anim.Play("FallBackStandUp");
	}

}
