using System;
using System.IO;
using UnityEngine;
using Xunit;

// The hangar hub: the current ship stands on the hatch; the hatch zooms to it, its buttons lead to the garage (through the
// opening hatch), the builder, the photo booth, the mission bay and, after a pilot is picked, the tunnel (through the door).
[Collection("Engine")]
public class HangarTest : IDisposable
{
    readonly string m_dataPath = HangarScene.NewDataPath("hangar-test");

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
    }

    // A player past the whole tutorial, with one saved ship.
    HangarScene OpenHangar(params Scene[] history)
    {
        var s = HangarScene.Begin(m_dataPath, history);
        s.game.setDroidAssebled(true);
        s.game.setCreatedShip(true);
        s.game.setVisitTunnelTest(true);
        s.game.setVisitMissionBay(true);
        PlayerPrefs.SetInt("KEY_MISSIONSBAY_COMPLETE_TUTORIAL", 1);
        s.game.specificationsManager.addUserModelSpecification(ModelSpecification.FromJson(HangarScene.SHIP));
        return s.Open();
    }

    bool Loaded(string level)
    {
        return Application.loadedLevelName == level && !GameStateManager.instance.IsCurrentlyLoading;
    }

    [Fact]
    public void TheHatchZoomsToTheShipAndTheGarageLoadsOnceTheHatchHasOpened()
    {
        var s = OpenHangar();
        Assert.Equal("OB1_Core", s.ship.segment.transform.GetChild(0).name);
        Assert.True(s.ship.shipIcon.GetComponent<Renderer>().enabled);

        var click = s.hatch.gameObject.AddComponent<HangarHatchClick>();
        click.hangar = s.hangar;
        click.MouseUp();
        EngineHost.Run(60);
        Assert.True(s.hangar._shipUI.activeSelf);
        Assert.False(s.hangar._mainUI.activeSelf);
        Assert.False(s.ship.shipIcon.GetComponent<Renderer>().enabled);
        Assert.InRange(s.camera.fieldOfView, 14.9f, 15.1f);

        s.hangar.ShipBackClicked();
        EngineHost.Run(60);
        Assert.True(s.hangar._mainUI.activeSelf);
        Assert.InRange(s.camera.fieldOfView, 26.3f, 26.5f);

        s.hangar.GarageClicked();
        Assert.True(s.hatch.IsOpen.Value);
        EngineHost.Step();
        Assert.True(s.hatch._hatchMask.activeSelf);
        EngineHost.Run(50);
        Assert.Equal("Hangar", Application.loadedLevelName);
        Assert.True(EngineHost.RunUntil(() => Loaded("Garage"), 600));
        Assert.Equal(Scene.GARAGE, s.game.getCurrentScene());
    }
}
