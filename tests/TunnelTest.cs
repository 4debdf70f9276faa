/*
 * Flies the tunnel scene frame by frame through EngineHost and checks what the flight leaves
 * behind. Each test calls TunnelScene.Reset, builds a tunnel with TunnelScene.Build, feeds input
 * through Input.SetKey or the TunnelScene swipe and tap helpers, then reads results from the
 * static TunnelHighScoreModel.currentModel, ForcePointsManager and the recorded Flurry events. In
 * the shown asserts, Build's first count yields walls to steer past and its second yields walls to
 * shoot. The shared "Engine" collection keeps xunit from running these tests in parallel with
 * others that drive the same engine.
 */
using System.Linq;
using Analytics;
using UnityEngine;
using Xunit;

// Job 19: the tunnel test flight, from the countdown to the finish: steering, shooting, crash and rebuild, abort,
// gesture tutorial, highscore; job 20: the tuning panel. The scene is built by TunnelScene.
[Collection("Engine")]
public class TunnelTest : System.IDisposable
{
	/// <summary>
	/// xunit disposes the instance after every test, so each test's Build starts from a cleaned
	/// scene.
	/// </summary>
	public void Dispose() { TunnelScene.Clean(); }

	[Fact]
	public void AFlightRunsFromTheCountdownToTheFinish()
	{
		TunnelScene.Reset();
		// Six obstacles and none to shoot; the finish label later shows the passed count over 6.
		var s = TunnelScene.Build(6, 0);
		s.game.tunnelCharacter = CharactersManager.Instance.characterForID(LegoCharacterID.R2D2);
		// The events count is taken before the flight so later checks use Skip(events) to see only
		// what this run recorded.
		int events = Flurry.Events.Count;
		// The press is held all the way: after each crash it rebuilds the ship. No frame throws.
		Input.SetKey(KeyCode.Space, true);
		string errors = CoreScene.Errors(() =>
		{
			// After 200 frames the countdown is still running; the start must then come within 60
			// more.
			EngineHost.Run(200);
			Assert.False(s.controller.started);
			Assert.True(EngineHost.RunUntil(() => s.controller.started, 60));
			Assert.True(s.hud.countdownImages.All(i => i.gameObject.activeSelf));
			// Defaults of a freshly built tunnel: ship speed 0.2 to three decimals and 4 segments
			// between obstacles.
			Assert.Equal(0.2f, s.ship.speed, 3);
			Assert.Equal(4, s.segments.spaceBetweenOstacles);
			var flare = Object.FindObjectOfType<TunnelShipFlare>().GetComponent<ProFlare>();
			Assert.Equal("Nozzle", flare.transform.parent.name);
			Assert.True(flare.RaycastPhysics);
			Assert.InRange(flare.GlobalScale, 70f, 85f);

			// The first crash blows the ship's bricks loose and the pilot tumbles out.
			Assert.True(EngineHost.RunUntil(() => s.ship.hasCrashed, 60 * 20));
			Assert.NotEmpty(s.ship.GetComponentsInChildren<TunnelShipBrick>());
			EngineHost.Run(30);
			var pilot = Object.FindObjectOfType<MinifigScript>();
			// After the crash the pilot hangs beside the movement object under the same parent,
			// behind it on z.
			Assert.Same(s.movement.transform.parent, pilot.transform.parent);
			Assert.True(pilot.transform.localPosition.z < 0f);
			Assert.Equal(0f, flare.GlobalScale);

			// The held Space key rebuilds after every crash, so the run can still reach the finish
			// within 5400 frames.
			Assert.True(EngineHost.RunUntil(() => s.controller.finished, 60 * 90));
			// The end piece's copy is marked last, not its prefab, which a later endless run copies too.
			Assert.Contains(s.segments.GetComponentsInChildren<TunnelSegment>(), x => x.last);
			Assert.False(s.segments.startPrefab.last);
		});
		Assert.DoesNotContain("Exception: ", errors);
		var run = TunnelHighScoreModel.currentModel;
		Assert.True(run.amountOfCrashes > 0);
		// Each crash costs one obstacle: with 2 crashes the run passes 4 of 6 and the finish label
		// reads "4/6".
		Assert.Equal(6 - run.amountOfCrashes, run.obstaclesPassed);
		Assert.Equal(run.totalTime, TunnelHighScoreModel.getHighscore().totalTime);
		Assert.Equal(s.hud.timeTextLabel.text, s.finish.totalTimeLabel.text);
		Assert.Equal(run.obstaclesPassed + "/6", s.finish.obstaclePassedLabel.text);
		Assert.Equal(s.finish.totalTimeLabel.text, s.finish.highscoreTotalTimeLabel.text);
		Assert.Equal("r2d2", s.finish.pilotImage.sprite.name);

		// The record label grows and fades for two seconds; then the points are given and the hangar loads.
		Assert.True(EngineHost.RunUntil(() => ForcePointsManager.Instance.totalForcePoints() == 100 + 10 * run.amountOfCrashes, 200));
		Assert.Equal(2f, s.hud.newRecordLabel.transform.localScale.x, 2);
		Assert.Equal(0f, s.hud.newRecordLabel.color.a, 2);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Hangar", 600));
		var names = Flurry.Events.Skip(events).Select(e => e.Name).ToList();
		// One rebuild event is recorded per crash, and a completion event for the finish.
		Assert.Equal(run.amountOfCrashes, names.Count(n => n == AnalyticsManager.EVENT_TEST_TUNNEL_REBUILD));
		Assert.Contains(AnalyticsManager.EVENT_TEST_TUNNEL_COMPLETE, names);
	}

