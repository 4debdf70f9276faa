// The start (the engine's part): the objects the first scene (Intro) holds, made with the game's own classes and
// the fields their code reads. Scenes are not written; this builds what the engine would load.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class IntroScene
{
	/// <summary>Creates the managers and the intro, as the engine does when it loads the first scene.</summary>
	public static Intro Build()
	{
		new GameObject("GameStateManager").AddComponent<GameStateManager>();

		var config = new GameObject("ConfigManager");
		config.SetActive(false);
		ConfigManager configManager = config.AddComponent<ConfigManager>();
		// The kill-switch screen (also the minimum-version message), hidden by ConfigManager when it wakes.
		configManager.killswitchScreen = new GameObject("KillSwitchScreen");
		configManager.killswitchScreen.transform.SetParent(config.transform);
		configManager.killswitchTitle = Child<Text>(configManager.killswitchScreen, "Title");
		configManager.killswitchText = Child<Text>(configManager.killswitchScreen, "Text");
		config.SetActive(true);

		var signIn = new GameObject("LegoIDLogin");
		signIn.SetActive(false);
		Text debugLog = Child<Text>(signIn, "DebugLog");
		signIn.AddComponent<LEGOIDCallback>().debugLog = debugLog;
		LegoIDLogin login = signIn.AddComponent<LegoIDLogin>();
		login.debugLog = debugLog;
		login.loginPopup = new GameObject("LoginPopup");
		login.loginPopup.transform.SetParent(signIn.transform);
		login.loginPopupBackground = new GameObject("LoginPopupBackground");
		login.loginPopupBackground.transform.SetParent(signIn.transform);
		login.droidBackground = Child<DroidBackground>(login.loginPopupBackground, "DroidBackground"); // adds its CanvasGroup
		signIn.SetActive(true);

		var sound = new GameObject("SoundManager");
		sound.SetActive(false);
		Sound(sound, SoundEvent.AMBIENT_SPACE, true);
		Sound(sound, SoundEvent.INTRO_MUSIC, false);
		sound.AddComponent<SoundManager>();
		sound.SetActive(true);

		var canvas = new GameObject("Canvas");
		canvas.AddComponent<RectTransform>();
		canvas.AddComponent<Canvas>();
		var crawl = new GameObject("Crawl");
		var introObject = new GameObject("Intro");
		introObject.SetActive(false);
		Intro intro = introObject.AddComponent<Intro>();
		intro.mediaPlayer = Child<MediaPlayerCtrl>(introObject, "Video");
		intro.introTextBlue = Child<Text>(canvas, "IntroTextBlue");
		intro.logo = Child<Image>(canvas, "Logo");
		intro.skipText = Child<Text>(canvas, "SkipText");
		intro.TMPTitle = Child<TextMeshPro>(crawl, "Title");
		intro.TMPText = Child<TextMeshPro>(crawl, "Text");
		intro.introTextYellow = crawl.transform;
		crawl.AddComponent<TextMeshPro>();
		intro.uniCodeFont = ScriptableObject.CreateInstance<TextMeshProFont>();
		introObject.SetActive(true);
		return intro;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}

	static void Sound(GameObject manager, SoundEvent soundEvent, bool ambient)
	{
		var go = new GameObject(soundEvent.ToString());
		go.transform.SetParent(manager.transform);
		AudioSource audio = go.AddComponent<AudioSource>();
		audio.playOnAwake = ambient;
		audio.clip = AudioClip.Create(soundEvent.ToString(), 60 * 44100, 1, 44100, false); // blank: a minute, no samples
		SoundEventSource source = go.AddComponent<SoundEventSource>();
		source.soundEvent = soundEvent;
		source.isAmbient = ambient;
	}
}
