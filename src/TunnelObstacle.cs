/*
 * Tunnel obstacle with two jobs. Once StartAnimation() is called, it waits out a delay scaled by
 * ship speed and then plays its Animation once. Shoot obstacles also count down hit points from
 * 15. On the last hit, the destroy component found on the same object decides how it disappears.
 */
using UnityEngine;
using UniRx;

public class TunnelObstacle : MonoBehaviour {

    public enum Type{
        Manouver,
        Shoot
    }

    public Type type;
    /// <summary>
    /// Static start value shared by every obstacle; currentHP() divides by it.
    /// </summary>
    private static float startHitPoints = 15;
    private float hitPoints = startHitPoints;
    private bool playedAnimation;

    private bool animationStarted;

    public bool isDestroyed;

    public float animationDelay = -1;

    public TunnelTutorialHand.Gesture tutorialGesture = TunnelTutorialHand.Gesture.None;

	// Use this for initialization
	void Start () {
        // The call maps ship speed 0.2..1 onto a 1.2..0 factor, so faster ships shorten the delay;
        // at speed 1 the delay becomes 0.
        animationDelay *= MathsHelper.Map(TunnelShip.instance.speed, 0.2f, 1, 1.2f, 0f);
	}
	
	// Update is called once per frame
	void Update () {
        // The countdown runs only after StartAnimation(), and playedAnimation keeps the gate
        // animation and its sound one-shot.
        if (!playedAnimation && this.animationStarted) {

            if (animationDelay <= 0) {
                playedAnimation = true;
                var animated = GetComponent<Animation>();

                if (animated != null)
                {
                    animated.Play();
                    SoundManager.instance.playSound(SoundEvent.TUNNELTEST_CLOSE_GATE);
                }
            }

            animationDelay -= Time.deltaTime;
        }
	}

	public void StartAnimation(){
        animationStarted = true;
	}




	public void Hit(){
		
		// Manouver obstacles ignore hits entirely.
		if(type == Type.Shoot){ 
			hitPoints--;

            if (hitPoints == 0) {
                var audio = SoundManager.instance.playRandomSound(SoundEvent.TUNNELTEST_WALL_FALL_DOWN);
                // Volume falls off with distance from the world origin: 0 units gives 1, 200 gives
                // 0.5, and 400 or more gives 0.
                audio.volume = 1f - Mathf.Clamp01(Vector3.Distance(transform.position, Vector3.zero) / 400f);
                // Destroying an obstacle while the tutorial expects a tap completes that tutorial
                // step.
                if (TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.Tap) {
                    TunnelTutorial.instance.obstaclePassed = true;
                    TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
                    TunnelTutorial.instance.tapPassed = true;
                }

                isDestroyed = true;
                // The laser-wall check comes first: it hides only the object carrying the first
                // child BoxCollider. A block wall crashes instead, and any other obstacle
                // deactivates entirely.
                if (GetComponent<TunnelLaserWallDestroy>()) {
                    SoundManager.instance.playSound(SoundEvent.TUNNELTEST_RED_WALL_DISAPPEAR);
                    GetComponentInChildren<BoxCollider>().gameObject.SetActive(false);
                    
                }else if(GetComponent<TunnelBlockWallDestroy>()){
                    GetComponent<TunnelBlockWallDestroy>().Crash();
                }     
                else
                {
                    gameObject.SetActive(false);
                }
            }
		}
	}

    /// <summary>
    /// Fraction of hit points left, e.g. after 3 hits 12 / 15 = 0.8.
    /// </summary>
    public float currentHP() {
        return hitPoints / startHitPoints;
    }
}
