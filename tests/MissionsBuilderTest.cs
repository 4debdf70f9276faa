/*
 * Assembles the builder scene's mission objects by hand on top of MissionsScene. It then drives
 * missions through the controller's button handlers and through parts attached to the ship's
 * connectors, checking the Complete button, the power bars, the replica's step labels and the
 * confirmation screens. Each test starts a fresh game on this instance's data folder through
 * MissionsScene.Begin, and Dispose deletes that folder. Attach stands in for the force: it sets a
 * connector's part, steps one frame, flips Attached and runs three frames so the goal checks can
 * catch up.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 25: the builder in mission mode. Coming from the briefing with a mission, the goals are shown and checked against
// every change of the ship: Complete appears when all are met and completes the mission. A replica is built in steps
// (wings, engines, blasters, flaps), each part of the step labelled as missing, wrong or right, and is accomplished when
// the ship matches the target.
[Collection("Engine")]
public class MissionsBuilderTest : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
	/// deletes afterwards.
	/// </summary>
	readonly string m_dataPath = CoreScene.NewDataPath("missions-builder-test");

	public void Dispose() { CoreScene.Delete(m_dataPath); }

	/// <summary>
	/// Adds the component to an object that is already inactive, so Unity runs none of its start-up
	/// until something activates it; this keeps the painting and part pickers closed.
	/// </summary>
	static T Inactive<T>(string name) where T : Component
	{
		var go = MissionsScene.Ui<RectTransform>(name).gameObject;
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	/// <summary>The builder's mission objects; the painting and part pickers are there but closed.</summary>
	public static MissionsBuilderController OpenBuilder()
	{
		MissionsScene.MainCamera();
		var ship = MissionsScene.Make("Ship", new Vector3(0, 0, 10)).AddComponent<ModelSegment>();
		var sprite = new GameObject("connector sprite");
		// A material with no shader, only so the sprite prefab's renderer has a material set.
		sprite.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		// One sprite entry for each of the five connector types the tests use (engine, gun, flap
		// and both wings).
		ship.spriteSettings = new SpriteSettings {
			prefab = sprite,
			connectorTextures = new[] { ModelSegmentType.Engine, ModelSegmentType.Gun, ModelSegmentType.Flap, ModelSegmentType.L_Wing, ModelSegmentType.R_Wing }
				.Select(t => new ModelTypeSprite { type = t }).ToArray()
		};

		var ui = MissionsScene.Ui<Canvas>("MissionsUI").gameObject.AddComponent<MissionsBuilderUI>();
		ui.completedButton = MissionsScene.Ui<Button>("Complete", ui.transform);
		ui.restartMissionButton = MissionsScene.Ui<Button>("Restart", ui.transform);
		ui.trashCanButton = MissionsScene.Ui<LowPassRectTweener>("TrashCan", ui.transform);
		var replica = MissionsScene.Ui<MissionsBuilderUIReplica>("Replica", ui.transform);
		replica.canvas = ui.GetComponent<Canvas>();
		replica.stateTitle = MissionsScene.Ui<Text>("StateTitle", replica.transform);
		replica.stateProgress = MissionsScene.Ui<Text>("StateProgress", replica.transform);
		replica.replicaButtonImage = MissionsScene.Ui<Image>("ReplicaButton", replica.transform);
		replica.progressBarImage = MissionsScene.Ui<RawImage>("Progress", replica.transform);
		replica.progressBarBackground = MissionsScene.Ui<RawImage>("ProgressBackground", replica.transform);
		replica.coloringButtonGO = MissionsScene.Ui<Button>("Coloring", ui.transform).gameObject;
		replica.labelsParentObject = MissionsScene.Ui<CanvasGroup>("Labels", replica.transform).gameObject;
		replica.replicaPreviewVignette = MissionsScene.Ui<RawImage>("Vignette", replica.transform);
		replica.replicaPreviewVignette.gameObject.AddComponent<CanvasGroup>();
		replica.replicaPreviewGameObject = MissionsScene.Ui<RectTransform>("Preview", replica.transform).gameObject;
		replica.missionsBuilderUI = ui;
		replica.connectorSelection = MissionsScene.Make("ConnectorSelection").AddComponent<ConnectorSelection>();
		replica.notVingetteUIObjects = new[] { MissionsScene.Ui<CanvasGroup>("BuilderUI").gameObject };
		ui.missionsUIReplica = replica;

		var briefing = MissionsScene.Ui<MissionsBuilderBriefing>("Briefing");
		briefing.objectivesTitle = MissionsScene.Ui<Text>("Objectives", briefing.transform);
		briefing.freebuildMessageText = MissionsScene.Ui<Text>("Freebuild", briefing.transform);
		briefing.gameObject.AddComponent<CanvasGroup>();
		briefing.backButton = MissionsScene.Ui<Button>("Back", briefing.transform).gameObject;
		briefing.backButton.AddComponent<Animator>();
		briefing.continueButton = MissionsScene.Ui<Button>("Continue", briefing.transform).gameObject;
		var bricks = MissionsScene.Ui<MissionsBuilderBriefingBricks>("Bricks", briefing.transform);
		bricks.missionsBuilderBriefing = briefing;
		bricks.colorCriteriaText = MissionsScene.Ui<Text>("ColorCriteria", bricks.transform);
		bricks.brick1 = MissionsScene.Ui<Image>("Brick1", bricks.transform);
		bricks.brick2 = MissionsScene.Ui<Image>("Brick2", bricks.transform);
		bricks.brick3 = MissionsScene.Ui<Image>("Brick3", bricks.transform);
		bricks.brick4 = MissionsScene.Ui<Image>("Brick4", bricks.transform);
		briefing.briefingBricks = bricks;

		var painting = Inactive<PaintingModeController>("Painting");
		painting.m_colorPicker = Inactive<PaintingColorPicker>("ColorPicker");

		var controller = MissionsScene.Make("MissionsBuilder").AddComponent<MissionsBuilderController>();
		controller.missionsUI = ui.GetComponent<Canvas>();
		controller.paintingUI = MissionsScene.Ui<Canvas>("PaintingUI");
		controller.builderUI = MissionsScene.Ui<Canvas>("BuilderUI");
		controller.corePickerUI = MissionsScene.Ui<Canvas>("CorePickerUI");
		controller.missionsBriefing = briefing;
		controller.Ship = ship;
		controller.missionsBuilderUI = ui;
		controller.blueprintPicker = Inactive<BlueprintPicker>("BlueprintPicker");
		controller.colorController = painting;
		controller.minifigSpawnPoint = MissionsScene.Make("Spawn", new Vector3(-4, 0, 10));
		// One step, so the controller and UI run their start-up with every reference already set
		// before the caller uses them.
		EngineHost.Step();
		return controller;
	}

	/// <summary>A part picked for a connector and held with the force until it attaches (the force flips the
	/// connector's Attached, as ForceController does once its power is full).</summary>
	public static void Attach(ModelSegment ship, Transform connector, string part)
	{
		ship.SetConnectorPrefab(connector, part);
		EngineHost.Step();
		connector.GetComponent<ConnectorContainer>().Attached.Value = true;
		// Three frames for the change to reach the labels, bars and Complete button before the
		// caller reads them.
		EngineHost.Run(3);
	}

	[Fact]
	public void CompleteAppearsOnceTheShipMeetsTheGoalsAndCompletesTheMission()
	{
		var game = MissionsScene.Begin(m_dataPath, "Builder", Scene.HANGAR, Scene.MISSIONSOVERVIEW, Scene.MISSIONSBRIEFING);
		// Mission 24: a black ship with a steering of at least 6.
		var mission = MissionsManager.Instance.missionForMissionNumber(24);
		game.currentMission = mission;
		var builder = OpenBuilder();
		// Before the briefing is continued, neither the mission UI nor the builder UI is on, but
		// the minifig is already spawned at the spawn point.
		Assert.False(builder.missionsUI.enabled || builder.builderUI.enabled);
		Assert.NotNull(builder.minifigSpawnPoint.GetComponentInChildren<MinifigScript>());
		Assert.Same(mission, builder.CurrentMission.Value);
		builder.briefingContinueSelected();
		Assert.True(builder.missionsUI.enabled);
		Assert.True(builder.builderUI.enabled);
		Assert.True(builder.corePickerUI.enabled);

		// The player's black ship with the plain wings: steering 1 + 2 + 2.
		builder.Ship.LoadSpecification("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"Tie_L_Wing\"},\"Connector_R_Wing\":{\"Connectors\":{},\"Model\":\"Tie_R_Wing\"}},\"Model\":\"Tie_Core\","
			+ "\"Palette\":[{\"MaterialName\":\"Mat 1\",\"OriginalColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255},\"SavedColor\":{\"r\":16,\"g\":16,\"b\":16,\"a\":255}}]}}");
		EngineHost.Run(5);
		Assert.False(builder.missionsBuilderUI.completedButton.gameObject.activeSelf);
		var bars = builder.missionsBuilderUI.GetComponentsInChildren<PowerBar>();
		Assert.Single(bars);
		// Steering is the only numeric goal here, so there is a single bar: steering 5 reads as
		// 0.5, short of the 6 the goal asks for.
		Assert.Equal(0.5f, bars[0].power, 3);

		// Swapping the plain left wing for Tie_L_Wing_03 adds one steering, to 6 (bar 0.6), which
		// meets the goal, so Complete appears.
		Attach(builder.Ship, builder.Ship.GetConnectors(ModelSegmentType.L_Wing).Single(), "Tie_L_Wing_03");
		Assert.True(builder.missionsBuilderUI.completedButton.gameObject.activeSelf);
		Assert.Equal(0.6f, bars[0].power, 3);

		// Completing marks the mission done, stores the ship's specification with the new wing in
		// its part list, and then moves on to the MissionsCompleted scene.
		builder.completeMissionSelected();
		Assert.True(mission.completed);
		Assert.Contains("Tie_L_Wing_03", mission.completedSpecification.Core.allPartsList());
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("MissionsCompleted"), 300));
	}

	// The replica's labels of the current step: text and state (right, wrong or open) by their colours.
	static string[] Labels(MissionsBuilderUIReplica replica)
	{
		// An icon with green above 0.9 and red below 0.5 means right; otherwise white text means
		// open and any other text colour means wrong. The !!!MISSIONBAY/ prefix is what the
		// localization manager returns for a term it does not have, so stripping it leaves the
		// key; for example, a green icon on "!!!MISSIONBAY/LEFTWING" gives "LEFTWING:right".
		return replica.labelsParentObject.GetComponentsInChildren<RequirementLabel>().Select(x =>
		{
			var icon = x.transform.Find("Icon").GetComponent<Image>().color;
			var text = x.transform.Find("Text").GetComponent<Text>();
			return text.text.Replace("!!!MISSIONBAY/", "") + ":" + (icon.g > 0.9f && icon.r < 0.5f ? "right" : text.color == Color.white ? "open" : "wrong");
		}).ToArray();
	}

	static string Step(MissionsBuilderUIReplica replica)
	{
		// Joins the title and progress, so "!!!MISSIONBAY/WINGS" and "!!!MISSIONBAY/STEP 1/4" read
		// "WINGS STEP 1/4".
		return (replica.stateTitle.text + " " + replica.stateProgress.text).Replace("!!!MISSIONBAY/", "");
	}

	[Fact]
	public void AReplicaIsBuiltStepByStepFromWingsToFlaps()
	{
		var game = MissionsScene.Begin(m_dataPath, "Builder", Scene.HANGAR, Scene.MISSIONSOVERVIEW, Scene.MISSIONSBRIEFING);
		game.currentMission = MissionsManager.Instance.missionForMissionNumber(1); // the OB1 starfighter
		var builder = OpenBuilder();
		var ship = builder.Ship;
		var replica = builder.missionsBuilderUI.missionsUIReplica;
		EngineHost.Run(5);
		// Only the core of the target is given.
		Assert.Equal(new[] { "OB1_Core" }, ship.SaveSpecification(false).Core.allPartsList().ToArray());
		Assert.Equal("WINGS STEP 1/4", Step(replica));
		Assert.Equal(new[] { "LEFTWING:open", "RIGHTWING:open" }, Labels(replica));

		// An engine first changes nothing: the wings come first. A wrong wing is marked.
		Attach(ship, ship.GetConnectors(ModelSegmentType.Engine).First(), "OB1_Engine");
		// OB1_L_Wing_02 is not the target's left wing: its label turns wrong and the step stays at
		// the wings.
		Attach(ship, ship.GetConnectors(ModelSegmentType.L_Wing).Single(), "OB1_L_Wing_02");
		Assert.Equal("WINGS STEP 1/4", Step(replica));
		Assert.Equal(new[] { "LEFTWING:wrong", "RIGHTWING:open" }, Labels(replica));
		Attach(ship, ship.GetConnectors(ModelSegmentType.L_Wing).Single(), "OB1_L_Wing");
		Attach(ship, ship.GetConnectors(ModelSegmentType.R_Wing).Single(), "OB1_R_Wing");
		// 150 frames give the replica time to move on once both wings match.
		EngineHost.Run(150);
		Assert.Equal("ENGINES STEP 2/4", Step(replica));
		Assert.Equal(new[] { "ENGINE 1:right", "ENGINE 2:open" }, Labels(replica));
		// The engine attached first already shows as right, and progress 0.25 matches one of the
		// four steps done.
		Assert.Equal(0.25f, replica.Progress, 3);

		// The preview shows the target while toggled on, then gives the player's ship back.
		var button = replica.replicaButtonImage.gameObject.AddComponent<ReplicaPreviwButtonHeldDown>();
		button.missionsReplica = replica;
		foreach (var up in new[] { false, true })
		{
			button.OnPointerDown(null);
			button.OnPointerUp(null);
			EngineHost.Run(3);
			Assert.Equal(up ? 4 : 13, ship.SaveSpecification(false).Core.allPartsList().Count);
			Assert.Equal(!up, replica.replicaPreviewShowing.Value);
		}

		// Attaching the remaining engine by its connector's name finishes the engines step.
		Attach(ship, ship.Connectors.Single(x => x.name == "Connector_Engine 1"), "OB1_Engine");
		EngineHost.Run(150);
		Assert.Equal("BLASTERS STEP 3/4", Step(replica));
		// The wing segments are collected here because the blasters need Tie_Gun on the core's gun
		// connectors and OB1_Gun on the wings' own gun connectors; each ToList fixes the connector
		// list before the loop attaches parts to it.
		var wings = ship.Connectors.Where(x => x.name.Contains("Wing")).Select(ModelSegment.GetCurrentSegment).ToList();
		foreach (var gun in ship.Connectors.Where(x => x.name.StartsWith("Connector_Gun")).ToList())
			Attach(ship, gun, "Tie_Gun");
		foreach (var gun in wings.SelectMany(x => x.Connectors).Where(x => x.name.StartsWith("Connector_Gun")).ToList())
			Attach(ship, gun, "OB1_Gun");
		EngineHost.Run(150);
		Assert.Equal("FLAPS STEP 4/4", Step(replica));
		// Complete stays hidden until the last step is matched.
		Assert.False(builder.missionsBuilderUI.completedButton.gameObject.activeSelf);
		foreach (var flap in wings.SelectMany(x => x.Connectors).Where(x => x.name.StartsWith("Connector_Flap")).ToList())
			Attach(ship, flap, "OB1_Flap");
		EngineHost.Run(60);
		// With the flaps on, the ship matches the target: the replica is accomplished and Complete
		// shows.
		Assert.True(replica.replicaCompleted);
		Assert.Equal("ACCOMPLISHED", replica.stateTitle.text.Replace("!!!MISSIONBAY/", ""));
		Assert.True(builder.missionsBuilderUI.completedButton.gameObject.activeSelf);
	}

	static string Palette(params int[] rgb)
	{
		// Writes one palette entry per colour, numbered from Mat 1, splitting each packed 0xRRGGBB
		// into bytes; for example, 0xB5241D gives r 181, g 36, b 29.
		return "[" + string.Join(",", rgb.Select((c, i) => "{\"MaterialName\":\"Mat " + (i + 1) + "\",\"OriginalColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255},\"SavedColor\":{\"r\":"
			+ (c >> 16) + ",\"g\":" + ((c >> 8) & 255) + ",\"b\":" + (c & 255) + ",\"a\":255}}").ToArray()) + "]";
	}

	static bool Completes(MissionsBuilderController builder, int guns, bool engine, string corePalette, string gunPalette = "[]")
	{
		// The gun connectors are named Connector_Gun, Connector_Gun 1, Connector_Gun 2 and so on,
		// since index 0 gets no suffix.
		var parts = Enumerable.Range(0, guns).Select(i => "\"Connector_Gun" + (i > 0 ? " " + i : "") + "\":{\"Connectors\":{},\"Model\":\"Tie_Gun\",\"Palette\":" + gunPalette + "}").ToList();
		if (engine) parts.Add("\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"}");
		builder.Ship.LoadSpecification("{\"Core\":{\"Connectors\":{" + string.Join(",", parts.ToArray()) + "},\"Model\":\"OB1_Core\",\"Palette\":" + corePalette + "}}");
		// Five frames for the goal checks to run on the newly loaded ship before Complete is read.
		EngineHost.Run(5);
		return builder.missionsBuilderUI.completedButton.gameObject.activeSelf;
	}

	[Fact]
	public void GoalsAreLowerOrUpperLimitsAndAColourAmongTheFirstThreeOfTheShipAndAFreeBuildNeedsAShip()
	{
		var game = MissionsScene.Begin(m_dataPath, "Builder", Scene.HANGAR, Scene.MISSIONSOVERVIEW, Scene.MISSIONSBRIEFING);
		// Fire power at least 6, size at most 6 (a negative target), no steering or speed goal, something red.
		game.currentMission = new Mission(50, Mission.Eras.Era1, Mission.MissionTypes.CharactersWithoutShip_ConstraintBased,
			CharactersManager.Instance.characterForID(LegoCharacterID.Rey), "MISSION/DIALOGUE1", "MISSION/REWARD1", Mission.Difficulty.Easy,
			colorCriteria1: BrickColorCategory.Red, firePowerThreshold: 6, firePowerMaxValue: 10, sizeThreshold: -6, sizeMaxValue: 10);
		var builder = OpenBuilder();
		const int red = 0xB5241D, black = 0x101010, white = 0xFFFFFF, grey = 0x7C7C7C;

		Assert.True(Completes(builder, 2, false, Palette(red))); // fire power 3 + 3, size 4 + 1 + 1
		// Two bars, one for each numeric goal: fire power and size.
		Assert.Equal(2, builder.missionsBuilderUI.GetComponentsInChildren<PowerBar>().Length);
		// One gun gives fire power 3, short of 6.
		Assert.False(Completes(builder, 1, false, Palette(red)));
		Assert.False(Completes(builder, 2, true, Palette(red))); // size 7
		// Red as the fourth colour of the palette does not count; the next line shows that red as
		// the third does.
		Assert.False(Completes(builder, 2, false, Palette(black, white, grey, red)));
		Assert.True(Completes(builder, 2, false, Palette(black, white, red)));
		// The parts' colours come before the core's.
		Assert.True(Completes(builder, 2, false, Palette(black, white, grey), Palette(red)));

		// A free build has no goals but a ship.
		game = MissionsScene.Begin(m_dataPath, "Builder", Scene.HANGAR, Scene.MISSIONSOVERVIEW, Scene.MISSIONSBRIEFING);
		// Mission 5 is a free build: the briefing shows the free-build message and no power bars
		// are made.
		game.currentMission = MissionsManager.Instance.missionForMissionNumber(5);
		builder = OpenBuilder();
		Assert.True(builder.missionsBriefing.freebuildMessageText.gameObject.activeSelf);
		Assert.Empty(builder.missionsBuilderUI.GetComponentsInChildren<PowerBar>());
		Assert.True(Completes(builder, 0, false, "[]"));
	}

	// A hurried player: the answer tapped twice and then the other button, all before the overlay goes; only the
	// first answer counts.
	static void Answer(string button)
	{
		var screen = UnityEngine.Object.FindObjectOfType<ConfirmationScreen>();
		var buttons = screen.GetComponentsInChildren<Button>();
		var chosen = buttons.Single(x => x.name == button);
		chosen.onClick.Invoke();
		chosen.onClick.Invoke();
		buttons.Single(x => x != chosen).onClick.Invoke();
		EngineHost.Step();
		// After one step the overlay has been destroyed; Unity's == reports a destroyed object as
		// null.
		Assert.True(screen == null);
	}

	[Fact]
	public void LeavingOrRestartingAMissionIsConfirmedFirst()
	{
		var game = MissionsScene.Begin(m_dataPath, "Builder", Scene.HANGAR, Scene.MISSIONSOVERVIEW, Scene.MISSIONSBRIEFING);
		game.currentMission = MissionsManager.Instance.missionForMissionNumber(24);
		var builder = OpenBuilder();
		builder.briefingContinueSelected();

		// Clearing the events lets the abort checks see only what this test logs.
		Analytics.Flurry.Events.Clear();
		builder.backToMissionBriefingSelected();
		Answer("CancelButton");
		Assert.Equal("Builder", Application.loadedLevelName);
		// Cancelling keeps the builder level and the briefing's back button and logs no abort.
		Assert.True(builder.missionsBriefing.backButton.activeSelf);
		Assert.DoesNotContain(Analytics.Flurry.Events, e => e.Name == "mission-abort");

		builder.backButtonSelected();
		Answer("ConfirmButton");
		// Despite the repeated taps, the confirmed leave logs mission-abort exactly once and
		// returns to the overview with the mission left incomplete.
		Assert.Equal("mission-abort", Analytics.Flurry.Events.Last().Name);
		Assert.Single(Analytics.Flurry.Events, e => e.Name == "mission-abort");
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("MissionsOverview"), 300));
		Assert.False(game.currentMission.completed);

		// Restarting goes back to the briefing.
		game = MissionsScene.Begin(m_dataPath, "Builder", Scene.HANGAR, Scene.MISSIONSOVERVIEW, Scene.MISSIONSBRIEFING);
		game.currentMission = MissionsManager.Instance.missionForMissionNumber(24);
		// A new builder that never leaves the briefing can still confirm a restart, which loads
		// the MissionsBriefing scene.
		OpenBuilder().backToMissionBriefingSelected();
		Answer("ConfirmButton");
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("MissionsBriefing"), 300));
	}
}
