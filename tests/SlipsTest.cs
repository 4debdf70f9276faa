using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Rules of single components: the core selection's zoom reaches the picker and comes back; a glow fades every material
// of its renderer, more than it has fade templates, to its alpha times the material's own; a brick leaving the view
// lands on the nearer side plane of the camera wherever the camera stands; the tunnel HUD shows a stored highscore only.
[Collection("Engine")]
public class SlipsTest
{
	[Fact]
	public void CoreSelectionZoomReachesThePickerAndComesBack()
	{
		EngineHost.Reset();
		var transition = new GameObject("transition").AddComponent<CoreSelectionTransition>();
		var picker = transition.PickerActive;
		var builder = transition.BuilderActive;

		transition.Zoomed.Value = true;
		Assert.True(EngineHost.RunUntil(() => picker.Value, 3000));

		transition.Zoomed.Value = false;
		Assert.True(EngineHost.RunUntil(() => builder.Value, 3000));
	}

	[Fact]
	public void GlowFadesMoreMaterialsThanFadeTemplates()
	{
		EngineHost.Reset();
		var brick = new GameObject("brick");
		var renderer = brick.AddComponent<MeshRenderer>();
		var red = new Material((Shader)null) { color = new Color(1f, 0f, 0f, 0.8f) };
		var blue = new Material((Shader)null) { color = Color.blue };
		renderer.sharedMaterials = new[] { red, blue };
		var glow = brick.AddComponent<ModelSegmentGlow>();
		glow.fadeMaterials = new[] { new Material((Shader)null) };

		glow.Alpha = 0.5f;

		var faded = renderer.sharedMaterials;
		Assert.Equal(2, faded.Length);
		Assert.Equal(0.4f, faded[0].color.a, 3);
		Assert.Equal(0.5f, faded[1].color.a, 3);
	}

	[Fact]
	public void BrickLeavesByTheNearerSidePlaneOfAMovedCamera()
	{
		EngineHost.Reset();
		var camera = new GameObject("camera").AddComponent<Camera>();
		camera.transform.position = new Vector3(10f, 2f, -5f);
		var physics = new GameObject("physics").AddComponent<ModelPhysics>();
		physics.m_camera = camera;

		var right = physics.CameraPlanes[1];
		var nearRightEdge = camera.transform.position + new Vector3(3.5f, 0f, 10f);
		Assert.True(right.GetDistanceToPoint(nearRightEdge) > 0f);

		var projected = physics.GetFrustrumProjectedPosition(nearRightEdge);
		Assert.Equal(0f, right.GetDistanceToPoint(projected), 3);
	}

	[Fact]
	public void TunnelHudShowsAStoredHighscoreOnly()
	{
		EngineHost.Reset();
		var hud = new GameObject("hud").AddComponent<TunnelHUDController>();
		hud.hightscoreLabel = new GameObject("highscore").AddComponent<Text>();

		hud.setHighscoreTime(95);
		Assert.True(hud.hightscoreLabel.gameObject.activeSelf);
		Assert.Equal("01:35", hud.hightscoreLabel.text);

		hud.setHighscoreTime(0);
		Assert.False(hud.hightscoreLabel.gameObject.activeSelf);
	}
}
