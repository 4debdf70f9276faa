using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// What the builder and garage scenes hold in every test: a fresh save folder, the game's managers, and
// small UI pieces built the way the scenes have them.
public static class BuilderScene
{
	/// <summary>A fresh run that has come to the builder's scene along the given scenes (without transitions).</summary>
	public static string Start(params Scene[] path)
	{
		EngineHost.Reset();
		var dataPath = CoreScene.NewDataPath("builder-test");
		EngineHost.PersistentDataPath = dataPath;
		// Singletons survive a reset; a new run of the game builds them again from the save folder.
		Restart(typeof(PartsManager), typeof(ColorSchemeManager), typeof(ForcePointsManager));
		var game = CoreScene.StartGameState();
		foreach (var scene in path)
		{
			game.loadScene(scene, GameStateManager.LoadingScreenMode.None, useTransition: false);
			EngineHost.RunUntil(() => !game.IsCurrentlyLoading, 100);
		}
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		// The sound manager holds a source for every sound event, as the scenes' prefab does.
		var sounds = new GameObject("SoundManager");
		foreach (SoundEvent e in Enum.GetValues(typeof(SoundEvent)))
		{
			var source = new GameObject(e.ToString());
			source.transform.SetParent(sounds.transform, false);
			source.AddComponent<AudioSource>();
			var variant = new GameObject("Variant");
			variant.transform.SetParent(source.transform, false);
			variant.AddComponent<AudioSource>();
			source.AddComponent<SoundEventSource>().soundEvent = e;
		}
		sounds.AddComponent<SoundManager>();
		// The config manager's settings without its start (that fetches the remote config).
		var config = new GameObject("ConfigManager");
		config.SetActive(false);
		ConfigManager.instance = config.AddComponent<ConfigManager>();
		return dataPath;
	}

	/// <summary>A new run of the game for these singletons: they are built again from the save folder.</summary>
	public static void Restart(params Type[] managers)
	{
		CoreScene.Forget(managers);
	}

	public static void End(string dataPath)
	{
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
	}

	public static RectTransform Rect(string name, Vector2 size, Transform parent = null)
	{
		var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		if (parent != null) rt.SetParent(parent, false);
		rt.sizeDelta = size;
		return rt;
	}

	public static Button Button(string name, Transform parent = null)
	{
		var button = Rect(name, new Vector2(10, 10), parent).gameObject.AddComponent<Button>();
		return button;
	}

	/// <summary>A horizontal snap list over a scroll view 100 wide; its content is filled by the caller.</summary>
	public static SnapScrollList SnapList(out ScrollRect scroll)
	{
		var view = Rect("List", new Vector2(100, 50));
		scroll = view.gameObject.AddComponent<ScrollRect>();
		scroll.content = Rect("Content", new Vector2(100, 50), view);
		var list = view.gameObject.AddComponent<SnapScrollList>();
		list.Vertical.Value = false;
		return list;
	}

