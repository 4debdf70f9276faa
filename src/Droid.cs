/*
 * Drives a droid along Bezier spline paths between connected waypoints. At each waypoint it picks
 * a random connected target and path, spins in place until it faces the path, then advances along
 * the spline over moveDuration seconds while facing the spline tangent and tilting its body. The
 * flags _isRotating, _isMoving and _isDroidMoving form a small state machine that Update reads
 * each frame. Arrival raises OnDroidArrived and chains straight into the next leg. The head swings
 * independently, looping sounds follow flag changes, and lookAtUser/startMoving pause and resume
 * the route by stashing the travel heading.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DroidPart {
	public Transform startPiece;
	public Transform endPiece;
	public Vector3 startPos;
	public Quaternion startRot;
}
public class Droid : MonoBehaviour {

	public Transform floor;
	public Transform droidContainer;
	public Transform droidBody;
	public  float moveDuration = 10f;
	public Transform waypointsContainer;
	public Animator droidAnimator;

	/// <summary>
	/// Taken from the floor's forward axis; its negation is the up vector for every LookRotation,
	/// keeping the droid upright relative to the floor.
	/// </summary>
	private Vector3 _gravity_dir;
	private Waypoint _targetWaypoint;
	public Waypoint startWaypoint;
	private List<Waypoint> _waypoints = new List<Waypoint>();
	private BezierSpline _currentPath;
	private float _splineProgress;
	private bool _isMoving;
	private bool _isRotating;
	private bool _goingForwardOnSpline = true;
	private Quaternion _targetRotation;
	/// <summary>
	/// Pitch in degrees the body tilts toward while travelling; its sign follows the travel
	/// direction on the spline.
	/// </summary>
	private float bodyTargetRot ;

	public Transform droidHead;

	private float rotateSpeed = 85.0f;
	private float _rotationDir = 1.0f;
	private bool _isDroidMoving = true;
	private float headRotateSpeed = 10.0f;
	private float headRotateDir = 1.0f;
	private float headTurnTime;

	private AudioSource droidMovementSource;
	private AudioSource droidHeadRotatingSource;
	private Vector3 prevDroidPos;

	/// <summary>
	/// Holds the travel heading while the droid faces the user, so startMoving can spin back to it.
	/// </summary>
	private Quaternion _droidRotationWhilePaused;


	// Use this for initialization
	void Start () {
		_gravity_dir = floor.forward.normalized;
		setupWaypoints();
		var lookRotation = Quaternion.LookRotation(-Vector3.right, -_gravity_dir);
		droidContainer.rotation = lookRotation;

		droidMovementSource = SoundManager.instance.getAudioSource(SoundEvent.DROID_MOVE_LOOP);
		droidHeadRotatingSource = SoundManager.instance.getAudioSource(SoundEvent.DROID_HEADTURN_LOOP);

		if(GameStateManager.instance.isDroidAssembled())
		{
			startDroidMovement();
			startTalking();
		}
		else
		{
			//show intro
			droidAnimator.enabled = true;
			// Not yet assembled: the animator runs the intro and the container gets an extra 90
			// degree turn about its local Y axis.
			droidContainer.rotation = droidContainer.rotation * Quaternion.Euler(0, 90, 0);
		}
	}

	public void startTalking()
	{
		// Cancelling first keeps repeated calls from stacking several talk chains.
		CancelInvoke("talk");
		Invoke("talk", 1f);
	}

	public void stopTalking()
	{
		CancelInvoke("talk");
		SoundManager.instance.stopSound(SoundEvent.DROID_TALKING);
	}

	void talk()
	{
		SoundManager.instance.playRandomSound(SoundEvent.DROID_TALKING);
		// Reschedules itself, so talking repeats every 5 to 10 seconds until stopTalking cancels
		// it.
		Invoke("talk", Random.Range(5f, 10f));
	}

	WaypointTarget getRandomWaypoint()
	{
		var dist = 0f;
		WaypointTarget next;
		var counter = 0;
		do
		{
			// The loop retries only while all three hold: the candidate is under 5 units away,
			// fewer than 10 draws were made, and it leads back to the current waypoint; after 10
			// draws the last one is returned as is.
			next = _targetWaypoint.connectedWaypoints[Random.Range(0, _targetWaypoint.connectedWaypoints.Length)];
			dist = Vector3.Distance(next.waypoint.transform.position, droidContainer.position);
			counter++;
		}while(dist < 5f && counter < 10 && _targetWaypoint == next.waypoint);

		return next;
	}

	void setupWaypoints()
	{
		foreach(Transform child in waypointsContainer)
		{
			var waypoint = child.GetComponent<Waypoint>();
			_waypoints.Add(waypoint);
		}
		_targetWaypoint = startWaypoint;
		// Path end points are offset by the spline's transform position; the droid starts at
		// whichever end of a random path from the first connection lies nearer to where it was
		// placed.
		var startSpline = _targetWaypoint.connectedWaypoints[0].getRandomPath();
		var waypointPosition = startSpline.transform.position;
		var startPos = startSpline.GetPoint(0) + waypointPosition;
		var endPos = startSpline.GetLastPoint() + waypointPosition;
		droidContainer.position = Vector3.Distance(droidContainer.position, startPos) <
			                          Vector3.Distance(droidContainer.position, endPos)
			                          ? startPos
			                          : endPos;
	}

	public delegate void OnDroidArrivedEvent(Waypoint waypoint);
	public event OnDroidArrivedEvent OnDroidArrived;

	public void startDroidMovement()
	{
		var nextWaypointTarget = getRandomWaypoint();
		_targetWaypoint = nextWaypointTarget.waypoint;
		_currentPath = nextWaypointTarget.getRandomPath();
		// Progress is 0 or 1 depending on which spline end is nearer; from 0 the droid travels
		// forward, from 1 it runs backward toward 0.
		_splineProgress = getProgressFromPath(_currentPath);
		_goingForwardOnSpline = _splineProgress == 0;
		_rotationDir = Random.value < 0.5 ? -1.0f : 1.0f;
		// The spin phase ends when the droid roughly faces the spline tangent at its starting end.
		_targetRotation = Quaternion.LookRotation (_currentPath.GetDirection (_splineProgress), -_gravity_dir);

		_isRotating = true;
		_isMoving = false;
		var worldPos = _currentPath.GetPoint(_splineProgress);
		droidContainer.localPosition = worldPos;

		droidAnimator.enabled = false;
		SoundManager.instance.fadeIn(SoundEvent.DROID_MOVETURN_LOOP);
	}

	float getProgressFromPath(BezierSpline spline)
	{
		var startCDist = Vector3.Distance (droidContainer.position, spline.GetPoint (0));
		var endCDist = Vector3.Distance (droidContainer.position, spline.GetLastPoint ());
		// Ties go to 1, i.e. backward travel.
		return startCDist < endCDist ? 0 : 1;
	}

	void Update () {
		// Flags are captured before the updates so a change during this frame starts or stops the
		// matching loop sound exactly once.
		bool wasRotating = _isRotating;
		bool wasMoving = _isMoving;
		if(_isRotating)
			updateDroidRotation ();

		// _isDroidMoving gates travel only, so a paused droid can still spin in place.
		if(_isDroidMoving && _isMoving)
		{
			updateMovementSound();
			updatePosition ();
			updateMoveRotation ();
			updateBodyRotation ();
		}

		updateHeadRotation ();

		if (wasRotating != _isRotating) {
			if (_isRotating) 
			{
				SoundManager.instance.playSound(SoundEvent.DROID_MOVETURN_LOOP);
			} else 
			{
				SoundManager.instance.stopSound(SoundEvent.DROID_MOVETURN_LOOP);
			}
		}

		if (wasMoving != _isMoving) 
		{
			if (_isMoving) 
			{
				SoundManager.instance.playSound(SoundEvent.DROID_MOVE_LOOP);
			} else 
			{
				SoundManager.instance.stopSound(SoundEvent.DROID_MOVE_LOOP);
			}
		}
	}

	private void updateMovementSound()
	{
		var normalSpeed = 0.65f;
		var pitchVelocity = 0.1f;
		// ms is this frame's travel distance times 100; e.g. 0.0065 units per frame gives ms 0.65
		// and a target pitch of 1. SmoothDamp starts from targetPitch and eases toward 1 with
		// velocity reset to 0.1 each call.
		var ms = (droidContainer.position - prevDroidPos).magnitude * 100;
		var targetPitch = ms / normalSpeed;
		droidMovementSource.pitch = Mathf.SmoothDamp(targetPitch, 1f, ref pitchVelocity, Time.deltaTime);
		prevDroidPos = droidContainer.position;
	}

	/// <summary>
	/// Spin steps are 85 times deltaTime degrees, about 1.4 at 60 fps, comfortably inside the 12
	/// degree window this threshold allows around the target.
	/// </summary>
	const float ANGLE_TARGET_TRESHOLD = 6f;
	const float BODY_ROTATION = 22.0f;
	private void updateBodyRotation()
	{
		droidBody.localRotation = (Quaternion.RotateTowards(droidBody.localRotation,
			Quaternion.Euler(bodyTargetRot, 0, 0), Time.deltaTime * 60.0f));
	}

	private void updateHeadRotation()
	{
		if (Time.time > headTurnTime) {
			headRotateDir *= -1.0f;
			// Each swing lasts 0.35 to 3.35 seconds; one in five swings is a pause, otherwise
			// speed is 25 to 85 degrees per second.
			headTurnTime = Time.time + Random.value * 3f + 0.35f;
			if (Random.value < 0.2f) 
			{
				headRotateSpeed = 0;
				SoundManager.instance.stopSound(SoundEvent.DROID_HEADTURN_LOOP);
			} else 
			{
				headRotateSpeed = Random.value * 60.0f + 25.0f;
				SoundManager.instance.playSound(SoundEvent.DROID_HEADTURN_LOOP);
			}
		}
		droidHead.Rotate (Vector3.forward * Time.deltaTime * headRotateSpeed * headRotateDir, Space.Self);
		// Maps speed 25 to pitch 1.0 and 85 to 1.1; a paused head (speed 0) gives about 0.958.
		droidHeadRotatingSource.pitch = ((headRotateSpeed - 25f)/60f)/10f + 1f;
	}

	private void updateDroidRotation()
	{
		if(_isRotating)
		{
			// Spins about local up and never snaps to the target; once moving, updateMoveRotation
			// sets the exact tangent facing.
			droidContainer.Rotate(Vector3.up * Time.deltaTime * rotateSpeed * _rotationDir, Space.Self);
			var angle = Quaternion.Angle(droidContainer.rotation, _targetRotation);
			if(angle < ANGLE_TARGET_TRESHOLD)
			{
				_isRotating = false;
				_isMoving = true;
				bodyTargetRot = BODY_ROTATION;
				if (_goingForwardOnSpline) 
				{
					// Forward travel tilts to -22 degrees, backward travel to +22.
					bodyTargetRot *= -1.0f;
				}
			}
		}
	}

	private void updateMoveRotation()
	{
		if(_isMoving && _currentPath != null)
		{
			var forward = _currentPath.GetDirection(_splineProgress);
			var lookRotation = Quaternion.LookRotation(forward, -_gravity_dir);
			droidContainer.rotation = lookRotation;
		}
	}

	private void updatePosition()
	{
		var hasReachedTarget = false;
		// Progress advances by deltaTime/moveDuration, so with 10 seconds any spline takes 10
		// seconds regardless of its length.
		_splineProgress += (_goingForwardOnSpline ? 1 : -1) * Time.deltaTime/moveDuration;
		if(_splineProgress > 1f)
		{
			_splineProgress = 1f;
			hasReachedTarget = true;
		}
		if(_splineProgress < 0)
		{
			_splineProgress = 0;
			hasReachedTarget = true;
		}

		if(_currentPath != null)
		{
			var worldPos = _currentPath.GetPoint(_splineProgress);
			droidContainer.localPosition = worldPos;

			if(hasReachedTarget)
			{
				if (OnDroidArrived != null) 
				{
					// Listeners see the reached waypoint before the next leg is chosen from its
					// connections.
					OnDroidArrived(_targetWaypoint);
				}
				startDroidMovement();
			}
		}
	}

	public void stopMoving()
	{
		// Only pauses travel; _isMoving stays set, so startMoving or moveToWaypointTarget resumes
		// the leg.
		_isDroidMoving = false;
		SoundManager.instance.fadeOut(SoundEvent.DROID_MOVE_LOOP);
	}

	public void lookAtUser()
	{
		_droidRotationWhilePaused = _targetRotation;
		// The camera direction is flattened onto the floor plane so the droid turns only about its
		// up axis.
		var projForward = Vector3.ProjectOnPlane(Camera.main.transform.position - droidContainer.position, -_gravity_dir);
		_targetRotation = Quaternion.LookRotation(projForward, -_gravity_dir);
		_isRotating = true;
		_isDroidMoving = false;
	}

	public void startMoving()
	{
		// Re-enters the spin phase toward the stored heading; travel resumes from the current
		// spline progress once within the threshold.
		_targetRotation = _droidRotationWhilePaused;
		_isDroidMoving = true;
		_isRotating = true;
		_isMoving = false;
		SoundManager.instance.fadeIn(SoundEvent.DROID_MOVETURN_LOOP);
	}

	public void showHappy()
	{
		droidAnimator.SetBool ("happy", true);
		droidAnimator.Play ("happy", -1, 0f);
	}

	public void placeAtWaypoint(Waypoint waypoint)
	{
		// Moves the droid only; the current path and progress are left unchanged.
		droidContainer.position = waypoint.transform.position;
	}

	public void moveToWaypointTarget(WaypointTarget waypointTarget)
	{
		_targetWaypoint = waypointTarget.waypoint;
		_currentPath = waypointTarget.getRandomPath();
		_splineProgress = getProgressFromPath(_currentPath);
		_goingForwardOnSpline = _splineProgress == 0;
		_rotationDir = Random.value < 0.5 ? -1.0f : 1.0f;
		_targetRotation = Quaternion.LookRotation (_currentPath.GetDirection (_splineProgress), -_gravity_dir);

		// Unlike startDroidMovement, the rotation is set to the target at once, so the spin phase
		// ends after one step, and the droid is not placed at the spline's start point.
		droidContainer.rotation = _targetRotation;
		_isRotating = true;
		_isMoving = false;
		_isDroidMoving = true;
	}

	internal void stopAllSounds()
	{
		stopTalking ();
		SoundManager.instance.stopSound (SoundEvent.DROID_MOVE_LOOP);
		SoundManager.instance.stopSound (SoundEvent.DROID_MOVETURN_LOOP);
		SoundManager.instance.stopSound (SoundEvent.DROID_HEADTURN_LOOP);
	}
}
