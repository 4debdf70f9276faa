/*
 * Drives the missions log screen. It first shows either a pilot picker or a no-missions message.
 * Picking a pilot hides the picker and close button, opens the MissionsLogDetails panel for that
 * character, retitles the screen and fades in music for the character's side. MissionsLogDetails
 * calls back into detailsBackSelected to undo all of that. A separate handler unlocks every
 * mission and character, then reloads the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionsLog : MonoBehaviour {

    public Button closeLogButton;
    public MissionsLogDetails missionsLogDetails;
    public GameObject characterSelect;
    public Text titleText;
    public Text noMissionsText;
	
	void Start () {
        // The details panel starts hidden. It is only shown through selectedPilot.
        missionsLogDetails.gameObject.SetActive(false);
        titleText.text = LocalizationManager.Instance.Translate("DROID/MISSIONSLOG").ToUpper();

        var missions = MissionsManager.Instance.allMissions();
        // The pilot picker is offered only when at least one mission is unlocked. With none, the
        // no-missions text shows in its place.
        var unlockedmissions = missions.FindAll(x => x.unlocked == true);

        var unlocked = unlockedmissions.Count > 0;

        characterSelect.SetActive(unlocked);
        noMissionsText.gameObject.SetActive(!unlocked);
	}

    public void selectedPilot(LegoCharacter legoCharacter)
    {
        characterSelect.gameObject.SetActive(false);
        closeLogButton.gameObject.SetActive(false);
        missionsLogDetails.gameObject.SetActive(true);
        missionsLogDetails.showDetailsForCharacter(legoCharacter);
        string title = LocalizationManager.Instance.Translate("MISSIONBAY/BUILDFOR");
        // The non-greedy pattern replaces each angle-bracket tag with the character name. For
        // example, "BUILD FOR <X>" with the name "Pilot" becomes "BUILD FOR Pilot", which ToUpper
        // then turns into "BUILD FOR PILOT".
        title = System.Text.RegularExpressions.Regex.Replace(title, "<.*?>", legoCharacter.characterName);
        titleText.text = title.ToUpper();

        if (legoCharacter.isGoodSide())
        {
            SoundManager.instance.fadeIn(SoundEvent.MISSIONSBAY_MUSIC_LIGHT_SIDE);
        }
        else
        {
            SoundManager.instance.fadeIn(SoundEvent.MISSIONSBAY_MUSIC_DARK_SIDE);
        }
    }

    public void detailsBackSelected()
    {
        characterSelect.gameObject.SetActive(true);
        closeLogButton.gameObject.SetActive(true);
        missionsLogDetails.gameObject.SetActive(false);
        // Restores the default title set in Start, brings back the ambient track and fades out
        // both side-specific tracks, whichever one selectedPilot started.
        titleText.text = LocalizationManager.Instance.Translate("DROID/MISSIONSLOG").ToUpper();

        SoundManager.instance.fadeIn(SoundEvent.GENERAL_AMBIENT);
        SoundManager.instance.fadeOut(SoundEvent.MISSIONSBAY_MUSIC_LIGHT_SIDE);
        SoundManager.instance.fadeOut(SoundEvent.MISSIONSBAY_MUSIC_DARK_SIDE);
    }

    public void unlockAllMissions()
    {
        MissionsManager.Instance.allMissions().ForEach(
                x => 
            {
                MissionsManager.Instance.unlockMission(x);
                CharactersManager.Instance.unlockCharacter(x.legoCharacter);
            }
            );
        // Reloads the missions log scene so that Start re-evaluates the unlocked missions and the
        // picker appears.
        GameStateManager.instance.loadSceneDelayed(Scene.MISSIONSLOG, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true);
    }
}
