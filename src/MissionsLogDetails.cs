/*
 * Shows one character's mission history. It spawns that character's minifig at the spawn point,
 * fills the mission list and turns on the spinner. The back handler tears these down and hands
 * control back to MissionsLog. Choosing a mission records it as the current one, logs it for
 * analytics and opens the briefing scene.
 */
using UnityEngine;
using UniRx;
using LinqTools;

public class MissionsLogDetails : MonoBehaviour {

    public MinifigSpinner minifigSpinner;
    public MissionsLog missionsLog;
    public MissionsLogDetailsList missionLogList;

    public GameObject spawnPoint;

    /// <summary>
    /// Holds the minifig spawned by showDetailsForCharacter. backButtonSelected destroys it, so the
    /// two calls must alternate.
    /// </summary>
    private MinifigScript currentMinifg;
	
	public void showDetailsForCharacter (LegoCharacter legoCharacter) {
        currentMinifg = MinifigScript.spawnMinifigForCharacterAtSpawnPoint(legoCharacter, spawnPoint);
        currentMinifg.setUpForMissionsLogAnimations();

        missionLogList.setUpForMissions(MissionsManager.Instance.missionsForCharacter(legoCharacter));
        minifigSpinner.gameObject.SetActive(true);
	}

    public void backButtonSelected()
    {
        Destroy(currentMinifg.gameObject);
        missionLogList.clearAllMissions();
        // This call deactivates this panel's GameObject. The following line still runs, because
        // the method completes regardless.
        missionsLog.detailsBackSelected();
        minifigSpinner.gameObject.SetActive(false);
    }

    public void missionSelected(Mission mission)
    {
        GameStateManager.instance.currentMission = mission;
        // Wraps the mission number in a one-entry dictionary keyed by the mission-ID parameter.
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_MISSIONS_LOG_REPLAY,
            new[] {Tuple.Create(AnalyticsManager.PARAM_MISSION_ID, mission.missionNumber.ToString())}.ToDictionary(k => k.Item1, v => v.Item2),
            true, true);
        GameStateManager.instance.loadScene(Scene.MISSIONSBRIEFING, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null);
    }
}
