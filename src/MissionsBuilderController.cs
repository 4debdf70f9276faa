/*
 * Runs the mission build scene. On Start it enters mission mode only when a current mission exists
 * and the previous scene was the mission briefing: it spawns the minifig, passes the mission, ship
 * and minifig to MissionsBuilderUI, hides the editing canvases behind the briefing and then wires
 * the reactive streams; otherwise it deactivates itself and the briefing. The streams load the
 * mission's start ship, re-check mission progress on every ship change, and hide the mission
 * buttons while painting or the blueprint picker is open. The fields showingConfirmationScreen,
 * closedBriefingTime and minifigClickable decide when a minifig tap may reopen the briefing.
 */
using UnityEngine;
using System;
using System.Linq;
using UniRx;

public class MissionsBuilderController : MonoBehaviour {

    public Canvas missionsUI;
	public Canvas paintingUI;
	public Canvas builderUI;
	public Canvas corePickerUI;

    public MissionsBuilderBriefing missionsBriefing;

    public ModelSegment Ship;

    public MissionsBuilderUI missionsBuilderUI;

    public BlueprintPicker blueprintPicker;

    public PaintingModeController colorController;

    public GameObject minifigSpawnPoint;

    /// <summary>
    /// Set while a confirmation dialog is open, so minifig taps cannot reopen the briefing
    /// underneath it.
    /// </summary>
    bool showingConfirmationScreen = false;
    /// <summary>
    /// Time.time of the last briefing open or close; minifigSelected ignores taps within 0.1 s of
    /// it, so the tap that closes the briefing cannot reopen it.
    /// </summary>
    float closedBriefingTime = 0.0f;
    MinifigScript minifigScript = null;
    /// <summary>
    /// False while painting mode or the blueprint picker is open, or while no ship model is loaded.
    /// </summary>
    bool minifigClickable = true;

    // Reactive

    ReactiveProperty<Mission> currentMission = new ReactiveProperty<Mission>();
    public IReadOnlyReactiveProperty<Mission> CurrentMission {
        get {
            // Created lazily once, so every caller shares one read-only wrapper.
            if(currentMissionRO == null) {
                currentMissionRO = currentMission.ToReadOnlyReactiveProperty();
            }
            return currentMissionRO;
        }
    }
    IReadOnlyReactiveProperty<Mission> currentMissionRO;

    /// <summary>
    /// Expects currentMission to be set and missionsBuilderUI to be set up first; Start calls it
    /// last.
    /// </summary>
    protected virtual void StartReactive() {
        // Each ship change with a loaded model saves the ship and runs the UI's progress check as
        // a coroutine.
        Ship.OnChanged.Select((x) => { return Ship; })
            .Where((x) => { return x.Model.Value != null; })
            .Subscribe((x) => {
                StartCoroutine(missionsBuilderUI.updateMissionStateForShip(x.SaveSpecification(true)));
            });
        
        CurrentMission
            .Where((x) => { return x != null && x.startSpecification != null; })
            .DelayFrame(1)
            .Subscribe((x) => {
                initializeShipForMission(x);
            })
            .AddTo(this);

        // CombineLatest emits only after every source has emitted once, so the buttons keep their
        // state until Ship.OnChanged first fires.
        colorController.PaintMode
            .CombineLatest(blueprintPicker.Visible, (color, blueprint) => { return !color && !blueprint; })
            .CombineLatest(Ship.OnChanged.Select((x) => { return Ship.Model.Value != null; }), (show, hasShip) => { return Tuple.Create(show, hasShip); })
            .Subscribe((x) => {
                minifigClickable = x.Item1 && x.Item2;
                missionsBuilderUI.displayUI(x.Item1 && x.Item2);
            })
            .AddTo(this);
    }

    void Start() {

        // Any other entry, such as free building from the hangar, disables this controller.
        if (GameStateManager.instance.currentMission != null && GameStateManager.instance.getPreviousScene() == Scene.MISSIONSBRIEFING) {

            currentMission.Value = GameStateManager.instance.currentMission;

            spawnMinifigForMission(currentMission.Value);
            missionsBuilderUI.setUpForMission(currentMission.Value, Ship, minifigScript);

            // These canvases stay off until briefingContinueSelected turns them back on.
            missionsUI.enabled = false;
            paintingUI.enabled = false;
            builderUI.enabled = false;
            corePickerUI.enabled = false;

            missionsBriefing.displayObjectivesForMisison(GameStateManager.instance.currentMission);

            SoundManager.instance.fadeIn(SoundEvent.BUILDER_MISSIONS_AMBIENT);

            StartReactive();

        } else {
            missionsBriefing.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
            SoundManager.instance.fadeIn(SoundEvent.BUILDER_PICKER_AMBIENT);

            if(GameStateManager.instance.getPreviousScene() != Scene.HANGAR) {
                SoundManager.instance.playSoundDelayed(SoundEvent.BUILDER_CORE_INTRO, 1.25f);
            }

        }
    }
		
