/*
 * Builds the Tunnel scene in code for tests. Reset marks the tutorial gestures as passed unless
 * told otherwise, loads Hangar, starts the game state, loads the tunnel without a loading screen
 * or transition, and runs until loading ends. Build then creates the camera, tutorial hands,
 * segments, ship rig, HUD, finish screen and game controller and wires their fields together.
 * Child makes each named part as a fresh child, so most fields point at new empty objects. Tap,
 * TapScreen and Swipe feed input over several frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The objects the "Tunnel" scene holds, with the fields its scripts read; obstacle, segment, bullet and flare prefabs
// come from assets/Resources/Prefabs/Tunnel.
public class TunnelScene
{
	// A core with an engine (a nozzle) and a gun (a muzzle): speed 0.2, so an obstacle on every fourth segment.
	public const string SHIP = "{\"Core\":{\"Model\":\"OB1_Core\",\"Connectors\":{"
		+ "\"Connector_Engine\":{\"Model\":\"OB1_Engine\",\"Connectors\":{}},"
		+ "\"Connector_Gun\":{\"Model\":\"OB1_Gun\",\"Connectors\":{}}}}}";

	/// <summary>
	/// Filled in by Build; each field refers to a component it created.
	/// </summary>
	public GameStateManager game;
	public TunnelGameController controller;
	public TunnelSegmentsController segments;
	public TunnelShip ship;
	public TunnelShipMovement movement;
	public TunnelHUDController hud;
	public TunnelFinishHUDController finish;
	public TunnelTutorial tutorial;

	/// <summary>
	/// Set by Reset and read by Clean; it keeps the last folder Reset made.
	/// </summary>
	public static string DataPath;

	/// <summary>Leaves the engine empty and removes the test's save folder.</summary>
	public static void Clean()
	{
		// With no earlier Reset the path is null, and only the engine is reset.
		if (DataPath != null) CoreScene.Delete(DataPath);
		else EngineHost.Reset();
	}

	/// <summary>A fresh engine and save folder, the tutorial's gestures learnt or not, and the game come from the
	/// hangar into the tunnel level.</summary>
	public static GameStateManager Reset(bool tutorialLearnt = true)
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = DataPath = CoreScene.NewDataPath("tunnel-test");
		CoreScene.Forget(typeof(ForcePointsManager));
		// Writes keys such as "tunnel_tutorial_left_swipe_passed" = 1; with false nothing is
		// written into the fresh save folder.
		if (tutorialLearnt)
			foreach (var key in new[] { "left_swipe", "right_swipe", "up_swipe", "down_swipe", "tap" })
				PlayerPrefs.SetInt("tunnel_tutorial_" + key + "_passed", 1);
		Application.LoadLevel("Hangar");
		EngineHost.Step();
		var game = CoreScene.StartGameState();
		game.loadScene(Scene.TUNNEL, GameStateManager.LoadingScreenMode.None, useTransition: false);
		// Runs frames until loading ends, up to the limit of 100.
		EngineHost.RunUntil(() => !game.IsCurrentlyLoading, 100);
		return game;
	}

	/// <summary>The scene, as the hangar loads it: the current ship and the tunnel's obstacle counts.</summary>
	public static TunnelScene Build(int staticObstacles, int shootObstacles)
	{
		var s = new TunnelScene();
		// The sound manager is built before any tunnel script is added.
		Sounds();

		s.game = GameStateManager.instance;
		s.game.specificationsManager.currentShip = ModelSpecification.FromJson(SHIP);
		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

		var tutorial = new GameObject("Tutorial");
		s.tutorial = tutorial.AddComponent<TunnelTutorial>();
		s.tutorial.leftSwipeTransform = Child<RectTransform>(tutorial, "left");
		s.tutorial.rightSwipeTransform = Child<RectTransform>(tutorial, "right");
		s.tutorial.upSwipeTransform = Child<RectTransform>(tutorial, "up");
		s.tutorial.downSwipeTransform = Child<RectTransform>(tutorial, "down");
		s.tutorial.tapTransform = Child<RectTransform>(tutorial, "tap");
		var gestures = new[] { TunnelTutorialHand.Gesture.SwipeLeft, TunnelTutorialHand.Gesture.SwipeRight, TunnelTutorialHand.Gesture.SwipeUp, TunnelTutorialHand.Gesture.SwipeDown, TunnelTutorialHand.Gesture.Tap };
		// Children were created in the order left, right, up, down, tap, so GetChild(i) lines up
		// with gestures[i].
		for (int i = 0; i < gestures.Length; i++)
		{
			var hand = tutorial.transform.GetChild(i).gameObject;
			hand.AddComponent<CanvasGroup>();
			var animation = hand.AddComponent<TunnelTutorialHand>();
			animation.gesture = gestures[i];
			animation.swipeImage = Child<Image>(hand, "swipe");
			// Each hand gets a CanvasGroup and a "swipe" image and starts inactive.
			hand.SetActive(false);
		}

		var tunnel = new GameObject("Tunnel");
		s.segments = tunnel.AddComponent<TunnelSegmentsController>();
		s.segments.startPrefab = Prefab<TunnelSegment>("SegmentEnd");
		s.segments.segmentPrefabs = new[] { Prefab<TunnelSegment>("Segment") };
		var wall = Prefab<TunnelObstacle>("Wall");
		// One Wall prefab fills all five static obstacle slots.
		s.segments.staticObstaclePrefabs = new[] { wall, wall, wall, wall, wall };
		s.segments.shootObstaclePrefabs = new[] { Prefab<TunnelObstacle>("LaserWall") };
		s.segments.numberOfStaticObstacles = staticObstacles;
		s.segments.numberOfShootingObstacles = shootObstacles;
		var bar = new GameObject("HitPointBar");
		s.segments.hitPointBar = bar.AddComponent<TunnelHitPointBar>();
		s.segments.hitPointBar.fillImage = Child<Image>(bar, "fill");
		s.segments.hitPointBar.maskTransform = Child<RectTransform>(bar, "mask");

		var rig = new GameObject("Rig");
		// The hierarchy is Rig, then Movement, then Ship, then Model; the ship controller on Rig
		// refers to the parts below it.
		var movement = Child<Transform>(rig, "Movement").gameObject;
		s.movement = movement.AddComponent<TunnelShipMovement>();
		s.movement.tunnelSegmentController = s.segments;
		var ship = Child<Transform>(movement, "Ship").gameObject;
		ship.AddComponent<BoxCollider>();
		// A kinematic Rigidbody with a BoxCollider lets the ship take part in collisions while
		// physics does not move it.
		ship.AddComponent<Rigidbody>().isKinematic = true;
		s.ship = ship.AddComponent<TunnelShip>();
		s.ship.modelSegment = Child<ModelSegment>(ship, "Model");
		var glow = s.ship.modelSegment.gameObject.AddComponent<ModelSegmentGlowTracker>();
		glow.modelRoot = s.ship.modelSegment;
		glow.glowMaterial = new Material((Shader)null);
		glow.fadeMaterial = new Material((Shader)null);
		s.ship.bullet = Prefab<TunnelShipBullet>("Bullet");
		s.ship.flarePrefab = Prefab<TunnelShipFlare>("Flare");
		var input = new GameObject("Input").AddComponent<TunnelInputController>();
		var shipController = rig.AddComponent<TunnelShipController>();
		shipController.ship = s.ship;
		shipController.movment = s.movement;
		shipController.inputController = input;

		var canvas = new GameObject("HUD");
		s.hud = canvas.AddComponent<TunnelHUDController>();
		s.hud.speedBar = Child<PowerBar>(canvas, "speed");
		s.hud.maneuverBar = Child<PowerBar>(canvas, "maneuver");
		s.hud.firePowerBar = Child<PowerBar>(canvas, "firepower");
		// Four countdown images, named "count 0" to "count 3".
		s.hud.countdownImages = Enumerable.Range(0, 4).Select(i => Child<Image>(canvas, "count " + i)).ToArray();
		s.hud.startTextLabel = Child<Text>(canvas, "start");
		s.hud.timeTextLabel = Child<Text>(canvas, "time");
		s.hud.hightscoreLabel = Child<Text>(canvas, "highscore");
		s.hud.newRecordLabel = Child<Text>(canvas, "new record");
		var progress = Child<RectTransform>(canvas, "progress").gameObject;
		s.hud.progressIndicator = progress.AddComponent<TunnelProgressIndicator>();
		s.hud.progressIndicator.track = Child<Image>(progress, "track");
		s.hud.progressIndicator.dotTransform = Child<RectTransform>(progress, "dot");
		s.hud.hintImage = Child<Image>(canvas, "hint");
		s.hud.vignette = Child<RawImage>(canvas, "vignette");
		s.hud.vignette.material = new Material((Shader)null);
		s.hud.progressBarImage = Child<RawImage>(canvas, "rebuild bar");
		s.hud.progressBarImage.material = new Material((Shader)null);
		s.hud.progressBarOutlineImage = Child<RawImage>(canvas, "rebuild outline");
		s.hud.progressBarOutlineImage.material = new Material((Shader)null);

		var end = new GameObject("Finish");
		s.finish = end.AddComponent<TunnelFinishHUDController>();
		// Each public Text field of the finish controller gets its own child, named after the
		// field.
		foreach (var field in typeof(TunnelFinishHUDController).GetFields().Where(f => f.FieldType == typeof(Text)))
			field.SetValue(s.finish, Child<Text>(end, field.Name));
		s.finish.pilotImage = Child<Image>(end, "pilot");

		var hands = new GameObject("Hands").AddComponent<TunnelForceHands>();
		hands.animatorController = hands.gameObject.AddComponent<Animator>();

		s.controller = new GameObject("Game").AddComponent<TunnelGameController>();
		s.controller.segmentController = s.segments;
		s.controller.shipController = shipController;
		s.controller.hudController = s.hud;
		s.controller.finishHudController = s.finish;
		s.controller.forceHands = hands;
		return s;
	}

	/// <summary>The scene's sound manager, with the sounds whose sources the tunnel scripts use.</summary>
	public static void Sounds()
	{
		var sounds = new GameObject("SoundManager");
		foreach (var e in new[] { SoundEvent.TUNNELTEST_WALL_FALL_DOWN, SoundEvent.TUNNELTEST_LASER_HIT_WALL })
		{
			var source = new GameObject(e.ToString());
			source.transform.SetParent(sounds.transform);
			source.AddComponent<SoundEventSource>().soundEvent = e;
			new GameObject("clip").AddComponent<AudioSource>().transform.SetParent(source.transform);
		}
		sounds.AddComponent<SoundManager>();
	}

	/// <summary>The obstacle of the next segment ahead of the ship that holds one.</summary>
	public TunnelObstacle NextObstacle()
	{
		// Only obstacles with z above -2 count; the smallest such z comes first. For example, one
		// at -1 is taken before one at 5, and one at -3 is skipped. Returns null when none is
		// left.
		return segments.GetComponentsInChildren<TunnelObstacle>()
			.Where(o => o.transform.position.z > -2f)
			.OrderBy(o => o.transform.position.z).FirstOrDefault();
	}

	/// <summary>A key pressed for one frame and released on the next.</summary>
	public static void Tap(KeyCode key)
	{
		// Held for one frame, then released for one frame.
		Input.SetKey(key, true);
		EngineHost.Step();
		Input.SetKey(key, false);
		EngineHost.Step();
	}

	/// <summary>A finger put down and lifted on the spot.</summary>
	public static void TapScreen()
	{
		// Both phases use the same point, so there is no movement between them.
		Input.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(500f, 500f) });
		EngineHost.Step();
		Input.SetTouches(new Touch { phase = TouchPhase.Ended, position = new Vector2(500f, 500f) });
		EngineHost.Step();
	}

	/// <summary>A finger moved by the given screen distance within a few frames.</summary>
	public static void Swipe(Vector2 by)
	{
		var start = new Vector2(500f, 500f);
		Input.SetTouches(new Touch { phase = TouchPhase.Began, position = start });
		EngineHost.Run(3);
		// The finger goes down, is held for three frames, then lifts at start + by; for example,
		// by = (-300, 0) ends at (200, 500).
		Input.SetTouches(new Touch { phase = TouchPhase.Ended, position = start + by });
		EngineHost.Step();
	}

	public static T Prefab<T>(string name) where T : Component
	{
		// The name is relative to Resources/Prefabs/Tunnel.
		return Resources.Load<GameObject>("Prefabs/Tunnel/" + name).GetComponent<T>();
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		// If the new object already has T, that component is returned; otherwise T is added. For
		// RectTransform, adding it replaces the plain Transform.
		return child.GetComponent<T>() ?? child.AddComponent<T>();
	}
}
