using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the builder rests on: a connector or part takes the first segment type its name holds (enum
// order, any case); a locked part counts as unlocked while the current mission gives or uses it; a part's
// palette lists the configured materials first, then its most used plain "Mat N" materials.
[Collection("Engine")]
public class ShipRulesTest : IDisposable
{
	readonly string m_dataPath = BuilderScene.Start();
	public void Dispose() { BuilderScene.End(m_dataPath); }

	[Fact]
	public void NamesMatchTheFirstSegmentTypeTheyHold()
	{
		Func<string, ModelSegmentType> connector = name => ModelSegment.GetConnectorType(new GameObject(name).transform);
		Assert.Equal(ModelSegmentType.L_Wing, connector("Connector_L_Wing 2"));
		Assert.Equal(ModelSegmentType.R_Wing, connector("connector_r_wing"));
		Assert.Equal(ModelSegmentType.Flap, connector("Connector_Front_Flap")); // Flap comes before Front
		Assert.Equal(ModelSegmentType.None, connector("Connector_Antenna"));
		Assert.Equal(ModelSegmentType.Core, ModelSegment.GetPrefabType("XW_Core_Connectors"));
		Assert.Equal(ModelSegmentType.Engine, ModelSegment.GetPrefabType("Tie_Engine_06"));
		Assert.Null(ModelSegment.GetPrefabType("Antenna"));
		Assert.Equal(ModelSegmentType.Core, ModelSegment.GetPrefabType(new GameObject("Antenna").transform));
	}

	[Fact]
	public void ALockedPartIsUsableWhileTheCurrentMissionRewardsIt()
	{
		var mission = MissionsManager.Instance.allMissions().First(x => x.RewardParts.Any(y => PartsManager.Instance.isPartLocked(y.fileName)));
		var reward = mission.RewardParts.First(x => PartsManager.Instance.isPartLocked(x.fileName)).fileName;
		var holder = new GameObject("Blueprints");
		holder.SetActive(false);
		var picker = holder.AddComponent<BlueprintPicker>();

		Assert.True(picker.IsLocked(reward));
		GameStateManager.instance.currentMission = mission;
		Assert.False(picker.IsLocked(reward));
		GameStateManager.instance.currentMission = null;
		Assert.True(picker.IsLocked(reward));
	}

	[Fact]
	public void PaletteTakesConfiguredMaterialsFirstThenPlainOnes()
	{
		var core = UnityEngine.Object.Instantiate(ModelSegment.LoadPrefab(ModelSegment.PREFAB_ASSET_PATH_DEFAULT, "XW_Core"));
		var renderers = core.GetComponentsInChildren<MeshRenderer>(); // its bricks: Mat 1, 2, 3, 13
		var material = new Material(renderers[0].sharedMaterial);
		material.color = new Color(1f, 0f, 0f, 0.5f); // see-through: not a paintable material
		renderers[0].sharedMaterial = material;

		Func<ModelSegmentColorScheme.PaletteEntry[], string[]> names = x => x.Select(y => y.MaterialName).ToArray();
		Assert.Equal(new[] { "Mat 2", "Mat 3", "Mat 13" }, names(ModelSegmentColorScheme.ExtractPalette(renderers)));

		var config = ScriptableObject.CreateInstance<ColorSchemeConfig>();
		config.ConfigJson = "{}";
		config.MaterialsForParts.Value = new System.Collections.Generic.Dictionary<string, string[]> { { "XW_Core", new[] { "Mat 13", "Mat 1" } } };
		Assert.Equal(new[] { "Mat 13", "Mat 2" }, names(ModelSegmentColorScheme.ExtractPalette(renderers, 2, true, config, "XW_Core")));
	}
}
