/*
 * Keeps the player's running point total, saved through DataManager under a fixed key, and maps it
 * onto a fixed ascending list of sixteen ranks. A lazily created singleton loads the saved total
 * and builds the rank list in its constructor, along with a reversed copy used for highest-first
 * lookup. addForcePoints and resetForcePoints save after each change. A separate in-memory counter
 * tracks the points gained since getAcquiredPoints last read it.
 */
using System.Collections.Generic;
using System.Linq;
using System;

/**
 * Manages force points
 */

public class ForcePointsManager {

	/// <summary>
	/// Lifetime total: loaded in the constructor and written back by saveForcePoints after every
	/// change.
	/// </summary>
	private int forcePoints;

	/// <summary>
	/// Points added since the last getAcquiredPoints call; never saved, so it starts at zero
	/// whenever the singleton is created.
	/// </summary>
	private int acquiredForcePoints;

	private List<ForceLevel> forceLevels;

	/// <summary>
	/// Holds the same instances as forceLevels in descending order, so the first threshold met in a
	/// scan is the highest rank reached.
	/// </summary>
	private List<ForceLevel> forceLevelsReversed;

	private string forcePointsKey = "/ForcePointsManagerForcePoint";

	protected ForcePointsManager ()
	{
		forcePoints = DataManager.loadEntityAtPath<int>(forcePointsKey);

		forceLevels = allForceLevels();

		// The copy is made before Reverse so that forceLevels stays ascending, which getForceLevel
		// and nextForceLevel rely on when they index it.
		forceLevelsReversed = new List<ForceLevel>(forceLevels);

		forceLevelsReversed.Reverse();

	}

	private static ForcePointsManager _instance = null;
	
	// ForcePointsManager instance
	public static ForcePointsManager Instance
	{
		get
		{
			
			// Created on first access, which is also when the saved total is loaded.
			if (_instance == null)
			{
				_instance = new ForcePointsManager();
			}
			
			return _instance;
		}
	}

	private void saveForcePoints() {

		DataManager.saveEntityAtPath<int>(forcePoints, forcePointsKey);

	}

	/// <summary>
	/// Points go into both counters; the total is saved and the sound played on every call,
	/// whatever the value.
	/// </summary>
	public void addForcePoints(int points) {

		acquiredForcePoints += points;

		forcePoints = forcePoints + points;

		saveForcePoints();

		SoundManager.instance.playSound(SoundEvent.FORCE_METER_INCREASE);

	}

	/// <summary>
	/// Read-and-clear: returns the points gained since the previous call and resets the counter, so
	/// two calls in a row return that amount and then 0.
	/// </summary>
	public int getAcquiredPoints() {

		int temp = acquiredForcePoints;

		acquiredForcePoints = 0;

		return temp;

	}
	
	public int totalForcePoints() {

		return forcePoints;

	}
	
	/// <summary>
	/// Clears both counters and saves the zero total.
	/// </summary>
	public void resetForcePoints() {
		
		forcePoints = 0;

		acquiredForcePoints = 0;

		saveForcePoints();

	}

	/// <summary>
	/// Example: 50000 points scans from level 16 downward and stops at level 6, which needs 45000.
	/// Level 1 needs 0, so any non-negative total is matched inside the loop.
	/// </summary>
	public ForceLevel forceLevelForPoints(int points) {

		// Find highest level reached with our given points

		foreach (ForceLevel level1 in forceLevelsReversed) {

			if (points >= level1.requiredPoints) {

				return level1;

			}

		}

		// Shouldn't happen, but just in case, return the last level
		return forceLevels[forceLevels.Count - 1];

	}

	/// <summary>
	/// Takes the 1-based rank number: level 1 maps to index 0, and a value outside 1 to 16 makes
	/// the list indexer throw.
	/// </summary>
	public ForceLevel getForceLevel(int level) {

		return forceLevels[level - 1];

	}

	public ForceLevel currentForceLevel() {

		return forceLevelForPoints(forcePoints);

	}

	/// <summary>
	/// A null argument means the current level. Matching uses ForceLevel.Equals, which compares
	/// level numbers only; at level 16 the last rank itself is returned.
	/// </summary>
	public ForceLevel nextForceLevel(ForceLevel level) {

		int index = forceLevels.FindIndex(x => x.Equals (level ?? currentForceLevel()));

		if (index + 1 < forceLevels.Count) {

			return forceLevels[index + 1];

		} else {

			return forceLevels[forceLevels.Count - 1];

		}

	}

