/*
 * Drives the ship's dodge moves and its idle sway. Left, Right, Up and Down check the lock flags
 * and tutorial state, set target rotation and offset vectors, and call StartAnimation(), which
 * derives a duration from ship speed and locks input. Update() eases rotation and position out and
 * back, unlocks input after two durations and ends the move after three. It also sways the parent
 * on Z while idle, and resets everything once the ship has crashed.
 */
using UnityEngine;

public class TunnelShipMovement : MonoBehaviour {

	bool animating =false;
	float animationTicker =0;
	float reverseAnimationTicker =0;
	float animationDuration =0;

    private float _movementShipFactor = 1.5f;

    public bool disabled = false;
    public bool animationDisabled = false;
    public static TunnelShipMovement instance;


    public float movementShipFactor {
        get { return _movementShipFactor; }
        set { _movementShipFactor = value; }
    }


	private TunnelShip _ship;
	/// <summary>
	/// Phase of the idle sway; Left() sets it to 0 and Right() to PI, so the sway restarts from
	/// opposite directions.
	/// </summary>
	float extra=0;

	float rotationProgress;
	float positionProgress;
	/// <summary>
	/// The min vectors stay zero; each direction method sets only the max vectors, which are the
	/// targets the eases run toward.
	/// </summary>
	Vector3 minRotation = Vector3.zero;
	Vector3 maxRotation = Vector3.zero;
	Vector3 minPosition = Vector3.zero;
	Vector3 maxPosition = Vector3.zero;

    public float maxMultiplier;
    public float minManouver;

    public float turnDurationSpeedMultiplier;
    public float turnDurationDefault;

    public TunnelSegmentsController tunnelSegmentController;

	void Awake(){
		instance = this;
	}

	void Start () {

		_ship =GetComponentInChildren<TunnelShip>();


        // These assignments overwrite whatever the inspector held for the four public tuning
        // fields.
        maxMultiplier = 3.4f;
        minManouver = 2.61f;

        turnDurationDefault = 1.2f;
        turnDurationSpeedMultiplier = 0.7f;
	}
	float currentRotation;

	// Update is called once per frame
	void Update () {

        // After a crash the early return also skips the idle sway, so the parent keeps its last
        // tilt.
        if (_ship.hasCrashed) {

            animating = false;
			animationDisabled = false;

			rotationProgress = 0;
			positionProgress = 0;

            return;
        }

        var delta = Time.deltaTime;
		if (animating) {

			animationTicker+=delta;
			reverseAnimationTicker+=delta;


			// Because reverseAnimationTicker starts at minus duration, this fires three durations
			// after the move began.
			if(reverseAnimationTicker >animationDuration*2 ){

				rotationProgress = 0;
				positionProgress = 0;

				animating =false;
				transform.rotation = Quaternion.Euler(minRotation);
			} else {
				

				// This reaches 1 after two durations and about 1.5 when the move ends.
				float cyclerProgress = MathsHelper.Map(animationTicker, 0, animationDuration*2, 0, 1);
				// The exponent is 2^(-maneuver × 3.4 - 2.61); with maneuver 0 that is about 0.164,
				// and a power below 1 widens the top of the 0..1 bump.
				float ease = movementEasing(cyclerProgress, -_ship.maneuver* maxMultiplier - minManouver);
				
				float sinus = ease;
				
				float backEasing =0;
				// Past 0.6 the curve becomes backIn of a ramp from 1 at 0.6 to 0 at 1.5, easing
				// back with a slight dip below zero near the end.
				if(cyclerProgress >.6f){
					sinus = MathsHelper.Map(cyclerProgress, .6f, 1.5f, 1,0);
					
					sinus = backIn(sinus);
				}
				// After two durations new input is accepted even though the return ease is still
				// running.
				if(cyclerProgress >1f){
					animationDisabled =false;
				}
				backEasing = sinus;
				float val1 = 0;
				// Horizontal moves use the eased bump for rotation. Vertical moves use one full
				// sine wave over the first two durations, and after that val1 stays 0 so the
				// rotation settles back.
				if(maxPosition.y==0){
					val1 = sinus;// goes back and forth on X axis
				} else {
					//Vehicle hit up-down
					if(cyclerProgress <1f){
					//if moving up an down
						
						cyclerProgress = MathsHelper.Map(animationTicker, 0, animationDuration*2, 0, 1);
						
						// At 0.75 both branches give -1, so the switch to the backIn tail is
						// continuous.
						if(cyclerProgress>0.75f){
							sinus = Mathf.Sin(cyclerProgress*Mathf.PI*2);
							float val3 = backIn(-sinus);
							val1 = -val3;
						} else {
							sinus = Mathf.Sin(cyclerProgress*Mathf.PI*2);
							val1 = sinus;// goes back and forth on X axis
						}
						
					}
				}


				// Rotation closes 30% of the gap each frame and position 10%, so the motion trails
				// its curve and the smoothing depends on frame rate.
				rotationProgress = Mathf.Lerp ( rotationProgress, val1, .3f);




				transform.rotation =  Quaternion.Euler (  MathsHelper.MapVector3( rotationProgress, minRotation, maxRotation) );
				
				

				// Position always follows backEasing, which is why vertical moves also rise or
				// drop and then return.
				positionProgress= Mathf.Lerp ( positionProgress, backEasing, .1f);

				transform.position = MathsHelper.MapVector3 ( positionProgress, minPosition, maxPosition );
			
			

			}

			
		}

		if (!animating) {
			// The sway phase advances 4 radians per second, and the parent eases 2% per frame
			// toward sin(phase) mapped onto 0..3 degrees of Z.
			extra +=delta*4;
			float phaseSinus = Mathf.Sin(extra);

			currentRotation = Mathf.Lerp( currentRotation, phaseSinus, 0.02f);

		}else {
			// During a move the sway target is 0, so the tilt fades out.
			float phaseSinus=0 ;
			currentRotation = Mathf.Lerp( currentRotation, phaseSinus, 0.02f);
		}

		transform.parent.localRotation = Quaternion.Euler ( MathsHelper.MapVector3 ( currentRotation, Vector3.zero, new Vector3(0,0,3) ) );
	}

