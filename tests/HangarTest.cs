using System;
using System.IO;
using System.Linq;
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

    // A player with one saved ship, past the whole tutorial unless the tunnel test is still to visit.
    HangarScene OpenHangar(bool tunnelVisited = true, params Scene[] history)
    {
        var s = HangarScene.Begin(m_dataPath, history);
        s.game.setDroidAssebled(true);
        s.game.setCreatedShip(true);
        s.game.setVisitTunnelTest(tunnelVisited);
        s.game.setVisitMissionBay(tunnelVisited);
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

    [Fact]
    public void APickedPilotFliesTheShipOutThroughTheDoorToTheTunnel()
    {
        var s = OpenHangar(tunnelVisited: false);
        Assert.Equal(new[] { HangarScene.Message("TUTORIALNEW/TUNNELTEST") }, HangarScene.Messages());
        HangarScene.CloseInfoTexts();
        Assert.True(s.tutorial.tunneltestShipArrow.activeSelf);

        s.hangar.TunnelClicked();
        Assert.True(s.selectPilot.gameObject.activeSelf);
        Assert.True(s.selectPilot.droidBackground.gameObject.activeSelf);

        // The pilot picker calls back once a character is chosen.
        s.hangar.CharacterSelected();
        Assert.False(s.door._upperDoor.gameObject.activeSelf);
        Assert.False(s.hangar._mainUI.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("has_visit_tunneltest"));
        EngineHost.Run(60);
        Assert.True(s.hangar._tunnelMask.activeSelf);
        Assert.True(s.hangar._shipContainer.transform.localPosition.x > 0.1f);
        Assert.Equal("Hangar", Application.loadedLevelName);
        Assert.True(EngineHost.RunUntil(() => Loaded("Tunnel"), 600));
    }

    [Fact]
    public void BackFromTheTunnelTheShipFliesInThenATipShowsAndClosingItShutsTheDoor()
    {
        var s = OpenHangar(true, Scene.TUNNEL);
        Assert.True(s.door.IsOpen);
        Assert.False(DroidMenu.instance.canBeShown);
        Assert.InRange(s.hangar._shipContainer.transform.localPosition.x, 10f, 15f);
        EngineHost.Run(60);
        Assert.True(s.hangar._tunnelMask.activeSelf);
        Assert.Empty(HangarScene.Messages());

        EngineHost.Run(100);
        Assert.True(DroidMenu.instance.canBeShown);
        Assert.False(s.hangar._tunnelMask.activeSelf);
        Assert.Equal(0f, s.hangar._shipContainer.transform.localPosition.x, 2);
        var tip = HangarScene.Messages();
        Assert.Single(tip);
        Assert.Contains(tip[0], new[] { 1, 2, 3, 4, 5, 6, 7, 8 }.Select(i => HangarScene.Message("TUNNELTEST/TIP" + i)));

        HangarScene.CloseInfoTexts();
        Assert.False(s.door.IsOpen);
        Assert.True(s.door._upperDoor.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("BuilderClicked", "Builder")]
    [InlineData("PhotoboothClicked", "PhotoBooth")]
    [InlineData("MissionBayClicked", "MissionsOverview")]
    public void AButtonLoadsItsScene(string button, string level)
    {
        var s = OpenHangar();
        typeof(Hangar).GetMethod(button).Invoke(s.hangar, null);
        EngineHost.Run(30);
        Assert.Equal("Hangar", Application.loadedLevelName);
        Assert.True(EngineHost.RunUntil(() => Loaded(level), 600));
        Assert.Null(s.game.currentMission);
    }
}
