// The start (the engine's part): builds the first scene, starts the servers stand-in, runs the frame loop and taps
// through the intro until the game has loaded the hangar scene. Prints what the game does; exit code 0 when the
// hangar scene is loaded, 1 on a time-out.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		// A first start on a fresh device, unless GAME_PERSISTENT_DATA_PATH names a folder to keep.
		string fresh = null;
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH")))
			EngineHost.PersistentDataPath = fresh = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));
		try
		{
			bool reached = StartRun.Run(Console.WriteLine, true);
			Console.WriteLine(reached ? "start: the hangar scene is loaded" : "start: timed out before the hangar scene");
			return reached ? 0 : 1;
		}
		finally
		{
			if (fresh != null) Directory.Delete(fresh, true);
		}
	}
}