	public void Left(){
        // A running move or an external disable blocks all four directions.
        if(disabled || animationDisabled)return;
        
        // In the tutorial every swipe marks itself passed and removes its hint. If a different
        // gesture is currently expected, the move stops there.
        if (TunnelTutorial.instance.showTutorial) {
            TunnelTutorial.instance.obstaclePassed = true;
            TunnelTutorial.instance.leftSwipePassed = true;
            tunnelSegmentController.removeTutorial("left");

            if (TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeLeft)
                TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
            else if (TunnelTutorial.instance.currentGesture != TunnelTutorialHand.Gesture.None)
                return;
        }

        SoundManager.instance.playSound(SoundEvent.TUNNELTEST_TURN_LEFT);

		maxRotation = new Vector3(-10, 0, 90);
		maxPosition = new Vector3(-6, 0, 0);
		extra =0;
		StartAnimation();
	}

	public void Right(){
		if(disabled || animationDisabled)return;
		if(TunnelTutorial.instance.showTutorial){
			TunnelTutorial.instance.obstaclePassed = true;
			TunnelTutorial.instance.rightSwipePassed = true;
			tunnelSegmentController.removeTutorial("right");
			if(TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeRight)
				TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
			else if(TunnelTutorial.instance.currentGesture != TunnelTutorialHand.Gesture.None)
                return;
		}

        SoundManager.instance.playSound(SoundEvent.TUNNELTEST_TURN_RIGHT);

        maxRotation = new Vector3(-10, 0, -90);
		maxPosition = new Vector3(6, 0, 0);
		extra = Mathf.PI;
		StartAnimation();
	}
	
	
	public void Up(){
		if(disabled ||animationDisabled )return;


		if(TunnelTutorial.instance.showTutorial){
			TunnelTutorial.instance.obstaclePassed = true;
			TunnelTutorial.instance.upSwipePassed = true;
			tunnelSegmentController.removeTutorial("up");
			if(TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeUp)
				TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
			else if(TunnelTutorial.instance.currentGesture != TunnelTutorialHand.Gesture.None)
                return;
		}

        SoundManager.instance.playSound(SoundEvent.TUNNELTEST_TURN_UP);

        maxRotation = new Vector3(-15, 0, 0);
        maxPosition = new Vector3(0, 4.5f, 0);
        
        StartAnimation();
	}
	public void Down(){
		if(disabled || animationDisabled)return;

		if(TunnelTutorial.instance.showTutorial){
			TunnelTutorial.instance.obstaclePassed = true;
			TunnelTutorial.instance.downSwipePassed = true;
			tunnelSegmentController.removeTutorial("down");
			if(TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeDown)
				TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
			else if(TunnelTutorial.instance.currentGesture != TunnelTutorialHand.Gesture.None)
                return;
		}

        SoundManager.instance.playSound(SoundEvent.TUNNELTEST_TURN_DOWN);

        maxRotation = new Vector3(15, 0, 0);
        maxPosition = new Vector3(0, -4.5f, 0);


        StartAnimation();
	}
	
	void StartAnimation (){
        // At speed 1 the duration is 1.2 - 0.7 = 0.5 s, so input unlocks at 1.0 s and the move
        // ends at 1.5 s; at speed 0 it lasts 3.6 s.
        float speedReduction = Mathf.Clamp01(_ship.speed) * turnDurationSpeedMultiplier;
        animationDuration = turnDurationDefault - speedReduction;
        reverseAnimationTicker =-animationDuration;
		animating = true;
		animationDisabled = true;
		animationTicker  = 0;

	}

	
	/// <summary>
	/// Back-out ease with overshoot 1.7; it maps 0 to 0 and 1 to 1.
	/// </summary>
	float backOut(float t){
		
		float s = 1.7f;
		t = t - 1; return t * t * ( ( s + 1 ) * t + s ) + 1;
		
	}
	/// <summary>
	/// Back-in ease with s = 1.2; it maps 0 to 0 and 1 to 1, and dips below zero for small t, e.g.
	/// 0.5 gives -0.025.
	/// </summary>
	float backIn(float t){
		float s = 1.2f;
		return t * t * ( ( s + 1 ) * t - s );
	}
	
	/// <summary>
	/// Cosine bump that is 0 at x = 0 and x = 1 and peaks at 1 when x = 0.5, raised to the power
	/// 2^factor.
	/// </summary>
	float movementEasing( float x , float factor){
		float originalSin =2;
		originalSin = (0.5f - 0.5f*Mathf.Cos(Mathf.PI*x*2));
		
		float exponent=2;

		exponent = Mathf.Pow(2f, factor);
		
		float newSin =0;
		newSin = Mathf.Pow(originalSin, exponent);
		
		return newSin;
	}
	
	/// <summary>
	/// Elastic ease-out: it gives 0 at t = 0 and settles toward 1 with decaying oscillation, with
	/// period p.
	/// </summary>
	public static float EaseOutElastic( float t, float p = 0.3f ) { return Mathf.Pow( 2, -10f * t ) * Mathf.Sin( ( t - p / 4f ) * ( Mathf.PI * 2f ) / p ) + 1f; }
}