	void spawnMinifigForMission(Mission mission) {
        minifigScript = MinifigScript.spawnMinifigForMissionAtSpawnPoint(mission, minifigSpawnPoint);
        minifigScript.setUpForBuilderAnimations(() => { minifigSelected(); });
    }
	
	void minifigSelected() {
		if(Time.time-closedBriefingTime > 0.1f && !missionsBriefing.gameObject.activeSelf && !showingConfirmationScreen && minifigClickable) {
			missionsBriefing.redisplayBriefing();
			closedBriefingTime = Time.time;

			missionsUI.enabled = false;
			paintingUI.enabled = false;
			builderUI.enabled = false;
			corePickerUI.enabled = false;
		}
	}
	
	void initializeShipForMission(Mission mission) {
        
        // For replica missions the core's connectors are removed so only the core is loaded. The
        // copied dictionary is then put back, leaving the mission's specification unchanged.
        if (mission.missionType == Mission.MissionTypes.Replica) {
            // remove the connectors in the spec
            ModelSpecification spec = mission.startSpecification;
            
            System.Collections.Generic.Dictionary<string, ModelSegmentSpecification> connectionsDict = new System.Collections.Generic.Dictionary<string, ModelSegmentSpecification>(spec.Core.Connectors);
            spec.Core.Connectors.Clear();
            Ship.LoadSpecification(spec);
            spec.Core.Connectors = connectionsDict;
        
        } else {
            Ship.LoadSpecification(mission.startSpecification);
        }
	}
		
	public void completeMissionSelected() {
		if(currentMission != null && Ship.Model.Value != null) {
			
			// The built ship is saved as a specification and reported before the delayed scene
			// load.
			MissionsManager.Instance.completedMission (currentMission.Value, new ModelSpecification(Ship, true));
			
			GameStateManager.instance.loadSceneDelayed (Scene.MISSIONSCOMPLETED, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, GameStateManager.LOAD_SCENE_DELAY_DEFAULT, true);
		}
	}
	
	public void backButtonSelected() {

		showingConfirmationScreen = true;

		// Confirming logs the abort with the mission number and loads the missions overview.
		// Cancelling only clears the dialog flag.
		ConfirmationScreen.showConfirmation (LocalizationManager.Instance.Translate ("MISSIONBAY/ABORTBUILD").ToUpper(), () => {
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_MISSION_ABORT, new System.Collections.Generic.Dictionary<string, string> { { AnalyticsManager.PARAM_MISSION_ID, currentMission.Value.missionNumber.ToString() } }, true, true);
			GameStateManager.instance.loadScene (Scene.MISSIONSOVERVIEW, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, true);
			
		},  () => {
			showingConfirmationScreen = false;
		});
	}

	public void backToMissionBriefingSelected(){

		showingConfirmationScreen = true;

		// Confirming calls GameStateManager.back. Cancelling restores the rest of the briefing UI
		// before clearing the flag.
		ConfirmationScreen.showConfirmation(LocalizationManager.Instance.Translate ("MISSIONBAY/RESTART").ToUpper(), () => {
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_MISSION_ABORT, new System.Collections.Generic.Dictionary<string, string> { { AnalyticsManager.PARAM_MISSION_ID, currentMission.Value.missionNumber.ToString() } }, true, true);
			GameStateManager.instance.back();

		}, () => {
			missionsBriefing.ShowRestOfUI();
			showingConfirmationScreen = false;
		});
	}

	public void briefingContinueSelected(){
		// Recording the close time starts the 0.1 s guard in minifigSelected.
		closedBriefingTime = Time.time;
		missionsUI.enabled = true;
        missionsBriefing.FadeOutBriefing();
        paintingUI.enabled = true;
		builderUI.enabled = true;
		// The core picker appears only while no ship model is loaded.
		corePickerUI.enabled = Ship.Model.Value == null;
	}
}
