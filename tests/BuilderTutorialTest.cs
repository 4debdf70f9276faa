using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 15: on the first visit the builder tutorial asks for a left wing, a right wing and two engines in turn
// (only the asked connector can be picked), shows the stats bars as it goes, and ends after painting;
// the bars show the summed stats of the ship's parts; pinching moves the ship nearer or further.
[Collection("Engine")]
public class BuilderTutorialTest : IDisposable
{
	readonly string m_dataPath = BuilderScene.Start();
	public void Dispose() { BuilderScene.End(m_dataPath); }

	static float Sum(ModelSegment model, Func<Part, float> stat)
	{
		return model.SaveSpecification(true).allPartsDictionary().Values.Sum(stat) / 20f;
	}

	[Fact]
	public void TutorialStagesAdvanceWithTheAttachedPartsAndBarsSumThem()
	{
		var camera = MissionsScene.MainCamera();
		var cores = BuilderScene.CorePicker(camera);
		var picker = BuilderScene.Parts(cores);
		var model = cores.modelRoot;
		var painting = cores.transition.force.paintingController;

		var stats = new GameObject("Stats", typeof(RectTransform)).AddComponent<ModelStatsController>();
		var tutorialObject = new GameObject("Tutorial");
		var ui = tutorialObject.AddComponent<BuilderTutorialUIHandler>();
		ui.m_ContainerAccept = new GameObject("Accept");
		ui.m_ContainerDelete = new GameObject("Delete");
		ui.m_ContainerPaintAndBuild = new GameObject("Paint and build");
		ui.m_ButtonPaint = BuilderScene.Button("Paint");
		ui.m_ButtonPaint.gameObject.AddComponent<ButtonMarker>();
		ui.m_StatsController = stats;
		var tutorial = tutorialObject.AddComponent<BuilderTutorial>();
		tutorial.m_camera = camera;
		tutorial.m_segment = model;
		tutorial.m_painting = painting;
		tutorial.m_touchRotation = cores.transition.rotation;
		tutorial.m_ArrowBillboard = new GameObject("Arrow");
		cores.transition.builderTutorial = tutorial;
		var creative = new GameObject("Creative builder").AddComponent<CreativeBuilderController>();
		creative.creativeBuilderUI = new GameObject("Creative UI");
		creative.colorController = painting;
		creative.blueprintPicker = picker;
		creative.ship = model;
		creative.tutorialController = tutorial;
		creative.backTweener = new GameObject("Back", typeof(RectTransform)).AddComponent<LowPassRectTweener>();
		creative.acceptTweener = new GameObject("Accept", typeof(RectTransform)).AddComponent<LowPassRectTweener>();
		creative.statsTweener = new GameObject("Stats tween", typeof(RectTransform)).AddComponent<LowPassRectTweener>();
		creative.statsController = stats;

		EngineHost.Step(); // the scene has started when the ship arrives
		model.LoadSpecification("{\"Core\":{\"Model\":\"XW_Core\",\"Connectors\":{}}}");
		Assert.True(EngineHost.RunUntil(() => cores.transition.BuilderActive.Value, 600));
		EngineHost.Run(60);
		var steering = stats.GetPowerBarWithRelationTo(PowerBar.RelatedTo.STEERING);
		var speed = stats.GetPowerBarWithRelationTo(PowerBar.RelatedTo.SPEED);
		Assert.True(steering.gameObject.activeSelf);
		Assert.False(speed.gameObject.activeSelf);
		Assert.False(ui.m_ContainerAccept.activeSelf);
		Assert.Equal(Sum(model, x => x.maneuver), steering.power, 3);

		// Stage one: only the left wing's connector can be picked.
		var left = model.GetConnectors(ModelSegmentType.L_Wing).Single();
		var right = model.GetConnectors(ModelSegmentType.R_Wing).Single();
		Assert.True(EngineHost.RunUntil(() => !ModelSegment.GetContainer(right).selectable, 120));
		BuilderScene.Tap(camera.WorldToScreenPoint(right.position));
		Assert.False(ModelSegment.GetContainer(right).Selected.Value);
		Assert.True(BuilderScene.AttachByForce(picker, left, "XW_L_Wing"));

		Assert.True(EngineHost.RunUntil(() => ModelSegment.GetContainer(right).selectable, 300));
		EngineHost.Run(120); // the tutorial turns the ship (a second later) so the connector is in view, not behind the wing
		Assert.True(BuilderScene.AttachByForce(picker, right, "XW_R_Wing"));
		Assert.True(EngineHost.RunUntil(() => speed.gameObject.activeSelf, 300));
		EngineHost.Run(30);
		Assert.Equal(Sum(model, x => x.maneuver), steering.power, 3);
		Assert.Equal(Sum(model, x => x.speed), speed.power, 3);

		// Two engines, each where the tutorial points (the nearest free engine connector).
		for (int i = 0; i < 2; i++)
		{
			EngineHost.Run(60);
			var engines = model.GetAllConnectors().Where(x => ModelSegment.GetConnectorType(x) == ModelSegmentType.Engine && !ModelSegment.IsAttached(x));
			Assert.Single(engines, x => ModelSegment.GetContainer(x).selectable);
			Assert.True(BuilderScene.AttachByForce(picker, engines.First(x => ModelSegment.GetContainer(x).selectable)));
		}
		Assert.True(EngineHost.RunUntil(() => ui.m_ContainerAccept.activeSelf, 300));
		Assert.False(tutorial.TutorialComplete.Value);

		// Painting once ends the tutorial, for good.
		painting.m_colorPicker.PickScheme.Value = true;
		EngineHost.Run(5);
		painting.m_colorPicker.PickScheme.Value = false;
		EngineHost.Run(5);
		Assert.True(tutorial.TutorialComplete.Value);
		Assert.True(PlayerPrefs.HasKey("KEY_DISPLAYED_BUILDER_TUTORIAL"));
	}

	[Fact]
	public void PinchingOutMovesTheShipNearerUpToALimit()
	{
		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		var touch = new GameObject("Touch").AddComponent<ReactiveTouch>();
		var zoom = new GameObject("Zoom").AddComponent<BuilderPinchZoom>();
		zoom.touchHandler = touch;
		zoom.viewportFit = new GameObject("Fit").AddComponent<RedistanceToFitViewport>();
		zoom.viewportFit.viewportPositioning = zoom.viewportFit.gameObject.AddComponent<ViewportRelativePositioning>();
		EngineHost.Run(2);

		Func<float, Touch[]> fingers = gap => new[] {
			new Touch { fingerId = 0, position = new Vector2(400 - gap, 300), phase = TouchPhase.Moved },
			new Touch { fingerId = 1, position = new Vector2(400 + gap, 300), phase = TouchPhase.Moved } };
		// Fingers never move by the same amount twice in a row.
		for (int gap = 200, i = 0; gap >= 100; gap -= 8 + i++ % 3) { Input.SetTouches(fingers(gap)); EngineHost.Step(); }
		EngineHost.Run(3);
		float nearer = zoom.viewportFit.distanceOffset;
		Assert.True(nearer > 0f);

		for (int gap = 100, i = 0; gap <= 600; gap += 8 + i++ % 3) { Input.SetTouches(fingers(gap)); EngineHost.Step(); }
		Input.SetTouches();
		EngineHost.Run(3);
		Assert.Equal(-5.5f, zoom.viewportFit.distanceOffset, 3);
	}
}
