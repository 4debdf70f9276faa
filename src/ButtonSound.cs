/*
 * Plays a short UI sound when a Button on the same object is clicked, or when click is called. All
 * instances share one clip table, which the first Start loads from Resources, and one AudioSource
 * on a holder object, so a new click cuts off the clip still playing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ButtonSound : MonoBehaviour {

	public ButtonSoundType buttonSoundType;
	static AudioSource audioSource = null;
	static GameObject audioClipHolder = null;
	static Dictionary<ButtonSoundType,AudioClip> soundClips = new Dictionary<ButtonSoundType, AudioClip>();

	static Dictionary<ButtonSoundType, string> resources = new Dictionary<ButtonSoundType, string>
	{
		{ ButtonSoundType.GENERIC_OK,		"Sounds/GENERAL_OTHER/sw_general_click_ok"},
		{ ButtonSoundType.GENERIC_OK2,		"Sounds/GENERAL_OTHER/sw_general_click_ok_alt"},
		{ ButtonSoundType.DENY,				"Sounds/GENERAL_OTHER/sw_general_click_deny"},
		{ ButtonSoundType.GENERIC_CLICK,	"Sounds/GENERAL_OTHER/sw_general_lego_click_for_buttons"},
	};


	void Start () {

		if (soundClips.Count==0)
		{
			// Every ButtonSoundType value needs an entry in resources or this lookup throws; a
			// path that fails to load is stored as a null clip.
			foreach (ButtonSoundType type in System.Enum.GetValues(typeof(ButtonSoundType)))
			{
				var sound =  (AudioClip)Resources.Load(resources[type]);
				soundClips.Add(type,sound);
			}
		}

		// Unity reports a destroyed object as null, so a scene load that destroys the holder leads
		// to a new one here.
		if (audioSource==null)
		{
			audioClipHolder = new GameObject();
			audioClipHolder.name = "generic button sound";
			audioSource = audioClipHolder.AddComponent<AudioSource>();
		}

		audioSource.playOnAwake = false;
		audioSource.loop = false;

		Button button = GetComponent<Button>();

		if (button != null)
		{
			button.onClick.AddListener( () => clickHandler() );
		}
	}


	void clickHandler () 
	{
		if (audioSource!=null)
		{
			audioSource.clip = soundClips[buttonSoundType];
			audioSource.Play();
		}
	}

	public void click ()
	{
		clickHandler();
	}
}
