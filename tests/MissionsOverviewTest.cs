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
	readonly string m_dataPath = MissionsScene.NewDataPath("missions-overview-test");

	public void Dispose() { MissionsScene.Delete(m_dataPath); }

	static MissionsOverviewController OpenOverview(out Camera camera)
	{
		camera = MissionsScene.MainCamera();
		var overview = MissionsScene.Make("MissionsOverview").AddComponent<MissionsOverviewController>();
		overview.spawnPoints = new[] { -3f, 0f, 3f }.Select(x => MissionsScene.Make("Spawn", new Vector3(x, -1, 10))).ToArray();
		overview.shipContainer = MissionsScene.ShipContainer(new Vector3(0, 4, 20));
		overview.cameraSwipeController = camera.gameObject.AddComponent<CameraSwipeController>();
		foreach (var field in typeof(MissionsOverviewController).GetFields().Where(f => f.FieldType == typeof(Text)))
			field.SetValue(overview, MissionsScene.Ui<Text>(field.Name));
		EngineHost.Step();
		return overview;
	}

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
		var overview = OpenOverview(out camera);
		// A new player is offered the first replica of the force level alone, its ship hovering.
		Assert.Equal("34", overview.currentMission1.text);
		Assert.Equal("", overview.currentMission2.text);
		Assert.Equal("10", overview.era1Mission.text);
		Assert.Equal("Pirate_Core_Connectors", overview.shipContainer.GetComponentsInChildren<Transform>().Skip(1).First().name);
		var figure = overview.spawnPoints[0].GetComponentInChildren<MinifigScript>();
		Assert.Equal(34, figure.mission.missionNumber);

		MissionsScene.Tap(camera.WorldToScreenPoint(overview.spawnPoints[2].transform.position));
		Assert.Null(GameStateManager.instance.currentMission);
		MissionsScene.Tap(camera.WorldToScreenPoint(figure.transform.position + new Vector3(0, 0.5f, 0)));
		Assert.Same(figure.mission, GameStateManager.instance.currentMission);
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("MissionsBriefing"), 300));

		var briefing = OpenBriefing();
		var mission = MissionsManager.Instance.missionForMissionNumber(34);
		Assert.True(mission.unlocked);
		Assert.NotNull(mission.legoCharacter.unlockedAt);
		Assert.Equal(mission.missionDialogue.Substring(0, 1), briefing.briefingText.text); // typed a letter a frame
		Assert.False(briefing.okButton.gameObject.activeSelf);
		EngineHost.Run(mission.missionDialogue.Length * 2 + 10);
		Assert.Equal(mission.missionDialogue, briefing.briefingText.text);
		Assert.True(briefing.okButton.gameObject.activeSelf);

		Flurry.Events.Clear();
		briefing.startMissionSelected();
		Assert.Equal("mission-builder", Flurry.Events.Last().Name);
		Assert.True(EngineHost.RunUntil(() => MissionsScene.Loaded("Builder"), 300));
		Assert.Equal(Scene.MISSIONSBRIEFING, GameStateManager.instance.getPreviousScene());
		Assert.Same(mission, GameStateManager.instance.currentMission);
	}
}
