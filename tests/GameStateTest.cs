using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Scene navigation: GameStateManager loads a scene through "Empty", keeps the one it left for BACK, pauses time
// while loading and survives the loads; the scene's own objects run until the load and do not survive it.
[Collection("Engine")]
public class GameStateTest
{
    [Fact]
    public void LoadSceneGoesThroughEmptyAndBackReturns()
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "GameStateTest-" + System.Guid.NewGuid().ToString("N"));
        Application.LoadLevel("Wheel");
        EngineHost.Step();

        var manager = new GameObject("GameStateManager").AddComponent<GameStateManager>();
        Assert.Same(manager, GameStateManager.instance);
        var sceneObject = new GameObject("Wheel object").AddComponent<RandomRotation>();
        EngineHost.Run(3);
        Assert.NotEqual(Quaternion.identity, sceneObject.transform.rotation);

        var levels = new List<string>();
        System.Func<bool> loaded = () =>
        {
            if (levels.Count == 0 || levels[levels.Count - 1] != Application.loadedLevelName) levels.Add(Application.loadedLevelName);
            return !manager.IsCurrentlyLoading;
        };

        manager.loadScene(Scene.HANGAR, GameStateManager.LoadingScreenMode.None, useTransition: false);
        Assert.True(manager.IsCurrentlyLoading);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(EngineHost.RunUntil(loaded, 100));

        Assert.Equal(new[] { "Wheel", "Empty", "Hangar" }, levels.ToArray());
        Assert.Equal(Scene.HANGAR, manager.getCurrentScene());
        Assert.Equal(Scene.WHEEL, manager.getParentScene());
        Assert.Equal(1f, Time.timeScale);
        Assert.True(sceneObject == null);
        Assert.False(manager == null);

        manager.loadScene(Scene.BACK, GameStateManager.LoadingScreenMode.None, useTransition: false);
        Assert.True(EngineHost.RunUntil(() => !manager.IsCurrentlyLoading, 100));
        Assert.Equal(Scene.WHEEL, manager.getCurrentScene());
        Assert.Equal(Scene.NONE, manager.getParentScene());
    }
}