	/// <summary>The core picker and what it drives: the model root "Core", the zoom transition between picker
	/// and builder, a force controller without connectors, the brick physics and the rotation.</summary>
	public static UICoreList CorePicker(Camera camera)
	{
		var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
		// The ship's root sits on its own connector container (the one the delete button aims at).
		var ship = new GameObject("Ship").transform;
		var rootContainer = new GameObject("Core").AddComponent<ConnectorContainer>();
		rootContainer.transform.SetParent(ship, false);
		rootContainer.selectable = true;
		var model = rootContainer.gameObject.AddComponent<ModelSegment>();
		rootContainer.parentSegment = model;
		model.gameObject.AddComponent<ModelSegmentMeshColliderTracker>(); // colliders on the bricks
		var transition = new GameObject("Transition").AddComponent<CoreSelectionTransition>();
		var force = ForceWithoutConnectors(camera);
		var physics = new GameObject("Physics").AddComponent<ModelPhysics>();
		physics.cores = transition;
		physics.force = force;
		physics.rootSegment = model;
		physics.detachedContainer = new GameObject("Detached").transform;
		physics.floors = new[] { new GameObject("Floor").transform }; // the builder's floor, below the ship
		physics.floors[0].position = Vector3.down * 2f;
		physics.m_camera = camera;
		var brick = new[] { Resources.Load<AudioClip>("Sounds/brick") };
		physics.soundFxCollideAudioClips = physics.soundFxDecomposeAudioClips = physics.soundFxDetachAudioClips = brick;
		var rotation = model.gameObject.AddComponent<TouchGlobeRotation>();
		rotation.m_camera = camera;

		transition.modelRoot = model;
		transition.rotation = rotation;
		transition.force = force;
		transition.physics = physics;
		transition.pickerCanvas = canvas;
		transition.shipTransform = ship;
		transition.shipTransformTarget = new GameObject("Ship target").transform;
		transition.shadowCaster = new GameObject("Shadow").transform;
		transition.m_backgroundCamera = camera;
		transition.m_transparentCoreCamera = new GameObject("Transparent cores").AddComponent<Camera>();
		transition.viewportRelativePositioning = new GameObject("Anchor").AddComponent<ViewportRelativePositioning>();

		ScrollRect scroll;
		var list = SnapList(out scroll);
		list.transform.SetParent(canvas.transform, false);
		var coreList = list.gameObject.AddComponent<UICoreList>();
		coreList.m_camera = camera;
		coreList.snapScrollList = list;
		coreList.transition = transition;
		coreList.modelRoot = model;
		coreList.scrollContainer = scroll;
		coreList.scrollContents = scroll.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		scroll.content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		var item = Rect("Core item", new Vector2(100, 50));
		Rect("Name", Vector2.one, item).gameObject.AddComponent<Text>();
		Button("Pick", item);
		Rect("Locked", Vector2.one, item).gameObject.AddComponent<Image>();
		coreList.coreItemPrefab = item;
		coreList.coreContainer = new GameObject("Cores").transform;
		coreList.coreWrapperPrefab = new GameObject("Core wrapper").transform;
		coreList.m_indicatorNew = new GameObject("New").AddComponent<CanvasGroup>();
		coreList.m_indicatorText = new GameObject("Count").AddComponent<TMPro.TextMeshProUGUI>();
		coreList._leftArrow = Button("Left");
		coreList._rightArrow = Button("Right");
		coreList.editor = new GameObject("Editor");
		coreList.editor.SetActive(false);
		coreList.schemeEditor = new GameObject("Scheme editor");
		coreList.schemeEditor.SetActive(false);
		transition.coreList = coreList;
		return coreList;
	}

	/// <summary>A force controller on the main camera, as the scenes have it, with its vignette and progress bar
	/// but no connector input: only its fake force runs.</summary>
	public static ForceController ForceWithoutConnectors(Camera camera)
	{
		var force = camera.gameObject.AddComponent<ForceController>();
		force.vignette = new GameObject("Vignette").AddComponent<RawImage>();
		force.vignette.material = new Material((Shader)null);
		force.progressBarTransform = new GameObject("Progress").transform;
		return force;
	}

