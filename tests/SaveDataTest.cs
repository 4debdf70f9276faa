/*
 * Checks that the game's manager singletons write their state under a per-test data folder and
 * read it back when their singletons are built again. The constructor resets the engine host and
 * points the persistent data path at a new folder. Dispose deletes that folder, so each test
 * starts with no save files. Restart drops the listed singletons, so the next Instance access
 * rebuilds each one from its files. Each test writes, calls Restart and asserts on what was
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

// Job 4: the managers save through DataManager under persistentDataPath and read the files back after a restart.
[Collection("Engine")]
public class SaveDataTest : IDisposable
{
	/// <summary>
	/// Folder made for this test instance; every file the managers write goes here, and Dispose
	/// deletes it.
	/// </summary>
	readonly string m_dataPath;

	public SaveDataTest()
	{
		// The reset comes first so the data path set two lines below applies to the engine state
		// this test runs on.
		EngineHost.Reset();
		m_dataPath = CoreScene.NewDataPath("save-data-test");
		EngineHost.PersistentDataPath = m_dataPath;
	}

	public void Dispose()
	{
		// The recursive delete removes all save files. The Exists check keeps Dispose from
		// throwing when the folder is absent.
		if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
	}

	/// <summary>A new start of the game: the managers' singletons are made again and read their files.</summary>
	static void Restart()
	{
		// Every manager whose files a test reads back is listed here. A type left out would keep
		// its in-memory state, and its read-back would prove nothing.
		CoreScene.Forget(typeof(PhotoManager), typeof(ForcePointsManager), typeof(CharactersManager), typeof(MissionsManager), typeof(PartsManager), typeof(ColorSchemeManager));
	}

	/// <summary>The scene object the managers play their sounds through.</summary>
	static void AddSoundManager()
	{
		new GameObject("SoundManager").AddComponent<SoundManager>();
	}

	[Fact]
	public void PhotoListIsReadBackWithoutPhotosWhoseFileIsGone()
	{
		// Only kept.png gets a file, and it is written before the photo manager is built. gone.png
		// is added to the list with no file behind it.
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "kept.png"), new byte[] { 1, 2, 3 });
		Restart();
		PhotoManager.Instance.addPhoto(new UserPhoto { filename = "kept.png" });
		PhotoManager.Instance.addPhoto(new UserPhoto { filename = "gone.png" });

		// The first reload must drop gone.png. The second reload checks that the list read back
		// stays the same.
		Restart();
		Assert.Equal(new[] { "kept.png" }, PhotoManager.Instance.getPhotos().Select(x => x.filename).ToArray());
		Restart();
		Assert.Equal(new[] { "kept.png" }, PhotoManager.Instance.getPhotos().Select(x => x.filename).ToArray());
	}

	[Fact]
	public void ShipSpecsOfTheMissionsRoundTripThroughJson()
	{
		Restart();
		var missions = MissionsManager.Instance.allMissions();
		// Missions without a start specification are skipped. For every other one, the text after
		// a parse-and-save cycle must match, and so must the part list.
		var specs = missions.Select(x => x.startSpecification).Where(x => x != null).ToList();
		foreach (var spec in specs)
		{
			string json = spec.ToJson();
			var back = ModelSpecification.FromJson(json);
			Assert.Equal(json, back.ToJson());
			Assert.Equal(spec.Core.allPartsList(), back.Core.allPartsList());
		}

		// Pinning the first mission's core model and connector count keeps an empty or unparsed
		// specification from passing the round trip on its own.
		var first = missions.First(x => x.missionNumber == 1).startSpecification;
		Assert.Equal("OB1_Core", first.Core.Model);
		Assert.Equal(6, first.Core.Connectors.Count);
	}

	[Fact]
	public void TheChosenShipIsKeptAcrossADeleteAndARestart()
	{
		// Built directly rather than through a singleton. Each new instance on the asserts below
		// reads the saved state fresh.
		var ships = new StoredSpecificationsManager();
		foreach (var core in new[] { "XW_Core", "Tie_Core", "XW_Core" })
			ships.addUserModelSpecification(ModelSpecification.FromJson("{\"Core\":{\"Model\":\"" + core + "\",\"Connectors\":{}}}"));
		// The chosen ship is at index 2, the second XW_Core. Deleting index 0 shifts it to index
		// 1, and the saved index must follow it: 2 becomes 1.
		ships.currentShip = ships.userModelSpecifications[2];
		ships.deleteUserModelSpecification(0);
		Assert.Equal(1, new StoredSpecificationsManager().currentShipIndex);
		// The builder's Back with no model left clears the choice, then drops the design it edited.
		ships.currentShip = null;
		// The list is now Tie_Core then XW_Core. Deleting index 1 leaves only Tie_Core, which a
		// fresh manager reports as the current ship even though the choice was cleared.
		ships.deleteUserModelSpecification(1);
		Assert.Equal("Tie_Core", new StoredSpecificationsManager().currentShip.Core.Model);
	}

	[Fact]
	public void ForcePointsAreKeptAcrossARestart()
	{
		AddSoundManager();
		Restart();
		// The adds accumulate and are saved: 120 + 30 reads back as 150. The reset is saved too,
		// so the total reads back as 0.
		ForcePointsManager.Instance.addForcePoints(120);
		ForcePointsManager.Instance.addForcePoints(30);
		Restart();
		Assert.Equal(150, ForcePointsManager.Instance.totalForcePoints());

		ForcePointsManager.Instance.resetForcePoints();
		Restart();
		Assert.Equal(0, ForcePointsManager.Instance.totalForcePoints());
	}

	[Fact]
	public void CharacterUnlockDateIsKeptAcrossARestart()
	{
		Restart();
		var rey = CharactersManager.Instance.characterForID(LegoCharacterID.Rey);
		CharactersManager.Instance.unlockCharacter(rey);
		// The date is captured before the restart. NotNull proves the unlock stamped it, and the
		// Equal proves it survives exactly, while a character never unlocked stays null.
		DateTime? unlockedAt = rey.unlockedAt;
		Restart();
		Assert.NotNull(unlockedAt);
		Assert.Equal(unlockedAt, CharactersManager.Instance.characterForID(LegoCharacterID.Rey).unlockedAt);
		Assert.Null(CharactersManager.Instance.characterForID(LegoCharacterID.ObieWanKenobi).unlockedAt);
	}

	[Fact]
	public void MissionRewardIsGivenOnlyOnceAcrossARestart()
	{
		AddSoundManager();
		Restart();
		var mission = MissionsManager.Instance.missionForMissionNumber(2);
		MissionsManager.Instance.unlockMission(mission);
		// From a fresh folder the first reward brings the total from 0 to rewardForce. After the
		// reload the reward is already marked given, so giving it again adds only
		// rewardForceRepeat.
		MissionsManager.Instance.giveRewardForMission(mission);
		int points = ForcePointsManager.Instance.totalForcePoints();
		Assert.Equal(mission.rewardForce, points);

		Restart();
		var stored = MissionsManager.Instance.missionForMissionNumber(2);
		Assert.True(stored.unlocked);
		Assert.True(stored.givenReward);
		// Unlocking mission 2 must not unlock mission 3 along with it.
		Assert.False(MissionsManager.Instance.missionForMissionNumber(3).unlocked);
		MissionsManager.Instance.giveRewardForMission(stored);
		Assert.Equal(points + stored.rewardForceRepeat, ForcePointsManager.Instance.totalForcePoints());
	}

	[Fact]
	public void ColorSchemesAreReadBackForTheirMaterialList()
	{
		Restart();
		var scheme = new[] { BrickColor.Color0xA10000, BrickColor.Color0xFFFFFF };
		// Schemes are stored per material-name list. The later save for a different list must not
		// overwrite this one.
		ColorSchemeManager.Instance.SaveColorSchemes(new[] { "Mat 1", "Mat 2" }, new IList<BrickColor>[] { scheme });
		ColorSchemeManager.Instance.SaveColorSchemes(new[] { "Mat 3" }, new IList<BrickColor>[] { new[] { BrickColor.Color0x101010 } });

		Restart();
		var loaded = ColorSchemeManager.Instance.LoadColorSchemes(new[] { "Mat 1", "Mat 2" });
		Assert.Single(loaded);
		Assert.Equal(scheme, loaded[0]);
		// The same names in reversed order find nothing, so the stored lookup depends on the order
		// of the material names.
		Assert.Empty(ColorSchemeManager.Instance.LoadColorSchemes(new[] { "Mat 2", "Mat 1" }));
	}

	/// <summary>
	/// Serializable, so BinaryFormatter writes a valid stream, but of a type other than the one the
	/// force-point save expects.
	/// </summary>
	[Serializable] class Other { public int x = 5; }

	[Fact]
	public void ASaveFileHoldingAnythingButTheJsonTextIsRefused()
	{
		Restart();
		// Written at the path the force-point manager reads. Building its instance is expected to
		// throw SerializationException instead of loading the object.
		using (FileStream file = File.Create(Application.persistentDataPath + "/ForcePointsManagerForcePoint"))
			new BinaryFormatter().Serialize(file, new Other());
		Assert.Throws<SerializationException>(() => ForcePointsManager.Instance);
		// Drops the manager's singleton state once more before the next test runs.
		Restart();
	}
}
