/*
 * Turns horizontal drags into yaw of the main camera, with momentum after release and limits that
 * depend on the screen's aspect ratio. Each frame does one of three things: it plays a scripted
 * turn toward targetRotation, follows the finger, or lets the last swipe speed decay. The
 * resulting rotation goes to the main camera and the optional second camera. A parallax object is
 * turned by the change in rotation, and an audio mixer volume drops the further rotation sits from
 * 4.5 degrees.
 */
using UnityEngine;
using UnityEngine.Audio;

using System.Collections.Generic;

public class CameraSwipeController : MonoBehaviour
{
    private const float SWIPE_SCALE_BASE_CAMERA_HEIGHT_PIXELS = 750f;
    private const float TARGET_FRAMERATE = 1f/60f;

    public GameObject backGround;
    
    public Camera secondCamera;    
    private Camera _camera;
	private Vector2 _lastPos;
	public float moveSensitivity = 7f;
	public float rotation;
    public float oldRotation;
	public bool invertMove = true;
    public bool touchDisabled;
    public bool touchDisabledAfterAnimation;

	public float maxRotation = 360f;
	public float minRotation = -360f;

	public float targetRotation;
	public float targetRotationDelay;
	public float targetRotationVelocity = 0.1f;

    public GameObject parallaxObject;
    public float parallaxSpeed = 0.01f;

    private float easingSpeed = 0.85f;
    private bool currentlyEasing;
    private int numberOfEasingFrames = 5;
    private Vector2 delta;
    private LinkedList<Vector2> recentPositions = new LinkedList<Vector2>();

	public AudioMixer droidTalk;
	private float initialVolume;
	private float modifiedVolume;

	#region properties

	private float ViewportScale
	{
		get
		{
			// Scales pixel motion to a 750-pixel-high screen: at 1500 pixels a 100-pixel drag
			// counts as 50.
			return SWIPE_SCALE_BASE_CAMERA_HEIGHT_PIXELS / Camera.main.pixelHeight;
		}
	}

    #endregion

    #region MonoBehaviour

    // Use this for initialization
    void Start ()
	{
        _camera = Camera.main;
        // Maps Euler angles above the limit to negative degrees; for example, 350 with a limit of
        // 10 becomes -10.
        rotation =  _camera.transform.rotation.eulerAngles.y > maxRotation ? _camera.transform.rotation.eulerAngles.y -360 : _camera.transform.rotation.eulerAngles.y;

        if (parallaxObject != null)
        {
            Vector3 parralaxPoint = _camera.transform.position;
            parralaxPoint.z = -14.4f;
            parallaxObject.transform.RotateAround(parralaxPoint, Vector3.up, minRotation);
        }

        delta = new Vector2(0, 0);

        float currentAspectRatio = (float) Screen.width / (float) Screen.height;
        float wideAspectRatio = 1.250936f;
       
        float diff = currentAspectRatio - wideAspectRatio;

        // Each unit the aspect ratio exceeds 1.250936 narrows both limits by 13 degrees; at 16:9
        // (about 1.778) the defaults become about ±353.15.
        maxRotation = ((diff * -1) * 13) +  maxRotation;
        minRotation = (diff * 13) +  minRotation;

		if (droidTalk != null) 
		{
			droidTalk.GetFloat ("Volume", out initialVolume);
		}
    }

    // Update is called once per frame
    void Update ()
	{

		if (touchDisabled)
		{
			if (targetRotationDelay <= 0)
			{
				rotation = Mathf.Lerp (rotation, targetRotation, targetRotationVelocity);
				if (rotation < targetRotation + 0.1f && rotation > targetRotation - 0.1f)
				{
					// When rotation is within 0.1 degrees of the target, input stays blocked only
					// if touchDisabledAfterAnimation is set.
					touchDisabled = touchDisabledAfterAnimation;
				}
			}
			else
			{
                targetRotationDelay -= Time.deltaTime;
            }
        }
        else if (InputHelper.inputIsDown() || currentlyEasing)
        {
			if (InputHelper.inputStarted ())
			{
				_lastPos = InputHelper.inputPosition ();
				currentlyEasing = false;
				recentPositions.Clear ();
			}
			else
			{
				if (currentlyEasing)
				{
					// Decays by 15% per 1/60 second whatever the frame rate; at 30 fps each frame
					// multiplies by 0.85 squared, about 0.72.
					delta = delta * Mathf.Pow(this.easingSpeed, Time.deltaTime / TARGET_FRAMERATE);
				}
				else
				{
					// Keeps the five newest positions, newest first, so Last is the position from
					// about five frames back.
					recentPositions.AddFirst (InputHelper.inputPosition ());
					if (recentPositions.Count > numberOfEasingFrames) {
						recentPositions.RemoveLast ();
					}

					delta = (_lastPos - InputHelper.inputPosition ()) * ViewportScale;
				}

				_lastPos = InputHelper.inputPosition ();

				rotation += delta.x * moveSensitivity * TARGET_FRAMERATE;
				if (rotation < minRotation)
				{
					rotation = minRotation;
				}
				else if (rotation > maxRotation)
				{
					rotation = maxRotation;
				}
            }
        }
		else if (InputHelper.inputEnded ())
        {
            currentlyEasing = true;

            if ((recentPositions.Last != null))
            {
                // Oldest minus last has the same sign as a drag delta, so the momentum keeps the
                // swipe's direction over its final frames.
                delta = (recentPositions.Last.Value - _lastPos) * ViewportScale;
            }
        }
        if (parallaxObject != null)
        {
            parallaxObject.transform.RotateAround(_camera.transform.position, Vector3.up, (rotation - oldRotation) * moveSensitivity * parallaxSpeed);
            oldRotation = rotation;
        }

        _camera.transform.rotation = Quaternion.Euler (new Vector3(0f, rotation, 0f));

        if (secondCamera != null)
        {
            secondCamera.transform.rotation = _camera.transform.rotation;
        }

		if (droidTalk != null)
		{
			// Each degree away from 4.5 takes 0.3 off the starting value: rotation 14.5 gives
			// initialVolume minus 3.
			modifiedVolume = initialVolume - 0.3f * Mathf.Abs (rotation - 4.5f);
			droidTalk.SetFloat ("Volume", modifiedVolume);
		}
	}

    #endregion
}
