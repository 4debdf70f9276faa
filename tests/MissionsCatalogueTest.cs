using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 23: the missions catalogue with its progress. Completing a mission flags it (and the mission bay as visited),
// its reward parts and points are given, and the offer moves on; once every mission is completed every part unlocks.
// The offer rule: the first open replica of the force level alone, else 1 to 3 open missions of one era, a ship
// mission first and the others without a ship, each for a different character.
[Collection("Engine")]
public class MissionsCatalogueTest : IDisposable
{
	readonly string m_dataPath = CoreScene.NewDataPath("missions-catalogue-test");

	public void Dispose() { CoreScene.Delete(m_dataPath); }

	[Fact]
	public void CompletingMissionsRewardsThemAndMovesTheOfferOn()
	{
		var game = MissionsScene.Begin(m_dataPath, "Builder");
		var missions = MissionsManager.Instance;
		var start = missions.getMissionsForMissionsOverview().Single();
		Assert.Equal(34, start.missionNumber);
		Assert.True(PartsManager.Instance.isPartLocked("Pirate_Engine_02"));

		missions.completedMission(start, start.startSpecification);
		missions.giveRewardForMission(start);
		Assert.True(game.hasVisitMissionBay());
		Assert.False(PartsManager.Instance.isPartLocked("Pirate_Engine_02"));
		Assert.Equal(1000, ForcePointsManager.Instance.totalForcePoints());
		Assert.DoesNotContain(start, missions.getMissionsForMissionsOverview());

		Assert.True(PartsManager.Instance.isPartLocked("XW_Engine_03"));
		foreach (var mission in missions.allMissions().Where(x => x.missionNumber != 42))
			missions.completedMission(mission, null);
		Assert.True(PartsManager.Instance.isPartLocked("XW_Engine_03"));
		var last = missions.getMissionsForMissionsOverview().Single();
		Assert.Equal(42, last.missionNumber);
		missions.completedMission(last, null);
		Assert.False(PartsManager.Instance.isPartLocked("XW_Engine_03"));
		Assert.Empty(missions.getMissionsForMissionsOverview());
	}

	[Fact]
	public void TheOfferIsOneShipMissionAndMissionsOfDifferentCharactersFromOneEra()
	{
		MissionsScene.Begin(m_dataPath, "MissionsOverview");
		var missions = MissionsManager.Instance;
		missions.completedMission(missions.missionForMissionNumber(34), null);
		// Era 1 is done but for its replica (the next level's offer) and one mission without a ship.
		foreach (var mission in missions.missionsForEra(1).Where(x => x.missionNumber != 1 && x.missionNumber != 10))
			missions.completedMission(mission, null);
		Func<Mission, bool> withShip = x => x.startSpecification != null;

		var sizes = new HashSet<int>();
		var eras = new HashSet<Mission.Eras>();
		for (int seed = 0; seed < 40; seed++)
		{
			UnityEngine.Random.InitState(seed);
			var offer = missions.getMissionsForMissionsOverview();
			sizes.Add(offer.Count);
			eras.Add(offer[0].era);
			Assert.All(offer, x => Assert.Equal(offer[0].era, x.era));
			Assert.All(offer, x => Assert.False(x.completed || x.missionType == Mission.MissionTypes.Replica));
			Assert.All(offer.Skip(1), x => Assert.False(withShip(x)));
			Assert.Equal(offer.Count, offer.Select(x => x.legoCharacter.characterID).Distinct().Count());
			if (offer[0].era == Mission.Eras.Era1)
				Assert.Equal(10, offer.Single().missionNumber);
			else
				Assert.True(withShip(offer[0]));
		}
		Assert.Equal(new[] { 1, 2, 3 }, sizes.OrderBy(x => x).ToArray());
		Assert.Equal(3, eras.Count);

		// With the points of the next force level its replica (the pirate ship) comes first, alone.
		ForcePointsManager.Instance.addForcePoints(6000);
		Assert.Equal(32, missions.getMissionsForMissionsOverview().Single().missionNumber);
	}

	[Fact]
	public void EveryMissionShipLoadsWithAllItsParts()
	{
		MissionsScene.Begin(m_dataPath, "MissionsOverview");
		var ships = MissionsManager.Instance.allMissions().Where(x => x.startSpecification != null).ToList();
		Assert.Equal(25, ships.Count);
		foreach (var mission in ships)
		{
			var bay = MissionsScene.ShipContainer(Vector3.zero);
			bay.spawnShip(mission.startSpecification, 30f);
			EngineHost.Step();
			var loaded = bay.GetComponent<ModelSegment>().SaveSpecification(false).Core.allPartsList();
			Assert.Equal(mission.startSpecification.Core.allPartsList().OrderBy(x => x), loaded.OrderBy(x => x));
			UnityEngine.Object.Destroy(bay.gameObject);
		}
	}
}
