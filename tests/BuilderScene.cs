using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// What the builder and garage scenes hold in every test: a fresh save folder, the game's managers, and
// small UI pieces built the way the scenes have them.
public static class BuilderScene
{
	public static string Start()
	{
		EngineHost.Reset();
		var dataPath = Path.Combine(Path.GetTempPath(), "builder-test-" + Guid.NewGuid().ToString("N"));
		EngineHost.PersistentDataPath = dataPath;
		// Singletons survive a reset; a new run of the game builds them again from the save folder.
		foreach (var type in new[] { typeof(PartsManager), typeof(ColorSchemeManager), typeof(ForcePointsManager) })
			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
				if (field.FieldType == type) field.SetValue(null, null);
		new GameObject("GameStateManager").AddComponent<GameStateManager>();
		new GameObject("SoundManager").AddComponent<SoundManager>();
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
}