	/// <summary>The builder's parts tools on the core picker's scene: connector icons on the model, the connector
	/// selection, the blueprint list, and the force wired to them (painting stays closed).</summary>
	public static BlueprintPicker Parts(UICoreList cores)
	{
		var model = cores.modelRoot;
		var types = new[] { ModelSegmentType.Engine, ModelSegmentType.Gun, ModelSegmentType.Flap, ModelSegmentType.L_Wing, ModelSegmentType.R_Wing };
		var icon = new GameObject("Connector icon");
		icon.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		icon.GetComponent<MeshRenderer>().sharedMaterial.SetVector("ScreenSize", Vector4.one * 0.03f); // the icon's size on screen
		model.spriteSettings = new SpriteSettings { prefab = icon, connectorTextures = types.Select(t => new ModelTypeSprite { type = t }).ToArray() };

		var paintingObject = new GameObject("Painting");
		paintingObject.SetActive(false);
		var painting = paintingObject.AddComponent<PaintingModeController>();
		var colorPickerObject = new GameObject("Color picker", typeof(RectTransform));
		colorPickerObject.SetActive(false);
		painting.m_colorPicker = colorPickerObject.AddComponent<PaintingColorPicker>();

		ScrollRect scroll;
		var list = SnapList(out scroll);
		scroll.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		scroll.content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		var picker = list.gameObject.AddComponent<BlueprintPicker>();
		var item = Rect("Blueprint", new Vector2(100, 50));
		item.gameObject.SetActive(false);
		item.gameObject.AddComponent<Button>();
		var blueprint = item.gameObject.AddComponent<BlueprintItem>();
		blueprint.m_picker = picker;
		blueprint.m_image = Rect("Image", Vector2.one, item).gameObject.AddComponent<Image>();
		blueprint.m_text = Rect("Name", Vector2.one, item).gameObject.AddComponent<Text>();
		blueprint.m_newIndicator = Rect("New", Vector2.one, item).gameObject.AddComponent<Image>();
		blueprint.m_lockedIndicator = Rect("Locked", Vector2.one, item).gameObject.AddComponent<Image>();

		var selection = new GameObject("Selection").AddComponent<ConnectorSelection>();
		var force = cores.transition.force;
		selection.modelRoot = model;
		selection.touchHandler = cores.transition.rotation;
		selection.force = force;
		selection.paintingController = painting;
		selection.blueprintPicker = picker;
		selection.m_camera = cores.m_camera;
		picker.m_rootSegment = model;
		picker.m_list = list;
		picker.m_itemPrefab = item.gameObject;
		picker.m_selection = selection;
		picker.m_camera = cores.m_camera;
		force.m_camera = cores.m_camera;
		force.touchRotation = cores.transition.rotation;
		force.connectorSelection = selection;
		force.physics = cores.transition.physics;
		force.coreSelectionTransition = cores.transition;
		force.paintingController = painting;
		force.deleteButton = Button("Delete ship");
		return picker;
	}

	/// <summary>A finger (the mouse) pressed and lifted at a point of the screen.</summary>
	public static void Tap(Vector3 position)
	{
		Input.SetMousePosition(position);
		Input.SetMouseButton(0, true);
		EngineHost.Run(3);
		Input.SetMouseButton(0, false);
		EngineHost.Run(3);
	}

	/// <summary>A tap on a connector's icon, a swipe of the blueprint list to the part (when named), then the force
	/// held on the background until the part is attached there.</summary>
	public static bool AttachByForce(BlueprintPicker picker, Transform connector, string part = null)
	{
		Tap(picker.m_camera.WorldToScreenPoint(connector.position));
		if (!EngineHost.RunUntil(() => ModelSegment.GetCurrentPrefab(connector) != null, 600)) return false;
		if (part != null)
		{
			picker.m_list.Snap(picker.Prefabs.Value.IndexOf(part));
			if (!EngineHost.RunUntil(() => ModelSegment.GetCurrentPrefab(connector) == part, 600)) return false;
		}
		return Hold(new Vector3(1200f, 650f, 0f), () => ModelSegment.IsAttached(connector)); // on the background, away from the ship
	}

	/// <summary>A finger held at a point of the screen until the condition holds (600 frames at most), then lifted;
	/// no exception may be logged meanwhile (the engine logs those its loop catches).</summary>
	public static bool Hold(Vector3 position, Func<bool> until)
	{
		Input.SetMousePosition(position);
		Input.SetMouseButton(0, true);
		bool held = false;
		Assert.DoesNotContain("Exception", CoreScene.Errors(() => held = EngineHost.RunUntil(until, 600)));
		Input.SetMouseButton(0, false);
		EngineHost.Run(30);
		return held;
	}

	static RawImage Raw(string name, Transform parent) { return Rect(name, new Vector2(10, 10), parent).gameObject.AddComponent<RawImage>(); }

