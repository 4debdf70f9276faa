using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The parts catalogue and its placeholder prefabs in the builder: a ship's core from the catalogue loads
// into a ModelSegment with its connectors and saved parts, the builder lists only unlocked parts of a type,
// and a part attaches to a free connector.
[Collection("Engine")]
public class ShipPartsTest : IDisposable
{
	readonly string m_dataPath = CoreScene.NewGame();

	public ShipPartsTest()
	{
		CoreScene.StartGameState();
	}

	public void Dispose()
	{
		CoreScene.Delete(m_dataPath);
	}

	[Fact]
	public void CoreLoadsWithItsConnectorsAndAPartAttaches()
	{
		var ship = new GameObject("Ship").AddComponent<ModelSegment>();
		ship.LoadSpecification("{\"Core\":{\"Connectors\":{\"Connector_L_Wing\":{\"Connectors\":{},\"Model\":\"XW_L_Wing\"}},\"Model\":\"XW_Core\"},\"rotation\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1}}");
		EngineHost.Step();

		Assert.Equal("XW_Core", ship.Model.Value.name);
		Assert.Equal(new[] { "Connector_L_Wing", "Connector_R_Wing" }, ship.Connectors.Select(x => x.name).OrderBy(x => x).ToArray());
		var leftWing = ModelSegment.GetCurrentSegment(ship.GetConnectors(ModelSegmentType.L_Wing).Single());
		Assert.Equal("XW_L_Wing", leftWing.CurrentPrefab);
		Assert.Equal(4, leftWing.Connectors.Count);

		var wings = ship.ListPrefabs(ModelSegmentType.R_Wing, includeLockedParts: false);
		Assert.Contains("XW_R_Wing", wings);
		Assert.DoesNotContain("XW_R_Wing_02", wings);

		var rightConnector = ship.GetConnectors(ModelSegmentType.R_Wing).Single();
		ship.SetConnectorPrefab(rightConnector, "XW_R_Wing");
		EngineHost.Step();
		Assert.Equal("XW_R_Wing", ModelSegment.GetCurrentPrefab(rightConnector));
		Assert.Equal(ModelSegmentType.R_Wing, ModelSegment.GetCurrentSegment(rightConnector).type.Value);

		var parts = ship.SaveSpecification(attachedOnly: false).allPartsDictionary();
		Assert.Equal(new[] { "XW_Core", "XW_L_Wing", "XW_R_Wing" }, parts.Values.Select(x => x.fileName).OrderBy(x => x).ToArray());
	}
}
