using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// What the builder and garage scenes hold in every test: a fresh save folder, the game's managers, and
// small UI pieces built the way the scenes have them.
public static class BuilderScene
{
	/// <summary>A fresh run that has come to the builder's scene along the given scenes (without transitions).</summary>
	public static string Start(params Scene[] path)
	{
		EngineHost.Reset();
		var dataPath = Path.Combine(Path.GetTempPath(), "builder-test-" + Guid.NewGuid().ToString("N"));
		EngineHost.PersistentDataPath = dataPath;
		// Singletons survive a reset; a new run of the game builds them again from the save folder.
		foreach (var type in new[] { typeof(PartsManager), typeof(ColorSchemeManager), typeof(ForcePointsManager) })
			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
				if (field.FieldType == type) field.SetValue(null, null);
		var game = new GameObject("GameStateManager").AddComponent<GameStateManager>();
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
		var model = new GameObject("Core").AddComponent<ModelSegment>();
		var transition = new GameObject("Transition").AddComponent<CoreSelectionTransition>();
		var force = ForceWithoutConnectors();
		var physics = new GameObject("Physics").AddComponent<ModelPhysics>();
		physics.cores = transition;
		physics.force = force;
		physics.rootSegment = model;
		physics.detachedContainer = new GameObject("Detached").transform;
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
		transition.shipTransform = model.transform;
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

	/// <summary>A force controller with its vignette and progress bar but no connector input: only its fake force runs.</summary>
	public static ForceController ForceWithoutConnectors()
	{
		var force = new GameObject("Force").AddComponent<ForceController>();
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
		painting.m_colorPicker = paintingObject.AddComponent<PaintingColorPicker>();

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
		Input.SetMousePosition(new Vector3(600f, 400f, 0f));
		Input.SetMouseButton(0, true);
		bool attached = EngineHost.RunUntil(() => ModelSegment.IsAttached(connector), 600);
		Input.SetMouseButton(0, false);
		EngineHost.Run(30);
		return attached;
	}
}
