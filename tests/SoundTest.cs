/*
 * Checks the sound manager against scenes built in code. Source makes an object named after its
 * event, carrying an AudioSource with a short click clip and a SoundEventSource. Manager puts such
 * sources under an inactive "SoundManager" object and activates it only after adding SoundManager,
 * so the manager starts with all its children in place. One test follows an ambient loop through
 * fade-in, a level load and fade-out; the other plays sounds through collisions, events, a random
 * child and a button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 9 (sound): a scene's ambient fades in at start; after a scene change the old sound manager fades everything out and goes away;
// events play their sources by name, collisions and buttons make their sounds.
[Collection("Engine")]
public class SoundTest
{
    /// <summary>
    /// Resources.Load runs again on each read of the property.
    /// </summary>
    static AudioClip Clip { get { return (AudioClip)Resources.Load("Sounds/GENERAL_OTHER/sw_general_click_ok"); } } // 0.1 s

    static SoundEventSource Source(Transform parent, SoundEvent soundEvent, bool ambient = false, float volume = 1f)
    {
        var go = new GameObject(soundEvent.ToString());
        go.transform.SetParent(parent, false);
        var audio = go.AddComponent<AudioSource>();
        audio.clip = Clip;
        audio.volume = volume;
        // Ambient sources loop and start on their own; the others stay silent until played.
        audio.loop = audio.playOnAwake = ambient;
        var source = go.AddComponent<SoundEventSource>();
        source.soundEvent = soundEvent;
        source.isAmbient = ambient;
        return source;
    }

    /// <summary>The scene's SoundManager object with its sound sources as children.</summary>
    static SoundManager Manager(out SoundEventSource ambient, out SoundEventSource hatch)
    {
        var go = new GameObject("SoundManager");
        // While the object is inactive, the SoundManager component added below does not wake, so
        // it first runs when SetActive(true) is called with every child already present.
        go.SetActive(false);
        ambient = Source(go.transform, SoundEvent.BUILDER_PICKER_AMBIENT, true, 0.8f);
        hatch = Source(go.transform, SoundEvent.HANGAR_HATCH_OPEN);
        SoundEventSource impacts = Source(go.transform, SoundEvent.DROID_HEAD_IMPACT); // plays one of its children
        // Two children with the same event sit under the impacts source; playRandomSound later
        // returns one of them, not the parent.
        Source(impacts.transform, SoundEvent.DROID_HEAD_IMPACT);
        Source(impacts.transform, SoundEvent.DROID_HEAD_IMPACT);
        var manager = go.AddComponent<SoundManager>();
        go.SetActive(true);
        return manager;
    }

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

        // After one frame the loop is playing but its volume has been pulled below 0.1; 70 more
        // frames bring it back to the 0.8 set above.
        EngineHost.Step();
        Assert.True(ambient.isPlaying);
        Assert.True(ambient.volume < 0.1f);
        EngineHost.Run(70);
        Assert.Equal(0.8f, ambient.volume, 3);

        EngineHost.Run(120); // past 2 s the manager outlives scene loads
        Application.LoadLevel("Hangar");
        EngineHost.Run(3);
        // Unity compares a destroyed object equal to null, so this shows the manager survived the
        // load, renamed.
        Assert.True(manager != null);
        Assert.Equal("SoundManager (Transition from old scene)", manager.name);
        EngineHost.Run(70);
        // 70 frames after the load the ambient volume is zero and the source has stopped; 100
        // frames after that the renamed object itself is gone.
        Assert.Equal(0f, ambient.volume);
        Assert.False(ambient.isPlaying);
        EngineHost.Run(100);
        Assert.True(manager == null);
    }

    [Fact]
    public void CollisionsButtonsAndRandomSoundsPlayTheirSources()
    {
        EngineHost.Reset();
        SoundEventSource ambient, hatch;
        SoundManager manager = Manager(out ambient, out hatch);
        var hit = new GameObject("Head").AddComponent<SoundCollision>();
        hit.soundEvent = SoundEvent.HANGAR_HATCH_OPEN;
        EngineHost.Step();

        // A relative speed of about 0.42 plays nothing, while a speed of 2 plays the hatch sound,
        // so the threshold lies between the two.
        hit.OnCollisionEnter(new Collision { relativeVelocity = new Vector3(0.3f, 0.3f, 0) });
        Assert.False(hatch.audioSource.isPlaying);
        hit.OnCollisionEnter(new Collision { relativeVelocity = new Vector3(0, 2, 0) });
        Assert.True(manager.isPlaying(SoundEvent.HANGAR_HATCH_OPEN));
        EngineHost.Run(10); // the 0.1 s clip has ended
        Assert.False(manager.isPlaying(SoundEvent.HANGAR_HATCH_OPEN));
        manager.playSound(SoundEvent.DROID_BREAKS); // no such source in this scene: nothing plays

        AudioSource random = manager.playRandomSound(SoundEvent.DROID_HEAD_IMPACT);
        // The returned source's parent carries the event's name, which proves a child of the
        // impacts source was played.
        Assert.Equal(SoundEvent.DROID_HEAD_IMPACT.ToString(), random.transform.parent.name);
        Assert.True(random.isPlaying);

        // After a step and a click, the ButtonSound leaves an object named "generic button sound"
        // whose clip matches the deny type.
        var button = new GameObject("Deny", typeof(RectTransform)).AddComponent<Button>();
        button.gameObject.AddComponent<ButtonSound>().buttonSoundType = ButtonSoundType.DENY;
        EngineHost.Step();
        button.OnPointerClick(new PointerEventData(EventSystem.current));
        AudioSource click = GameObject.Find("generic button sound").GetComponent<AudioSource>();
        Assert.Equal("sw_general_click_deny", click.clip.name);
        Assert.True(click.isPlaying);
    }
}
