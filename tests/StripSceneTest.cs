/*
 * Builds a small scene in code: a camera, a light, a script-only manager, a ship whose mesh is on
 * a child, an event system and a canvas holding the strip button. It then clicks the button, lets
 * one frame pass, and checks which objects and components remain. Unity compares destroyed objects
 * equal to null, so the asserts read survival straight from the references.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 35 (debug tools): the strip-scene button removes every object and script that is not camera, light, mesh or UI,
// keeping its own hierarchy; the engine types it names by assembly-qualified name are found.
[Collection("Engine")]
public class StripSceneTest
{
    [Fact]
    public void StripKeepsCamerasLightsMeshesAndUiAndRemovesTheRest()
    {
        EngineHost.Reset();
        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        // This script sits on a kept camera object: the object stays and only the script goes.
        var cameraScript = camera.AddComponent<RandomRotation>();
        var light = new GameObject("Light");
        light.AddComponent<Light>();
        var manager = new GameObject("Manager");
        // The manager holds nothing but a script, so the whole object is removed.
        manager.AddComponent<ResetTransform>();
        var ship = new GameObject("Ship");
        // The ship has no mesh of its own; it survives through its Hull child, while its script is
        // still removed.
        var shipScript = ship.AddComponent<RandomRotation>();
        var hull = new GameObject("Hull");
        hull.transform.SetParent(ship.transform);
        hull.AddComponent<MeshFilter>();
        hull.AddComponent<MeshRenderer>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = new GameObject("Debug Canvas").AddComponent<Canvas>();
        var strip = new GameObject("Strip").AddComponent<Image>().gameObject.AddComponent<Button>();
        strip.transform.SetParent(canvas.transform, false);
        var stripper = strip.gameObject.AddComponent<StripScene>();
        EngineHost.Step();

        strip.onClick.Invoke();
        // Destroy takes effect at the end of a frame, so a step is needed before checking.
        EngineHost.Step();

        Assert.True(camera != null && camera.GetComponent<Camera>() != null);
        Assert.True(cameraScript == null);
        Assert.True(light != null);
        Assert.True(manager == null);
        Assert.True(ship != null && hull != null);
        Assert.True(shipScript == null);
        Assert.True(stripper != null && canvas != null);
    }
}
