/*
 * Compares the player's ship against a mission's target part layout and drives the step-by-step
 * replica UI: the title, the step counter, the progress bars, the requirement labels, minifig
 * reactions and which connectors can be selected. displayReplicaMission stores the mission and
 * takes its start specification as the target. Each run of the updateMissionStateForShip coroutine
 * grades every target part by segment type and turns the non-empty groups into ordered steps. It
 * then shows the first step that still has an empty or wrong part. lastStepIndex and
 * lastStepProgress carry over between runs, so the UI can slide forward or back and the minifig
 * can react to gains or losses. replicaPreviewEvent swaps the ship to the mission layout and back,
 * and updates are skipped while that preview shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MissionsBuilderUIReplica : MonoBehaviour {

	public Canvas canvas;
	public Text stateTitle;
	public Text stateProgress;
	public Sprite replicaNormal;
	public Sprite replicaClicked;
	public Image replicaButtonImage;
	public RawImage progressBarImage;
	public RawImage progressBarBackground;
	public GameObject coloringButtonGO;

	public GameObject labelsParentObject;
	public RawImage replicaPreviewVignette;
	public GameObject replicaPreviewGameObject;
	public MissionsBuilderUI missionsBuilderUI;
	public ConnectorSelection connectorSelection;
	public GameObject[] notVingetteUIObjects;

	/// <summary>
	/// True while the mission layout preview is shown; replicaPreviewEvent flips it and
	/// updateMissionStateForShip exits at once while it is true.
	/// </summary>
	public IReactiveProperty<bool> replicaPreviewShowing = new BoolReactiveProperty();

	Mission mission;
	ModelSegment ship;
	/// <summary>
	/// Number of correct parts in the current step at the last check; reset to 0 whenever the step
	/// index changes.
	/// </summary>
	int lastStepProgress = 0;
	/// <summary>
	/// Step index shown by the previous update, compared with currentStepIndex to pick the slide
	/// direction and minifig reaction.
	/// </summary>
	int lastStepIndex = 0;

	List<ReplicaSteps> steps;
	Vector2 originalTitlePosition;
	Vector2 originalLabelsPosition;

	/// <summary>
	/// Parts keyed by their key string; targetState comes from the mission's start specification,
	/// currentState from the ship being checked.
	/// </summary>
	Dictionary<string, Part> targetState;
	Dictionary<string, Part> currentState;

	/// <summary>
	/// One grade per target part of that segment type, in the target dictionary's enumeration
	/// order.
	/// </summary>
	List<RequirementLabel.LabelStates> lWingResult, rWingResult, flapsResult, engineResult, blastersResult;

	private int currentStepIndex = 0;

	List<RequirementLabel> requirementLabels = new List<RequirementLabel>();
	List<CanvasGroup> notVingetteUIObjectsCanvasGroups = new List<CanvasGroup>();
	CanvasGroup vingette;

	/// <summary>
	/// Tween callbacks built in Start; invoking them before Start has run throws a
	/// NullReferenceException.
	/// </summary>
	Action<float> setTitleAlpha;
	Action<float> setVingetteAlpha;
	Action<float> setNotVingetteAlpha;

	private bool _replicaCompleted = false;
	public bool replicaCompleted { get { return _replicaCompleted; } }
	private ProgressShaderController _progressShaderController;
	private ProgressShaderController _progressShaderControllerBackground;
	ModelSpecification currentReplicaState;
	
	void Start () {
		originalTitlePosition = stateTitle.rectTransform.anchoredPosition;
		originalLabelsPosition = labelsParentObject.GetComponent<RectTransform> ().anchoredPosition;

		vingette = replicaPreviewVignette.gameObject.GetComponent<CanvasGroup> ();

		// Gathers the CanvasGroup of each object so setNotVingetteAlpha can fade them all
		// together, opposite to the vignette.
		for (int i = 0; i < notVingetteUIObjects.Count (); i++) {
			notVingetteUIObjectsCanvasGroups.Add(notVingetteUIObjects [i].GetComponent<CanvasGroup> ());
		}

		setTitleAlpha = (x) => {
			Color c = stateTitle.color;
			c.a = x;
			stateTitle.color = c;

		};

		setVingetteAlpha = (x) => {
			vingette.alpha = x;
		};

		setNotVingetteAlpha = (x) => {
			foreach(CanvasGroup group in notVingetteUIObjectsCanvasGroups) {
				group.alpha = x;
			}
		};

		// Resets both the foreground and background progress bars to empty.
		Progress = 0;
	}

	public void displayReplicaMission(Mission mission, ModelSegment ship) {
		this.ship = ship;
		this.mission = mission;

		coloringButtonGO.SetActive (false);
		gameObject.SetActive (true);

		// Only the target is captured here; grading waits for updateMissionStateForShip.
		targetState = mission.startSpecification.allPartsDictionary ();
	}

	void layoutLabels() {
		// Labels are stacked 120 units apart and centred on the active count, e.g. 3 active gives
		// y = 180, 60, -60 for indexes 0, 1, 2; inactive labels are positioned too.
		float countActive = requirementLabels.FindAll (x => x.gameObject.activeInHierarchy).Count;
		for (int i = 0; i < requirementLabels.Count; i++) {
			requirementLabels [i].setPosition (new Vector2 (50, countActive * 120 / 2f - i * 120));
		}
	}

	/// <summary>
	/// Fades the labels out while sliding 300 units toward one side over half the duration, runs
	/// action while they are hidden, then brings them in from the opposite side; with animateToLeft
	/// and 0.4s, out ends at -300 and in starts at +300.
	/// </summary>
	void animateLabels(bool animateToLeft, float duration, Action action = null) {
		var labelsCanvas = labelsParentObject.GetComponent<CanvasGroup> ();
		var labelsTransform = labelsParentObject.GetComponent<RectTransform> ();
		Action<float> animateOut = (x) =>  {
			labelsTransform.anchoredPosition = new Vector2(originalLabelsPosition.x + (animateToLeft ? -300f : 300f) * (1-x), originalLabelsPosition.y);;	
		};

		Action<float> animateIn = (x) =>  {
			labelsTransform.anchoredPosition = new Vector2(originalLabelsPosition.x + (animateToLeft ? 300f : -300f) * (1-x), originalLabelsPosition.y);;	
		};
		
		LeanTween.value( gameObject, (x) => {
			labelsCanvas.alpha = x;
			animateOut(x);
		}, 1, 0, duration/2).setEase(LeanTweenType.easeInQuad).setOnComplete(() => {
			if (action != null) {
			action();
			}

			LeanTween.value( gameObject, (x) => {
				labelsCanvas.alpha = x;
				animateIn(x);
			}, 0, 1, duration/2).setEase(LeanTweenType.easeOutQuad);
		});	
	
	}

	/// <summary>
	/// Walks the groups in the same order steps is built and skips empty groups without counting
	/// them, so the result indexes into steps. Example: wings all correct, no engines, one wrong
	/// blaster gives 1, which is Blasters in steps. All correct returns steps.Count.
	/// </summary>
	private int calculateCurrentStep() {

		int stepIndex = 0;

		if (lWingResult.Count + rWingResult.Count > 0) {

			if (countFalseStates (lWingResult) + countFalseStates (rWingResult) > 0) 
			{
				return stepIndex;
			}

			stepIndex++;
		}

		if (engineResult.Count > 0) {

			if (countFalseStates (engineResult) > 0) 
			{
				return stepIndex;
			}

			stepIndex++;
		}

		if (blastersResult.Count > 0) {

			if (countFalseStates (blastersResult) > 0) 
			{
				return stepIndex;
			}

			stepIndex++;
		}

		if (flapsResult.Count > 0) {

			if (countFalseStates (flapsResult) > 0) 
			{
				return stepIndex;
			}

			stepIndex++;
		}
		return stepIndex;
	}

	/// <summary>
	/// A coroutine, so it must be started with StartCoroutine for the 1s wait to work.
	/// </summary>
	public IEnumerator updateMissionStateForShip(ModelSpecification shipSpecification) {

		if (replicaPreviewShowing.Value == true) {
			yield break;
		}

		_replicaCompleted = false;
		replicaPreviewGameObject.SetActive (true);

		currentState = shipSpecification.allPartsDictionary ();

		lWingResult = checkStateForType (currentState, targetState, ModelSegmentType.L_Wing);
		rWingResult = checkStateForType (currentState, targetState, ModelSegmentType.R_Wing);
		engineResult = checkStateForType (currentState, targetState, ModelSegmentType.Engine);
		blastersResult = checkStateForType (currentState, targetState, ModelSegmentType.Gun);
		flapsResult = checkStateForType (currentState, targetState, ModelSegmentType.Flap);

		// Step order comes from the order of these additions, not from the enum's declaration
		// order.
		steps = new List<ReplicaSteps>();

		if (lWingResult.Count + rWingResult.Count > 0) {
			steps.Add (ReplicaSteps.Wings);
		}

		if (engineResult.Count > 0) {
			steps.Add (ReplicaSteps.Engines);
		}
		
		if (blastersResult.Count > 0) {
			steps.Add (ReplicaSteps.Blasters);
		}

		if (flapsResult.Count > 0) {
			steps.Add (ReplicaSteps.Flaps);
		}

		currentStepIndex = calculateCurrentStep();

		// No more steps, mission complete animation
		if (currentStepIndex >= steps.Count) {

			// Completion: checkAndCreateLabels(0) hides every label. The title starts three times
			// larger and half a canvas height lower, fades in and shrinks over 0.5s, then moves
			// back to its stored position after a further 0.5s delay.
			_replicaCompleted = true;
			layoutLabels ();
			checkAndCreateLabels (0);

			stateProgress.text = String.Empty;
			replicaPreviewGameObject.SetActive (false);

			setTitleAlpha (0);
			stateTitle.rectTransform.localScale = new Vector3(3, 3, 1);
			stateTitle.rectTransform.anchoredPosition = new Vector2(originalTitlePosition.x, -(canvas.GetComponent<RectTransform>().sizeDelta.y/2f));;

			stateTitle.text = LocalizationManager.Instance.Translate("MISSIONBAY/ACCOMPLISHED").ToUpper();
			LeanTween.value( gameObject, (x) => {
					setTitleAlpha(x);
			}, 0, 1, 0.5f).setEase(LeanTweenType.easeInQuad);
			LeanTween.scale(stateTitle.rectTransform, new Vector3(1f, 1f, 1), 0.5f).setEase(LeanTweenType.easeInQuad).setOnComplete(() => {
				LeanTween.move(stateTitle.rectTransform, originalTitlePosition, 0.5f).setEase(LeanTweenType.easeInQuad).setDelay(0.5f);
			});

		} else {
			// Moving forward first shows the previous step's labels in their new state for one
			// second, then slides left to the new step. Moving back slides right.
			var currentStep = steps [currentStepIndex];

			// Animate labels and progress bar, update labels
			if (currentStepIndex == lastStepIndex && currentStepIndex < steps.Count) {
				updateStepLabels (currentStep, true);
				setStepProgress (currentStep, steps.Count, true, 0);
			} else if(currentStepIndex > lastStepIndex) {
				updateStepLabels (steps[lastStepIndex], true);
				yield return new WaitForSeconds (1f);
				// This callback runs after the tween's first half, when lastStepIndex already
				// equals currentStepIndex, so the minifig compares correct counts against the
				// freshly reset lastStepProgress.
				animateLabels (true, .4f, () => updateStepLabels (currentStep, false));
				setStepProgress (currentStep, steps.Count, true, .4f);
			} else {
				animateLabels (false, .4f, () => updateStepLabels (currentStep, true));
				setStepProgress (currentStep, steps.Count, false, .4f);
			}
		}

		// Assigned as soon as the tweens are started, before any label swap callback runs.
		lastStepIndex = currentStepIndex;
	}

	/// <summary>
	/// Hides all labels, makes sure enough exist, then fills them in order. progressIndex is shared
	/// by both wing groups, so right wing labels follow the left wing ones. Connector selection is
	/// limited to the step's types.
	/// </summary>
	void updateStepLabels(ReplicaSteps step, bool animate) {
		int progressIndex = 0;
		if (step == ReplicaSteps.Wings) {
			checkAndCreateLabels (lWingResult.Count + rWingResult.Count);
			setUpLabelsForStates (lWingResult, LocalizationManager.Instance.Translate ("MISSIONBAY/LEFTWING").ToUpper (), false, ref progressIndex, animate);
			setUpLabelsForStates (rWingResult, LocalizationManager.Instance.Translate ("MISSIONBAY/RIGHTWING").ToUpper (), false, ref progressIndex, animate);
			checkAndPlayMinifigAnimation (lWingResult.Concat (rWingResult).ToList ());
			displayConnectorsForTypes (ModelSegmentType.L_Wing, ModelSegmentType.R_Wing);	
		} else if (step == ReplicaSteps.Engines) {
			checkAndCreateLabels (engineResult.Count);
			setUpLabelsForStates (engineResult, LocalizationManager.Instance.Translate ("MISSIONBAY/ENGINE").ToUpper (), true, ref progressIndex, animate);
			checkAndPlayMinifigAnimation (engineResult);
			displayConnectorsForTypes (ModelSegmentType.Engine);
		} else if (step == ReplicaSteps.Blasters) {
			checkAndCreateLabels (blastersResult.Count);
			setUpLabelsForStates (blastersResult, LocalizationManager.Instance.Translate ("MISSIONBAY/BLASTER").ToUpper (), true, ref progressIndex, animate);
			checkAndPlayMinifigAnimation (blastersResult);
			displayConnectorsForTypes (ModelSegmentType.Gun);
		} else if (step == ReplicaSteps.Flaps) {
			checkAndCreateLabels (flapsResult.Count);
			setUpLabelsForStates (flapsResult, LocalizationManager.Instance.Translate ("MISSIONBAY/FLAP").ToUpper (), true, ref progressIndex, animate);
			checkAndPlayMinifigAnimation (flapsResult);
			displayConnectorsForTypes (ModelSegmentType.Flap);
		}
	}

	/// <summary>
	/// The counter reads "STEP n/total" from currentStepIndex + 1. With duration 0 the texts change
	/// at once and Progress is left as it is. Otherwise the title slides out 400 units and back in,
	/// and only afterwards are the counter and bar updated.
	/// </summary>
	void setStepProgress(ReplicaSteps currentStep, int total, bool animateToLeft = true, float duration = 0) {
		string stateTitleText = string.Empty;
		string stateProgressText =LocalizationManager.Instance.Translate ("MISSIONBAY/STEP").ToUpper() + " " + (currentStepIndex + 1) + "/" + total;
		if (currentStep == ReplicaSteps.Wings) {
			stateTitleText = LocalizationManager.Instance.Translate ("MISSIONBAY/WINGS").ToUpper ();
		} 
		if (currentStep == ReplicaSteps.Engines) {
			stateTitleText = LocalizationManager.Instance.Translate ("MISSIONBAY/ENGINES").ToUpper ();
		}
		if (currentStep == ReplicaSteps.Blasters) {
			stateTitleText = LocalizationManager.Instance.Translate ("MISSIONBAY/BLASTERS").ToUpper ();
		}
		if (currentStep == ReplicaSteps.Flaps) {
			stateTitleText = LocalizationManager.Instance.Translate ("MISSIONBAY/FLAPS").ToUpper ();
		}

		if (duration == 0) {
			stateTitle.text = stateTitleText;
			stateProgress.text = stateProgressText;
		} else {

			Action<float> animateOut = (x) => {
				stateTitle.rectTransform.anchoredPosition = new Vector2(originalTitlePosition.x + (animateToLeft ? -400f : 400f) * (1-x), originalTitlePosition.y);;	
			};

			Action<float> animateIn = (x) => {
				stateTitle.rectTransform.anchoredPosition = new Vector2(originalTitlePosition.x + (animateToLeft ? 400f : -400f) * (1-x), originalTitlePosition.y);;	
			};
			
			LeanTween.value( gameObject, (x) => {
				setTitleAlpha(x);
				animateOut(x);
			}, 1, 0, duration/2).setEase(LeanTweenType.easeInQuad).setOnComplete(() => {
					
				stateTitle.text = stateTitleText;
				LeanTween.value( gameObject, (x) => {
					setTitleAlpha(x);
					animateIn(x);
				}, 0, 1, duration/2).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => {
					stateProgress.text = stateProgressText;
					// Fraction of finished steps, e.g. index 1 of 3 gives about 0.33.
					Progress = currentStepIndex / (float)total;
				});
			});


		}
	}

	/// <summary>
	/// Returns the controller prepared on the foreground bar's object.
	/// </summary>
	public ProgressShaderController ProgressShaderController
	{
		get
		{
			if(_progressShaderController == null || progressBarImage != null)
			{
				_progressShaderController = ProgressShaderController
					.Prepare(progressBarImage.gameObject);
			}

			return _progressShaderController;
		}
	}

	/// <summary>
	/// The getter reads the foreground controller and gives 0 without one; the setter writes both
	/// bars only when the foreground controller exists.
	/// </summary>
	public float Progress
	{
		get
		{
			var controller = ProgressShaderController;

			return controller != null ? controller.Progress.Value : 0;
		}
		set
		{
			var controller = ProgressShaderController;
			var controller2 = ProgressShaderControllerBackground;

			if(controller != null)
			{
				controller.Progress.Value = value;
				controller2.Progress.Value = value;
			}
		}
	}

	/// <summary>
	/// Returns the controller prepared on the background bar's object, kept in step with the
	/// foreground by Progress.
	/// </summary>
	public ProgressShaderController ProgressShaderControllerBackground
	{
		get
		{
			if(_progressShaderControllerBackground == null || progressBarImage != null)
			{
				_progressShaderControllerBackground = ProgressShaderController
					.Prepare(progressBarBackground.gameObject);
			}

			return _progressShaderControllerBackground;
		}
	}

	void displayConnectorsForTypes(params ModelSegmentType[] types) {
		var connectors = ship.GetComponentsInChildren<ConnectorContainer> ();
		foreach (ConnectorContainer connector in connectors) {

			// Attached connectors stay selectable; empty ones only when their type belongs to the
			// current step.
			connector.selectable = connector.Attached.Value || types.Contains(connector.typeSprite.type);
		}
	}

	/// <summary>
	/// A step change alone decides the reaction, Disappointed going back and Happy going forward.
	/// Within a step the correct count is compared, e.g. last 1 and now 2 plays Happy and stores 2.
	/// </summary>
	void checkAndPlayMinifigAnimation(List<RequirementLabel.LabelStates> list) {
		if (currentStepIndex < lastStepIndex) {
			missionsBuilderUI.playAnimation (MissionsBuilderUI.AnimationType.Disappointed);
			lastStepProgress = 0;
		} else if (currentStepIndex > lastStepIndex) {
			missionsBuilderUI.playAnimation (MissionsBuilderUI.AnimationType.Happy);
			lastStepProgress = 0;
		} else {		
			int currentCorrectStates = list.Count - countFalseStates (list);
			if (currentCorrectStates > lastStepProgress) {
				missionsBuilderUI.playAnimation (MissionsBuilderUI.AnimationType.Happy);
			} else if (currentCorrectStates < lastStepProgress) {
				missionsBuilderUI.playAnimation (MissionsBuilderUI.AnimationType.Disappointed);
			}
			lastStepProgress = currentCorrectStates;
		}
	}

	int countFalseStates(List<RequirementLabel.LabelStates> labelStates) {
		// Empty and Wrong both count as unmet; only Correct counts as met.
		return labelStates.FindAll (x => x == RequirementLabel.LabelStates.Empty || x == RequirementLabel.LabelStates.Wrong).Count;
	}

	void setUpLabelsForStates(List<RequirementLabel.LabelStates> states, string text, bool addIndex, ref int requirementLabelsIndex, bool animate) {
		foreach (var state in states) {
			// The index is incremented before the text is built, so numbered labels start at 1,
			// e.g. "ENGINE 1", "ENGINE 2"; wing labels get no number.
			setStateOnALabel(requirementLabelsIndex++, text + (addIndex ? " " + requirementLabelsIndex : string.Empty), state, animate);
		}

		layoutLabels ();
	}

	/// <summary>
	/// index must be below requirementLabels.Count, which checkAndCreateLabels guarantees for the
	/// current step.
	/// </summary>
	void setStateOnALabel(int index, string text, RequirementLabel.LabelStates state, bool animate) {
		requirementLabels[index].gameObject.SetActive (true);
		requirementLabels [index].setText (text);
		requirementLabels[index].setState (state, animate);
	}

	/// <summary>
	/// For each target part of the type: absent or null in the current build gives Empty, a
	/// different fileName gives Wrong, otherwise Correct. Current parts missing from the target are
	/// ignored.
	/// </summary>
	List<RequirementLabel.LabelStates> checkStateForType(Dictionary<string, Part> currentState, Dictionary<string, Part> targetState, ModelSegmentType type) {
		var typeList = new List<RequirementLabel.LabelStates> ();

		foreach (KeyValuePair<string, Part> kvp in targetState) {
			if (kvp.Value.partType == type) {

				if (!currentState.ContainsKey (kvp.Key) || currentState [kvp.Key] == null) {
					typeList.Add (RequirementLabel.LabelStates.Empty);

				} else if (currentState [kvp.Key] != null && !currentState [kvp.Key].fileName.Equals (kvp.Value.fileName)) {
					typeList.Add (RequirementLabel.LabelStates.Wrong);
				} else {
					typeList.Add (RequirementLabel.LabelStates.Correct);
				}
			}
		}

		return typeList;
	}

	/// <summary>
	/// Grows the pool to at least count and never shrinks it. Every label is hidden so that only
	/// the ones set afterwards show.
	/// </summary>
	void checkAndCreateLabels(int count) {

		while (requirementLabels.Count < count) {
			requirementLabels.Add (RequirementLabel.InstantiateLabel (string.Empty, labelsParentObject.transform));
		}

		requirementLabels.ForEach (x => x.gameObject.SetActive (false));
	}

	
	/// <summary>
	/// Acts only on release. It cross-fades the vignette against the other UI over 0.3s, swaps the
	/// button sprite and turns connector selection off while the preview shows.
	/// </summary>
	public void replicaPreviewEvent (bool isDown) {
		if (isDown == true) {
			return;
		}
		
		replicaPreviewShowing.Value = !replicaPreviewShowing.Value;

		LeanTween.value( gameObject, (x) => {
			setVingetteAlpha(x);
		}, replicaPreviewShowing.Value ? 0 : 1, replicaPreviewShowing.Value ? 1 : 0, 0.3f).setEase(LeanTweenType.easeInQuad);

		LeanTween.value( gameObject, (x) => {
			setNotVingetteAlpha(x);
		}, replicaPreviewShowing.Value ? 1 : 0, replicaPreviewShowing.Value ? 0 : 1, 0.3f).setEase(LeanTweenType.easeInQuad);
		
		replicaButtonImage.sprite = replicaPreviewShowing.Value ? replicaClicked : replicaNormal;
		replicaButtonImage.SetNativeSize ();
		
		connectorSelection.autoSelectPrefab = !replicaPreviewShowing.Value;
		connectorSelection.allowToggleSelection = !replicaPreviewShowing.Value;
		connectorSelection.selectionEnabled = !replicaPreviewShowing.Value;
		connectorSelection.checkDisabledColliders = !replicaPreviewShowing.Value;
		
		if (replicaPreviewShowing.Value == true) {
			// The build must be saved before loading the mission layout, since the load replaces
			// it; hiding restores from this saved copy.
			currentReplicaState = ship.SaveSpecification (true);
			ship.LoadSpecification (mission.startSpecification);

			toggleShipGlow(replicaPreviewShowing.Value, currentReplicaState.Core.allConnectionsDictionary (true, string.Empty));

			SoundManager.instance.playSound (SoundEvent.BUILDER_SHOW_BLUEPRINTS);
		} else {
			toggleShipGlow(replicaPreviewShowing.Value, currentReplicaState.Core.allConnectionsDictionary (false, string.Empty));
			ship.LoadSpecification (currentReplicaState);
			SoundManager.instance.playSound (SoundEvent.PAINTMODE_UNSELECT_SCHEME);
		}
	}

	/// <summary>
	/// Matches each tracked segment by its hyphen-joined name path from the ship against the
	/// connection dictionary, and toggles glow on segments whose path is not in it.
	/// </summary>
	void toggleShipGlow(bool shouldGlow, Dictionary<string, Part> parts) {
		ModelSegmentMeshColliderTracker[] trackers = ship.GetComponentsInChildren<ModelSegmentMeshColliderTracker> ();

		for (var i = 0; i < trackers.Length; i++) {

			string fullKey = fullConnectorKeyToParent (ship.transform, trackers [i].transform);

			if (parts.ContainsKey (fullKey) == false || trackers[i].transform.parent == ship) {
				tooglePartGlow (trackers [i].gameObject, shouldGlow);
			}

		}

	}

	/// <summary>
	/// Only renderers whose direct parent is g are changed, so meshes of nested segments stay as
	/// they are. A missing glow component is added. Showing sets Alpha 1 and Glow 0 with rebuilding
	/// on; hiding sets the opposite.
	/// </summary>
	void tooglePartGlow(GameObject g, bool shouldGlow) {
		MeshRenderer[] renderers = g.GetComponentsInChildren<MeshRenderer> ();

		for (int i = 0; i < renderers.Length; i++) {

			if (renderers[i].transform.parent == g.transform) {
				ModelSegmentGlow glow = renderers[i].gameObject.GetComponent<ModelSegmentGlow> ();

				if (glow == null) {
					glow = renderers[i].gameObject.AddComponent<ModelSegmentGlow> ();
				}
				glow.Alpha = (shouldGlow ? 1 : 0);
				glow.Glow = (shouldGlow ? 0 : 1);
				glow.rebuilding = shouldGlow;
			}
		}
	}



	/// <summary>
	/// Builds the name path below parent recursively, e.g. for parent/A/B/C with t = C the result
	/// is "A-B-C"; a direct child returns just its own name.
	/// </summary>
	string fullConnectorKeyToParent(Transform parent, Transform t) {

		if (t.parent == parent || t == parent) 
			return t.name;

		return fullConnectorKeyToParent (parent, t.parent) + "-" + t.name;
	}

	/// <summary>
	/// Declaration order here does not set step order; updateMissionStateForShip does.
	/// </summary>
	enum ReplicaSteps {
		Wings,
		Flaps,
		Engines,
		Blasters
	}
}
