using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 14 and 25 (builder force bar, replica HUD): the radial progress ring; progress drives the ring shader through the graphic's own material copy.
[Collection("Engine")]
public class ProgressRingTest
{
    [Fact]
    public void ProgressDrivesTheRingMaterialCopyAndShowsTheRingOnlyAboveZero()
    {
        EngineHost.Reset();
        var go = new GameObject("Progress Bar", typeof(RectTransform));
        var image = go.AddComponent<Image>();
        var shared = new Material(Shader.Find("UI/Radial Progress"));
        image.material = shared;

        var ring = ProgressShaderController.Prepare(go);
        Assert.NotSame(shared, ring.material);
        Assert.Same(ring.material, image.material);
        EngineHost.Step();
        Assert.False(image.enabled);

        ring.Progress.Value = 0.5f;
        EngineHost.Step();
        Assert.True(image.enabled);
        // Full thickness once past the start: the end cap sits at -progress * 3π / thickness.
        Assert.Equal(0.3675f, ring.material.GetFloat("_Width"), 4);
        Assert.Equal(-0.5f * 3f * Mathf.PI / 0.3675f, ring.material.GetFloat("_EndCapOffset"), 3);
        Assert.Equal(0f, shared.GetFloat("_EndCapOffset"));

        ring.Progress.Value = 0f;
        EngineHost.Step();
        Assert.False(image.enabled);
    }
}