	/// <summary>Opens the painting tools of the parts scene: the scheme list, the colour wheel with its four
	/// quadrants, the colour list and the delete-by-force button, all in a canvas.</summary>
	public static PaintingModeController Painting(BlueprintPicker picker)
	{
		var painting = picker.m_selection.paintingController;
		var colors = painting.m_colorPicker;
		var canvas = new GameObject("Paint canvas", typeof(RectTransform)).AddComponent<Canvas>();
		colors.transform.SetParent(canvas.transform, false);
		painting.m_modelRoot = picker.m_rootSegment;
		painting.m_blueprintPicker = picker;
		painting.m_backgroundPressButton = Button("Background");
		painting.m_paintButton = new GameObject("Paint");
		painting.m_buildingButton = new GameObject("Build");

		var wheelHolder = Rect("Wheel holder", new Vector2(200, 200), colors.transform);
		var wheel = Rect("Wheel", new Vector2(200, 200), wheelHolder).gameObject.AddComponent<SnapWheel>();
		wheel.gameObject.AddComponent<Button>();
		wheel.m_target = Rect("Target", new Vector2(200, 200), wheel.transform);
		colors.m_wheel = wheel;
		colors.m_sectors = Enumerable.Range(0, 4).Select(i => Raw("Quadrant " + i, wheel.m_target)).ToArray();
		colors.m_pickerWheelBackground = Raw("Wheel background", wheel.transform);
		colors.m_pickerWheelGradient = Raw("Wheel gradient", wheel.transform);
		colors.m_pickerWheelBackgroundScale = new[] { colors.m_pickerWheelBackground.transform };

		ScrollRect scroll;
		colors.m_colorList = SnapList(out scroll);
		colors.m_colorList.transform.SetParent(colors.transform, false);
		scroll.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		scroll.content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		var colorItem = Rect("Color", new Vector2(100, 50)).gameObject.AddComponent<PaintingColorPickerItem>();
		colorItem.gameObject.SetActive(false);
		colorItem.m_colorPicker = colors;
		colorItem.m_background = Rect("Background", Vector2.one, colorItem.transform);
		colorItem.m_colorImage = Rect("Image", Vector2.one, colorItem.transform).gameObject.AddComponent<Image>();
		colorItem.m_activeGlowImage = Rect("Glow", Vector2.one, colorItem.transform).gameObject.AddComponent<Image>();
		colorItem.m_button = colorItem.gameObject.AddComponent<Button>();
		colors.m_colorListItemPrefab = colorItem;

		colors.m_schemeList = SnapList(out scroll);
		colors.m_schemeList.transform.SetParent(colors.transform, false);
		scroll.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		scroll.content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		var schemeItem = Rect("Scheme", new Vector2(100, 50)).gameObject.AddComponent<PaintingSchemeItem>();
		schemeItem.gameObject.SetActive(false);
		schemeItem.m_colorPicker = colors;
		schemeItem.m_background = Raw("Background", schemeItem.transform);
		schemeItem.m_button = schemeItem.gameObject.AddComponent<Button>();
		schemeItem.m_wheelObject = Rect("Wheel", Vector2.one, schemeItem.transform).gameObject;
		schemeItem.m_addObject = Rect("Add", Vector2.one, schemeItem.transform).gameObject;
		schemeItem.m_sectors = Enumerable.Range(0, 4).Select(i => Raw("Sector " + i, schemeItem.m_wheelObject.transform)).ToArray();
		colors.m_schemeListItemPrefab = schemeItem;

		colors.m_schemeHighlight = Raw("Highlight", colors.transform);
		colors.m_cloneButton = new GameObject("Clone");
		colors.m_forceDeleteButton = Button("Delete scheme", colors.transform);
		colors.m_forceController = picker.m_selection.force;
		painting.gameObject.SetActive(true);
		colors.gameObject.SetActive(true);
		return painting;
	}

	/// <summary>A finger put down on (true) or lifted from (false) a UI element.</summary>
	public static void Press(Component target, bool down)
	{
		var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
		if (down) UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerDownHandler>(target.gameObject, pointer, (h, d) => h.OnPointerDown((UnityEngine.EventSystems.PointerEventData)d));
		else UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerUpHandler>(target.gameObject, pointer, (h, d) => h.OnPointerUp((UnityEngine.EventSystems.PointerEventData)d));
	}
}
