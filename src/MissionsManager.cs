/*
 * Holds the saved progress of all missions and chooses which missions the mission bay offers.
 * Progress lives in three era lists built by the factory, with saved flags laid over them. Every
 * unlock, reward or completion edits mission objects in those lists and then writes all three
 * lists back to storage. Selection first offers a single uncompleted replica mission for the
 * current force level. Otherwise it picks one era that has open non-replica missions and shuffles
 * them. It then builds an offer of up to three: at most one ship mission in front, followed by
 * character-only missions whose characters are not yet in the offer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using ArabicSupport;

public class MissionsManager 
{
	public const int START_MISSION_NUMBER = 34;

	/// <summary>
	/// Mission numbers of the replica missions. spriteForReplicaMission compares them with
	/// missionNumber, and ForcePointsManager yields them per level for the overview selection.
	/// </summary>
	public enum ReplicaMissionNumbers
	{
		Start = 34,
		OB1 = 1,
		EscapePod = 12,
		XWing = 29,
		Pirate = 32,
		Tie = 36
	}

	// save progress

	string era1MissionsKey = "/MissionsManagerEra1Missions";
	string era2MissionsKey = "/MissionsManagerEra2Missions";
	string era3MissionsKey = "/MissionsManagerEra3Missions";

	// instance references

	List<Mission> era1Missions;
	List<Mission> era2Missions;
	List<Mission> era3Missions;

	/// <summary>
	/// Fresh lists come from the factory and saved flags are applied on top. Missions new to the
	/// factory therefore start with default state, and saved entries the factory no longer has are
	/// ignored and dropped at the next save.
	/// </summary>
	protected MissionsManager() 
	{
		this.era1Missions = MissionsFactory.missionsForEra1();
		this.era2Missions = MissionsFactory.missionsForEra2();
		this.era3Missions = MissionsFactory.missionsForEra3();

		loadMissions(this.era1Missions, this.era1MissionsKey);
		loadMissions(this.era2Missions, this.era2MissionsKey);
		loadMissions(this.era3Missions, this.era3MissionsKey);
    }

    private static MissionsManager _instance = null;
    /// <summary>
    /// Created lazily on first access, which is also when saved progress is loaded.
    /// </summary>
    public static MissionsManager Instance {
        get { 
            if (_instance == null) {
                _instance = new MissionsManager();
            }
            return _instance;
        }
    }

    // ----- load progress ------------------------------

    void loadMissions(List<Mission> missions, string missionsKey)
    {
        // Only the unlocked, given-reward and completed flags are copied onto the matching fresh
        // mission, matched with Equals. Flags are only ever set here, never cleared. A null
        // result, meaning nothing has been saved yet, leaves the factory defaults.
        List<Mission> storedMissions = DataManager.loadEntityAtPath<List<Mission>>(missionsKey);
        
        if (storedMissions != null) {
			foreach (Mission storedMission in storedMissions) {
                if (storedMission.givenReward == true) {

                    Mission mission = missions.Find(x => (x.Equals(storedMission)));

                    if (mission != null) {
                        mission.setGiveReward();
                    }
                }

                if (storedMission.unlocked == true) {

                    Mission mission = missions.Find(x => (x.Equals(storedMission)));

                    if (mission != null) {
                        mission.setUnlocked();
                    }
                }

				if (storedMission.completed == true) {

					Mission mission = missions.Find(x => (x.Equals(storedMission)));

					if (mission != null) {
						mission.setCompleted();
					}
				}
            }
        }
    }

    // ----- unlock and give reward ---------------------

    public void unlockMission(Mission mission)
    {
        // Marks the manager's own copy unlocked, found by Equals in the list for its era, rather
        // than the passed object. It then saves.
        if (mission.era == Mission.Eras.Era1)
        {
            Mission m = this.era1Missions.Find(x => (x.Equals(mission)));
            m.setUnlocked();
        }

		if (mission.era == Mission.Eras.Era2)
		{
			Mission m = this.era2Missions.Find(x => (x.Equals(mission)));
			m.setUnlocked();
		}

		if (mission.era == Mission.Eras.Era3)
		{
			Mission m = this.era3Missions.Find(x => (x.Equals(mission)));
			m.setUnlocked();
		}

        saveAllMissions();
    }

    public void giveRewardForMission(Mission mission)
    {
        // The first payout gives four reward parts and rewardForce; every later payout adds only
        // rewardForceRepeat. For example, with rewardForce 100 and rewardForceRepeat 20, a mission
        // gives 100 the first time and 20 on each replay.
        if (!mission.givenReward) {
            PartsManager.Instance.unlockPart(mission.rewardPart1);
            PartsManager.Instance.unlockPart(mission.rewardPart2);
            PartsManager.Instance.unlockPart(mission.rewardPart3);
            PartsManager.Instance.unlockPart(mission.rewardPart4);

            ForcePointsManager.Instance.addForcePoints(mission.rewardForce);

			// Replica missions also unlock every part of the ship they start with.
			if (mission.missionType == Mission.MissionTypes.Replica) {
				foreach (Part part in mission.startSpecification.allPartsDictionary().Values) {
					PartsManager.Instance.unlockPart(part);
				}
			}
        } else {
            ForcePointsManager.Instance.addForcePoints(mission.rewardForceRepeat);
        }

        // The flag is set on both the managed copy and the passed object, so the check above sees
        // it next time whichever of the two the caller holds.
        if (mission.era == Mission.Eras.Era1)
        {
            Mission m = this.era1Missions.Find(x => (x.Equals(mission)));
            m.setGiveReward();
        }

        if (mission.era == Mission.Eras.Era2)
        {
            Mission m = this.era2Missions.Find(x => (x.Equals(mission)));
            m.setGiveReward();
        }

        if (mission.era == Mission.Eras.Era3)
        {
            Mission m = this.era3Missions.Find(x => (x.Equals(mission)));
            m.setGiveReward();
        }

        mission.setGiveReward();

        saveAllMissions();
    }

	// ----- mission order ------------------------------

	public List<Mission> missionsForCharacter(LegoCharacter character)
	{
		// Returns null, not an empty list, for a null character. Otherwise it returns the matches
		// across all eras, in era order.
		if (character == null) {
			Debug.Log ("Can't find missions for null character");
			return null;
		}

		List<Mission> characterMissions = new List<Mission>();

		foreach (Mission mission in this.allMissions()) {
			if(mission.legoCharacter.Equals(character)) {
				characterMissions.Add(mission);
			}
		}

		return characterMissions;
	}

	// ----- misc ---------------------------------------

	public void completedMission(Mission mission, ModelSpecification shipSpecification)
	{
		// Completion is recorded on the passed object. The save below captures it only when that
		// object is the one held in the era lists, because those lists are what gets written.
		GameStateManager.instance.setVisitMissionBay(true);

		mission.completedMissionWithShip(shipSpecification);
		saveAllMissions();

		// Once every mission in all three eras is completed, each later completion call unlocks
		// all parts again.
		if (this.allMissionsCompleted()) {
			PartsManager.Instance.unlockAllParts();
		}
	}

	bool allMissionsCompleted()
	{
		foreach (Mission mission in allMissions()) {
			if (mission.completed == false) {
				return false;
			}
		}

		return true;
	}

	public Mission missionForMissionNumber(int number) {
		// Returns the first match in era order, or null when no mission has that number.
		return this.allMissions().Find(x => (x.missionNumber == number));
	}

	public List<Mission> allMissions()
	{
		// A new list each call: adding or removing entries leaves the era lists alone, but the
		// mission objects are shared.
		List<Mission> bigMissionsArray = new List<Mission>();
		bigMissionsArray.AddRange(era1Missions);
		bigMissionsArray.AddRange(era2Missions);
		bigMissionsArray.AddRange(era3Missions);

		return bigMissionsArray;
	}

	/// <summary>
	/// Unlike allMissions, this returns the era list itself, so changing it changes the manager's
	/// state. Any era other than 1, 2 or 3 gives null.
	/// </summary>
	public List<Mission> missionsForEra(int era) {
		if (era == 1) {
			return era1Missions;
		} else if(era == 2) {
			return era2Missions;
		} else if (era == 3) {
			return era3Missions;
		}
		
		return null;
	}

    void saveAllMissions() {
        // save progress
        DataManager.saveEntityAtPath(this.era1Missions, this.era1MissionsKey);
        DataManager.saveEntityAtPath(this.era2Missions, this.era2MissionsKey);
        DataManager.saveEntityAtPath(this.era3Missions, this.era3MissionsKey);
    }

	public void resetMissionsProgress()
	{
		// Clears storage and rebuilds the default lists. Mission objects fetched before the reset
		// still belong to the old lists and are no longer saved.
		DataManager.deleteEntryAtPath(this.era1MissionsKey);
		DataManager.deleteEntryAtPath(this.era2MissionsKey);
		DataManager.deleteEntryAtPath(this.era3MissionsKey);

		this.era1Missions = MissionsFactory.missionsForEra1();
		this.era2Missions = MissionsFactory.missionsForEra2();
		this.era3Missions = MissionsFactory.missionsForEra3();

		saveAllMissions();
	}

	public Sprite spriteForReplicaMission(Mission mission)
	{
		// Returns null for non-replica missions and for replica numbers with no branch here, such
		// as Start.
		if (mission.missionType == Mission.MissionTypes.Replica) {
			if (mission.missionNumber == (int)ReplicaMissionNumbers.OB1) {
				return BlueprintSpriteDatabase.Get("ObiWanStarfighter");
			} else if (mission.missionNumber == (int)ReplicaMissionNumbers.EscapePod) {
				return BlueprintSpriteDatabase.Get("EscapePod");
			} else if (mission.missionNumber == (int)ReplicaMissionNumbers.XWing) {
				return BlueprintSpriteDatabase.Get("XWing");
			} else if (mission.missionNumber == (int)ReplicaMissionNumbers.Pirate) {
				return BlueprintSpriteDatabase.Get("PirateTransport");
			} else if (mission.missionNumber == (int)ReplicaMissionNumbers.Tie) {
				return BlueprintSpriteDatabase.Get("Tie");
			}
		}

		return null;
	}

	//! :( many exceptions 

	public List<Mission> getMissionsForMissionsOverview(Mission includedMission = null)
	{
		// prio one - replica missions during the level

		foreach (MissionsManager.ReplicaMissionNumbers missionNumber in ForcePointsManager.Instance.replicaMissionsForLevel())
		{
			// Replicas are offered one at a time. The first uncompleted one in the level's order
			// is returned alone, skipping all further selection.
			Mission replicaMission = missionForMissionNumber((int)missionNumber);

			if (!replicaMission.completed) {
				List<Mission> replicaMissionArray = new List<Mission>();
				replicaMissionArray.Add(replicaMission);
				return replicaMissionArray;
			}
		}

		// prio two - all missions but just one ship mission (but no replicas) and one per character
		// its important to not have more than one mission per character

		Predicate<Mission> notCompletedOriginalMissions = x => (!x.completed && x.missionType != Mission.MissionTypes.Replica);

		// One list of open non-replica missions per era, in era order, so index 0 holds era 1. The
		// includedMission branch below indexes it by the int value of the era.
		List<List<Mission>> allOriginalMissions = new List<List<Mission>>();

		allOriginalMissions.Add(this.era1Missions.FindAll (notCompletedOriginalMissions));
		allOriginalMissions.Add(this.era2Missions.FindAll (notCompletedOriginalMissions));
		allOriginalMissions.Add(this.era3Missions.FindAll (notCompletedOriginalMissions));

		// get random missions
		if ((allOriginalMissions[0].Count > 0) || (allOriginalMissions[1].Count > 0) || (allOriginalMissions[2].Count > 0)) {
		
			// select from random new era (for unlocking missions)
			int era;
			// A given includedMission fixes the era when that era is non-empty. Otherwise a random era is drawn until a
			// non-empty one comes up, and at least one is non-empty by the check above.
			do {
				if (includedMission != null && allOriginalMissions[(int)includedMission.era].Count > 0) {
					era = (int)includedMission.era;
				} else {
					// Random.Range with int arguments excludes the upper bound, so with three eras
					// this gives 0, 1 or 2.
					era = UnityEngine.Random.Range (0, allOriginalMissions.Count);
				}
			} 
			while(allOriginalMissions[era].Count == 0);
			// in case one of the parts of the era is 0, do it again, but never in while(true)

			return selectMissionsFromAllMissions(allOriginalMissions[era], includedMission);
		}

		// Empty when neither a replica nor any original mission is open. The overview treats that
		// as all missions completed.
		return new List<Mission>();
	}

	/// <summary>
	/// Builds the offer from one era's open missions. The target count includes the ship slot.
	/// After an optional includedMission and at most one ship mission inserted in front, the loop
	/// fills the remaining slots with character-only missions whose characters are new to the
	/// offer. It stops early when no such mission is left.
	/// </summary>
	List<Mission> selectMissionsFromAllMissions(List<Mission> originaMissions, Mission includedMission)
	{
		List<Mission> allMissions = new List<Mission> (originaMissions);
		allMissions = allMissions.FindAll (x => (!x.completed));

		// Shuffling makes both helper picks random, because each helper takes the first fitting
		// entry.
		shuffleArray (allMissions);

		// The count drawn next runs from 1 to min(3, open missions). For example, with 5 open
		// missions Range(0, 3) gives 0, 1 or 2, and adding one gives 1 to 3.
		List<Mission> result = new List<Mission> ();

		// choose random number of missions between 1 and 3

		int missionsNumber = UnityEngine.Random.Range(0, Mathf.Min (3, allMissions.Count)) + 1;

		// maybe add one mission explicitly

		if (includedMission != null) {
			// The included mission takes one slot and is removed from the pool, by Equals, so it
			// cannot be picked twice.
			missionsNumber--;
			result.Add (includedMission);
			allMissions.Remove (includedMission);
		}

		// add ship mission if nessecary

		missionsNumber += addShipMissionIfNotExist (allMissions, ref result) ? 0 : 1;

		// add missions without ships for new characters

		for (int i = 1; i < missionsNumber; i++) {
			// Trace with a count of 2 and no included mission. If a ship mission was inserted, the
			// count stays 2 and the loop adds one character mission. If none was found, the count
			// becomes 3 and the loop adds two. Either way the offer has two entries.
			Mission mission = selectUniqueCharacterMissionFromMissions (allMissions, result);

			if (mission == null) {
				break;
			}

			result.Add (mission);
			allMissions.Remove (mission);
		}

		return result;
	}

	/// <summary>
	/// Inserts at index 0 the first ship or replica mission in the pool, but only when the offer is
	/// empty or starts with a character-only mission. Returns whether it inserted one. The inserted
	/// mission stays in the pool, but the character helper skips ship types, so it is never picked
	/// again.
	/// </summary>
	bool addShipMissionIfNotExist(List<Mission> allMissions, ref List<Mission> selectedMissions) 
	{
		// is there a mission with a ship? if not add one

		if (selectedMissions.Count == 0 
			|| selectedMissions[0].missionType == Mission.MissionTypes.CharactersWithoutShip_ConstraintBased
			|| selectedMissions[0].missionType == Mission.MissionTypes.CharactersWithoutShip_FreeBuild) {  // insert new mission at pos 0

			foreach (Mission mission in allMissions) {
				if (mission.missionType == Mission.MissionTypes.CharactersWithShip_FixShip 
					|| mission.missionType == Mission.MissionTypes.Replica
					|| mission.missionType == Mission.MissionTypes.CharactersWithShip_CustomizeShip) {
					selectedMissions.Insert(0, mission);
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first character-only mission whose character appears in no mission already
	/// chosen, including the ship mission, or null if there is none.
	/// </summary>
	Mission selectUniqueCharacterMissionFromMissions(List<Mission> allMissions, List<Mission> selectedMissions)
	{
		foreach (Mission mission in allMissions) {
			if (mission.missionType == Mission.MissionTypes.CharactersWithoutShip_ConstraintBased
				|| mission.missionType == Mission.MissionTypes.CharactersWithoutShip_FreeBuild) { // must be without ship mission

				bool unique = true;

				foreach (Mission otherMission in selectedMissions) {
					//! this also returns true if the currently selected one has a CharactersWith ship and constraintBased with one without ship

					if (mission.legoCharacter.Equals(otherMission.legoCharacter)) {
						unique = false;
					}
				}

				if (unique) {
					return mission;
				}
			}
		}
		
		return null;
	}
		
	/// <summary>
	/// Fisher-Yates shuffle in place. For i from Count down to 2, it swaps slot i - 1 with a random
	/// slot in 0..i - 1. For three items that means one swap among slots 0-2, then one among slots
	/// 0-1.
	/// </summary>
	void shuffleArray(List<Mission> array)
	{
		for (var i = array.Count; i > 1; i--) 
		{
			// Pick a random index
			int index = UnityEngine.Random.Range(0, i);

			// Swap
			Mission mission = array[index];
			array[index] = array[i - 1];
			array[i - 1] = mission;
		}
	}
}
