using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Servers;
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

	/// <summary>The first scene as the start builds it (IntroScene.Build) with the intro itself over: the services it
	/// holds stay.</summary>
	public static void FirstScene()
	{
		UnityEngine.Object.DestroyImmediate(IntroScene.Build().gameObject);
	}

	/// <summary>The game's navigation as the first scene holds it, the history leading here given as debugPath.</summary>
	public static GameStateManager StartGameState(params Scene[] history)
	{
		GameObject go = new GameObject("GameStateManager");
		go.SetActive(false);
		GameStateManager game = go.AddComponent<GameStateManager>();
		game.debugPath = history;
		go.SetActive(true);
		return game;
	}

	/// <summary>The services that outlive the scenes: the sign-in object (its log and popup) and the config manager.</summary>
	public static LegoIDLogin SignInServices()
	{
		GameObject go = new GameObject("LegoIDLogin");
		go.SetActive(false);
		UnityEngine.UI.Text debugLog = new GameObject("DebugLog").AddComponent<UnityEngine.UI.Text>();
		go.AddComponent<LEGOIDCallback>().debugLog = debugLog;
		LegoIDLogin login = go.AddComponent<LegoIDLogin>();
		login.debugLog = debugLog;
		login.loginPopup = new GameObject("LoginPopup");
		login.loginPopupBackground = new GameObject("LoginPopupBackground");
		go.SetActive(true);
		new GameObject("ConfigManager").AddComponent<ConfigManager>();
		return login;
	}

	/// <summary>The servers stand-in on a data folder of its own holding copies of the given files of the default one
	/// (paths under it), which a test may change; the engine's requests go to it.</summary>
	public static GameServerStandIn StartServer(string serverData, params string[] files)
	{
		Directory.CreateDirectory(Path.Combine(serverData, "files"));
		foreach (string file in files)
			File.Copy(Path.Combine(GameServerStandIn.DefaultDataFolder(), file), Path.Combine(serverData, file));
		GameServerStandIn server = new GameServerStandIn(serverData);
		server.Start();
		WWW.ServerUrl = server.Url;
		return server;
	}

	public static void StopServer(GameServerStandIn server, string serverData)
	{
		WWW.ServerUrl = null;
		server.Stop();
		Directory.Delete(serverData, true);
	}

	/// <summary>What the action logs as errors, warnings and exceptions (the engine loop logs what it swallows).</summary>
	public static string Errors(Action action)
	{
		TextWriter was = Console.Error;
		var errors = new StringWriter();
		Console.SetError(errors);
		try { action(); }
		finally { Console.SetError(was); }
		return errors.ToString();
	}

	/// <summary>A finger dragging on the target for some frames, moved by the pointer's delta each frame.</summary>
	public static void Drag(GameObject target, UnityEngine.EventSystems.PointerEventData pointer, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IDragHandler>(target, pointer, (h, d) => h.OnDrag((UnityEngine.EventSystems.PointerEventData)d));
			EngineHost.Step();
		}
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
