/*
 * Wraps the AudioSource for one sound event, adding linear fades driven from Update and restoring
 * the volume captured in Awake whenever it plays or fades in.
 */
using UnityEngine;

public class SoundEventSource : MonoBehaviour
{
	public SoundEvent soundEvent;
	private float fadeTime = 1;
	public bool hasSoundEvent = true;
	
	[System.NonSerialized]
	public AudioSource audioSource;
	
	private float volume;
	
	private float targetVolume;
	private bool isFading;
	
	public bool isAmbient;
	
	void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		
		if (audioSource != null) {
			volume = audioSource.volume;
		}
	}

	void Start () 
	{
	 	
	}
	
	void Update () 
	{
		if (isFading) {
			// Volume moves by 1/fadeTime per second, so with fadeTime 2 a fade from 0 to 1 takes 2
			// seconds; a fade that reaches 0 stops playback.
			audioSource.volume = Mathf.MoveTowards(audioSource.volume, targetVolume, Time.deltaTime / fadeTime);
			
			if (Mathf.Approximately(audioSource.volume, targetVolume)) {
				isFading = false;
				
				if (targetVolume == 0) {
					audioSource.Stop();
				}
			}
		}
	}
	
	public void fadeIn(float fadeTime) {
		if (audioSource != null) {
			audioSource.Play();
			audioSource.volume = 0;
			targetVolume = volume;
			isFading = true;
			this.fadeTime = fadeTime;
		}
	}
	
	public void fadeOut(float fadeTime) {
		if (audioSource != null) {
			targetVolume = 0;
			isFading = true;
			this.fadeTime = fadeTime;
		}
	}
	
	public void fadeIn() {
		fadeIn(1);
	}
	
	/// <summary>
	/// Unlike fadeIn, doesn't restart playback and keeps whatever fadeTime was set last.
	/// </summary>
	public void fadeInVolume() {
		targetVolume = volume;
		isFading = true;
	}

	public void fadeOut() {
		fadeOut(1);
	}
	
	public AudioSource getRandomSound()
	{
		// Needs at least one child; the chosen child's AudioSource replaces audioSource, so later
		// Play, fade and stop calls act on it, still using the volume captured in Awake.
		int index = Random.Range(0, transform.childCount);
		audioSource = transform.GetChild(index).GetComponent<AudioSource>();
		return audioSource;
	}
	
	public void Play() {
		isFading = false;
		
		if (audioSource != null) {
			audioSource.volume = volume;
			audioSource.Play();
		}
	}
	
	public void PlayDelayed(float delay) {
		isFading = false;
		audioSource.volume = volume;
		audioSource.PlayDelayed(delay);
	}
	
	public void stop() {
		isFading = false;
		audioSource.Stop();
	}
	
	public void stopFading() {
		isFading = false;
	}
}
