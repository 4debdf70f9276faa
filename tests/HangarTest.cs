/*
 * Tests the hangar hub built by HangarScene. Each test gets its own data folder. OpenHangar sets
 * the tutorial flags, adds one saved ship, unlocks one part and opens the scene. The tests then
 * call Hangar, hatch, door, picker and swipe methods and run engine frames, checking the UI,
 * cameras, tutorial messages and which level loads. Loaded counts a level as reached only once
 * GameStateManager has finished loading. Dispose resets parts progress and deletes the folder.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The hangar hub: the current ship stands on the hatch; the hatch zooms to it, its buttons lead to the garage (through the
// opening hatch), the builder, the photo booth, the mission bay and, after a pilot is picked, the tunnel (through the door).
[Collection("Engine")]
public class HangarTest : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh folder, which Dispose
    /// deletes.
    /// </summary>
    readonly string m_dataPath = CoreScene.NewDataPath("hangar-test");

    public void Dispose()
    {
        // PartsManager.Instance outlives a test, and OpenHangar unlocks a part, so progress is
        // reset here as well as before each open.
        PartsManager.Instance.resetPartsProgress();
        CoreScene.Delete(m_dataPath);
    }

    // A player with one saved ship, past the whole tutorial unless the tunnel test is still to visit.
    HangarScene OpenHangar(bool tunnelVisited = true, params Scene[] history)
    {
        var s = HangarScene.Begin(m_dataPath, history);
        s.game.setDroidAssebled(true);
        s.game.setCreatedShip(true);
        // One flag drives both visits, so false leaves the tutorial at its tunnel-test step; the
        // pilot test expects that step's message.
        s.game.setVisitTunnelTest(tunnelVisited);
        s.game.setVisitMissionBay(tunnelVisited);
        PlayerPrefs.SetInt("KEY_MISSIONSBAY_COMPLETE_TUTORIAL", 1);
        s.game.specificationsManager.addUserModelSpecification(ModelSpecification.FromJson(HangarScene.SHIP));
        PartsManager.Instance.resetPartsProgress();
        // Parts progress is reset first, then OB1_Gun_02 is unlocked, so the new-parts badge
        // counts a known state.
        PartsManager.Instance.unlockPart(PartsManager.Instance.partForName("OB1_Gun_02"));
        return s.Open();
    }

    bool Loaded(string level)
    {
        // The level name alone is not enough: the manager may still be loading into it.
        return Application.loadedLevelName == level && !GameStateManager.instance.IsCurrentlyLoading;
    }

    [Fact]
    public void TheHatchZoomsToTheShipAndTheGarageLoadsOnceTheHatchHasOpened()
    {
        var s = OpenHangar();
        Assert.Equal("OB1_Core", s.ship.segment.transform.GetChild(0).name);
        Assert.True(s.ship.shipIcon.GetComponent<Renderer>().enabled);
        var badge = s.ship.followObject;
        Assert.True(badge.childObject.gameObject.activeSelf);
        Assert.Equal(PartsManager.Instance.getAllNewParts().Count.ToString(), badge.childObject.text.text);
        Assert.Equal((Vector2)s.camera.WorldToViewportPoint(s.ship.shipIcon.transform.position), badge.rectTransform.anchorMin);

        // Zooming in shows the ship UI, hides the main UI, the ship icon and its badge, and
        // narrows the field of view to about 15.
        s.hatch.GetComponent<HangarHatchClick>().MouseUp();
        EngineHost.Run(60);
        Assert.True(s.hangar._shipUI.activeSelf);
        Assert.False(s.hangar._mainUI.activeSelf);
        Assert.False(s.ship.shipIcon.GetComponent<Renderer>().enabled);
        Assert.False(badge.childObject.gameObject.activeSelf);
        Assert.InRange(s.camera.fieldOfView, 14.9f, 15.1f);
        Assert.Equal(s.camera.fieldOfView, s.background.fieldOfView);

        s.hangar.ShipBackClicked();
        EngineHost.Run(60);
        Assert.True(s.hangar._mainUI.activeSelf);
        // Back from the ship view, the field of view returns to about 26.4 and the badge shows
        // again.
        Assert.InRange(s.camera.fieldOfView, 26.3f, 26.5f);
        Assert.True(badge.childObject.gameObject.activeSelf);

        s.hangar.GarageClicked();
        // The hatch opens at once; its mask appears a frame later. After 50 frames the level is
        // still Hangar, so the garage loads only after the hatch has opened.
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
        // With the tunnel not yet visited, the only open tip is the tunnel-test message.
        Assert.Equal(new[] { HangarScene.Message("TUTORIALNEW/TUNNELTEST") }, HangarScene.Messages());
        // A tap on the tip's message, in the screen's centre, reaches the tinted background that closes it.
        var hits = new System.Collections.Generic.List<RaycastResult>();
        // The first raycast hit is the topmost object under the centre of the screen.
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = new Vector2(Screen.width / 2f, Screen.height / 2f) }, hits);
        ExecuteEvents.Execute<IPointerClickHandler>(hits[0].gameObject, null, (h, d) => h.OnPointerClick(new PointerEventData(EventSystem.current)));
        EngineHost.Step();
        Assert.Empty(HangarScene.Messages());
        Assert.True(s.tutorial.tunneltestShipArrow.activeSelf);

        s.hangar.TunnelClicked();
        Assert.True(s.selectPilot.gameObject.activeSelf);
        Assert.True(s.selectPilot.droidBackground.gameObject.activeSelf);

        // The player taps the first pilot (R2D2, always unlocked).
        EngineHost.Step();
        // Picking a pilot records it in tunnelCharacter, hides the upper door and the main UI, and
        // saves the tunnel visit at once.
        s.picker.GetComponentInChildren<CharacterPickerItemDown>().OnPointerClick(new PointerEventData(EventSystem.current));
        Assert.Equal(LegoCharacterID.R2D2, s.game.tunnelCharacter.characterID);
        Assert.False(s.door._upperDoor.gameObject.activeSelf);
        Assert.False(s.hangar._mainUI.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("has_visit_tunneltest"));
        EngineHost.Run(60);
        Assert.True(s.hangar._tunnelMask.activeSelf);
        // The ship container moves out along positive x toward the door before the tunnel loads.
        Assert.True(s.hangar._shipContainer.transform.localPosition.x > 0.1f);
        Assert.Equal("Hangar", Application.loadedLevelName);
        Assert.True(EngineHost.RunUntil(() => Loaded("Tunnel"), 600));
    }

    [Fact]
    public void BackFromTheTunnelTheShipFliesInThenATipShowsAndClosingItShutsTheDoor()
    {
        // With the tunnel as the last scene, the hangar opens with the door open and the droid
        // menu blocked while the ship flies in from x 10 to 15.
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
        // After 160 frames the ship stands at x 0, the mask is off, and exactly one of the eight
        // tunnel tips is showing.
        Assert.Equal(0f, s.hangar._shipContainer.transform.localPosition.x, 2);
        var tip = HangarScene.Messages();
        Assert.Single(tip);
        Assert.Contains(tip[0], new[] { 1, 2, 3, 4, 5, 6, 7, 8 }.Select(i => HangarScene.Message("TUNNELTEST/TIP" + i)));

        HangarScene.CloseInfoTexts();
        Assert.False(s.door.IsOpen);
        Assert.True(s.door._upperDoor.gameObject.activeSelf);
    }

    // Back from the garage the hatch closes with the ship: both move 3.5 back along the axes the opening used, in 0.9 s.
    [Fact]
    public void BackFromTheGarageTheHatchClosesWithTheShip()
    {
        var s = OpenHangar(true, Scene.GARAGE);
        Assert.True(s.hatch.Animating.Value);
        Assert.False(s.hatch.IsOpen.Value);
        Assert.InRange(s.hatch.transform.localPosition.y, 0f, 0.5f);
        Assert.True(EngineHost.RunUntil(() => s.hatch.FullyClosed.Value, 120));
        Assert.InRange(s.hatch.transform.localPosition.y, 3.4f, 3.6f);
        Assert.InRange(s.hangar._ship.transform.localPosition.z, 3.4f, 3.6f);
        EngineHost.Run(120);
        // The swipe rotation settles at about -3, the angle the swipe test finds in a fresh
        // hangar.
        Assert.InRange(s.swipe.rotation, -3.1f, -2.9f);
    }

    [Theory]
    [InlineData("BuilderClicked", "Builder")]
    [InlineData("PhotoboothClicked", "PhotoBooth")]
    [InlineData("MissionBayClicked", "MissionsOverview")]
    public void AButtonLoadsItsScene(string button, string level)
    {
        var s = OpenHangar();
        // The method is found by name, so one theory covers three buttons; none of them sets a
        // current mission.
        typeof(Hangar).GetMethod(button).Invoke(s.hangar, null);
        EngineHost.Run(30);
        Assert.Equal("Hangar", Application.loadedLevelName);
        Assert.True(EngineHost.RunUntil(() => Loaded(level), 600));
        Assert.Null(s.game.currentMission);
    }

    // The tutorial picks the first step not yet done: its messages show in turn on the first visit only (the step is
    // marked done as its message opens), and the buttons and arrows for the next step are left showing.
    [Theory]
    [InlineData(false, false, false, "", "GarageArrow GarageButton")]
    [InlineData(true, false, false, "", "GarageButton")]
    [InlineData(true, true, false, "TUTORIALNEW/BUILDMISSIONS TUTORIALNEW/NEWMISSION", "GalleryButton GarageButton MissionBayArrow MissionBayButton")]
    [InlineData(true, true, true, "TUTORIALNEW/COMPLETE", "GalleryButton GarageButton MissionBayButton")]
    public void TheTutorialShowsTheFirstStepNotYetDone(bool createdShip, bool visitedTunnel, bool visitedBay, string messages, string showing)
    {
        // Both visits share one data folder. The second visit sees the steps the first one marked
        // done, so it shows no messages but the same buttons.
        for (int visit = 0; visit < 2; visit++)
        {
            var s = HangarScene.Begin(m_dataPath);
            s.game.setDroidAssebled(true);
            s.game.setCreatedShip(createdShip);
            s.game.setVisitTunnelTest(visitedTunnel);
            s.game.setVisitMissionBay(visitedBay);
            s.Open();
            var shown = new System.Collections.Generic.List<string>();
            // Open messages are read, then closed, until none are left, so messages that open one
            // after another are collected in the order they appear.
            for (string[] open; (open = HangarScene.Messages()).Length > 0; HangarScene.CloseInfoTexts())
                shown.AddRange(open);
            var expected = visit == 0 && messages.Length > 0 ? messages.Split(' ').Select(HangarScene.Message).ToArray() : new string[0];
            Assert.Equal(expected, shown.ToArray());
            var t = s.tutorial;
            // Names of the active objects are sorted ordinally and joined with spaces to match the
            // expected string. For example, a case with all steps done leaves "GalleryButton
            // GarageButton MissionBayButton".
            var active = new[] { t.garageArrow, t.missionBayArrow, t.missionBayButton, t.galleryButton, t.tunneltestShipArrow, t.tunneltestArrow, t.garageButton }
                .Where(x => x.activeSelf).Select(x => x.name).OrderBy(x => x, StringComparer.Ordinal);
            Assert.Equal(showing, string.Join(" ", active.ToArray()));
        }
    }

    [Fact]
    public void WithoutAShipTheHatchLeadsStraightToTheGarage()
    {
        // No ship is added here, so the hangar has no ship icon.
        var s = HangarScene.Begin(m_dataPath);
        s.game.setDroidAssebled(true);
        s.Open();
        Assert.Null(s.ship.shipIcon);
        // Without a ship there is no zoom: the ship UI stays hidden and the hatch opens straight
        // away.
        s.hangar.HatchClicked();
        Assert.False(s.hangar._shipUI.activeSelf);
        Assert.True(s.hatch.IsOpen.Value);
        Assert.True(EngineHost.RunUntil(() => Loaded("Garage"), 600));
    }

    // The hatch ignores a call while it moves; it reports fully open or closed a frame after it stops. The door only
    // shows or hides its upper part.
    [Fact]
    public void TheHatchIgnoresCallsWhileMovingAndTheDoorToggles()
    {
        var s = OpenHangar();
        var hatch = s.hatch;
        hatch.Toggle();
        Assert.True(hatch.IsOpen.Value);
        EngineHost.Step();
        Assert.True(hatch._hatchMask.activeSelf);
        // Close and Toggle both come while the hatch moves and are ignored, so it stays open. It
        // is not fully open after 100 frames but is within 40 more, with its mask off at y of
        // about -3.5.
        hatch.Close();
        hatch.Toggle();
        Assert.True(hatch.IsOpen.Value);
        EngineHost.Run(100);
        Assert.False(hatch.FullyOpen.Value);
        Assert.True(EngineHost.RunUntil(() => hatch.FullyOpen.Value, 40));
        Assert.False(hatch._hatchMask.activeSelf);
        Assert.InRange(hatch.transform.localPosition.y, -3.6f, -3.4f);

        hatch.Toggle();
        Assert.False(hatch.IsOpen.Value);
        // Open, called while the hatch is closing, is ignored.
        hatch.Open();
        Assert.False(hatch.IsOpen.Value);
        Assert.True(EngineHost.RunUntil(() => hatch.FullyClosed.Value, 120));
        Assert.InRange(hatch.transform.localPosition.y, -0.1f, 0.1f);

        s.door.ToggleDoors();
        Assert.True(s.door.IsOpen);
        // The lower door stays shown in both states.
        Assert.False(s.door._upperDoor.gameObject.activeSelf);
        Assert.True(s.door._lowerDoor.gameObject.activeSelf);
        s.door.ToggleDoors();
        Assert.False(s.door.IsOpen);
        Assert.True(s.door._upperDoor.gameObject.activeSelf);
    }

    // A drag turns the hangar camera (the background camera follows) and a flick carries on and settles; while the ship
    // is zoomed in, drags are ignored and the camera holds the ship view.
    [Fact]
    public void ASwipeTurnsTheCameraUnlessTheShipIsZoomedIn()
    {
        var s = OpenHangar();
        EngineHost.Run(10);
        // The camera starts at -3 degrees.
        Assert.Equal(-3f, s.swipe.rotation, 3);
        Func<float> drag = () =>
        {
            // The drag presses at x 800, moves in steps of 20 px to 700 (one frame each), then
            // releases and steps once more.
            Input.SetMousePosition(new Vector3(800, 360, 0));
            Input.SetMouseButton(0, true);
            for (int x = 780; x >= 700; x -= 20) { EngineHost.Step(); Input.SetMousePosition(new Vector3(x, 360, 0)); }
            EngineHost.Step();
            Input.SetMouseButton(0, false);
            EngineHost.Step();
            return s.swipe.rotation;
        };
        var released = drag();
        Assert.InRange(released, 5f, 15f); // 100 px at 720 px high: 104 * 7 / 60 degrees
        EngineHost.Run(60);
        // Momentum keeps the rotation rising after release.
        Assert.True(s.swipe.rotation > released);
        // The camera's yaw follows the swipe rotation, and the background camera copies the
        // camera's rotation.
        Assert.Equal(s.swipe.rotation, s.camera.transform.eulerAngles.y, 2);
        Assert.Equal(s.camera.transform.rotation, s.background.transform.rotation);

        s.hangar.HatchClicked();
        EngineHost.Run(60);
        drag();
        EngineHost.Run(60);
        // In the ship view the drag is ignored and the camera holds about -12 degrees.
        Assert.Equal(-12f, s.swipe.rotation, 0);
    }
}
