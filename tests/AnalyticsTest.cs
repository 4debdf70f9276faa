using System.Collections.Generic;
using System.Reflection;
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
        typeof(AnalyticsManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Flurry.Events.Clear();

        AnalyticsManager.Init();
        Application.LoadLevel("Hangar");
        EngineHost.Step();
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_SETTINGS, new Dictionary<string, string> { { "from", "droid" } });
        Application.LoadLevel("Garage");
        EngineHost.Step();

        var seen = new List<string>();
        foreach (var e in Flurry.Events) seen.Add(e.Kind + " " + e.Name);
        Assert.Equal(new[] { "Log start-application", "Begin hangar", "Log settings", "End hangar", "Begin garage" }, seen);

        var settings = Flurry.Events[2].Parameters;
        Assert.Equal("hangar", settings[AnalyticsManager.PARAM_KEY_CURRENT_SCENE]);
        Assert.Equal("droid", settings["from"]);
        Assert.Equal("hangar", Flurry.Events[4].Parameters[AnalyticsManager.PARAM_KEY_PREVIOUS_SCENE]);
    }
}
