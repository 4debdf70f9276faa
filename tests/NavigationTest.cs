using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 1: scene navigation with history. A delayed load waits, refuses a second request, goes through "Empty" with the
// default screen transition and time paused, and restores time; the history is popped by BACK in order; a load asked
// for during a load is dropped; BACK with no history (at once or delayed) and a scene without a name are refused and
// leave navigation usable; the scene's objects do not survive a load, the manager does.
[Collection("Engine")]
public class NavigationTest
{
	readonly List<string> m_levels = new List<string>();

	GameStateManager StartIn(string level)
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = CoreScene.NewDataPath("NavigationTest");
		Application.LoadLevel(level);
		EngineHost.Step();
		new GameObject("SoundManager").AddComponent<SoundManager>();
		return CoreScene.StartGameState();
	}

	/// <summary>Steps frames until the manager has finished loading, noting each level loaded.</summary>
	bool Settle(GameStateManager manager, int frames = 300)
	{
		return EngineHost.RunUntil(() =>
		{
			if (m_levels.Count == 0 || m_levels[m_levels.Count - 1] != Application.loadedLevelName) m_levels.Add(Application.loadedLevelName);
			return !manager.IsCurrentlyLoading;
		}, frames);
	}

	[Fact]
	public void DelayedLoadWaitsRefusesASecondAndRestoresTime()
	{
		GameStateManager manager = StartIn("Intro");
		manager.loadSceneDelayed(Scene.HANGAR);
		manager.loadSceneDelayed(Scene.GARAGE);
		Assert.True(manager.IsCurrentlyLoading);
		EngineHost.Run(40);
		Assert.Equal("Intro", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);

		Assert.True(EngineHost.RunUntil(() => Time.timeScale == 0f, 20));
		Assert.True(Settle(manager));
		Assert.Equal(new[] { "Intro", "Empty", "Hangar" }, m_levels.ToArray());
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(Scene.INTRO, manager.getParentScene());
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<ScreenTransition>());
	}

	[Fact]
	public void BackPopsTheHistoryAndALoadDuringALoadIsDropped()
	{
		GameStateManager manager = StartIn("Intro");
		manager.loadScene(Scene.HANGAR);
		manager.loadScene(Scene.PHOTOS);
		Assert.True(Settle(manager));
		manager.loadScene(Scene.GARAGE);
		Assert.True(Settle(manager));
		Assert.Equal(new[] { "Intro", "Empty", "Hangar", "Empty", "Garage" }, m_levels.ToArray());
		Assert.Equal(Scene.HANGAR, manager.getParentScene());
		Assert.Equal(Scene.HANGAR, manager.getPreviousScene());

		manager.back();
		Assert.True(Settle(manager));
		Assert.Equal(Scene.HANGAR, manager.getCurrentScene());
		manager.back();
		Assert.True(Settle(manager));
		Assert.Equal(Scene.INTRO, manager.getCurrentScene());
		Assert.Equal(Scene.NONE, manager.getParentScene());
	}

	[Fact]
	public void BackWithoutHistoryAndANamelessSceneAreRefused()
	{
		GameStateManager manager = StartIn("Hangar");
		Assert.Contains("no previous view to go back to", CoreScene.Errors(manager.back));
		Assert.Contains("scene not found NONE", CoreScene.Errors(() => manager.loadScene(Scene.NONE)));
		Assert.False(manager.IsCurrentlyLoading);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(Scene.NONE, manager.getParentScene());
		// Refused after a delay, it frees navigation too.
		Assert.Contains("no previous view to go back to", CoreScene.Errors(() => { manager.loadSceneDelayed(Scene.BACK); Assert.True(Settle(manager)); }));

		// Without a transition time stops at once; the scene's own objects go with it, the manager survives the load.
		Assert.Same(manager, GameStateManager.instance);
		var sceneObject = new GameObject("Hangar object");
		manager.loadScene(Scene.GARAGE, GameStateManager.LoadingScreenMode.None, useTransition: false);
		Assert.True(manager.IsCurrentlyLoading);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Settle(manager));
		Assert.Equal(Scene.GARAGE, manager.getCurrentScene());
		Assert.True(sceneObject == null);
		Assert.False(manager == null);
	}
}
