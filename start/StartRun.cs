// The start (the engine's part): the frame loop and the input a player gives the intro, shared by the start
// program and its test.
using System;
using System.Threading;
using Servers;
using UnityEngine;

public static class StartRun
{
	const int MaxFrames = 60 * 120;
	static Action<string> s_print;
	static int s_frames;
	static string s_level;

	/// <summary>Builds the first scene and taps through the intro: one tap shows the skip hint, the next skips the
	/// text crawl to the video; the video plays to its end and the intro asks for the hangar. True when the hangar
	/// scene is loaded and the load has finished (time running again).</summary>
	public static bool Run(Action<string> print, bool realTime = false)
	{
		var server = new GameServerStandIn();
		server.Start();
		WWW.ServerUrl = server.Url;
		print("start: servers stand-in on " + server.Url);
		try { return RunIntro(print, realTime); }
		finally
		{
			WWW.ServerUrl = null;
			server.Stop();
		}
	}

	static bool RunIntro(Action<string> print, bool realTime)
	{
		s_print = print;
		s_frames = 0;
		Application.LoadLevel("Intro");
		EngineHost.Step();
		s_level = Application.loadedLevelName;
		Intro intro = IntroScene.Build();
		print("start: scene \"Intro\" built (GameStateManager, ConfigManager, LegoIDLogin, SoundManager, Intro)");
		Frames(() => false, 120, realTime);
		print("start: tap");
		Tap(realTime);
		print(string.Format("start: skip hint alpha {0}", intro.skipText.canvasRenderer.GetColor().a));
		print("start: tap");
		Tap(realTime);
		print(string.Format("start: crawl skipped: {0}, video \"{1}\" {2}; the video plays to its end",
			intro.showedText, intro.mediaPlayer.m_strFileName, intro.mediaPlayer.GetCurrentState()));
		bool reached = Frames(() => Application.loadedLevelName == "Hangar" && !GameStateManager.instance.IsCurrentlyLoading, MaxFrames, realTime);
		if (reached)
			print(string.Format("start: load finished at frame {0}: timeScale {1}, back leads to {2}",
				s_frames, Time.timeScale, GameStateManager.instance.getParentScene()));
		return reached;
	}

	static void Tap(bool realTime)
	{
		Input.SetMouseButton(0, true);
		Frames(() => false, 1, realTime);
		Input.SetMouseButton(0, false);
		Frames(() => false, 1, realTime);
	}

	/// <summary>Steps frames until the condition holds, printing each level the game loads.</summary>
	static bool Frames(Func<bool> done, int count, bool realTime)
	{
		for (int i = 0; i < count; i++)
		{
			if (done()) return true;
			EngineHost.Step();
			s_frames++;
			if (Application.loadedLevelName != s_level)
			{
				s_level = Application.loadedLevelName;
				s_print(string.Format("start: frame {0}, t={1:0.00}s: level \"{2}\" loaded (timeScale {3})", s_frames, Time.unscaledTime, s_level, Time.timeScale));
			}
			if (realTime) Thread.Sleep(1);
		}
		return done();
	}
}
