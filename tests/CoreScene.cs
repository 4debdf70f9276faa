using System;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>Helpers of the core job tests: a fresh game on its own data folder, and a restart on the same folder.</summary>
static class CoreScene
{
	// The game's singletons live in statics that outlive an engine reset; a restart of the game makes them again.
	static readonly Type[] Singletons =
	{
		typeof(GameStateManager), typeof(ConfigManager), typeof(SoundManager), typeof(LegoIDLogin), typeof(AnalyticsManager),
		typeof(PartsManager), typeof(MissionsManager), typeof(ForcePointsManager), typeof(CharactersManager),
		typeof(PhotoManager), typeof(ColorSchemeManager),
	};

	public static string NewGame()
	{
		string path = Path.Combine(Path.GetTempPath(), "core-test-" + Guid.NewGuid().ToString("N"));
		Restart(path);
		return path;
	}

	public static void Restart(string dataPath)
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = dataPath;
		foreach (Type t in Singletons)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.FieldType == t) f.SetValue(null, null);
	}

	public static void Delete(string dataPath)
	{
		EngineHost.Reset();
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
	}

	public static GameStateManager StartGameState()
	{
		return new GameObject("GameStateManager").AddComponent<GameStateManager>();
	}
}
