using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 14: a tapped connector opens the blueprints of its type and the first unlocked part hangs detached in
// front of it; holding the force on the background attaches it (+10 force points); the saved ship has it;
// holding the force on the part's brick takes it off again; holding the delete button breaks the ship apart and
// reopens the core picker. No hold logs an exception.
[Collection("Engine")]
public class BuilderPartsTest : IDisposable
{
	readonly string m_dataPath = BuilderScene.Start();
	public void Dispose() { BuilderScene.End(m_dataPath); }

	[Fact]
	public void APartIsPickedAttachedByForceAndSaved()
	{
		var camera = MissionsScene.MainCamera();
		var cores = BuilderScene.CorePicker(camera);
		var picker = BuilderScene.Parts(cores);
		var model = cores.modelRoot;
		EngineHost.Step(); // the scene has started when the ship arrives
		model.LoadSpecification("{\"Core\":{\"Model\":\"XW_Core\",\"Connectors\":{}}}");
		Assert.True(EngineHost.RunUntil(() => cores.transition.BuilderActive.Value, 600));
		int points = ForcePointsManager.Instance.totalForcePoints();

		var connector = model.GetConnectors(ModelSegmentType.L_Wing).Single();
		BuilderScene.Tap(camera.WorldToScreenPoint(connector.position));
		Assert.True(ModelSegment.GetContainer(connector).Selected.Value);
		Assert.True(EngineHost.RunUntil(() => ModelSegment.GetCurrentPrefab(connector) != null, 600));
		Assert.True(picker.Visible.Value);
		Assert.Contains("XW_L_Wing_03", picker.Prefabs.Value); // listed, locked
		Assert.True(picker.IsLocked("XW_L_Wing_03"));
		Assert.False(picker.IsLocked(ModelSegment.GetCurrentPrefab(connector)));
		Assert.False(ModelSegment.IsAttached(connector));

		Assert.True(BuilderScene.Hold(new Vector3(1200f, 650f, 0f), () => ModelSegment.IsAttached(connector))); // on the background, away from the ship
		Assert.Equal(points + 10, ForcePointsManager.Instance.totalForcePoints());
		var wing = ModelSegment.GetCurrentPrefab(connector);
		Assert.Contains(wing, model.SaveSpecification().allPartsDictionary().Values.Select(x => x.fileName));

		// A second later, a finger put on the wing's brick and held there takes the wing off again (+10 force points).
		EngineHost.Run(60);
		var brick = ModelSegment.GetCurrentSegment(connector).Model.Value.Find("Brick 2");
		Assert.True(BuilderScene.Hold(camera.WorldToScreenPoint(brick.position), () => !ModelSegment.IsAttached(connector)));
		Assert.True(EngineHost.RunUntil(() => ModelSegment.IsEmpty(connector), 60));
		Assert.Equal(points + 20, ForcePointsManager.Instance.totalForcePoints());
		Assert.DoesNotContain(wing, model.SaveSpecification().allPartsDictionary().Values.Select(x => x.fileName));

		// Holding the delete button breaks the whole ship into bricks and the core picker opens.
		var force = cores.transition.force;
		var physics = cores.transition.physics;
		int bricks = model.GetComponentsInChildren<MeshFilter>().Length;
		Input.SetMouseButton(0, true); // the finger on the button
		BuilderScene.Press(force.deleteButton, true);
		Assert.DoesNotContain("Exception", CoreScene.Errors(() => Assert.True(EngineHost.RunUntil(() => force.power.Value >= 1f, 600))));
		BuilderScene.Press(force.deleteButton, false);
		Input.SetMouseButton(0, false);
		Assert.True(EngineHost.RunUntil(() => model.Model.Value == null, 300));
		var popped = physics.detachedContainer.GetComponentsInChildren<ModelPhysics.DetachedBrick>().Where(x => x.type != ModelSegmentType.L_Wing).ToArray(); // not the wing's, popped before
		Assert.Equal(bricks, popped.Length); // every brick popped off on its own body
		Assert.All(popped, x => Assert.True(x.body.velocity.magnitude > 1f));
		Assert.True(EngineHost.RunUntil(() => cores.transition.PickerActive.Value, 3000));
		Assert.Equal(0, physics.detachedContainer.childCount); // the bricks are cleared as the picker opens
	}
}
