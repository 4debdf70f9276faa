/*
 * Shows and checks mission requirements for the ship being built. setUpForMission picks a layout
 * by mission type: replica missions go to MissionsBuilderUIReplica, free-build character missions
 * add nothing, and every other type gets four stat power bars and four colour requirement labels.
 * updateMissionStateForShip runs as a coroutine on each ship change. It flattens the ship into a
 * parts dictionary, sums part stats, updates bars and labels, shows the completed button only when
 * every requirement passes, and stores the parts as lastState. Comparing with lastState and
 * lastProgress between calls triggers at most one minifig reaction per call.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LinqTools;
using System.Collections.Generic;
using System;
using UniRx;

public class MissionsBuilderUI : MonoBehaviour {

    public enum AnimationType {
        Happy,
        Disappointed,
        Force
    }

    public Button completedButton;
    public Button restartMissionButton;

    public LowPassRectTweener trashCanButton;

    public MissionsBuilderUIReplica missionsUIReplica;

    /// <summary>
    /// Positions are fixed: bars 0 to 3 are firepower, steering, speed and size, and labels 0 to 3
    /// match colorCriteria1 to 4. updateMissionStateForShip indexes them by position.
    /// </summary>
    List<PowerBar> powerBars = new List<PowerBar>();
    List<RequirementLabel> requirementLabels = new List<RequirementLabel>();

	Mission mission;

    MinifigScript minifigScript;

    /// <summary>
    /// Reset at the start of each update, so playAnimation fires at most once per update.
    /// </summary>
    bool playedAnimation = false;

    /// <summary>
    /// Spacing and x offsets used by layoutLabels.
    /// </summary>
    float heightLabel = 120f;
	float heightBar = 200f;
	float xLabel = 55f;
	float xBar = 60f;

    /// <summary>
    /// Captured in setUpForMission, before displayUI moves the buttons; showing tweens back to
    /// them.
    /// </summary>
    Vector2 restartOriginal, completeOriginal;

    /// <summary>
    /// Parts from the previous update, used to find a newly added part.
    /// </summary>
    Dictionary<string, Part> lastState;

    /// <summary>
    /// Number of criteria met at the last update, 0 to 8; starts at 0.
    /// </summary>
    int lastProgress;

    /// <summary>
    /// Keys of the dictionary built by valuesForPartsInShip.
    /// </summary>
    string firePowerKey = "FirePowerKey";
    string maneuverKey = "ManeuverKey";
    string speedKey = "SpeedKey";
    string sizeKey = "SizeKey";

    public void setUpForMission(Mission mission, ModelSegment ship, MinifigScript minifigScript) {
        this.mission = mission;
        this.minifigScript = minifigScript;
        completedButton.gameObject.SetActive(false);
        trashCanButton.gameObject.SetActive(false);
        missionsUIReplica.gameObject.SetActive(false);

        restartOriginal = restartMissionButton.GetComponent<RectTransform>().anchoredPosition;
        completeOriginal = completedButton.GetComponent<RectTransform>().anchoredPosition;

        if (mission.missionType == Mission.MissionTypes.Replica) {
            missionsUIReplica.displayReplicaMission(mission, ship);
        } else if (mission.missionType != Mission.MissionTypes.CharactersWithoutShip_FreeBuild) {

            // The threshold marker is threshold/max; for example, a threshold of 30 with a max of
            // 100 puts the marker at 0.3.
            powerBars.Add(PowerBar.InstantiateBar(ModelStatsController.NUMBER_OF_PIECES_DEFAULT, "GARAGE/FIREPOWER", mission.firePowerThreshold / mission.firePowerMaxValue, this.transform, PowerBar.DisplayMode.ThresholdDisplay, false));
            powerBars.Add(PowerBar.InstantiateBar(ModelStatsController.NUMBER_OF_PIECES_DEFAULT, "GARAGE/STEERING", mission.maneuverThreshold / mission.maneuverMaxValue, this.transform, PowerBar.DisplayMode.ThresholdDisplay, false));
            powerBars.Add(PowerBar.InstantiateBar(ModelStatsController.NUMBER_OF_PIECES_DEFAULT, "GARAGE/SPEED", mission.speedThreshold / mission.speedMaxValue, this.transform, PowerBar.DisplayMode.ThresholdDisplay, false));
            powerBars.Add(PowerBar.InstantiateBar(ModelStatsController.NUMBER_OF_PIECES_DEFAULT, "MISSIONBAY/SIZE", mission.sizeThreshold / mission.sizeMaxValue, this.transform, PowerBar.DisplayMode.ThresholdDisplay, false));

            // Bar sounds stay muted during the first fill. The delayed stream re-enables each
            // bar's sound about one second later.
            powerBars.ForEach((x) => { x.playSound = false; });

            powerBars
            .ToObservable()
            .Delay(System.TimeSpan.FromSeconds(1.0))
            .Select((x) => { return x; })
            .Subscribe((x) => { x.playSound = true; })
            .AddTo(this);

            requirementLabels.Add(RequirementLabel.InstantiateLabel(BrickColorUtils.nameForBrickColorCategory(mission.colorCriteria1), this.transform));
            requirementLabels.Add(RequirementLabel.InstantiateLabel(BrickColorUtils.nameForBrickColorCategory(mission.colorCriteria2), this.transform));
            requirementLabels.Add(RequirementLabel.InstantiateLabel(BrickColorUtils.nameForBrickColorCategory(mission.colorCriteria3), this.transform));
            requirementLabels.Add(RequirementLabel.InstantiateLabel(BrickColorUtils.nameForBrickColorCategory(mission.colorCriteria4), this.transform));
        
        }

        // First check with a fresh ModelSpecification; if its Core is null, the coroutine stops at
        // once.
        StartCoroutine(updateMissionStateForShip(new ModelSpecification()));
    }

    /// <summary>
    /// Hiding slides both buttons 1000 units right of their current spot over 0.5 s, so repeated
    /// hides push them further. Showing tweens them back to the stored originals.
    /// </summary>
    public void displayUI(bool show) {
        if (!show) {
            RectTransform restart = restartMissionButton.GetComponent<RectTransform>();
            LeanTween.move(restart, new Vector2(restart.anchoredPosition.x + 1000f, restart.anchoredPosition.y), 0.5f);

            RectTransform complete = completedButton.GetComponent<RectTransform>();
            LeanTween.move(complete, new Vector2(complete.anchoredPosition.x + 1000f, complete.anchoredPosition.y), 0.5f);
        } else {
            LeanTween.move(restartMissionButton.GetComponent<RectTransform>(), restartOriginal, 0.5f);
            LeanTween.move(completedButton.GetComponent<RectTransform>(), completeOriginal, 0.5f);
        }
    }
	
	void layoutLabels () {

		if (mission.missionType == Mission.MissionTypes.Replica) {
			return;
        } else if (mission.missionType == Mission.MissionTypes.CharactersWithoutShip_FreeBuild) {
            return;
        }
			
		List<PowerBar> activeBar = powerBars.FindAll((PowerBar x) => {return x.gameObject.activeInHierarchy;});
		List<RequirementLabel> activeLabel = requirementLabels.FindAll((RequirementLabel x) => {return x.gameObject.activeInHierarchy;});

		// Active bars stack first, then active labels, downward from half the total height minus
		// 30. For 4 bars and 2 labels: (800+240)/2-30 = 490, so bars sit at 490, 290, 90 and -110,
		// and labels at -310 and -430.
		float runningHeight = (activeBar.Count*heightBar + activeLabel.Count*heightLabel)/2f - 30f;
		foreach (PowerBar bar in activeBar) {
			bar.setPosition(new Vector2(xBar, runningHeight));
			runningHeight = runningHeight - heightBar;
		}
		
		foreach (RequirementLabel label in activeLabel) {
			label.setPosition(new Vector2(xLabel, runningHeight));
			runningHeight = runningHeight - heightLabel;
		}
	}
	
	public IEnumerator updateMissionStateForShip (ModelSpecification shipSpecification) {

        // This stops when setUpForMission has not run yet or the ship has no core.
        if (mission == null || shipSpecification == null || shipSpecification.Core == null) {
            yield break;
        }


        Dictionary<string, Part> currentState = shipSpecification.allPartsDictionary();

        playedAnimation = false;
        // A copy is passed because checkAndPlayWingAnimation removes keys from it.
        checkAndPlayWingAnimation(new Dictionary<string, Part>(currentState));

        // Each check call sits left of &&, so every bar and label still updates after a failed
        // criterion.
        bool allCompleted = true;

		if (mission.missionType == Mission.MissionTypes.Replica) {
			
			yield return StartCoroutine(missionsUIReplica.updateMissionStateForShip(shipSpecification));
			
			allCompleted = missionsUIReplica.replicaCompleted;
        } else if (mission.missionType == Mission.MissionTypes.CharactersWithoutShip_FreeBuild) {

            // Core is non-null here because of the early exit, so this is always true.
            allCompleted = !(shipSpecification.Core == null);

		} else {
            Dictionary<string, float> values = valuesForPartsInShip(currentState);

			allCompleted = checkThresholdForCriteriaWithBar(values[firePowerKey], mission.firePowerThreshold, mission.firePowerMaxValue, powerBars[0]) && allCompleted;
			allCompleted = checkThresholdForCriteriaWithBar(values[maneuverKey], mission.maneuverThreshold, mission.maneuverMaxValue, powerBars[1]) && allCompleted;
			allCompleted = checkThresholdForCriteriaWithBar(values[speedKey], mission.speedThreshold, mission.speedMaxValue, powerBars[2]) && allCompleted;
			allCompleted = checkThresholdForCriteriaWithBar(values[sizeKey], mission.sizeThreshold, mission.sizeMaxValue, powerBars[3]) && allCompleted;
			
			List<BrickColor> brickColors = shipSpecification.Core.allColorsOnShip();
			allCompleted = checkColorCompleted(mission.colorCriteria1, brickColors, requirementLabels[0]) && allCompleted;
			allCompleted = checkColorCompleted(mission.colorCriteria2, brickColors, requirementLabels[1]) && allCompleted;
			allCompleted = checkColorCompleted(mission.colorCriteria3, brickColors, requirementLabels[2]) && allCompleted;
			allCompleted = checkColorCompleted(mission.colorCriteria4, brickColors, requirementLabels[3]) && allCompleted;

            checkAndPlayProgressAnimation(values, brickColors);
        }
		
        lastState = currentState;
		
		completedButton.gameObject.SetActive(allCompleted);

        // The minifig stays tappable only until the mission is complete.
        minifigScript.setClickable(!allCompleted);
		
		// Runs last so layout uses the bar and label visibility just set.
		layoutLabels();
	}
    
    Dictionary<string, float> valuesForPartsInShip (Dictionary<string, Part> parts) {
        float firePower = 0f, maneuver = 0f, size = 0f, speed = 0f;
        foreach (var part in parts.Values) {
            firePower += part.firePower;
            maneuver += part.maneuver;
            size += part.size;
            speed += part.speed;
        
        }

        Dictionary<string,float> values = new Dictionary<string, float>();
        values.Add(firePowerKey, firePower);
        values.Add(maneuverKey, maneuver);
        values.Add(sizeKey, size);
        values.Add(speedKey, speed);

        return values;
    }
    
    bool checkColorCompleted (BrickColorCategory brickColorCategory, List<BrickColor> brickColors, RequirementLabel label) {
        // A label is hidden when its category is NONE, which also counts as met.
        label.gameObject.SetActive(brickColorCategory != BrickColorCategory.NONE);
        bool colorProgess = progressForColor(brickColorCategory, brickColors);
        label.setState(colorProgess ? RequirementLabel.LabelStates.Completed : RequirementLabel.LabelStates.Incompleted, true);
		return colorProgess;
	}
	
	bool checkThresholdForCriteriaWithBar (float value, float target, float max, PowerBar bar) {

		if (target != 0) {
			bar.gameObject.SetActive(true);
			// The fill is |value/max|; for example, a value of 45 with a max of 100 gives 0.45.
			bar.power = Mathf.Abs(value/max);
		} else {
			bar.gameObject.SetActive(false);
			bar.power = 0f;
        }

        return progressForValue(value, target, max);
    }

    bool progressForValue(float value, float target, float max) {
        // A zero target is always met. A negative target is an upper bound on its absolute value,
        // so -20 passes any value of 20 or less. A positive target is a minimum.
        return target == 0 || (target < 0 ? value <= Mathf.Abs(target) : value >= target);
    }

    bool progressForColor(BrickColorCategory brickColorCategory, List<BrickColor> brickColors) {
        if (brickColorCategory == BrickColorCategory.NONE) return true;
        // Only the first three colours returned by allColorsOnShip are considered.
        foreach (var color in brickColors.Take(3)) {
            if (BrickColorUtils.colorCategoryContainsColor(brickColorCategory, color)) {
                return true;
            }
        }
        return false;
    }

    void checkAndPlayWingAnimation (Dictionary<string, Part> currentState) {
        // Runs only when the part count grew. Old keys are removed and only the first remaining
        // part is checked; a wing plays Force.
        if (lastState != null && currentState.Count > lastState.Count) {
            foreach (var key in lastState.Keys) {
                currentState.Remove(key);
            }
            var diff = currentState.Values.ToList().FirstOrDefault();
            if (diff != null) {
                if (diff.partType == ModelSegmentType.L_Wing || diff.partType == ModelSegmentType.R_Wing) {
                    playAnimation(AnimationType.Force);
                }
            }
        }
    }

    void checkAndPlayProgressAnimation(Dictionary<string, float> values, List<BrickColor> brickColors) {
        int score = 0;
        score += progressForValue(values[firePowerKey], mission.firePowerThreshold, mission.firePowerMaxValue) ? 1 : 0;
        score += progressForValue(values[maneuverKey], mission.maneuverThreshold, mission.maneuverMaxValue) ? 1 : 0;
        score += progressForValue(values[speedKey], mission.speedThreshold, mission.speedMaxValue) ? 1 : 0;
        score += progressForValue(values[sizeKey], mission.sizeThreshold, mission.sizeMaxValue) ? 1 : 0;
        score += progressForColor(mission.colorCriteria1, brickColors) ? 1 : 0;
        score += progressForColor(mission.colorCriteria2, brickColors) ? 1 : 0;
        score += progressForColor(mission.colorCriteria3, brickColors) ? 1 : 0;
        score += progressForColor(mission.colorCriteria4, brickColors) ? 1 : 0;

        // On the first evaluation, lastProgress is 0, so any met criterion counts as progress.
        if (score > lastProgress) {
            playAnimation(AnimationType.Happy);
        } else if (score < lastProgress) {
            playAnimation(AnimationType.Disappointed);
        }

        lastProgress = score;
    }

    public void playAnimation(AnimationType animationType) {
        // Each request has a 50% chance. If the earlier wing Force roll fails, playedAnimation
        // stays false, so a progress reaction may still play in the same update.
        if (!playedAnimation && UnityEngine.Random.value > 0.5f) {

            playedAnimation = true;

            if (animationType == AnimationType.Disappointed) {
                minifigScript.playDisappointedAnimation(false);
            }

            if (animationType == AnimationType.Force) {
                minifigScript.playForceReactAnimation(false);
            }

            if (animationType == AnimationType.Happy) {
                minifigScript.playHappyAnimation(false);
            }
        }
    }
}
