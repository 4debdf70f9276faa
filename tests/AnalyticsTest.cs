/*
 * Checks what AnalyticsManager sends to Flurry as scenes change, by reading the recorded events in
 * Flurry.Events. Each test clears the recorded events, drives scene loads and pauses through
 * Application.LoadLevel and EngineHost, then compares each event's Kind and Name in order. It also
 * checks the parameters attached to chosen entries. Scene names are recorded in a lowercase form
 * of their own, such as "Hangar" as "hangar" and "MissionsOverview" as "missions-bay".
 */
using System.Collections.Generic;
using Analytics;
using UnityEngine;
using Xunit;

// Job 8: events sent through AnalyticsManager reach the analytics service with the scene parameters, and each scene is a timed event.
[Collection("Engine")]
public class AnalyticsTest
{
    [Fact]
    public void EventsCarryTheSceneAndScenesAreTimed()
    {
        EngineHost.Reset();
        // A fresh start of the game: its analytics singleton is made anew.
        CoreScene.Forget(typeof(AnalyticsManager));
        // Clearing here makes the event indexes used below (2 for settings, 4 for the garage
        // begin) line up with the expected list.
        Flurry.Events.Clear();

        AnalyticsManager.Init();
        Application.LoadLevel("Hangar");
        EngineHost.Step();
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_SETTINGS, new Dictionary<string, string> { { "from", "droid" } });
        Application.LoadLevel("Garage");
        // Loading Garage both ends the hangar's timed event and begins the garage's, so two
        // entries follow the settings log.
        EngineHost.Step();

        var seen = new List<string>();
        foreach (var e in Flurry.Events) seen.Add(e.Kind + " " + e.Name);
        Assert.Equal(new[] { "Log start-application", "Begin hangar", "Log settings", "End hangar", "Begin garage" }, seen);

        var settings = Flurry.Events[2].Parameters;
        Assert.Equal("hangar", settings[AnalyticsManager.PARAM_KEY_CURRENT_SCENE]);
        Assert.Equal("droid", settings["from"]);
        // The scene entered records the scene it came from.
        Assert.Equal("hangar", Flurry.Events[4].Parameters[AnalyticsManager.PARAM_KEY_PREVIOUS_SCENE]);
    }

    [Fact]
    public void EventsCarryTheMissionAndShipAndTheSceneTimeStopsWhileInTheBackground()
    {
        // NewGame returns a data path that the test deletes at its end.
        string data = CoreScene.NewGame();
        Flurry.Events.Clear();
        Application.LoadLevel("MissionsOverview");
        EngineHost.Step();
        GameStateManager state = CoreScene.StartGameState();
        state.currentMission = MissionsManager.Instance.missionForMissionNumber(MissionsManager.START_MISSION_NUMBER);
        state.specificationsManager.addUserModelSpecification(new ModelSpecification { Core = new ModelSegmentSpecification { Model = "OB1_Core" } });
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_MISSION_BUILDER);
        // A pause and resume pair shows in the expected list as End then Begin of the same scene,
        // so time in the background is not counted.
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        Application.LoadLevel("Wheel"); // not a timed section
        EngineHost.Step();
        // Wheel only ends missions-bay without a Begin of its own, so PhotoBooth's Begin comes
        // straight after that End.
        Application.LoadLevel("PhotoBooth");
        EngineHost.Step();

        var seen = new List<string>();
        foreach (var e in Flurry.Events) seen.Add(e.Kind + " " + e.Name);
        Assert.Equal(new[] { "Log start-application", "Begin missions-bay", "Log mission-builder", "End missions-bay", "Begin missions-bay", "End missions-bay", "Begin photobooth" }, seen);
        var builder = Flurry.Events[2].Parameters;
        Assert.Equal("missions-bay", builder[AnalyticsManager.PARAM_KEY_CURRENT_SCENE]);
        // The mission id is expected as the string "34" for START_MISSION_NUMBER.
        Assert.Equal("34", builder[AnalyticsManager.PARAM_KEY_CURRENT_MISSION_ID]);
        Assert.Equal(state.currentMission.missionType.ToString(), builder[AnalyticsManager.PARAM_KEY_CURRENT_MISSION_TYPE]);
        Assert.Equal("OB1_Core", builder[AnalyticsManager.PARAM_KEY_HANGAR_SHIP_CORE]);
        CoreScene.Delete(data);
    }
}
