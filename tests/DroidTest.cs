using System;
using System.Collections.Generic;
using Servers;
using UnityEngine;
using Xunit;

// The droid: on the first run it is assembled by holding a finger down (the charge eases to 1, the flag is saved and 500
// force points are given); once assembled it wanders between waypoints along their paths, and a tap on it opens its menu,
// from which the settings open.
[Collection("Engine")]
public class DroidTest : IDisposable
{
    readonly string m_dataPath = CoreScene.NewDataPath("droid-test");

    readonly GameServerStandIn m_server = new GameServerStandIn();

    public void Dispose()
    {
        WWW.ServerUrl = null;
        m_server.Stop();
        Input.SetMouseButton(0, false);
        CoreScene.Delete(m_dataPath);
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
        Assert.True(s.droid.droidAnimator.GetBool("happy"));

        // The finger that finished the build lifts: the camera swipe is free again and the camera eases back.
        Hold(false);
        EngineHost.Run(120);
        Assert.False(s.swipe.touchDisabled);
        Assert.True(Vector3.Distance(s.camera.transform.position, new Vector3(0, 1, -10)) < 0.5f);

        // Closing the hangar tip shows the garage and sets the droid moving.
        HangarScene.CloseInfoTexts();
        Assert.True(s.tutorial.garageButton.activeSelf);
        Assert.True(s.tutorial.garageArrow.activeSelf);
        var standing = s.droid.droidContainer.position;
        Assert.True(EngineHost.RunUntil(() => s.droid.droidContainer.position != standing, 900));
    }

    // A player past the first run and the whole hangar tutorial; the services that outlive the scenes (sign-in, config)
    // are built after the engine's reset when asked for.
    HangarScene OpenAssembled(bool services = false)
    {
        var s = HangarScene.Begin(m_dataPath);
        if (services) CoreScene.SignInServices();
        s.game.setDroidAssebled(true);
        s.game.setCreatedShip(true);
        s.game.setVisitTunnelTest(true);
        s.game.setVisitMissionBay(true);
        PlayerPrefs.SetInt("KEY_MISSIONSBAY_COMPLETE_TUTORIAL", 1);
        return s.Open();
    }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.05f, expected + " != " + actual);
    }

    [Fact]
    public void TheDroidWandersFromWaypointToWaypointAlongTheirPath()
    {
        var s = OpenAssembled();
        var droid = s.droid.droidContainer;
        s.droid.moveDuration = 1f;
        var arrivals = new List<Waypoint>();
        s.droid.OnDroidArrived += arrivals.Add;
        AssertNear(new Vector3(-3, 0, 0), droid.position);

        Assert.True(EngineHost.RunUntil(() => arrivals.Count == 1, 600));
        Assert.Same(s.waypointB, arrivals[0]);
        AssertNear(new Vector3(3, 0, 0), droid.position);

        // Then back along the same path, upright on the floor and lined up with the path (its own way: it backs down it).
        Assert.True(EngineHost.RunUntil(() => droid.position.x < 0f, 600));
        Assert.Single(arrivals);
        AssertNear(Vector3.right, droid.forward);
        AssertNear(Vector3.up, droid.up);
        Assert.True(EngineHost.RunUntil(() => arrivals.Count == 2, 600));
        Assert.Same(s.waypointA, arrivals[1]);
        AssertNear(new Vector3(-3, 0, 0), droid.position);
    }

    [Fact]
    public void ATapOnTheDroidOpensItsMenuAndTheSettingsOpenFromIt()
    {
        m_server.Start();
        WWW.ServerUrl = m_server.Url;
        InfoText.showing = 0; // a static count: no tip is open in a fresh game

        var s = OpenAssembled(services: true);
        EngineHost.Run(30);
        Input.SetMousePosition(s.camera.WorldToScreenPoint(s.menu.droidHitArea.position));
        Input.SetMouseButton(0, true);
        EngineHost.Step();
        Input.SetMouseButton(0, false);
        EngineHost.Step();
        Assert.True(s.menu.droidMenuAnimator.GetBool("showmenu"));
        Assert.True(s.menu.droidCanvas.gameObject.activeSelf);
        Assert.False(s.swipe.enabled);
        Assert.False(s.hangar._mainUI.activeSelf);
        var stoppedAt = s.droid.droidContainer.position;
        EngineHost.Run(60);
        Assert.Equal(stoppedAt, s.droid.droidContainer.position);

        s.menu.showSettings();
        EngineHost.Step();
        var settings = UnityEngine.Object.FindObjectOfType<Settings>();
        Assert.Equal("1.0.0.24", settings.versionText.text);
        Assert.False(s.menu.droidCanvas.enabled);
        settings.Close();
        EngineHost.Step();
        Assert.True(settings == null);
        Assert.True(s.menu.droidCanvas.enabled);

        s.menu.closeDroidMenu();
        EngineHost.Step();
        Assert.False(s.menu.droidMenuAnimator.GetBool("showmenu"));
        Assert.True(s.swipe.enabled);
        Assert.True(s.hangar._mainUI.activeSelf);
        Assert.True(EngineHost.RunUntil(() => s.droid.droidContainer.position != stoppedAt, 600));
    }

    // The charge eases in and out over 3.5 s for a full 0 to 1; let go, it eases back down in the time its level takes
    // (3.5 s times the level) and the pieces fall back to physics; the next hold charges from where it stands.
    [Fact]
    public void TheChargeEasesInAndLettingGoLosesIt()
    {
        var s = HangarScene.Begin(m_dataPath).Open();
        var points = ForcePointsManager.Instance.totalForcePoints();
        HangarScene.CloseInfoTexts();
        var assembly = Assembly();
        var piece = assembly.parts[0].startPiece;
        var start = piece.position;

        Hold(true);
        EngineHost.Run(53); // 0.88 s: a quarter of the time
        Assert.InRange(assembly.power.Value, 0.14f, 0.18f); // smoothstep(1/4) = 0.156
        EngineHost.Run(52);
        Assert.InRange(assembly.power.Value, 0.47f, 0.53f);
        Assert.True(piece.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Vector3.Distance(piece.position, assembly.parts[0].endPiece.position) < Vector3.Distance(start, assembly.parts[0].endPiece.position));

        Hold(false);
        EngineHost.Step();
        Assert.False(piece.GetComponent<Rigidbody>().isKinematic);
        EngineHost.Run(52);
        Assert.InRange(assembly.power.Value, 0.22f, 0.28f);
        EngineHost.Run(60);
        Assert.Equal(0f, assembly.power.Value);
        Assert.False(s.game.isDroidAssembled());
        Assert.Equal(points, ForcePointsManager.Instance.totalForcePoints());

        Hold(true);
        var again = Time.time;
        Assert.True(EngineHost.RunUntil(() => s.game.isDroidAssembled(), 600));
        Assert.InRange(Time.time - again, 3.4f, 3.7f);
    }
}
