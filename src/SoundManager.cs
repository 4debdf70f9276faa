/*
 * Maps each SoundEvent to a SoundEventSource on a direct child and forwards play, stop and fade
 * requests to it; the static instance points at the last manager to wake. Ambient sources set to
 * play on awake fade in at Start. Two seconds after Start the manager survives scene loads, and
 * when the next non-Empty scene loads it fades out every registered sound and ambient, then
 * destroys itself.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using LinqTools;
using MoreLinq;

public class SoundManager : MonoBehaviour 
{
	public static SoundManager instance;
	public bool debug;
	
	Dictionary<SoundEvent, SoundEventSource> soundListDict = new Dictionary<SoundEvent, SoundEventSource>();
	List<SoundEventSource> ambients = new List<SoundEventSource>();
	
	void Awake()
	{
		instance = this;

		foreach (Transform child in transform)
		{
			var soundEventSource = child.GetComponent<SoundEventSource>();

			if (soundEventSource != null)
			{
				if (soundEventSource.isAmbient)
				{
					ambients.Add(soundEventSource);
				}

				if (soundEventSource.hasSoundEvent)
				{
					// On a duplicate event the first child keeps the key and the later one only
					// logs a warning, though it is still added to ambients if marked ambient.
					if (soundListDict.ContainsKey(soundEventSource.soundEvent))
					{
						Debug.LogWarning("trying to set duplicate key  ("+soundEventSource.soundEvent+") on transform "+child.name);
					}
					else
					{
						soundListDict.Add(soundEventSource.soundEvent, child.GetComponent<SoundEventSource>());
					}
				}
			}
		}
	}

	void Start()
	{
		fadeInAmbients();
		SetupSceneTransition();
	}

	void SetupSceneTransition()
	{
		// The 2.5 second delay lets the default 1 second fades finish. TakeUntil ends the wait
		// early if a second non-Empty scene loads first; either way FirstOrDefault completes and
		// Finally destroys the object, while AddTo disposes the chain if the object is destroyed
		// sooner.
		Observable.Return(UniRx.Unit.Default)
			.Delay(TimeSpan.FromSeconds(2))
			.Do(_=> DontDestroyOnLoad(gameObject))
			.SelectMany(_ =>
				this.OnLevelWasLoadedAsObservable()
					.Where(__ => Application.loadedLevelName != "Empty")
					.Do(__ =>
				{
					gameObject.name = "SoundManager (Transition from old scene)";
					
					soundListDict.Keys
								 .Where(z => true)
					             .ForEach(z => fadeOut(z));
					fadeOutAmbients();

				})
				.Delay(TimeSpan.FromSeconds(2.5f))
				.TakeUntil(
					this.OnLevelWasLoadedAsObservable().Where(__ => Application.loadedLevelName != "Empty").Skip(1)
				)
			)
			.FirstOrDefault()
			.Finally(() => Destroy(gameObject))
			.Subscribe()
			.AddTo(gameObject);
	}

	public void playSound(SoundEvent soundEvent)
	{
		SoundEventSource soundEventSource = getAudioEventSource(soundEvent);
		
		if (soundEventSource != null)
		{	
			soundEventSource.Play();
		}
	}
	
	/// <summary>
	/// Plays a random child directly, skipping SoundEventSource.Play, so its volume isn't reset;
	/// that child also becomes the source's audioSource, which later stopSound and isPlaying calls
	/// for this event use.
	/// </summary>
	public AudioSource playRandomSound(SoundEvent soundEvent)
	{
		AudioSource audioSource = getRandomAudioSource(soundEvent);
		
		if (audioSource!=null)
		{	
			audioSource.Play();
			return audioSource;
		}
		
		return null;
	}

	internal void playSoundDelayed(SoundEvent soundEvent, float delay)
	{
		SoundEventSource soundEventSource = getAudioEventSource(soundEvent);
		
		if (soundEventSource != null)
		{	
			soundEventSource.PlayDelayed(delay);
		}	
	}

	internal AudioSource playRandomSoundDelayed(SoundEvent soundEvent, float delay)
	{
		AudioSource audioSource = getRandomAudioSource(soundEvent);
		
		if (audioSource!=null)
		{	
			audioSource.PlayDelayed(delay);
			return audioSource;
		}
		return null;
	}

	public void stopSound(SoundEvent soundEvent)
	{
		AudioSource audioSource = getAudioSource(soundEvent);
		
		if (audioSource!=null)
		{	
			audioSource.Stop();
		}
	}
	
	public bool isPlaying(SoundEvent soundEvent)
	{
		AudioSource audioSource = getAudioSource(soundEvent);
		
		if (audioSource!=null)
		{	
			return audioSource.isPlaying;
		}
		return false;
	}

	SoundEventSource getAudioEventSource(SoundEvent soundEvent)
	{	
		if (debug) Debug.Log("SoundManager.getAudioEventSource: "+soundEvent);
		
		SoundEventSource source;
		
		// A missing key leaves source null, which every caller treats as a no-op after this
		// warning.
		soundListDict.TryGetValue(soundEvent, out source);
		
		if (source!=null)
		{
			return source;
		}
		else
		{
			Debug.LogWarning("SoundEventSource for key "+soundEvent+" not found");
		}
		
		return null;
	}
	
	public AudioSource getAudioSource(SoundEvent soundEvent)
	{	
		if (debug) Debug.Log("SoundManager.getAudioSource: "+soundEvent);
		
		SoundEventSource source = getAudioEventSource(soundEvent);
		
		if (source!=null)
		{
			return source.audioSource;
		}
		return null;
	}
	
	public AudioSource getRandomAudioSource(SoundEvent soundEvent)
	{	
		SoundEventSource source = getAudioEventSource(soundEvent);
		
		if (source!=null)
		{
			return source.getRandomSound();
		}
		return null;
	}

	public void fadeIn(SoundEvent soundEvent) {
		SoundEventSource source = getAudioEventSource(soundEvent);
		if (source != null) {
			source.fadeIn();
		}
	}
	
	public void fadeIn(SoundEvent soundEvent, float time) {
		SoundEventSource source = getAudioEventSource(soundEvent);
		if (source != null) {
			source.fadeIn(time);
		}
	}
	
	public void fadeInVolume(SoundEvent soundEvent) {
		SoundEventSource source = getAudioEventSource(soundEvent);
		if (source != null) {
			source.fadeInVolume();
		}
	}

	public void fadeOut(SoundEvent soundEvent) {
		SoundEventSource source = getAudioEventSource(soundEvent);
		if (source != null) {
			source.fadeOut();
		}
	}
	
	public void fadeOut(SoundEvent soundEvent, float time) {
		SoundEventSource source = getAudioEventSource(soundEvent);
		if (source != null) {
			source.fadeOut(time);
		}
	}

	public void stopFading(SoundEvent soundEvent) {
		SoundEventSource source = getAudioEventSource(soundEvent);
		if (source != null) {
			source.stopFading();
		}
	}

	public void fadeInAmbients() {
		foreach (SoundEventSource source in ambients)
		{
			// Each ambient needs an AudioSource; only those marked play-on-awake are faded in,
			// restarting from silence.
			if (source.audioSource.playOnAwake)
			{
				source.fadeIn();
			}
		}
	}

	/// <summary>
	/// Fades every ambient with the 1 second default, whether or not it is playing.
	/// </summary>
	public void fadeOutAmbients() {
		foreach (SoundEventSource source in ambients)
		{
			source.fadeOut();
		}
	}
}
