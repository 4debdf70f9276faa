using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 9: the scene's SoundManager and its sound sources: ambients fade in at the start and out at a scene change,
// events play by name, collisions and buttons make their sounds.
[Collection("Engine")]
public class SoundTest
{
	static AudioClip Clip { get { return (AudioClip)Resources.Load("Sounds/GENERAL_OTHER/sw_general_click_ok"); } } // 0.1 s

	static SoundEventSource Source(Transform parent, SoundEvent soundEvent, bool ambient = false, float volume = 1f)
	{
		var go = new GameObject(soundEvent.ToString());
		go.transform.SetParent(parent, false);
		var audio = go.AddComponent<AudioSource>();
		audio.clip = Clip;
		audio.volume = volume;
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
		go.SetActive(false);
		ambient = Source(go.transform, SoundEvent.BUILDER_PICKER_AMBIENT, true, 0.8f);
		hatch = Source(go.transform, SoundEvent.HANGAR_HATCH_OPEN);
		SoundEventSource impacts = Source(go.transform, SoundEvent.DROID_HEAD_IMPACT); // plays one of its children
		Source(impacts.transform, SoundEvent.DROID_HEAD_IMPACT);
		Source(impacts.transform, SoundEvent.DROID_HEAD_IMPACT);
		var manager = go.AddComponent<SoundManager>();
		go.SetActive(true);
		return manager;
	}

	[Fact]
	public void AmbientsFadeInAtTheStartAndOutWhenTheNextSceneComes()
	{
		EngineHost.Reset();
		SoundEventSource ambient, hatch;
		SoundManager manager = Manager(out ambient, out hatch);
		Assert.Same(manager, SoundManager.instance);
		EngineHost.Run(30);
		Assert.True(ambient.audioSource.isPlaying);
		Assert.InRange(ambient.audioSource.volume, 0.45f, 0.55f);
		EngineHost.Run(30);
		Assert.Equal(0.8f, ambient.audioSource.volume, 3);

		manager.playSound(SoundEvent.HANGAR_HATCH_OPEN);
		Assert.True(manager.isPlaying(SoundEvent.HANGAR_HATCH_OPEN));
		EngineHost.Run(10);
		Assert.False(manager.isPlaying(SoundEvent.HANGAR_HATCH_OPEN));

		EngineHost.Run(80); // after 2 s the manager outlives a scene load
		Application.LoadLevel("Builder");
		EngineHost.Step();
		SoundEventSource nextAmbient, nextHatch;
		SoundManager next = Manager(out nextAmbient, out nextHatch);
		Assert.Same(next, SoundManager.instance);
		EngineHost.Run(30);
		Assert.True(manager != null);
		Assert.InRange(ambient.audioSource.volume, 0.25f, 0.35f);
		EngineHost.Run(40);
		Assert.False(ambient.audioSource.isPlaying);
		EngineHost.Run(90);
		Assert.True(manager == null);
		Assert.True(nextAmbient.audioSource.isPlaying);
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

		hit.OnCollisionEnter(new Collision { relativeVelocity = new Vector3(0.3f, 0.3f, 0) });
		Assert.False(hatch.audioSource.isPlaying);
		hit.OnCollisionEnter(new Collision { relativeVelocity = new Vector3(0, 2, 0) });
		Assert.True(hatch.audioSource.isPlaying);
		manager.playSound(SoundEvent.DROID_BREAKS); // no such source in this scene: nothing plays

		AudioSource random = manager.playRandomSound(SoundEvent.DROID_HEAD_IMPACT);
		Assert.Equal(SoundEvent.DROID_HEAD_IMPACT.ToString(), random.transform.parent.name);
		Assert.True(random.isPlaying);

		var button = new GameObject("Deny", typeof(RectTransform)).AddComponent<Button>();
		button.gameObject.AddComponent<ButtonSound>().buttonSoundType = ButtonSoundType.DENY;
		EngineHost.Step();
		button.OnPointerClick(new PointerEventData(EventSystem.current));
		AudioSource click = GameObject.Find("generic button sound").GetComponent<AudioSource>();
		Assert.Equal("sw_general_click_deny", click.clip.name);
		Assert.True(click.isPlaying);
	}
}
