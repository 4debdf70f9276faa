using System.Collections.Generic;
using Analytics;
using UnityEngine;
using Xunit;

// Jobs 1 and 3: the start program's own path. The first scene's objects are built, the player taps twice
// (skip hint, skip the crawl), the video ends and the intro loads the hangar through "Empty" with the default
// screen transition; time runs again and BACK leads to the intro.
[Collection("Engine")]
public class StartTest
{
	[Fact]
	public void StartTapsThroughTheIntroToTheHangar()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = CoreScene.NewDataPath("StartTest");
		int events = Flurry.Events.Count;
		var lines = new List<string>();

		Assert.True(StartRun.Run(lines.Add));

		string printed = string.Join("\n", lines.ToArray());
		Assert.Contains("skip hint alpha 1", printed);
		Assert.Contains("crawl skipped: True, video \"Intro.mp4\" PLAYING", printed);
		int empty = printed.IndexOf("level \"Empty\" loaded");
		Assert.True(empty >= 0 && empty < printed.IndexOf("level \"Hangar\" loaded"));
		Assert.Equal(Scene.HANGAR, GameStateManager.instance.getCurrentScene());
		Assert.Equal(Scene.INTRO, GameStateManager.instance.getParentScene());
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains(Flurry.Events.GetRange(events, Flurry.Events.Count - events), e => e.Name == AnalyticsManager.EVENT_CRAWL_SKIP);
		// The transition copy destroyed itself after playing over the hangar.
		Assert.Empty(Object.FindObjectsOfType<ScreenTransition>());
	}
}
