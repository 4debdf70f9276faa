using Analytics;
using UnityEngine;
using Xunit;

// Job 3: the intro crawl. The first tap only shows the skip hint (it hides after 5 s); a tap while it shows skips the
// crawl to the video, and once the video plays, a tap while the hint shows skips to the hangar. Without input the
// crawl runs on its timers, the video plays on and its end loads the hangar.
[Collection("Engine")]
public class IntroTest
{
	/// <summary>The first scene offline (no config download), as the engine loads it.</summary>
	static Intro StartIntro(bool droidAssembled = false)
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = CoreScene.NewDataPath("IntroTest");
		PlayerPrefs.SetInt("is_droid_assembled", droidAssembled ? 1 : 0);
		Application.internetReachability = NetworkReachability.NotReachable;
		Application.LoadLevel("Intro");
		EngineHost.Step();
		return IntroScene.Build();
	}

	static void Tap()
	{
		Input.SetMouseButton(0, true);
		EngineHost.Step();
		Input.SetMouseButton(0, false);
		EngineHost.Step();
	}

	static float HintAlpha(Intro intro) { return intro.skipText.canvasRenderer.GetColor().a; }

	static bool Logged(int from, string name)
	{
		return Flurry.Events.FindIndex(from, e => e.Name == name) >= 0;
	}

	[Fact]
	public void FirstTapShowsTheHintAndATapWhileItShowsSkips()
	{
		Intro intro = StartIntro();
		int events = Flurry.Events.Count;
		EngineHost.Run(30);
		Assert.Equal(0f, HintAlpha(intro));

		Tap();
		Assert.Equal(1f, HintAlpha(intro));
		Assert.False(intro.showedText);
		EngineHost.Run(5 * 60 + 10);
		Assert.Equal(0f, HintAlpha(intro));

		Tap();
		Assert.False(intro.showedText);
		Tap();
		Assert.True(intro.showedText);
		Assert.True(Logged(events, AnalyticsManager.EVENT_CRAWL_SKIP));
		Assert.False(intro.logo.gameObject.activeSelf);
		Assert.True(intro.mediaPlayer.isMoviePlaying());

		Tap();
		Assert.False(Logged(events, AnalyticsManager.EVENT_INTRO_SKIP));
		Tap();
		Assert.True(Logged(events, AnalyticsManager.EVENT_INTRO_SKIP));
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, intro.mediaPlayer.GetCurrentState());
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Hangar", 600));
	}

	[Fact]
	public void WithoutInputTheCrawlRunsIntoTheVideoWhoseEndLoadsTheHangar()
	{
		Intro intro = StartIntro(true);
		EngineHost.Step();
		Assert.Equal("Intro_noHangar.mp4", intro.mediaPlayer.m_strFileName);

		EngineHost.Run(10 * 10, 0.1f);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, intro.mediaPlayer.GetCurrentState());
		Assert.Equal(1f, intro.logo.canvasRenderer.GetColor().a);
		EngineHost.Run(20 * 10, 0.1f);
		Assert.True(intro.introTextYellow.localPosition.y > 0);
		Assert.False(intro.showedText);

		EngineHost.Run(12 * 10, 0.1f);
		Assert.True(intro.showedText);
		Assert.True(intro.mediaPlayer.isMoviePlaying());
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Hangar", 300, 0.1f));
	}
}
