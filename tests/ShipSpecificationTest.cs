/*
 * Loads a fixed ship specification into a ModelSegment, steps the engine so the parts are built,
 * and compares what SaveSpecification returns against the parsed text. AssertSame does the
 * comparison, recursing through the connectors. It checks models, saved palette colours and
 * connector names, not text. A second test checks that a connector's sprite material takes its
 * type's default texture, and the active one once selected. Each test resets the engine and adds a
 * GameStateManager before building the segment.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// A ship's specification: loaded into a ModelSegment (nested parts, palettes, only the named connectors filled) it
// saves back the same; a part hanging unattached counts only where unattached parts are asked for; connector sprites.
[Collection("Engine")]
public class ShipSpecificationTest
{
	/// <summary>
	/// The core fills three connectors: engine, gun 1 and left wing. The left wing holds two nested
	/// parts, and the core and the left wing each carry one palette entry. The right wing connector
	/// is left unnamed.
	/// </summary>
	const string SHIP = "{\"Core\":{\"Connectors\":{"
		+ "\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"OB1_Engine\",\"Palette\":[]},"
		+ "\"Connector_Gun 1\":{\"Connectors\":{},\"Model\":\"Tie_Gun\",\"Palette\":[]},"
		+ "\"Connector_L_Wing\":{\"Connectors\":{"
		+ "\"Connector_Flap 1\":{\"Connectors\":{},\"Model\":\"OB1_Flap\",\"Palette\":[]},"
		+ "\"Connector_Gun\":{\"Connectors\":{},\"Model\":\"OB1_Gun\",\"Palette\":[]}},"
		+ "\"Model\":\"OB1_L_Wing\",\"Palette\":[{\"MaterialName\":\"Mat 1\",\"OriginalColor\":{\"r\":124,\"g\":124,\"b\":124,\"a\":255},\"SavedColor\":{\"r\":181,\"g\":36,\"b\":29,\"a\":255}}]}},"
		+ "\"Model\":\"OB1_Core\",\"Palette\":[{\"MaterialName\":\"Mat 2\",\"OriginalColor\":{\"r\":84,\"g\":84,\"b\":84,\"a\":255},\"SavedColor\":{\"r\":1,\"g\":70,\"b\":145,\"a\":255}}]},"
		+ "\"rotation\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1}}";

	[Fact]
	public void ALoadedShipSavesBackAsItsSpecification()
	{
		EngineHost.Reset();
		new GameObject("game").AddComponent<GameStateManager>();
		var root = new GameObject("ship").AddComponent<ModelSegment>();
		// A sprite entry for each connector type the ship uses. The sprite prefab's renderer gets
		// a material so the connector sprites have one to show.
		var types = new[] { ModelSegmentType.Engine, ModelSegmentType.Gun, ModelSegmentType.Flap, ModelSegmentType.L_Wing, ModelSegmentType.R_Wing };
		var sprite = new GameObject("connector sprite");
		sprite.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		root.spriteSettings = new SpriteSettings {
			prefab = sprite,
			connectorTextures = types.Select(t => new ModelTypeSprite { type = t }).ToArray()
		};

		// The step lets the loaded parts build before the ship is saved or its connectors are
		// counted.
		root.LoadSpecification(SHIP);
		EngineHost.Step();

		// The comparison is made against the parsed text, not the string, so key order and
		// formatting don't matter.
		var expected = ModelSpecification.FromJson(SHIP).Core;
		AssertSame(expected, root.SaveSpecification().Core);
		// Only the connectors the specification names are filled.
		Assert.Equal(6, root.Connectors.Count);
		var rightWing = root.Connectors.First(x => x.name == "Connector_R_Wing");
		Assert.True(ModelSegment.IsEmpty(rightWing));

		// A part put on a free connector hangs there unattached: the saved ship leaves it out, the live stats count it.
		root.SetConnectorPrefab(rightWing, "OB1_R_Wing");
		// After the step the right wing part is built on the connector. The default save still
		// matches the specification, and only attachedOnly: false lists it under its connector's
		// name.
		EngineHost.Step();
		Assert.Equal(ModelSegmentType.R_Wing, ModelSegment.GetCurrentSegment(rightWing).type.Value);
		AssertSame(expected, root.SaveSpecification().Core);
		Assert.Equal("OB1_R_Wing", root.SaveSpecification(attachedOnly: false).Core.Connectors["Connector_R_Wing"].Model);
	}

	[Fact]
	public void AConnectorSpriteShowsItsTypeTextureAndTheActiveOneWhenSelected()
	{
		EngineHost.Reset();
		new GameObject("game").AddComponent<GameStateManager>();
		var root = new GameObject("ship").AddComponent<ModelSegment>();
		var sprite = new GameObject("connector sprite");
		sprite.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		// Two distinct textures, so Assert.Same can tell which one the material shows.
		var wing = new ModelTypeSprite { type = ModelSegmentType.R_Wing, textureDefault = new Texture2D(1, 1), textureActive = new Texture2D(1, 1) };
		root.spriteSettings = new SpriteSettings { prefab = sprite, connectorTextures = new[] { wing } };
		root.LoadSpecification(SHIP);
		EngineHost.Step();

		var container = root.Connectors.First(x => x.name == "Connector_R_Wing").GetComponent<ConnectorContainer>();
		var material = container.sprite.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.Same(wing.textureDefault, material.mainTexture);
		// The step lets the selection change reach the sprite's material before it is checked.
		container.Selected.Value = true;
		EngineHost.Step();
		Assert.Same(wing.textureActive, material.mainTexture);
	}

	/// <summary>
	/// Only the model, the SavedColor values in order and the sorted connector names are compared.
	/// MaterialName and OriginalColor are not. The key check runs before the recursion, so a
	/// missing connector fails there.
	/// </summary>
	static void AssertSame(ModelSegmentSpecification expected, ModelSegmentSpecification actual)
	{
		Assert.Equal(expected.Model, actual.Model);
		Assert.Equal(expected.Palette.Select(x => x.SavedColor), actual.Palette.Select(x => x.SavedColor));
		Assert.Equal(expected.Connectors.Keys.OrderBy(x => x), actual.Connectors.Keys.OrderBy(x => x));
		foreach (var connector in expected.Connectors)
			AssertSame(connector.Value, actual.Connectors[connector.Key]);
	}
}
