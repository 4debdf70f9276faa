/*
 * Builds the two-part mission completed screen by hand, then checks what each part shows and which
 * reward is granted. OpenCompleted wires part 1 and part 2 under an inactive root and activates it
 * only once every field is set. FlyBy and Badges drive the fly-by and read the badges by sprite
 * name. Each test completes a mission, makes it the game's current mission and then opens the
 * screen. The reward state lives in the manager singletons, so a screen opened a second time in
 * the same test sees what the first one granted.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 26: the mission completed screens. Part 1 types the reward text by the character and the ship built; part 2 flies
// the ship off, then the reward badges come in one by one (points blue, each part but a right wing silver, a replica's
// ship gold) and continue leads to the hangar. The reward is given once: a replay earns a single blue badge of 50.
[Collection("Engine")]
public class MissionsCompletedTest : IDisposable
{
	/// <summary>
	/// A ship specification with an XW_Core core and one XW_Engine on its engine connector; part 1
	/// is expected to show it with XW_Core as the container's first child.
	/// </summary>
	const string SHIP = "{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"XW_Engine\"}},\"Model\":\"XW_Core\"}}";
	readonly string m_dataPath = CoreScene.NewDataPath("missions-completed-test");

	public void Dispose() { CoreScene.Delete(m_dataPath); }

	/// <summary>
	/// The template for part 2's badges, with three sprites named so that Badges can tell a badge's
	/// kind by sprite name. It has no parent, so it is not among the badges under badgeContainer,
	/// and it is inactive so it never shows itself.
	/// </summary>
	static MissionsRewardBadge BadgePrefab()
	{
		var badge = MissionsScene.Ui<MissionsRewardBadge>("Badge");
		var t = badge.transform;
		badge.container = MissionsScene.Ui<RectTransform>("Container", t).gameObject;
		badge.forceText = MissionsScene.Ui<Text>("ForceText", t);
		badge.partTitle = MissionsScene.Ui<Text>("PartTitle", t);
		badge.forceTitle = MissionsScene.Ui<Text>("ForceTitle", t);
		badge.partImage = MissionsScene.Ui<Image>("PartImage", t);
		badge.badgeImage = MissionsScene.Ui<Image>("BadgeImage", t);
		badge.topImage = MissionsScene.Ui<Image>("TopImage", t);
		badge.badgeSpriteBlue = new Sprite { name = "blue" };
		badge.badgeSpriteSilver = new Sprite { name = "silver" };
		badge.badgeSpriteGold = new Sprite { name = "gold" };
		badge.animator = badge.gameObject.AddComponent<Animator>();
		badge.gameObject.SetActive(false);
		return badge;
	}

	static MissionsCompletedController OpenCompleted()
	{
		var screen = MissionsScene.Make("MissionsCompleted");
		screen.SetActive(false);
		var part1 = MissionsScene.Make("Part1", default(Vector3), screen.transform).AddComponent<CompletedPart1Controller>();
		part1.rewardDialogue = MissionsScene.Ui<Text>("RewardDialogue", part1.transform);
		part1.shipContainer = MissionsScene.ShipContainer(new Vector3(0, 0, 20));
		part1.continueButton = MissionsScene.Ui<Button>("Continue1", part1.transform).gameObject;
		part1.minifigSpawnPoint = MissionsScene.Make("Spawn", new Vector3(-3, 0, 10));
		var part2 = MissionsScene.Make("Part2", default(Vector3), screen.transform).AddComponent<CompletedPart2Controller>();
		part2.shipContainer = MissionsScene.ShipContainer(new Vector3(0, 0, 20));
		part2.shipContainer.part2Controller = part2;
		// The Animator that FlyBy reads the Fly flag from and plays the Completed state on.
		part2.shipContainer.gameObject.AddComponent<Animator>();
		part2.rewardBadgeOriginal = BadgePrefab();
		part2.continueButton = MissionsScene.Ui<Button>("Continue2", part2.transform);
		part2.part2Canvas = MissionsScene.Ui<Canvas>("Part2Canvas", part2.transform);
		part2.badgeContainer = MissionsScene.Ui<RectTransform>("Badges", part2.part2Canvas.transform);
		part2.generalAnimation = part2.gameObject.AddComponent<Animator>();
		var controller = screen.AddComponent<MissionsCompletedController>();
		controller.part1 = part1;
		controller.part2 = part2;
		screen.SetActive(true);
		// One frame lets the controllers run Start, which builds part 1's ship and figure that the
		// test checks at once.
		EngineHost.Step();
		return controller;
	}

	// The fly-by: the ship's animator got "Fly"; its clip ends in the Completed state.
	static void FlyBy(MissionsCompletedController screen)
	{
		screen.part1ContinueSelected();
		var animator = screen.part2.shipContainer.GetComponent<Animator>();
		Assert.True(animator.GetBool("Fly"));
		// Jumps straight to the end state of the clip instead of running the whole clip.
		animator.Play("Completed");
		EngineHost.Step();
	}

	static string[] Badges(MissionsCompletedController screen)
	{
		// Includes inactive badges, in child order, so the result lists every reward even before
		// any badge's container is shown.
		return screen.part2.badgeContainer.GetComponentsInChildren<MissionsRewardBadge>(true).Select(x => x.badgeImage.sprite.name).ToArray();
	}

	[Fact]
	public void TheRewardBadgesComeInAfterTheFlyByAndTheRewardIsGivenOnce()
	{
		var game = MissionsScene.Begin(m_dataPath, "MissionsCompleted", Scene.HANGAR, Scene.MISSIONSOVERVIEW, Scene.MISSIONSBRIEFING, Scene.BUILDER);
		var mission = MissionsManager.Instance.missionForMissionNumber(42);
		// The ship passed here is the one part 1 shows, not the mission's own start ship.
		MissionsManager.Instance.completedMission(mission, ModelSpecification.FromJson(SHIP));
		game.currentMission = mission;

		var screen = OpenCompleted();
		Assert.Equal("XW_Core", screen.part1.shipContainer.GetComponentsInChildren<Transform>().Skip(1).First().name);
		Assert.NotNull(screen.part1.minifigSpawnPoint.GetComponentInChildren<MinifigScript>());
		Assert.False(screen.part2.gameObject.activeSelf);
		// Up to 600 frames for part 1 to finish typing the reward text and show its continue
		// button.
		Assert.True(EngineHost.RunUntil(() => screen.part1.continueButton.activeSelf, 600));
		Assert.Equal(mission.rewardDialogue, screen.part1.rewardDialogue.text);
		// Points and the engine and left wing; the right wing has no badge of its own.
		Assert.Equal(new[] { "blue", "silver", "silver" }, Badges(screen));
		Assert.Equal("2000", screen.part2.badgeContainer.GetComponentInChildren<MissionsRewardBadge>(true).forceText.text);
		// The reward is already given when part 1 is shown, before the fly-by: 2000 points and all
		// three parts unlocked.
		Assert.Equal(2000, ForcePointsManager.Instance.totalForcePoints());
		Assert.False(new[] { "XW_Engine_03", "XW_L_Wing_06", "XW_R_Wing_06" }.Any(PartsManager.Instance.isPartLocked));

		FlyBy(screen);
		Assert.True(screen.part2.part2Canvas.gameObject.activeSelf);
		var badges = screen.part2.badgeContainer.GetComponentsInChildren<MissionsRewardBadge>(true);
		Assert.True(badges.All(x => !x.container.activeSelf));
		// 100 frames of 0.02 s are 2 s.
		EngineHost.Run(100, 0.02f); // 2 s: the first badge is in
		Assert.Equal(new[] { true, false, false }, badges.Select(x => x.container.activeSelf).ToArray());
		// 150 more frames make 5 s in all, enough for the remaining badges.
		EngineHost.Run(150, 0.02f);
		Assert.True(badges.All(x => x.container.activeSelf));
		Assert.False(screen.part2.continueButton.gameObject.activeSelf);
		// At 5 s the button was still hidden; these 60 frames bring the time to 6.2 s, past the
		// 5.1 s the button waits for.
		EngineHost.Run(60, 0.02f); // 1.5 + 3 x 1.2 s after the fly-by
		Assert.True(screen.part2.continueButton.gameObject.activeSelf);
		screen.part2ContinueSelected();
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("Hangar"), 300));

		// A replay of the mission (from the log) earns only the repeat points.
		game.currentMission = mission;
		// Same data and managers as before, so the mission already counts as rewarded.
		screen = OpenCompleted();
		Assert.Equal(new[] { "blue" }, Badges(screen));
		Assert.Equal("50", screen.part2.badgeContainer.GetComponentInChildren<MissionsRewardBadge>(true).forceText.text);
		// 2000 + 50: the replay adds only the repeat points.
		Assert.Equal(2050, ForcePointsManager.Instance.totalForcePoints());
	}

	[Fact]
	public void AReplicaEarnsAGoldBadgeForItsShip()
	{
		var game = MissionsScene.Begin(m_dataPath, "MissionsCompleted");
		var mission = MissionsManager.Instance.missionForMissionNumber(29);
		// Completed with its own start ship, so the ship built is the replica's.
		MissionsManager.Instance.completedMission(mission, mission.startSpecification);
		game.currentMission = mission;

		var screen = OpenCompleted();
		Assert.Equal(new[] { "blue", "gold" }, Badges(screen));
		// The data folder is fresh, so the total is this mission's reward alone.
		Assert.Equal(mission.rewardForce, ForcePointsManager.Instance.totalForcePoints());
	}
}
