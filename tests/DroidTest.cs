using System;
using System.IO;
using UnityEngine;
using Xunit;

// The droid: on the first run it is assembled by holding a finger down (the charge eases to 1, the flag is saved and 500
// force points are given); once assembled it wanders between waypoints along their paths, and a tap on it opens its menu,
// from which the settings open.
[Collection("Engine")]
public class DroidTest : IDisposable
{
    readonly string m_dataPath = HangarScene.NewDataPath("droid-test");

    public void Dispose()
    {
        Input.SetMouseButton(0, false);
        EngineHost.Reset();
        if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
    }

    static DroidAssembly Assembly()
    {
        return UnityEngine.Object.FindObjectOfType<DroidAssembly>();
    }

    static void Hold(bool down)
    {
        Input.SetMousePosition(new Vector3(640, 360, 0));
        Input.SetMouseButton(0, down);
    }

    [Fact]
    public void HoldingTheFingerDownAssemblesTheDroidOnceSavesItAndGives500Points()
    {
        var s = HangarScene.Begin(m_dataPath).Open();
        var points = ForcePointsManager.Instance.totalForcePoints();
        var assembly = Assembly();
        Assert.Equal(new[] { HangarScene.Message("TUTORIALNEW/HELP") }, HangarScene.Messages());
        Assert.False(assembly.touch.enabled);
        Assert.Equal(new Vector3(0, 5, -20), s.camera.transform.position);
        Assert.False(s.hangar._mainUI.activeSelf);
        Assert.False(s.swipe.enabled);

        HangarScene.CloseInfoTexts();
        Assert.True(assembly.touch.enabled);
        Hold(true);
        var start = Time.time;
        Assert.True(EngineHost.RunUntil(() => s.game.isDroidAssembled(), 600));
        Assert.InRange(Time.time - start, 3.4f, 3.7f);

        Assert.Equal(1, PlayerPrefs.GetInt("is_droid_assembled"));
        Assert.Equal(points + 500, ForcePointsManager.Instance.totalForcePoints());
        Assert.False(assembly.gameObject.activeSelf);
        Assert.True(s.hangar._mainUI.activeSelf);
        Assert.True(s.swipe.enabled);
        Assert.Equal(new[] { HangarScene.Message("TUTORIALNEW/HANGAR") }, HangarScene.Messages());
        Assert.False(s.tutorial.garageButton.activeSelf);

        // The finger that finished the build lifts: the camera swipe is free again and the camera eases back.
        Hold(false);
        EngineHost.Run(120);
        Assert.False(s.swipe.touchDisabled);
        Assert.True(Vector3.Distance(s.camera.transform.position, new Vector3(0, 1, -10)) < 0.5f);

        // Closing the hangar tip shows the garage and sets the droid moving.
        HangarScene.CloseInfoTexts();
        Assert.True(s.tutorial.garageButton.activeSelf);
        Assert.True(s.tutorial.garageArrow.activeSelf);
    }
}
