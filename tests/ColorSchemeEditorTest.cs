/*
 * Sets up the core picker and parts tools through BuilderScene, adds a ColorSchemeEditor with
 * hand-built views, loads a ship with one core, and then drives the editor only through its
 * buttons' onClick handlers while reading its reactive values. The single test depends on its
 * order. The scheme is reordered and the core selected before Apply. The JSON text must show the
 * assignment before Copy, so that the pasted text restores it after Reset.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 17: the colour scheme editor (a tool in the builder) lists the parts' candidate materials, assigns the
// scheme's ordered material list to the selected parts, shows the configuration as JSON, and copies and
// pastes that JSON back after a reset.
[Collection("Engine")]
public class ColorSchemeEditorTest : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each fact, so every test starts a fresh run with its own
	/// save folder, and Dispose deletes that folder.
	/// </summary>
	readonly string m_dataPath = BuilderScene.Start();
	public void Dispose() { BuilderScene.End(m_dataPath); }

	/// <summary>
	/// Every editor button here has this shape: an Image as its target graphic and one Text child
	/// named "Label".
	/// </summary>
	static Button LabelledButton(string name)
	{
		var button = BuilderScene.Button(name);
		button.targetGraphic = button.gameObject.AddComponent<Image>();
		BuilderScene.Rect("Label", Vector2.one, button.transform).gameObject.AddComponent<Text>();
		return button;
	}

	/// <summary>
	/// Each swatch has a text, an image and up/down buttons; the test's buttonDown on the first
	/// scheme swatch moves that entry one place down.
	/// </summary>
	static SchemeEditorSwatch Swatch(string name)
	{
		return new SchemeEditorSwatch {
			text = BuilderScene.Rect(name + " text", Vector2.one).gameObject.AddComponent<Text>(),
			image = BuilderScene.Rect(name + " image", Vector2.one).gameObject.AddComponent<Image>(),
			buttonUp = LabelledButton(name + " up"),
			buttonDown = LabelledButton(name + " down") };
	}

	/// <summary>
	/// Returns the scroll view of a fresh snap list renamed to the given name; the editor fills its
	/// content, one child per listed item.
	/// </summary>
	static ScrollRect List(string name)
	{
		ScrollRect scroll;
		BuilderScene.SnapList(out scroll).name = name;
		return scroll;
	}

	[Fact]
	public void MaterialListsAreAssignedToPartsAndTravelAsJson()
	{
		var camera = new GameObject("Main Camera").AddComponent<Camera>();
		// The tag lets Camera.main find this camera.
		camera.tag = "MainCamera";
		var cores = BuilderScene.CorePicker(camera);
		var picker = BuilderScene.Parts(cores);
		var editor = new GameObject("Scheme editor").AddComponent<ColorSchemeEditor>();
		editor.m_coreSelection = cores.transition;
		editor.m_paintingController = picker.m_selection.paintingController;
		editor.m_blueprintPicker = picker;
		editor.m_tweener = new GameObject("Tween", typeof(RectTransform)).AddComponent<LowPassRectTweener>();
		editor.m_modelRoot = cores.modelRoot;
		// Three configuration views, each with four auto and four read swatches and its two load
		// buttons.
		editor.m_currentConfigurationViews = Enumerable.Range(0, 3).Select(i => new CurrentConfigurationView {
			autoSwatches = Enumerable.Range(0, 4).Select(j => Swatch("Auto " + i + j)).ToArray(),
			readSwatches = Enumerable.Range(0, 4).Select(j => Swatch("Read " + i + j)).ToArray(),
			buttonLoadAuto = LabelledButton("Load auto " + i),
			buttonLoadStored = LabelledButton("Load stored " + i) }).ToArray();
		var materialItem = new GameObject("Material item", typeof(RectTransform));
		var swatch = BuilderScene.Rect("Swatch", Vector2.one, materialItem.transform);
		BuilderScene.Rect("Text", Vector2.one, swatch).gameObject.AddComponent<Text>();
		swatch.gameObject.AddComponent<Image>();
		BuilderScene.Button("Pick", materialItem.transform);
		// Four scheme swatches; the material list's items are copies of the template built just
		// above (swatch with text and image, plus a pick button).
		editor.m_schemeEditorView = new SchemeEditorView {
			materialSwatches = Enumerable.Range(0, 4).Select(i => Swatch("Scheme " + i)).ToArray(),
			materialList = List("Materials"),
			materialListItemTemplate = materialItem };
		var partItem = new GameObject("Part item", typeof(RectTransform));
		BuilderScene.Rect("Title", Vector2.one, partItem.transform).gameObject.AddComponent<Text>();
		BuilderScene.Rect("State", Vector2.one, partItem.transform).gameObject.AddComponent<Text>();
		BuilderScene.Rect("Toggle", Vector2.one, partItem.transform).gameObject.AddComponent<Toggle>();
		BuilderScene.Button("Import", partItem.transform);
		var parts = new PartColoringView {
			buttonSelectNone = LabelledButton("None"), buttonSelectAll = LabelledButton("All"),
			buttonSelectCurrentScheme = LabelledButton("Scheme"), buttonSelectCoreShip = LabelledButton("Core ship"),
			buttonSelectCurrentConfiguration = LabelledButton("Configuration"), buttonSelectLastBlueprint = LabelledButton("Blueprint"),
			buttonSelectCurrentCore = LabelledButton("Core"), partsList = List("Parts"), partsListItemTemplate = partItem,
			buttonApply = LabelledButton("Apply"), buttonReset = LabelledButton("Reset"), buttonImport = LabelledButton("Import") };
		editor.m_partColoringView = parts;
		var json = new JsonEditView {
			panel = new GameObject("Json"), inputField = new GameObject("Json text").AddComponent<InputField>(),
			buttonSave = LabelledButton("Save"), buttonCancel = LabelledButton("Cancel"),
			buttonCopy = LabelledButton("Copy"), buttonPaste = LabelledButton("Paste") };
		editor.m_jsonEditView = json;
		editor.m_buttonEditJson = LabelledButton("Edit json");
		editor.m_buttonSaveConfig = LabelledButton("Save config");

		// One step first, so the components have started before the ship arrives; the next 60
		// frames let the editor gather the loaded parts.
		EngineHost.Step();
		cores.modelRoot.LoadSpecification("{\"Core\":{\"Model\":\"XW_Core\",\"Connectors\":{}}}");
		EngineHost.Run(60);

		// The parts list holds every part; the scheme starts from the materials found on all of them.
		Assert.Contains("XW_Core", editor.AllParts.Select(x => x.Item1));
		Assert.Equal(editor.AllParts.Count, parts.partsList.content.childCount);
		var scheme = editor.SchemeMaterials.Value.Select(x => x.Item1).ToArray();
		Assert.NotEmpty(scheme);
		Assert.All(scheme, x => Assert.StartsWith("Mat ", x));

		// Swap the first two, select the current core and apply: the core's material list is the scheme.
		editor.m_schemeEditorView.materialSwatches[0].buttonDown.onClick.Invoke();
		// For a scheme [A, B, C], buttonDown on swatch 0 gives [B, A, C]: only the first two
		// entries change places.
		var ordered = new[] { scheme[1], scheme[0] }.Concat(scheme.Skip(2)).ToArray();
		Assert.Equal(ordered, editor.SchemeMaterials.Value.Select(x => x.Item1));
		parts.buttonSelectCurrentCore.onClick.Invoke();
		Assert.Equal(new[] { "XW_Core" }, editor.SelectedParts.Value);
		parts.buttonApply.onClick.Invoke();
		Assert.Equal(ordered, editor.MaterialsForParts.Value["XW_Core"]);
		// The JSON text is only checked after five frames, so the editor has had frames to write
		// the assignment into it.
		EngineHost.Run(5);
		Assert.Contains("XW_Core", json.inputField.text);

		// Copy the JSON, reset the part, paste and save: the assignment is back.
		json.buttonCopy.onClick.Invoke();
		// Copy writes the input field's text to the system clipboard, which Paste later reads
		// back.
		Assert.Equal(json.inputField.text, GUIUtility.systemCopyBuffer);
		parts.buttonReset.onClick.Invoke();
		Assert.False(editor.MaterialsForParts.Value.ContainsKey("XW_Core"));
		EngineHost.Run(5);
		Assert.DoesNotContain("XW_Core", json.inputField.text);
		// The JSON panel is opened before pasting; Save then closes it and applies the pasted
		// assignment.
		editor.m_buttonEditJson.onClick.Invoke();
		json.buttonPaste.onClick.Invoke();
		json.buttonSave.onClick.Invoke();
		Assert.False(json.panel.activeSelf);
		Assert.Equal(ordered, editor.MaterialsForParts.Value["XW_Core"]);
	}
}
