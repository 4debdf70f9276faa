using UnityEngine;
using Xunit;

// Job 9 (sound): a scene's ambient fades in at start; after a scene change the old sound manager fades everything out and goes away.
[Collection("Engine")]
public class SoundTest
{
    [Fact]
    public void AmbientFadesInAndTheOldSceneSoundsFadeOutAfterALoad()
    {
        EngineHost.Reset();
        var manager = new GameObject("SoundManager");
        manager.SetActive(false);
        var ambientGo = new GameObject("Ambient");
        ambientGo.transform.SetParent(manager.transform);
        var ambient = ambientGo.AddComponent<AudioSource>();
        ambient.clip = Resources.Load<AudioClip>("Sounds/AMBIENT/hangar_loop");
        ambient.loop = true;
        ambient.volume = 0.8f;
        var source = ambientGo.AddComponent<SoundEventSource>();
        source.isAmbient = true;
        source.hasSoundEvent = false;
        manager.AddComponent<SoundManager>();
        manager.SetActive(true);

        EngineHost.Step();
        Assert.True(ambient.isPlaying);
        Assert.True(ambient.volume < 0.1f);
        EngineHost.Run(70);
        Assert.Equal(0.8f, ambient.volume, 3);

        EngineHost.Run(120); // past 2 s the manager outlives scene loads
        Application.LoadLevel("Hangar");
        EngineHost.Run(3);
        Assert.True(manager != null);
        Assert.Equal("SoundManager (Transition from old scene)", manager.name);
        EngineHost.Run(70);
        Assert.Equal(0f, ambient.volume);
        Assert.False(ambient.isPlaying);
        EngineHost.Run(100);
        Assert.True(manager == null);
    }
}
