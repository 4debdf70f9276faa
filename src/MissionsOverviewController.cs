/*
 * Shows the mission bay. It draws a new offer of missions or reuses the previous one, fills in
 * per-era totals and completed counts, and spawns a minifig for each offered mission. If the first
 * mission has a start ship, a hovering ship is spawned as well. Tapping a minifig, its icon or the
 * ship sets that mission as current and loads the briefing. The offer lives in a static field so
 * it survives scene reloads. Going back to the hangar or asking for new missions clears it, so the
 * next Start draws a fresh offer.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionsOverviewController : MonoBehaviour 
{
	public Billboard billBoard;
	public BillboardUI billboardUI;
	public GameObject[] spawnPoints;

	public ShipContainer shipContainer;

	public CameraSwipeController cameraSwipeController;

	bool displayingBillboardUI;

	List<MinifigScript> spawnedMinifigs = new List<MinifigScript>();

	Mission shipMission;

	/// <summary>
	/// Static so the same offer is shown again when the scene is reloaded.
	/// </summary>
	static List<Mission> missions;

	public UnityEngine.UI.Text era1Mission;
	public UnityEngine.UI.Text era1Completed;
	public UnityEngine.UI.Text era2Mission;
	public UnityEngine.UI.Text era2Completed;
	public UnityEngine.UI.Text era3Mission;
	public UnityEngine.UI.Text era3Completed;

	public UnityEngine.UI.Text currentEra;
	public UnityEngine.UI.Text currentMission1;
	public UnityEngine.UI.Text currentMission2;
	public UnityEngine.UI.Text currentMission3;

	bool willTransition = false;
	

	void Start()
	{
		// A new offer is drawn when none exists, when no mission is current (the briefing's back
		// button clears it), or when the current mission is completed. Otherwise the previous
		// offer is kept.
		if (missions == null || GameStateManager.instance.currentMission == null || (GameStateManager.instance.currentMission != null && GameStateManager.instance.currentMission.completed == true)) {
			missions = MissionsManager.Instance.getMissionsForMissionsOverview();
		}

		era1Mission.text = MissionsManager.Instance.missionsForEra(1).Count.ToString();
		era2Mission.text = MissionsManager.Instance.missionsForEra(2).Count.ToString();
		era3Mission.text = MissionsManager.Instance.missionsForEra(3).Count.ToString();

		era1Completed.text = MissionsManager.Instance.missionsForEra(1).FindAll(x => (x.completed == true)).Count.ToString();
		era2Completed.text = MissionsManager.Instance.missionsForEra(2).FindAll(x => (x.completed == true)).Count.ToString();
		era3Completed.text = MissionsManager.Instance.missionsForEra(3).FindAll(x => (x.completed == true)).Count.ToString();

		if (missions.Count > 0) {
			
			currentEra.text = missions[0].era.ToString();
			currentMission1.text = missions.Count > 0 ? missions[0].missionNumber.ToString() : string.Empty;
			currentMission2.text = missions.Count > 1 ? missions[1].missionNumber.ToString() : string.Empty;
			currentMission3.text = missions.Count > 2 ? missions[2].missionNumber.ToString() : string.Empty;

			for (int i = 0; i < missions.Count; i++)
			{
				// Each offered mission uses its own spawn point, so spawnPoints needs as many
				// entries as the offer, which the selection keeps to at most three.
				MinifigScript minifigScript = MinifigScript.spawnMinifigForMissionAtSpawnPoint(missions[i], spawnPoints[i]);
				spawnedMinifigs.Add(minifigScript);

				minifigScript.setUpForMissionsOverviewAnimations();

				// Only the first mission can bring a ship, and the selection places a ship mission
				// first. That mission becomes the target for taps on the ship.
				if (missions[i].startSpecification != null && i == 0) {
					shipContainer.spawnShip(missions[i].startSpecification, 30.0f);
					shipContainer.startHovering();
					shipMission = missions[i];
				}
			}
		} else {
			// all missions completed

			InfoText infotext1 = InfoText.showMessage("MISSIONBAY/ALLMISSIONSCOMPLETE1");
			// The second message opens only after the first one is closed.
			infotext1.OnClose += nextCompleteMessage;
		}
	}

	void nextCompleteMessage() {
		InfoText infotext2 = InfoText.showMessage("MISSIONBAY/ALLMISSIONSCOMPLETE2");
	}


	void Update()
	{
		// willTransition blocks taps after the back button. Disabling the component in
		// billBoardSelected stops Update altogether.
		if (InputHelper.didTap() && !willTransition) 
		{
			Ray ray = Camera.main.ScreenPointToRay(InputHelper.inputPosition());
			RaycastHit hit;
			
			// The return value is not used. When nothing is hit, hit.transform is null, which the
			// checks below test.
			Physics.Raycast(ray, out hit);

			foreach (MinifigScript minifig in spawnedMinifigs) {
				
				if (hit.transform) {
					if(hit.transform.gameObject == minifig.gameObject || hit.transform.gameObject == minifig.missionIcon) {
						
						if (minifig.mission != null) {
							loadNewMissionScene(minifig.mission);
						}

					}
				}
			}

			if (hit.transform && hit.transform.gameObject == shipContainer.gameObject) {
				if (this.shipMission != null) {
					loadNewMissionScene(this.shipMission);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the back button, this does not set willTransition.
	/// </summary>
	void loadNewMissionScene(Mission mission) {
		SoundManager.instance.playSound(SoundEvent.GENERIC_OK);
		GameStateManager.instance.currentMission = mission;
		GameStateManager.instance.loadScene(Scene.MISSIONSBRIEFING, GameStateManager.LoadingScreenMode.ExcludeFromTransition, false);
	}

	public void backButtonSelected()
	{	
		willTransition = true;

		// if selected from hangar load new missions on next scene load
		missions = null;

		GameStateManager.instance.currentMission = null;

		GameStateManager.instance.loadSceneDelayed(Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, 0.8f);


	}

	public void billBoardSelected()
	{
		this.billboardUI.showDisclaimer(true);

		this.cameraSwipeController.enabled = false;
		this.enabled = false;
	}

	public void billBoardCloseSelected()
	{
		this.billboardUI.showDisclaimer(false);

		this.cameraSwipeController.enabled = true;
		this.enabled = true;
	}

	public void loadNewMissions()
	{
		missions = null;
		GameStateManager.instance.loadSceneDelayed(Scene.MISSIONSOVERVIEW, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, 0.8f);
	}
	
}
