using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 16: painting lists the ship's colour schemes (add, default, current, the stock ones); picking one paints
// the ship; a colour set on the wheel edits it and is saved; a scheme is cloned and deleted; the saved
// schemes come back for the same materials.
[Collection("Engine")]
public class PaintingTest : IDisposable
{
	readonly string m_dataPath = BuilderScene.Start();
	public void Dispose() { BuilderScene.End(m_dataPath); }

	[Fact]
	public void SchemesArePickedEditedClonedDeletedAndSaved()
	{
		var camera = new GameObject("Main Camera").AddComponent<Camera>();
		camera.tag = "MainCamera";
		var cores = BuilderScene.CorePicker(camera);
		var picker = BuilderScene.Parts(cores);
		var painting = BuilderScene.Painting(picker);
		var colors = painting.m_colorPicker;
		var model = cores.modelRoot;
		EngineHost.Step(); // the scene has started when the ship arrives
		model.LoadSpecification("{\"Core\":{\"Model\":\"XW_Core\",\"Connectors\":{}}}");
		Assert.True(EngineHost.RunUntil(() => cores.transition.BuilderActive.Value, 600));
		EngineHost.Run(30);

		painting.TogglePaintingMode();
		Assert.True(EngineHost.RunUntil(() => colors.gameObject.activeSelf && colors.SchemeListTweenSnapped.Value >= 1f, 300));
		Assert.True(painting.PaintMode.Value);
		var materials = colors.TargetMaterials.Value;
		Assert.NotEmpty(materials);
		int count = colors.Schemes.Value.Count;
		Assert.True(count > 3);

		// Pick the fourth scheme: the ship takes its colours.
		colors.m_schemeList.Snap(3, true);
		EngineHost.Run(120);
		var picked = colors.Schemes.Value[3];
		Assert.Equal(picked.Take(materials.Length), model.ActivePalette.Select(x => x.BrickColor));

		// Edit its first colour on the wheel: saved for these materials.
		var white = BrickColorUtils.GetOrdered().First();
		colors.SetColor(white.ToColor());
		EngineHost.Run(60);
		Assert.Equal(white, colors.Schemes.Value[3][0]);
		Assert.Equal(white, model.ActivePalette[0].BrickColor);
		Assert.Contains(ColorSchemeManager.Instance.LoadColorSchemes(materials), x => x.SequenceEqual(colors.Schemes.Value[3]));

		colors.CloneScheme();
		EngineHost.Run(30);
		Assert.Equal(count + 1, colors.Schemes.Value.Count);
		Assert.Equal(colors.Schemes.Value[3], colors.Schemes.Value[count]);
		colors.m_schemeList.Snap(count, true); // the clone, last in the list
		EngineHost.Run(30);
		Assert.Equal(count, colors.CurrentSchemeIndex.Value);

		colors.DeleteScheme();
		EngineHost.Run(180);
		Assert.Equal(count, colors.Schemes.Value.Count);
		Func<IEnumerable<IList<BrickColor>>, string[]> names = x => x.Select(y => string.Join(",", y.Select(z => z.ToString()).ToArray())).ToArray();
		var listed = names(colors.Schemes.Value.Skip(1)); // all but the empty "add" entry
		BuilderScene.Restart(typeof(ColorSchemeManager));
		Assert.Equal(listed, names(ColorSchemeManager.Instance.LoadColorSchemes(materials)));
	}
}
