using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 13: the builder opens on the core picker when no ship is loaded; tapping the centred core loads it into
// the model and zooms back to the builder; a core the parts catalogue does not unlock is refused; Pick
// breaks the ship apart and returns to the picker; Back from a new ship adds it to the garage.
[Collection("Engine")]
public class CorePickerTest : IDisposable
{
	readonly string m_dataPath = BuilderScene.Start(Scene.GARAGE, Scene.BUILDER); // opened from the garage
	public void Dispose() { BuilderScene.End(m_dataPath); }

	[Fact]
	public void ACoreIsPickedLoadedBrokenUpAndSaved()
	{
		// A core prefab in the craft folder that the catalogue does not list: it stays locked.
		var secret = new GameObject("Secret_Core");
		secret.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Mat 1" };
		EngineHost.RegisterResource("Models/Lego/Buildable/Craft/Secret_Core", secret);
		var camera = new GameObject("Main Camera").AddComponent<Camera>();
		camera.tag = "MainCamera";
		var cores = BuilderScene.CorePicker(camera);
		var transition = cores.transition;

		Assert.True(EngineHost.RunUntil(() => transition.PickerActive.Value, 3000));
		Assert.Null(cores.modelRoot.Model.Value);
		Assert.Contains("XW_Core_Connectors", cores.prefabs);
		Assert.DoesNotContain("XW_Core", cores.prefabs); // one entry per core, the free-build one
		Assert.Equal(cores.prefabs.Count, cores.cores.Count);
		int secretIndex = cores.prefabs.IndexOf("Secret_Core");
		Assert.True(cores.locked[secretIndex]);
		Assert.True(cores.lockIndicators[secretIndex].enabled);

		cores.snapScrollList.Snap(secretIndex, true);
		EngineHost.Run(5);
		Assert.Equal(secretIndex, cores.CurrentItem.Value);
		cores.items[secretIndex].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		EngineHost.Run(30);
		Assert.Null(cores.modelRoot.Model.Value);
		Assert.True(transition.PickerActive.Value);

		int tie = cores.prefabs.IndexOf("Tie_Core_Connectors");
		cores.snapScrollList.Snap(tie, true);
		EngineHost.Run(5);
		cores.items[tie].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => transition.BuilderActive.Value, 3000));
		Assert.Equal("Tie_Core_Connectors", cores.modelRoot.CurrentPrefab);
		Assert.False(cores.cores[tie].gameObject.activeSelf);

		// Pick breaks the ship into bricks and opens the picker again.
		transition.Pick();
		Assert.Null(cores.modelRoot.Model.Value);
		Assert.True(EngineHost.RunUntil(() => transition.PickerActive.Value, 3000));
		Assert.True(cores.cores[tie].gameObject.activeSelf);

		int xwing = cores.prefabs.IndexOf("XW_Core_Connectors");
		cores.snapScrollList.Snap(xwing, true);
		EngineHost.Run(5);
		cores.items[xwing].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => transition.BuilderActive.Value, 3000));

		// Back to the garage it came from: the new ship is saved as the current one.
		transition.Back();
		var saved = new StoredSpecificationsManager().userModelSpecifications;
		Assert.Equal("XW_Core_Connectors", saved.Single().Core.Model);
		Assert.Same(GameStateManager.instance.specificationsManager.userModelSpecifications.Last(), GameStateManager.instance.specificationsManager.currentShip);
		Assert.True(GameStateManager.instance.hasCreatedShip());
	}

	[Fact]
	public void ReLayoutLaysTheListContentOutAtOnce()
	{
		ScrollRect scroll;
		BuilderScene.SnapList(out scroll);
		scroll.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		scroll.content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		for (int i = 0; i < 3; i++)
			BuilderScene.Rect("Item " + i, new Vector2(40, 50), scroll.content);

		// Before the engine's own layout pass at the end of the frame.
		ScrollAutoLayoutFix.ReLayout(scroll);
		Assert.Equal(120f, scroll.content.rect.width);
		Assert.Equal(40f, scroll.content.GetChild(1).localPosition.x - scroll.content.GetChild(0).localPosition.x);
		Assert.Same(scroll.transform, scroll.content.parent);
	}
}
