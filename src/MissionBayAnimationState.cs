/*
 * Plays sound effects in step with character idle animations. Attached to an animator state, it
 * starts the sounds picked by characterAnim when the state is entered and stops them when the
 * state is left. Some sounds start at once and others after fixed delays. Animators on objects
 * whose name contains r2d2 get no sounds, and Yoda adds a mumble when looking right.
 */
using UnityEngine;

public class MissionBayAnimationState : StateMachineBehaviour
{
    public enum CharacterIdleAnim
    {
        LOOK_RIGHT,
        LOOK_AT_FOOT,
        LOOK_LEFT_RIGHT,
        LOOK_AT_ARM,
        APPLAUSE,
        ARMS_OUT,
        JUMP,
		GET_HIT
    }

    /// <summary>
    /// Set on the state's behaviour asset. GET_HIT has no branch on enter or exit, so it plays
    /// nothing.
    /// </summary>
    public CharacterIdleAnim characterAnim;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(isR2D2(animator))
        {
            return;
        }

		if(characterAnim == CharacterIdleAnim.LOOK_RIGHT)
		{
			SoundManager.instance.playSound(SoundEvent.CHARACTER_HEAD_RIGHT);
			// The second sound is scheduled 2.1 s after entry; the delays are fixed values, not
			// derived from the state's speed or length.
			SoundManager.instance.playSoundDelayed(SoundEvent.CHARACTER_HEAD_RIGHT_MIDDLE, 2.1f);
            if(isYoda(animator))
            {
                SoundManager.instance.playSound(SoundEvent.CHARACTER_YODA_MUMBLE);
            }
		}
		else if(characterAnim == CharacterIdleAnim.LOOK_AT_FOOT)
		{
            SoundManager.instance.playSound(SoundEvent.CHARACTER_HEAD_DOWN);
			SoundManager.instance.playSoundDelayed(SoundEvent.CHARACTER_FOOT_FLOOR, 0.61f);
			SoundManager.instance.playSoundDelayed(SoundEvent.CHARACTER_HEAD_UP, 2.1f);
		}
		else if(characterAnim == CharacterIdleAnim.LOOK_LEFT_RIGHT)
		{
			SoundManager.instance.playSound(SoundEvent.CHARACTER_HEAD_RIGHT);
			SoundManager.instance.playSoundDelayed(SoundEvent.CHARACTER_HEAD_LEFT, 1.12f);
			SoundManager.instance.playSoundDelayed(SoundEvent.CHARACTER_HEAD_LEFT_MIDDLE, 2.55f);
		}
		else if(characterAnim == CharacterIdleAnim.LOOK_AT_ARM)
		{
			SoundManager.instance.playSound(SoundEvent.CHARACTER_HEAD_RIGHT);
			SoundManager.instance.playSoundDelayed(SoundEvent.CHARACTER_HEAD_RIGHT_MIDDLE, 1.1f);
		}
		else if(characterAnim == CharacterIdleAnim.APPLAUSE)
		{
			SoundManager.instance.playSound(SoundEvent.CHARACTER_APPLAUSE);
		}
		else if(characterAnim == CharacterIdleAnim.ARMS_OUT)
		{
			SoundManager.instance.playSound(SoundEvent.CHARACTER_ARMS_OUT);
		}
        else if(characterAnim == CharacterIdleAnim.JUMP)
        {
            SoundManager.instance.playSound(SoundEvent.CHARACTER_JUMP);
        }
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(isR2D2(animator))
        {
            return;
        }

        // Stops the events of the four head-turning branches; APPLAUSE, ARMS_OUT, JUMP and the
        // Yoda mumble get no stop call here.
        if(characterAnim == CharacterIdleAnim.LOOK_RIGHT)
		{
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_RIGHT);
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_RIGHT_MIDDLE);
		}
		else if(characterAnim == CharacterIdleAnim.LOOK_AT_FOOT)
		{
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_DOWN);
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_FOOT_FLOOR);
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_UP);
		}
		else if(characterAnim == CharacterIdleAnim.LOOK_LEFT_RIGHT)
		{
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_RIGHT);
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_LEFT);
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_LEFT_MIDDLE);
		}
		else if(characterAnim == CharacterIdleAnim.LOOK_AT_ARM)
		{
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_RIGHT);
			SoundManager.instance.stopSound(SoundEvent.CHARACTER_HEAD_RIGHT_MIDDLE);
		}
	}

    private bool isYoda(Animator animator)
    {
        // Case-insensitive name match on the animator's own object: a clone named
        // "Minifig_Yoda(Clone)" lowers to "minifig_yoda(clone)" and matches.
        return animator.gameObject.name.ToLower().IndexOf("yoda") > -1;
    }

    private bool isR2D2(Animator animator)
    {
        // Same name test as isYoda; a match skips both enter and exit, so R2D2 figures are silent
        // for every idle animation.
        return animator.gameObject.name.ToLower().IndexOf("r2d2") > -1;
    }
}