	[Fact]
	public void ASwipeSteersTheShipPastAWall()
	{
		TunnelScene.Reset();
		// The first obstacle of this tunnel is a wall to steer past, not to shoot.
		var s = TunnelScene.Build(3, 0);
		Assert.True(EngineHost.RunUntil(() => s.controller.started, 400));
		var wall = s.NextObstacle();
		Assert.Equal(TunnelObstacle.Type.Manouver, wall.type);
		// The swipe is sent only once the wall is under 25 units ahead, and must carry the ship
		// past x = -3 by the time the wall reaches z = 0.
		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < 25f, 600));
		TunnelScene.Swipe(new Vector2(-300f, 20f));
		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < 0f, 120));
		Assert.True(s.movement.transform.position.x < -3f);
		// The wall must end 10 units behind the ship without a crash being counted.
		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < -10f, 120));
		Assert.False(s.ship.hasCrashed);
		Assert.Equal(0, TunnelHighScoreModel.currentModel.amountOfCrashes);

		EngineHost.Run(90);
		// A tap on D steers the other way: 20 frames later the ship is right of x = 3.
		TunnelScene.Tap(KeyCode.D);
		EngineHost.Run(20);
		Assert.True(s.movement.transform.position.x > 3f);
	}

	[Fact]
	public void TapsShootTheLaserWallDown()
	{
		TunnelScene.Reset();
		// No walls to steer past and two to shoot.
		var s = TunnelScene.Build(0, 2);
		Assert.True(EngineHost.RunUntil(() => s.controller.started, 400));
		var wall = s.NextObstacle();
		Assert.Equal(TunnelObstacle.Type.Shoot, wall.type);
		// Shooting starts only once the hit point bar is shown and full.
		Assert.True(EngineHost.RunUntil(() => s.segments.hitPointBar.gameObject.activeSelf && s.segments.hitPointBar.progress == 1f, 600));
		// Each tap removes one of 15 hit points: 14 taps leave 1/15 of the bar and the wall
		// standing.
		for (int i = 0; i < 14; i++) TunnelScene.TapScreen();
		EngineHost.Run(5);
		Assert.False(wall.isDestroyed);
		Assert.Equal(1f / 15f, s.segments.hitPointBar.progress, 3);
		TunnelScene.TapScreen();
		EngineHost.Run(5);
		Assert.True(wall.isDestroyed);
		Assert.Equal(15, TunnelHighScoreModel.currentModel.amountOfShotsFired);
		// The collider's object is switched off; passing true also finds the collider once its
		// object is inactive.
		Assert.False(wall.GetComponentInChildren<BoxCollider>(true).gameObject.activeSelf);

		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < -10f, 600));
		Assert.False(s.ship.hasCrashed);
		// Both shootable walls count as shot down.
		Assert.Equal(2, TunnelHighScoreModel.currentModel.targetShootDown);
	}

	[Fact]
	public void ReleasingTheHoldEarlyLosesTheRebuild()
	{
		TunnelScene.Reset();
		var s = TunnelScene.Build(3, 0);
		// Without any key held the first crash comes with two obstacles passed.
		Assert.True(EngineHost.RunUntil(() => s.ship.hasCrashed, 60 * 20));
		Assert.Equal(2, TunnelHighScoreModel.currentModel.obstaclesPassed);
		// With no press, 70 frames leave the rebuild at 0.
		EngineHost.Run(70);
		Assert.Equal(0f, s.ship.rebuildingProgress);

		Input.SetKey(KeyCode.Space, true);
		EngineHost.Run(30);
		Assert.True(s.ship.rebuildingProgress > 0.2f);
		Assert.True(s.controller.forceHands.animatorController.GetBool("forceStart"));
		// Letting go resets the progress to 0 within two frames and the ship stays crashed.
		Input.SetKey(KeyCode.Space, false);
		EngineHost.Run(2);
		Assert.Equal(0f, s.ship.rebuildingProgress);
		Assert.True(s.ship.hasCrashed);

		Input.SetKey(KeyCode.Space, true);
		Assert.True(EngineHost.RunUntil(() => !s.ship.hasCrashed, 200));
		// One step after the rebuild the ship is invincible and its collider is off, so it cannot
		// crash at once again.
		EngineHost.Step();
		Assert.True(s.ship.invincible);
		Assert.False(s.ship.GetComponent<BoxCollider>().enabled);
		// Only this rebuild has added points so far, and they total 20.
		Assert.Equal(20, ForcePointsManager.Instance.totalForcePoints());
		var distance = s.segments.distance;
		EngineHost.Run(30);
		Assert.True(s.segments.distance > distance);
	}

	[Fact]
	public void AbortingAsksFirst()
	{
		TunnelScene.Reset();
		var s = TunnelScene.Build(3, 0);
		int events = Flurry.Events.Count;
		Assert.True(EngineHost.RunUntil(() => s.controller.started, 400));
		// GoBack halts the tunnel: the distance does not change over 30 frames while the dialog is
		// open.
		s.hud.GoBack();
		var distance = s.segments.distance;
		EngineHost.Run(30);
		Assert.Equal(distance, s.segments.distance);
		Button("CancelButton").onClick.Invoke();
		EngineHost.Run(30);
		Assert.True(s.segments.distance > distance);

		s.hud.GoBack();
		// Confirming loads the Hangar and records the abort event.
		Button("ConfirmButton").onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Hangar", 600));
		Assert.Contains(AnalyticsManager.EVENT_TEST_TUNNEL_ABORT, Flurry.Events.Skip(events).Select(e => e.Name));
	}

	/// <summary>
	/// Single throws unless exactly one button of that name exists, so each dialog must show one
	/// such button.
	/// </summary>
	static UnityEngine.UI.Button Button(string name)
	{
		return Object.FindObjectsOfType<UnityEngine.UI.Button>().Single(b => b.name == name);
	}

	[Fact]
	public void TheTutorialHoldsTheTunnelUntilTheGestureIsMade()
	{
		// Every tutorial gesture but the left swipe is marked passed, so only the left swipe hint
		// can appear.
		TunnelScene.Reset(tutorialLearnt: false);
		foreach (var key in new[] { "right_swipe", "up_swipe", "down_swipe", "tap" })
			PlayerPrefs.SetInt("tunnel_tutorial_" + key + "_passed", 1);
		var s = TunnelScene.Build(5, 1);
		Assert.True(EngineHost.RunUntil(() => s.tutorial.leftSwipeTransform.gameObject.activeSelf, 60 * 20));
		var hand = new System.Collections.Generic.List<float>();
		// Sampling the hint for 120 frames shows its x sweeping from -350 to 350.
		for (int i = 0; i < 120; i++, EngineHost.Step()) hand.Add(s.tutorial.leftSwipeTransform.localPosition.x);
		Assert.Equal(-350f, hand.Min(), 0);
		Assert.Equal(350f, hand.Max(), 0);
		var wall = s.NextObstacle();
		Assert.True(wall.transform.position.z > 10f);
		var distance = s.segments.distance;
		EngineHost.Run(30);
		// While the hint is shown the tunnel is held: under 0.1 distance in 30 frames, with the
		// wall still over 10 units ahead.
		Assert.True(s.segments.distance - distance < 0.1f);

		// The left swipe hides the hint at once and stores its passed flag as 1.
		TunnelScene.Swipe(new Vector2(-300f, 0f));
		Assert.False(s.tutorial.leftSwipeTransform.gameObject.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("tunnel_tutorial_left_swipe_passed"));
		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < -10f, 300));
		Assert.False(s.ship.hasCrashed);
		Assert.True(EngineHost.RunUntil(() => !s.tutorial.showTutorial, 600));
	}

	[Fact]
	public void AnEqualOrBetterTimeReplacesTheHighscore()
	{
		TunnelScene.Reset();
		Assert.Null(TunnelHighScoreModel.getHighscore());
		// The first save always wins; 91 is slower than 90, so it is refused and the 2 crashes
		// stay.
		Assert.True(TunnelHighScoreModel.saveHighscore(new TunnelHighScoreModel { totalTime = 90, amountOfCrashes = 2 }));
		Assert.False(TunnelHighScoreModel.saveHighscore(new TunnelHighScoreModel { totalTime = 91 }));
		Assert.Equal(2, TunnelHighScoreModel.getHighscore().amountOfCrashes);
		// An equal time of 90 replaces the record, bringing its crash and obstacle values with it.
		Assert.True(TunnelHighScoreModel.saveHighscore(new TunnelHighScoreModel { totalTime = 90, amountOfCrashes = 0, obstaclesPassed = 30 }));
		var best = TunnelHighScoreModel.getHighscore();
		Assert.Equal(new[] { 90, 0, 30 }, new[] { best.totalTime, best.amountOfCrashes, best.obstaclesPassed });
	}

	[Fact]
	public void AShootableObstacleFallsAtTheFifteenthHit()
	{
		TunnelScene.Reset();
		// Sounds, a tutorial and a ship are made before any obstacle is hit.
		TunnelScene.Sounds();
		new GameObject("Tutorial").AddComponent<TunnelTutorial>();
		new GameObject("Ship").AddComponent<TunnelShip>();
		var wall = Object.Instantiate(TunnelScene.Prefab<TunnelObstacle>("Wall"));
		var laser = Object.Instantiate(TunnelScene.Prefab<TunnelObstacle>("LaserWall"));
		var plain = new GameObject("Plain").AddComponent<TunnelObstacle>();
		plain.type = TunnelObstacle.Type.Shoot;
		var block = new GameObject("Block").AddComponent<TunnelObstacle>();
		block.type = TunnelObstacle.Type.Shoot;
		var bricks = new GameObject("Bricks");
		bricks.transform.SetParent(block.transform);
		var brick = new GameObject("Brick");
		brick.AddComponent<MeshRenderer>();
		brick.transform.SetParent(bricks.transform);
		brick.transform.localPosition = new Vector3(1f, 0f, 0f);
		// The brick sits one unit to the side inside the block's bricks, which
		// TunnelBlockWallDestroy is given to break apart.
		block.gameObject.AddComponent<TunnelBlockWallDestroy>().wallToDestroy = bricks;
		EngineHost.Step();

		foreach (var o in new[] { wall, laser, plain, block })
			for (int i = 0; i < 14; i++) o.Hit();
		Assert.Equal(new[] { 1f, 1f / 15f, 1f / 15f, 1f / 15f }, new[] { wall, laser, plain, block }.Select(o => (float)System.Math.Round(o.currentHP(), 4)).ToArray(), new FloatEq());
		Assert.False(laser.isDestroyed);
		// The fifteenth hit destroys three of them differently: the laser wall stays active with
		// its collider off, the plain obstacle is deactivated, and the block's brick gets a
		// Rigidbody moving forward on z.
		foreach (var o in new[] { wall, laser, plain, block }) o.Hit();

		Assert.False(wall.isDestroyed);
		Assert.True(laser.isDestroyed && laser.gameObject.activeSelf);
		Assert.False(laser.GetComponentInChildren<BoxCollider>(true).gameObject.activeSelf);
		Assert.True(plain.isDestroyed);
		Assert.False(plain.gameObject.activeSelf);
		Assert.True(block.isDestroyed && block.gameObject.activeSelf);
		Assert.True(brick.GetComponent<Rigidbody>().velocity.z > 0f);
	}

	// Job 20: the tuning panel's sliders and toggles write into the running tunnel.
	[Fact]
	public void TheDebugPanelTunesTheLiveRun()
	{
		TunnelScene.Reset();
		var s = TunnelScene.Build(3, 0);
		var panel = new GameObject("Debug").AddComponent<TunnelDebugHUD>();
		// Every public field of a Component type gets a new child component, so each control the
		// panel reads exists.
		foreach (var field in typeof(TunnelDebugHUD).GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
		{
			var control = new GameObject(field.Name);
			control.transform.SetParent(panel.transform);
			field.SetValue(panel, control.AddComponent(field.FieldType));
			// Unity sliders default to a maximum of 1; raising it to 10 keeps values such as 5
			// from being clamped.
			if (field.FieldType == typeof(UnityEngine.UI.Slider)) ((UnityEngine.UI.Slider)field.GetValue(panel)).maxValue = 10f;
		}
		// Hide, a frame, Show and a frame fill the labels from the live tunnel values.
		panel.Hide();
		EngineHost.Step();
		panel.Show();
		EngineHost.Step();
		Assert.Equal("GLOBAL MAX SPEED : 2.15", panel.maxSpeedText.text);
		Assert.Equal("GLOBAL SEGMENTS BETWEEN OBSTACLE : 4", panel.segmentsBetweenObstaclesText.text);

		// Each control writes into the running objects at once, checked before any frame passes.
		panel.maxSpeedSlider.value = 5f;
		panel.shipSpeedSlider.value = 1f;
		panel.maxManeSlider.value = 4f;
		panel.invincibleToggle.isOn = true;
		panel.endlessToggle.isOn = true;
		Assert.Equal(5f, s.controller.maxSpeed);
		Assert.Equal(1f, s.ship.speed);
		Assert.Equal(6, s.segments.spaceBetweenOstacles);
		Assert.Equal(4f, s.movement.maxMultiplier);
		Assert.True(s.segments.endless);
		EngineHost.Step();
		Assert.Equal(1f, s.hud.speedBar.power);
		// With invincible and endless set, 1200 frames bring no crash and no finish.
		Assert.True(EngineHost.RunUntil(() => s.controller.started, 400));
		EngineHost.Run(60 * 20);
		Assert.Equal(0, TunnelHighScoreModel.currentModel.amountOfCrashes);
		Assert.False(s.controller.finished);
	}

	/// <summary>
	/// Every float hashes to 0, so sorting by hash groups nothing apart and Equals alone decides,
	/// within 1e-3.
	/// </summary>
	class FloatEq : System.Collections.Generic.IEqualityComparer<float>
	{
		public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-3f; }
		public int GetHashCode(float f) { return 0; }
	}
}
