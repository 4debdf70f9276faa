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
