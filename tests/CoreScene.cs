using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Helpers every scene's tests share: a fresh game on its own data folder, a restart on the same folder,
/// singletons forgotten as a new run of the game would, and frames stepped until a condition holds.</summary>
static class CoreScene
{
	// The game's singletons live in statics that outlive an engine reset; a restart of the game makes them again.
	static readonly Type[] Singletons =
	{
		typeof(GameStateManager), typeof(ConfigManager), typeof(SoundManager), typeof(LegoIDLogin), typeof(AnalyticsManager),
		typeof(PartsManager), typeof(MissionsManager), typeof(ForcePointsManager), typeof(CharactersManager),
		typeof(PhotoManager), typeof(ColorSchemeManager),
	};

	public static string NewDataPath(string name)
	{
		return Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
	}

	public static string NewGame()
	{
		string path = NewDataPath("core-test");
		Restart(path);
		return path;
	}

	public static void Restart(string dataPath)
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = dataPath;
		Forget(Singletons);
	}

	/// <summary>A new run of the game for these singletons: they are built again from the data folder.</summary>
	public static void Forget(params Type[] singletons)
	{
		foreach (Type t in singletons)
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

	/// <summary>Steps frames until the condition holds; the servers answer in real time.</summary>
	public static void Until(Func<bool> condition)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
			EngineHost.Step();
			Thread.Sleep(1);
		}
	}
}
