/*
 * Runs the mission briefing screen. On start it takes the chosen mission from the game state,
 * marks that mission and its character unlocked, spawns the character's minifig and shows the
 * difficulty badge. It starts music that depends on the character's side, then types the briefing
 * dialogue one letter at a time. Typing ends either on its own or when the background is tapped,
 * and both paths reveal the OK button and stop the typing sound. The back button clears the chosen
 * mission before leaving, while the start button keeps it for the builder.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using LinqTools;

public class MissionsBriefingController : MonoBehaviour 
{
	public GameObject spawnPoint;

	public Image difficultyImage;
	public Text difficultyText;

	public Sprite spriteHard;
	public Sprite spriteMedium;
	public Sprite spriteEasy;

	public Text briefingText;
	public RectTransform okButton;

	/// <summary>
	/// Handle of the running typing coroutine, kept so that backgroundSelected can stop it part
	/// way.
	/// </summary>
	Coroutine typeTextCoroutine;

	Mission currentMission;
	Vector2 okOriginalPosition;

	void Start()
	{
		currentMission = GameStateManager.instance.currentMission;

		// With no chosen mission nothing below runs, so no minifig, badge, music or typing is set
		// up.
		if (currentMission == null) {
			Debug.Log ("Warning: currentMission is null in missions briefing controller");
			return;
		}

		// unlock mission
		MissionsManager.Instance.unlockMission (currentMission);
		// unlock character
		CharactersManager.Instance.unlockCharacter(currentMission.legoCharacter);

		MinifigScript minifigScript = MinifigScript.spawnMinifigForMissionAtSpawnPoint (currentMission, spawnPoint);
		minifigScript.setUpForBriefingAnimations ();

		// Cleared first because typeText builds the dialogue by appending to whatever text is
		// already there.
		briefingText.text = string.Empty;

		// A difficulty other than these three leaves the image and label as they were set in the
		// scene.
		if (currentMission.missionDifficulty == Mission.Difficulty.Easy) {
			difficultyImage.sprite = spriteEasy;
			difficultyText.text = LocalizationManager.Instance.Translate("MISSIONBAY/EASY").ToUpper();

		} else if (currentMission.missionDifficulty == Mission.Difficulty.Medium) {
			difficultyImage.sprite = spriteMedium;
			difficultyText.text = LocalizationManager.Instance.Translate("MISSIONBAY/MEDIUM").ToUpper();

		} else if (currentMission.missionDifficulty == Mission.Difficulty.Hard) {
			difficultyImage.sprite = spriteHard;
			difficultyText.text = LocalizationManager.Instance.Translate("MISSIONBAY/HARD").ToUpper();
		}

		// sound fx
		SoundManager.instance.playSound(SoundEvent.AMBIENT_TYPING);
		if (currentMission.legoCharacter.isGoodSide()) {
			SoundManager.instance.fadeIn(SoundEvent.MISSIONSBAY_MUSIC_LIGHT_SIDE);
		} else {
			SoundManager.instance.fadeIn(SoundEvent.MISSIONSBAY_MUSIC_DARK_SIDE);
		}

		// text typing
		this.typeTextCoroutine = StartCoroutine (typeText (currentMission.missionDialogue));

	}

	/// <summary>
	/// Appends one character every 0.025 s, so a 200-character dialogue takes at least 5 s. The end
	/// steps run only if the coroutine is not stopped first.
	/// </summary>
	System.Collections.IEnumerator typeText(string text) {
		foreach (char letter in text.ToCharArray()) {
			briefingText.text += letter;
			yield return new WaitForSeconds (0.025f);
		}

		animateOkButton();
		stopTypingSound();
	}

	void animateOkButton()
	{
		okButton.gameObject.SetActive(true);
	}

	public void backButtonSelected()
	{
		GameStateManager.instance.currentMission = null;

		GameStateManager.instance.loadSceneDelayed(Scene.BACK, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, GameStateManager.LOAD_SCENE_DELAY_DEFAULT);
	}

	public void startMissionSelected()
	{
		// Both tracks are faded because Start faded in only one of them, chosen by the character's
		// side.
		SoundManager.instance.fadeOut(SoundEvent.MISSIONSBAY_MUSIC_LIGHT_SIDE);
		SoundManager.instance.fadeOut(SoundEvent.MISSIONSBAY_MUSIC_DARK_SIDE);

		GameStateManager.instance.loadSceneDelayed(Scene.BUILDER, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, GameStateManager.LOAD_SCENE_DELAY_DEFAULT);

		AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_MISSION_BUILDER,
			new[]{
				Tuple.Create(AnalyticsManager.PARAM_MISSION_ID, this.currentMission.missionNumber.ToString()),					
			}.ToDictionary(k => k.Item1, v => v.Item2));
	}

	/// <summary>
	/// Skips the typing. It shows the full dialogue at once and then finishes the same way typeText
	/// does.
	/// </summary>
	public void backgroundSelected()
	{
		StopCoroutine (this.typeTextCoroutine);
		briefingText.text = currentMission.missionDialogue;

		animateOkButton();
		stopTypingSound();
	}

	void stopTypingSound()
	{
		SoundManager.instance.stopSound(SoundEvent.AMBIENT_TYPING);	
	}

}
