using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// The mission bay's scenes: a fresh engine and data folder with the game's managers (GameStateManager, SoundManager)
// as a scene load from the hangar would leave them, and the objects each missions scene holds with the fields its
// scripts read.
public static class MissionsScene
{
	/// <summary>A fresh start on a new device in the given level, the history leading there given as debugPath.</summary>
	public static GameStateManager Begin(string dataPath, string level, params Scene[] history)
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = dataPath;
		CoreScene.Forget(typeof(ForcePointsManager), typeof(CharactersManager), typeof(MissionsManager), typeof(PartsManager));
		typeof(MissionsOverviewController).GetField("missions", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		Application.LoadLevel(level);
		EngineHost.Step();
		var game = CoreScene.StartGameState(history);
		new GameObject("SoundManager").AddComponent<SoundManager>();
		return game;
	}

	public static bool Loaded(string level)
	{
		return Application.loadedLevelName == level && !GameStateManager.instance.IsCurrentlyLoading;
	}

	public static GameObject Make(string name, Vector3 position = default(Vector3), Transform parent = null)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = position;
		return go;
	}

	public static T Ui<T>(string name, Transform parent = null) where T : Component
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	public static Camera MainCamera()
	{
		var cam = Make("Main Camera", new Vector3(0, 0, -10));
		cam.tag = "MainCamera";
		return cam.AddComponent<Camera>();
	}

	/// <summary>A ship holder as the scenes have it: a ModelSegment that loads the ship and the ShipContainer showing it.</summary>
	public static ShipContainer ShipContainer(Vector3 position)
	{
		var go = Make("ShipContainer", position);
		go.AddComponent<ModelSegment>();
		return go.AddComponent<ShipContainer>();
	}

	/// <summary>A finger tap at a screen point, over two frames.</summary>
	public static void Tap(Vector3 screenPoint)
	{
		Input.SetMousePosition(screenPoint);
		Input.SetMouseButton(0, true);
		EngineHost.Step();
		Input.SetMouseButton(0, false);
		EngineHost.Step();
	}

	/// <summary>The mission bay: the camera, spawn points for three figures, the hovering ship and the counters.</summary>
	public static MissionsOverviewController OpenOverview(out Camera camera)
	{
		camera = MainCamera();
		var overview = Make("MissionsOverview").AddComponent<MissionsOverviewController>();
		overview.spawnPoints = new[] { -3f, 0f, 3f }.Select(x => Make("Spawn", new Vector3(x, -1, 10))).ToArray();
		overview.shipContainer = ShipContainer(new Vector3(0, 4, 20));
		overview.cameraSwipeController = camera.gameObject.AddComponent<CameraSwipeController>();
		foreach (var field in typeof(MissionsOverviewController).GetFields().Where(f => f.FieldType == typeof(Text)))
			field.SetValue(overview, Ui<Text>(field.Name));
		EngineHost.Step();
		return overview;
	}
}