	/// <summary>
	/// Collects the replica missions of every rank at or below the given level, in ascending order,
	/// skipping ranks without one. Example: level 4 yields Start, Pirate and Tie.
	/// </summary>
	public List<MissionsManager.ReplicaMissionNumbers> replicaMissionsForLevel(ForceLevel level = null) {

		level = level ?? currentForceLevel();

		List<MissionsManager.ReplicaMissionNumbers> replicas = new List<MissionsManager.ReplicaMissionNumbers>();

		foreach (ForceLevel iterLevel in forceLevels) {

			if (level.level >= iterLevel.level) {

				if (iterLevel.replicaMission.HasValue) {

					replicas.Add(iterLevel.replicaMission.Value);

				}

			}

		}

		return replicas;

	}

	/// <summary>
	/// Ranks must be added in ascending order of level and threshold, with level numbers 1 to 16
	/// matching their positions, because getForceLevel indexes by level-1 and forceLevelForPoints
	/// scans the reversed list.
	/// </summary>
	private List<ForceLevel> allForceLevels() {

		List<ForceLevel> levels = new List<ForceLevel>();

		// Padawan

		levels.Add(new ForceLevel(1, "FORCELEVEL/PADAWAN", 0, "force_badge_padawan", "force_badge_padawan_0_stars", "force_badge_padawan_0_stars", MissionsManager.ReplicaMissionNumbers.Start));

		levels.Add(new ForceLevel(2, "FORCELEVEL/PADAWAN1", 6000, "force_badge_padawan", "force_badge_padawan_1_stars", "force_badge_padawan_0_stars", MissionsManager.ReplicaMissionNumbers.Pirate));

		levels.Add(new ForceLevel(3, "FORCELEVEL/PADAWAN2", 12000, "force_badge_padawan", "force_badge_padawan_2_stars", "force_badge_padawan_0_stars"));

		levels.Add(new ForceLevel(4, "FORCELEVEL/PADAWAN3", 20000, "force_badge_padawan", "force_badge_padawan_3_stars", "force_badge_padawan_0_stars", MissionsManager.ReplicaMissionNumbers.Tie));

		// Apprentice

		levels.Add(new ForceLevel(5, "FORCELEVEL/JEDIAPPRENTICE", 35000, "force_badge_apprentice", "force_badge_apprentice_0_stars", "force_badge_apprentice_0_stars", MissionsManager.ReplicaMissionNumbers.EscapePod));

		levels.Add(new ForceLevel(6, "FORCELEVEL/JEDIAPPRENTICE1", 45000, "force_badge_apprentice", "force_badge_apprentice_1_stars", "force_badge_apprentice_0_stars", MissionsManager.ReplicaMissionNumbers.XWing));

		levels.Add(new ForceLevel(7, "FORCELEVEL/JEDIAPPRENTICE2", 60000, "force_badge_apprentice", "force_badge_apprentice_2_stars", "force_badge_apprentice_0_stars"));

		levels.Add(new ForceLevel(8, "FORCELEVEL/JEDIAPPRENTICE3", 75000, "force_badge_apprentice", "force_badge_apprentice_3_stars", "force_badge_apprentice_0_stars", MissionsManager.ReplicaMissionNumbers.OB1));

		// Knight

		levels.Add(new ForceLevel(9, "FORCELEVEL/JEDIKNIGHT", 100000, "force_badge_knight", "force_badge_knight_0_stars", "force_badge_knight_0_stars"));

		levels.Add(new ForceLevel(10, "FORCELEVEL/JEDIKNIGHT1", 150000, "force_badge_knight", "force_badge_knight_1_stars", "force_badge_knight_0_stars"));

		levels.Add(new ForceLevel(11, "FORCELEVEL/JEDIKNIGHT2", 250000, "force_badge_knight", "force_badge_knight_2_stars", "force_badge_knight_0_stars"));

		levels.Add(new ForceLevel(12, "FORCELEVEL/JEDIKNIGHT3", 400000, "force_badge_knight", "force_badge_knight_3_stars", "force_badge_knight_0_stars"));

		// Master

		levels.Add(new ForceLevel(13, "FORCELEVEL/JEDIMASTER", 800000, "force_badge_master", "force_badge_master_0_stars", "force_badge_master_0_stars"));

		levels.Add(new ForceLevel(14, "FORCELEVEL/JEDIMASTER1", 1000000, "force_badge_master", "force_badge_master_1_stars", "force_badge_master_0_stars"));

		levels.Add(new ForceLevel(15, "FORCELEVEL/JEDIMASTER2", 1500000, "force_badge_master", "force_badge_master_2_stars", "force_badge_master_0_stars"));

		levels.Add(new ForceLevel(16, "FORCELEVEL/JEDIMASTER3", 2000000, "force_badge_master", "force_badge_master_3_stars", "force_badge_master_0_stars"));

		return levels;

	}

}
