using System.Linq;
using Analytics;
using UnityEngine;
using Xunit;

// Job 19: the tunnel test flight, from the countdown to the finish.
[Collection("Engine")]
public class TunnelTest
{
	[Fact]
	public void AFlightRunsFromTheCountdownToTheFinish()
	{
		TunnelScene.Reset();
		var s = TunnelScene.Build(6, 0);
		int events = Flurry.Events.Count;
		// The press is held all the way: after each crash it rebuilds the ship.
		Input.SetKey(KeyCode.Space, true);
		EngineHost.Run(200);
		Assert.False(s.controller.started);
		Assert.True(EngineHost.RunUntil(() => s.controller.started, 60));
		Assert.Equal(0.2f, s.ship.speed, 3);
		Assert.Equal(4, s.segments.spaceBetweenOstacles);

		Assert.True(EngineHost.RunUntil(() => s.controller.finished, 60 * 90));
		var run = TunnelHighScoreModel.currentModel;
		Assert.True(run.amountOfCrashes > 0);
		Assert.Equal(6 - run.amountOfCrashes, run.obstaclesPassed);
		Assert.Equal(run.totalTime, TunnelHighScoreModel.getHighscore().totalTime);
		Assert.Equal(s.hud.timeTextLabel.text, s.finish.totalTimeLabel.text);
		Assert.Equal(run.obstaclesPassed + "/6", s.finish.obstaclePassedLabel.text);
		Assert.Equal(s.finish.totalTimeLabel.text, s.finish.highscoreTotalTimeLabel.text);

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Hangar", 600));
		Assert.Equal(100 + 10 * run.amountOfCrashes, ForcePointsManager.Instance.totalForcePoints());
		var names = Flurry.Events.Skip(events).Select(e => e.Name).ToList();
		Assert.Equal(run.amountOfCrashes, names.Count(n => n == AnalyticsManager.EVENT_TEST_TUNNEL_REBUILD));
		Assert.Contains(AnalyticsManager.EVENT_TEST_TUNNEL_COMPLETE, names);
	}
}
[Collection("Engine")]
public class TunnelFlightTest
{
	[Fact]
	public void ASwipeSteersThePastAWall()
	{
		TunnelScene.Reset();
		var s = TunnelScene.Build(3, 0);
		Assert.True(EngineHost.RunUntil(() => s.controller.started, 400));
		var wall = s.NextObstacle();
		Assert.Equal(TunnelObstacle.Type.Manouver, wall.type);
		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < 25f, 600));
		TunnelScene.Swipe(new Vector2(-300f, 20f));
		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < 0f, 120));
		Assert.True(s.movement.transform.position.x < -3f);
		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < -10f, 120));
		Assert.False(s.ship.hasCrashed);
		Assert.Equal(0, TunnelHighScoreModel.currentModel.amountOfCrashes);

		EngineHost.Run(90);
		TunnelScene.Tap(KeyCode.D);
		EngineHost.Run(20);
		Assert.True(s.movement.transform.position.x > 3f);
	}

	[Fact]
	public void TapsShootTheLaserWallDown()
	{
		TunnelScene.Reset();
		var s = TunnelScene.Build(0, 2);
		Assert.True(EngineHost.RunUntil(() => s.controller.started, 400));
		var wall = s.NextObstacle();
		Assert.Equal(TunnelObstacle.Type.Shoot, wall.type);
		Assert.True(EngineHost.RunUntil(() => s.segments.hitPointBar.gameObject.activeSelf && s.segments.hitPointBar.progress == 1f, 600));
		for (int i = 0; i < 14; i++) TunnelScene.TapScreen();
		EngineHost.Run(5);
		Assert.False(wall.isDestroyed);
		Assert.Equal(1f / 15f, s.segments.hitPointBar.progress, 3);
		TunnelScene.TapScreen();
		EngineHost.Run(5);
		Assert.True(wall.isDestroyed);
		Assert.Equal(15, TunnelHighScoreModel.currentModel.amountOfShotsFired);
		Assert.False(wall.GetComponentInChildren<BoxCollider>(true).gameObject.activeSelf);

		Assert.True(EngineHost.RunUntil(() => wall.transform.position.z < -10f, 600));
		Assert.False(s.ship.hasCrashed);
		Assert.Equal(2, TunnelHighScoreModel.currentModel.targetShootDown);
	}
}
