/*
 * Keeps a row of twenty tunnel segments, each 42 units long, sliding toward the player, and
 * recycles any segment that falls more than one length behind into a fresh one at the far end.
 * SetupTunnel must run first: it fills the obstacle pool, queues tutorial obstacles for gestures
 * not yet passed and lays out the initial row. UpdateDistance then runs with each step's travel
 * distance and eases speed toward a target. That target drops to zero at tutorial obstacles, the
 * final piece or a finished game. createSegments decides whether each new segment carries an
 * obstacle, and removeTutorial clears a learned gesture so the run resumes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TunnelSegmentsController : MonoBehaviour
{
	/// <summary>
	/// Used for the first segment and, when the segment count reaches segmentToPass, for the end
	/// piece; segments built from a given prefab never get an obstacle from createSegments.
	/// </summary>
	public TunnelSegment startPrefab;
	public TunnelSegment[] segmentPrefabs;
	public TunnelObstacle[] staticObstaclePrefabs;
	public TunnelObstacle[] shootObstaclePrefabs;

	public TunnelHitPointBar hitPointBar;

	/// <summary>
	/// Distance between consecutive segment positions along z, and also how far behind the origin a
	/// segment may go before it is recycled.
	/// </summary>
	public static float segmentLenght = 42f;

	/// <summary>
	/// Size the row is filled to in SetupTunnel; recycling replaces segments one for one, so the
	/// count stays at this value.
	/// </summary>
	private static int numberOfSegements = 20;

	/// <summary>
	/// Segments created since the last obstacle was placed; an obstacle goes in once this reaches
	/// spaceBetweenOstacles.
	/// </summary>
	private int obstacleAddIndex;
	/// <summary>
	/// Counts every segment created, the start piece included; it is compared with segmentToPass to
	/// stop placing obstacles and to queue the end piece.
	/// </summary>
	private int passedSegments;
	
	/// <summary>
	/// Scale applied to the incoming distance, eased toward targetVelocityMultiplyer in
	/// UpdateDistance: 0 halts the tunnel and 1 moves it by the full distance.
	/// </summary>
	public float velocityMultiplyer = 0;
	public float targetVelocityMultiplyer;

	/// <summary>
	/// Pool drawn from at random in createSegments; in non-endless runs each drawn entry is
	/// removed, so every entry is used at most once.
	/// </summary>
	private List<TunnelObstacle> obstaclePrefabs = new List<TunnelObstacle>();
	private List<TunnelSegment> segments = new List<TunnelSegment>();
	/// <summary>
	/// Obstacles handed out in order before any pool draw; each carries the gesture its segment
	/// will teach.
	/// </summary>
	private List<TunnelObstacle> tutorialObstacle = new List<TunnelObstacle>();

	public int numberOfStaticObstacles = 25;
	public int numberOfShootingObstacles = 5;

	public int numberOfGaps = 0;

	public int spaceBetweenOstacles;

	private List<TunnelSegment> segmentsToRemove = new List<TunnelSegment>();

	public float distance = 0f;

	/// <summary>
	/// Number of created segments after which obstacles stop and the end piece is queued. Example:
	/// 30 static, 0 shooting, 0 gaps and a spacing of 4 give 120.
	/// </summary>
	public int segmentToPass
	{
		get
		{
			return (numberOfStaticObstacles + numberOfShootingObstacles + numberOfGaps) * spaceBetweenOstacles;
		}
	}

	/// <summary>
	/// Working copy of numberOfGaps; each gap drawn in createSegments decrements it and leaves that
	/// slot without an obstacle.
	/// </summary>
	private int gaps;

	private TunnelObstacle nextObstacle;
	
	public float currentSpeed = 0f;
	
	/// <summary>
	/// Second segment in the row, refreshed after each recycle; its tutorial gesture and last flag
	/// decide whether the tunnel stops.
	/// </summary>
	public TunnelSegment _currentSegment;

	public bool canShoot;
	public bool endless;

	public static TunnelSegmentsController instance;

	void Awake ()
	{
		instance = this;
	}
	
	/// <summary>
	/// Must run once before UpdateDistance. The tutorial queue and obstacle pool are filled before
	/// any segment is created because createSegments reads both while building the initial row.
	/// </summary>
	public void SetupTunnel()
	{
		float mapedSpeed = MathsHelper.Map01(TunnelShip.instance.speed, 3f, 6f);

		// Spacing between obstacles in whole segments, taken from the ship's speed through
		// MathsHelper.Map01 with the bounds 3 and 6, then rounded.
		spaceBetweenOstacles = (int) Mathf.Round(mapedSpeed);

		int i = 0;

		gaps = numberOfGaps;

		// Without shooting, the inspector counts are overwritten with 30 static and 0 shooting
		// obstacles.
		if (!canShoot)
		{
			numberOfStaticObstacles = 30;
			numberOfShootingObstacles = 0;
		}

		// Queues one fixed obstacle per gesture the player hasn't passed, in the order left, up,
		// right, down, then tap when shooting is on; each uses a specific static prefab or the
		// first shooting prefab.
		if (TunnelTutorial.instance.showTutorial)
		{
			if (!TunnelTutorial.instance.leftSwipePassed)
			{
				
				TunnelObstacle fixLeftObstacle = staticObstaclePrefabs[4];
				fixLeftObstacle.tutorialGesture = TunnelTutorialHand.Gesture.SwipeLeft;
				tutorialObstacle.Add(fixLeftObstacle);
			}

			if (!TunnelTutorial.instance.upSwipePassed)
			{
				TunnelObstacle fixUpObstacle = staticObstaclePrefabs[2];
				fixUpObstacle.tutorialGesture = TunnelTutorialHand.Gesture.SwipeUp;
				tutorialObstacle.Add(fixUpObstacle);					
			}

			if (!TunnelTutorial.instance.rightSwipePassed)
			{
				TunnelObstacle fixRightObstacle = staticObstaclePrefabs[0];
				fixRightObstacle.tutorialGesture = TunnelTutorialHand.Gesture.SwipeRight;
				tutorialObstacle.Add(fixRightObstacle);					
			}

			if (!TunnelTutorial.instance.downSwipePassed)
			{
				TunnelObstacle fixDownObstacle = staticObstaclePrefabs[3];
				fixDownObstacle.tutorialGesture = TunnelTutorialHand.Gesture.SwipeDown;
				tutorialObstacle.Add(fixDownObstacle);					
			}

			if (!TunnelTutorial.instance.tapPassed && canShoot)
			{
				TunnelObstacle tapObstacle = shootObstaclePrefabs[0];
				tapObstacle.tutorialGesture = TunnelTutorialHand.Gesture.Tap;
				tutorialObstacle.Add(tapObstacle);
			}
		}

		// With nothing to teach, the tutorial is switched off for this run.
		if (tutorialObstacle.Count == 0)
		{
			TunnelTutorial.instance.showTutorial = false;
		}


		// Each static prefab is added once, in order, until the requested count is reached, and
		// the rest are random picks. Example: 25 requested with 6 prefabs gives one of each plus
		// 19 random; with 40 prefabs only the first 25 go in.
		foreach(TunnelObstacle staticObstacle in staticObstaclePrefabs)
		{
			if (numberOfStaticObstacles <= i)
			{
				break;
			}

			obstaclePrefabs.Add(staticObstacle);
			++i;
		}

		for (; i < numberOfStaticObstacles ; ++i)
		{
			obstaclePrefabs.Add(staticObstaclePrefabs[UnityEngine.Random.Range(0, staticObstaclePrefabs.Length)]);
		}

		int j = 0;
		
		// Same scheme for shooting obstacles, with j counting those already added.
		foreach(TunnelObstacle shootObstacle in shootObstaclePrefabs)
		{
			if (numberOfShootingObstacles <= j)
			{
				break;
			}
			
			obstaclePrefabs.Add(shootObstacle);
			++j;
		}
		
		for (; j < numberOfShootingObstacles ; ++j)
		{
			int rand = UnityEngine.Random.Range(0, shootObstaclePrefabs.Length);
			obstaclePrefabs.Add(shootObstaclePrefabs[rand]);
		}

		TunnelSegment startSegment = createSegments(startPrefab);
		// Segment n sits at n * 42 + 31.5 on z, so the start piece is at 31.5 and the next one at
		// 73.5.
		startSegment.transform.localPosition = new Vector3(0f, 0f, (segments.Count * segmentLenght) + (segmentLenght * 0.75f));		
		segments.Add(startSegment);

		while (segments.Count < numberOfSegements)
		{
			TunnelSegment segment = createSegments();
			segment.transform.localPosition = new Vector3(0f, 0f, (segments.Count * segmentLenght) + (segmentLenght * 0.75f));
			segments.Add(segment);			
		}
		// Speed eases up from zero in UpdateDistance once this target is set.
		targetVelocityMultiplyer = 1f;
	}

	/// <summary>
	/// Call once per frame with the distance travelled. It resumes speed if the awaited gesture is
	/// handled, moves every segment and recycles those behind, then refreshes the current segment,
	/// the next obstacle and the hit point bar.
	/// </summary>
	public void UpdateDistance(float distanceToAdd)
	{
		float lerpSpeed = Time.deltaTime*3.5f;

		if (_currentSegment != null)
		{
			// Resumes when the gesture the tutorial awaits no longer matches the segment's, as
			// after removeTutorial clears it or a destroyed tap obstacle, or when neither has a
			// gesture; the final piece keeps the tunnel stopped.
			if (TunnelTutorial.instance.currentGesture != _currentSegment.tutorialGesture ||
			    (TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.None &&
			    _currentSegment.tutorialGesture == TunnelTutorialHand.Gesture.None))
			{
				if(!_currentSegment.last)
				{
					targetVelocityMultiplyer = 1f;
				}
			}
		}

		// Exponential ease: each frame covers deltaTime * 3.5 of the remaining gap, about 6% at 60
		// frames per second.
		velocityMultiplyer = Mathf.Lerp (velocityMultiplyer, targetVelocityMultiplyer, lerpSpeed);

		distance += (distanceToAdd * velocityMultiplyer);
		currentSpeed = (distanceToAdd * velocityMultiplyer);
		
		foreach(TunnelSegment segment in segments)
		{
			Vector3 segmentPosition = segment.transform.position;
			
			segmentPosition.z -= (distanceToAdd * velocityMultiplyer);
			
			segment.transform.position = segmentPosition;
			
			// Segments are only queued here and removed after the loop, because the list can't
			// change while it is being enumerated.
			if (segmentPosition.z < -segmentLenght)
			{
				segmentsToRemove.Add(segment);
			}
		}

		// Create 
		foreach(TunnelSegment oldSegment in segmentsToRemove)
		{

			TunnelSegment prefab = null;
			bool last = false;

			// Exactly when the count reaches segmentToPass the end piece is queued; in a
			// non-endless run its copy is marked last, which stops the run later.
			if (passedSegments == segmentToPass)
			{
				prefab = startPrefab;

				if (!endless)
				{
					// Only the copy made below is marked, so the prefab asset that later runs copy
					// stays unmarked.
					last = true;
				}
			}

			TunnelSegment segment = createSegments(prefab);
			if (last)
			{
				segment.last = true;
			}
			// Placed at 20 * 42 plus the old segment's z while the old one is still counted, which
			// is one length beyond the current last segment. Example: old at -43 and last at 755
			// put the new one at 797.
			segment.transform.localPosition = new Vector3(0f, 0f, (segments.Count * segmentLenght) + oldSegment.transform.position.z);
			
			segments.Add(segment);
			
			// Destory old Segment
			Destroy(oldSegment.gameObject);
			segments.Remove(oldSegment);
		}

		if (segmentsToRemove.Count != 0)
		{
			if (passedSegments > 11)
			{
				// Takes the second segment in the row, the one just ahead of the front segment.
				_currentSegment = segments[1];

				// Target 0 halts the tunnel in front of a tutorial obstacle, at the final piece or
				// after the game finishes; the check at the top of UpdateDistance restarts it.
				if (_currentSegment.last || _currentSegment.tutorialGesture != TunnelTutorialHand.Gesture.None || TunnelGameController.instance.finished)
				{
					targetVelocityMultiplyer = 0f;
				}

				if (_currentSegment.tutorialGesture != TunnelTutorialHand.Gesture.None)
				{
					TunnelTutorial.instance.obstaclePassed = false;
					TunnelTutorial.instance.currentGesture = _currentSegment.tutorialGesture;
					TunnelTutorial.instance.ShowTutorialForGesture(TunnelTutorial.instance.currentGesture);
					// A tap obstacle already destroyed when it becomes current counts as passed at
					// once, and clearing currentGesture lets the next call resume speed.
					if (_currentSegment.tutorialGesture == TunnelTutorialHand.Gesture.Tap)
					{
						if (_currentSegment.currentObstacle.isDestroyed)
						{
							TunnelTutorial.instance.obstaclePassed = true;
							TunnelTutorial.instance.tapPassed = true;
							TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
						}
					}
				}
			}

			// Starting at index 1, the first segment with an obstacle becomes nextObstacle; it
			// starts animating and decides whether the hit point bar is shown.
			for (int i = 1;i < segments.Count; ++i)
			{
				TunnelSegment segment = segments[i];
				
				if (segment.currentObstacle != null)
				{
					nextObstacle = segment.currentObstacle;
					nextObstacle.StartAnimation();

					if (nextObstacle.type == TunnelObstacle.Type.Shoot)
					{
						hitPointBar.gameObject.SetActive(true);
					}
					else
					{
						hitPointBar.gameObject.SetActive(false);
					}

					// Reaching a tutorial obstacle after all swipes are passed ends the tutorial;
					// with shooting on, the tap must be passed as well.
					if (nextObstacle.tutorialGesture != TunnelTutorialHand.Gesture.None)
					{
						if (TunnelTutorial.instance.passedAllSwipe)
						{
							if (canShoot)
							{
								if (TunnelTutorial.instance.tapPassed && TunnelTutorial.instance.showTutorial)
								{
									TunnelTutorial.instance.showTutorial = false;
								}
							}
							else
							{
								if (TunnelTutorial.instance.showTutorial)
								{
									TunnelTutorial.instance.showTutorial = false;
								}
							}
						}
					}

					break;
				}
				
			}
		}

		// Runs on every call, not only after a recycle, so the bar follows damage to a shooting
		// obstacle.
		if (nextObstacle != null)
		{
			if (nextObstacle.type == TunnelObstacle.Type.Shoot)
			{
				hitPointBar.progress = nextObstacle.currentHP();
			}
		}

		segmentsToRemove.Clear();
	}
	
	/// <summary>
	/// Builds one segment under this transform, random unless a prefab is given. Only random
	/// segments get obstacles, once obstacleAddIndex reaches the spacing and before segmentToPass,
	/// with tutorial obstacles first. The counter resets to 0 and is bumped to 1, so with spacing 4
	/// every fourth segment gets one.
	/// </summary>
	public TunnelSegment createSegments(TunnelSegment inPrefab = null)
	{
		int randSeg = Random.Range(0, segmentPrefabs.Length);

		// Segments creation.	
		TunnelSegment prefab = inPrefab;
		
		if (prefab == null)
		{
			prefab = segmentPrefabs[randSeg];
		}
		
		TunnelSegment segment = Instantiate(prefab);
		segment.transform.SetParent(transform);
		segment.transform.localPosition = Vector3.zero;
		
		

		if (obstacleAddIndex >= spaceBetweenOstacles)
		{
			if (inPrefab == null && passedSegments < segmentToPass)
			{
				// Config Obstacle
				if (tutorialObstacle.Count > 0)
				{
					obstacleAddIndex = 0;
					
					TunnelObstacle obstacle = tutorialObstacle[0];
					segment.tutorialGesture = obstacle.tutorialGesture;
					segment.configObstacle(obstacle);
					tutorialObstacle.RemoveAt(0);
				}
				else
				{
					obstacleAddIndex = 0;
					
					int totalOptions = obstaclePrefabs.Count + gaps;
					
					if (totalOptions != 0)
					{
						int rand = UnityEngine.Random.Range(0, totalOptions);

						// Draws from pool plus gaps: a value below the pool size picks that
						// obstacle, anything else spends a gap. Example: 10 obstacles and 2 gaps
						// give 0 to 11, where 10 or 11 leave the segment empty.
						if (rand < obstaclePrefabs.Count)
						{
							segment.configObstacle(obstaclePrefabs[rand]);
						
							if (!endless)
							{
								obstaclePrefabs.RemoveAt(rand);
							}
						}
						else
						{
							gaps--;
						}
					}
				}
			}
		}
		
		obstacleAddIndex++;
		passedSegments++;

		return segment;
	}

	/// <summary>
	/// Clears the named swipe, "left", "up", "right" or "down", from the tutorial's current
	/// gesture, the current segment and every segment in the row, so UpdateDistance sees a mismatch
	/// and resumes speed; any other string changes nothing.
	/// </summary>
	public void removeTutorial(string tutorialPart)
	{
		if (tutorialPart == "left")
		{
			if (TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeLeft)
			{
				TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
			}

			if (_currentSegment)
			{
				if (_currentSegment.tutorialGesture == TunnelTutorialHand.Gesture.SwipeLeft)
				{
					_currentSegment.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			}
		
			segments.ForEach(x => {
				if (x.tutorialGesture == TunnelTutorialHand.Gesture.SwipeLeft)
				{
					x.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			});
		}

		if (tutorialPart == "up")
		{
			if (TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeUp)
			{
				TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
			}
			
			if (_currentSegment)
			{
				if (_currentSegment.tutorialGesture == TunnelTutorialHand.Gesture.SwipeUp)
				{
					_currentSegment.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			}
			
			segments.ForEach(x => {
				if (x.tutorialGesture == TunnelTutorialHand.Gesture.SwipeUp)
				{
					x.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			});
		}

		if (tutorialPart == "right")
		{
			if (TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeRight)
			{
				TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
			}
			
			if (_currentSegment)
			{
				if (_currentSegment.tutorialGesture == TunnelTutorialHand.Gesture.SwipeRight)
				{
					_currentSegment.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			}
			
			segments.ForEach(x => {
				if (x.tutorialGesture == TunnelTutorialHand.Gesture.SwipeRight)
				{
					x.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			});
		}

		if (tutorialPart == "down")
		{
			if (TunnelTutorial.instance.currentGesture == TunnelTutorialHand.Gesture.SwipeDown)
			{
				TunnelTutorial.instance.currentGesture = TunnelTutorialHand.Gesture.None;
			}
			
			if (_currentSegment)
			{
				if (_currentSegment.tutorialGesture == TunnelTutorialHand.Gesture.SwipeDown)
				{
					_currentSegment.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			}
			
			segments.ForEach(x => {
				if (x.tutorialGesture == TunnelTutorialHand.Gesture.SwipeDown)
				{
					x.tutorialGesture = TunnelTutorialHand.Gesture.None;
				}
			});
		}

	}
}
