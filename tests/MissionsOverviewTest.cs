/*
 * Drives the mission bay, the briefing and the missions log by building their scene objects by
 * hand, then tapping or calling the controllers' selection methods and stepping the engine. Each
 * test starts with MissionsScene.Begin in a fresh data folder and a history of scenes. Navigation
 * is waited out with RunUntil on MissionsScene.Loaded. Analytics are read from Flurry.Events after
 * clearing it, so the last event is the one raised by the selection under test. The mission,
 * character and game state managers are singletons shared across each test's steps.
 */
using System;
using System.Linq;
using Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 24: the mission bay offers missions as figures; tapping a figure opens its briefing (mission and character
// unlocked, text typed, OK shown), which starts the builder; the missions log lists a pilot's missions and replays one.
[Collection("Engine")]
public class MissionsOverviewTest : IDisposable
{
	readonly string m_dataPath = CoreScene.NewDataPath("missions-overview-test");

	public void Dispose() { CoreScene.Delete(m_dataPath); }

	/// <summary>
	/// The OK button starts hidden so the test can see the controller show it once the text is
	/// typed. The one step runs the controller's start, which types the first letter checked at
	/// 286.
	/// </summary>
	static MissionsBriefingController OpenBriefing()
	{
		var briefing = MissionsScene.Make("MissionsBriefing").AddComponent<MissionsBriefingController>();
		briefing.spawnPoint = MissionsScene.Make("Spawn", new Vector3(0, -1, 10));
		briefing.difficultyImage = MissionsScene.Ui<Image>("Difficulty");
		briefing.difficultyText = MissionsScene.Ui<Text>("DifficultyText");
		briefing.briefingText = MissionsScene.Ui<Text>("Briefing");
		briefing.okButton = MissionsScene.Ui<Image>("OK").rectTransform;
		briefing.okButton.gameObject.SetActive(false);
		EngineHost.Step();
		return briefing;
	}

	[Fact]
	public void TappingAFigureOpensItsBriefingWhichStartsTheBuilder()
	{
		MissionsScene.Begin(m_dataPath, "MissionsOverview", Scene.HANGAR);
		Camera camera;
		var overview = MissionsScene.OpenOverview(out camera);
		// A new player is offered the first replica of the force level alone, its ship hovering.
		Assert.Equal("34", overview.currentMission1.text);
		// Empty because the offer holds a single mission.
		Assert.Equal("", overview.currentMission2.text);
		Assert.Equal("10", overview.era1Mission.text);
		// The hovering ship is the offered replica's ship.
		Assert.Equal("Pirate_Core_Connectors", overview.shipContainer.GetComponentsInChildren<Transform>().Skip(1).First().name);
		var figure = overview.spawnPoints[0].GetComponentInChildren<MinifigScript>();
		Assert.Equal(34, figure.mission.missionNumber);

		// Spawn point 2 holds no figure, so tapping it must leave no current mission.
		MissionsScene.Tap(camera.WorldToScreenPoint(overview.spawnPoints[2].transform.position));
		Assert.Null(GameStateManager.instance.currentMission);
		MissionsScene.Tap(camera.WorldToScreenPoint(figure.transform.position + new Vector3(0, 0.5f, 0)));
		Assert.Same(figure.mission, GameStateManager.instance.currentMission);
		// Up to 300 frames for the briefing scene to load.
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("MissionsBriefing"), 300));

		var briefing = OpenBriefing();
		var mission = MissionsManager.Instance.missionForMissionNumber(34);
		// Opening the briefing unlocks both the mission and its character.
		Assert.True(mission.unlocked);
		Assert.NotNull(mission.legoCharacter.unlockedAt);
		Assert.Equal(mission.missionDialogue.Substring(0, 1), briefing.briefingText.text); // typed a letter a frame
		Assert.False(briefing.okButton.gameObject.activeSelf);
		// Two frames per letter plus 10 of margin; a 100-letter text gets 210 frames.
		EngineHost.Run(mission.missionDialogue.Length * 2 + 10);
		Assert.Equal(mission.missionDialogue, briefing.briefingText.text);
		Assert.True(briefing.okButton.gameObject.activeSelf);

		Flurry.Events.Clear();
		briefing.startMissionSelected();
		Assert.Equal("mission-builder", Flurry.Events.Last().Name);
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("Builder"), 300));
		// The briefing is recorded as the builder's previous scene.
		Assert.Equal(Scene.MISSIONSBRIEFING, GameStateManager.instance.getPreviousScene());
		Assert.Same(mission, GameStateManager.instance.currentMission);
	}

	[Fact]
	public void TheLogListsAPilotsMissionsAndReplaysOne()
	{
		MissionsScene.Begin(m_dataPath, "MissionsLog", Scene.HANGAR);
		var ackbar = CharactersManager.Instance.characterForID(LegoCharacterID.AdmiralAckbar);
		var played = MissionsManager.Instance.missionsForCharacter(ackbar);
		// Only the second of Ackbar's missions is unlocked, so the first row is Disabled and the
		// second Enabled (354).
		MissionsManager.Instance.unlockMission(played[1]);
		CharactersManager.Instance.unlockCharacter(ackbar);

		var canvas = MissionsScene.Ui<Canvas>("Canvas");
		canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(2048, 1536);
		var log = MissionsScene.Make("MissionsLog").AddComponent<MissionsLog>();
		log.closeLogButton = MissionsScene.Ui<Button>("Close", canvas.transform);
		log.titleText = MissionsScene.Ui<Text>("Title", canvas.transform);
		log.noMissionsText = MissionsScene.Ui<Text>("NoMissions", canvas.transform);
		var picker = MissionsScene.Ui<CharacterPicker>("CharacterSelect", canvas.transform);
		picker.usedInMissionsLog = true;
		picker.missionsLog = log;
		var pilot = MissionsScene.Ui<CharacterPickerItem>("Pilot", canvas.transform);
		pilot.itemFrame = MissionsScene.Ui<Image>("Frame", pilot.transform);
		pilot.itemPortrait = MissionsScene.Ui<Image>("Portrait", pilot.transform);
		pilot.characterPicker = picker;
		// The list item is a template: the picker fills itself with copies, as the "(Clone)" names
		// at 354 show.
		pilot.gameObject.SetActive(false);
		picker._characterContainer = pilot;
		log.characterSelect = picker.gameObject;
		var details = MissionsScene.Make("Details").AddComponent<MissionsLogDetails>();
		details.missionsLog = log;
		details.spawnPoint = MissionsScene.Make("Spawn", new Vector3(0, 0, 10));
		details.minifigSpinner = MissionsScene.Make("Spinner").AddComponent<MinifigSpinner>();
		details.missionLogList = MissionsScene.Ui<MissionsLogDetailsList>("List", canvas.transform);
		// One row template for unlocked missions and one for locked ones.
		foreach (var enabled in new[] { true, false })
		{
			var item = MissionsScene.Ui<MissionsLogDetailsListItem>(enabled ? "Enabled" : "Disabled", canvas.transform);
			item.missionTitle = MissionsScene.Ui<Text>("Title", item.transform);
			item.missionsLogDetails = details;
			item.gameObject.SetActive(false);
			if (enabled) details.missionLogList.enabledItem = item; else details.missionLogList.disabledItem = item;
		}
		log.missionsLogDetails = details;
		// With one pilot unlocked the picker opens and the no-missions text stays hidden.
		EngineHost.Step();
		Assert.True(picker.gameObject.activeSelf);
		Assert.False(log.noMissionsText.gameObject.activeSelf);

		// Every pilot with missions is shown, only the unlocked one with his portrait; locked ones cannot be picked.
		var pilots = picker.GetComponentsInChildren<CharacterPickerItem>();
		Assert.Equal(25, pilots.Length);
		var unlocked = pilots.Single(x => x.itemPortrait.enabled);
		// A locked pilot is ignored and the picker stays open.
		pilots.First(x => x != unlocked).itemSelected();
		Assert.True(picker.gameObject.activeSelf);
		// The unlocked pilot closes the picker, spawns his figure and lists his missions, one row
		// for each.
		unlocked.itemSelected();
		Assert.False(picker.gameObject.activeSelf);
		Assert.NotNull(details.spawnPoint.GetComponentInChildren<MinifigScript>());
		var rows = details.missionLogList.GetComponentsInChildren<MissionsLogDetailsListItem>();
		Assert.Equal(played.Count, rows.Length);
		Assert.Equal(new[] { "Disabled", "Enabled" }, rows.Take(2).Select(x => x.name.Replace("(Clone)", "")).ToArray());
		Assert.EndsWith(played[1].missionNumber.ToString(), rows[1].missionTitle.text);
		// The second row is anchored at y = -220 on the 2048 by 1536 canvas.
		Assert.Equal(-220f, rows[1].GetComponent<RectTransform>().anchoredPosition3D.y);

		Flurry.Events.Clear();
		// Replaying sends the mission number as the analytics mission id and opens its briefing.
		rows[1].selectedMission();
		Assert.Equal("missions-log-replay", Flurry.Events.Last().Name);
		Assert.Equal(played[1].missionNumber.ToString(), Flurry.Events.Last().Parameters[AnalyticsManager.PARAM_MISSION_ID]);
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("MissionsBriefing"), 300));
		Assert.Same(played[1], GameStateManager.instance.currentMission);
	}

	[Fact]
	public void WithEveryMissionDoneTheBaySaysSoInTwoMessages()
	{
		MissionsScene.Begin(m_dataPath, "MissionsOverview", Scene.HANGAR);
		// Each mission is completed without a ship.
		MissionsManager.Instance.allMissions().ForEach(x => MissionsManager.Instance.completedMission(x, null));
		Camera camera;
		var overview = MissionsScene.OpenOverview(out camera);
		// The three era counters are 10, 17 and 21, 48 missions in all.
		Assert.Equal(new[] { "10", "17", "21" }, new[] { overview.era1Completed.text, overview.era2Completed.text, overview.era3Completed.text });
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<MinifigScript>());
		var message = UnityEngine.Object.FindObjectOfType<InfoText>();
		Assert.Equal(LocalizationManager.Instance.Translate("MISSIONBAY/ALLMISSIONSCOMPLETE1"), message.GetComponentInChildren<Text>().text);
		// Dismissing the first message shows the second one within 60 frames.
		message.GetComponentInChildren<Button>().onClick.Invoke();
		EngineHost.Run(60);
		Assert.Equal(LocalizationManager.Instance.Translate("MISSIONBAY/ALLMISSIONSCOMPLETE2"), UnityEngine.Object.FindObjectOfType<InfoText>().GetComponentInChildren<Text>().text);
	}
}
