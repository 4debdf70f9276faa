using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The objects the photo, gallery, video and sign-in scenes hold, built as the scenes would, with the servers and
/// sign-in stand-ins behind them. Dispose ends the servers stand-in and removes the data folder.
/// </summary>
public class MediaScene : IDisposable
{
	public readonly GameServerStandIn Server = new GameServerStandIn();
	public readonly string DataPath = Path.Combine(Path.GetTempPath(), "media-test-" + Guid.NewGuid().ToString("N"));

	public MediaScene()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = DataPath;
		// The photo list is a lazy singleton read from the data folder: a new folder needs a new list.
		typeof(PhotoManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Server.Start();
		WWW.ServerUrl = Server.Url;
		LEGOSDKFacade.SignInUser = "Ann|pub-7|SID=c00kie|sess-42";
	}

	public void Dispose()
	{
		WWW.ServerUrl = null;
		LEGOSDKFacade.SignInUser = null;
		LEGOSDKFacade.ParentalGateAnswer = null;
		Server.Stop();
		EngineHost.Reset();
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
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

	public static T Ui<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	public static Button UiButton(string name, Transform parent = null)
	{
		Button button = Ui<Button>(name, parent);
		button.targetGraphic = button.gameObject.AddComponent<Image>();
		return button;
	}

	/// <summary>The persistent services: sounds, navigation, config and the sign-in object with its popup.</summary>
	public LegoIDLogin StartServices()
	{
		new GameObject("SoundManager").AddComponent<SoundManager>();
		new GameObject("GameStateManager").AddComponent<GameStateManager>();
		GameObject go = new GameObject("LegoIDLogin");
		go.SetActive(false);
		Text debugLog = new GameObject("DebugLog").AddComponent<Text>();
		go.AddComponent<LEGOIDCallback>().debugLog = debugLog;
		LegoIDLogin login = go.AddComponent<LegoIDLogin>();
		login.debugLog = debugLog;
		login.loginPopup = new GameObject("LoginPopup");
		login.loginPopupBackground = new GameObject("LoginPopupBackground");
		login.droidBackground = Ui<DroidBackground>("LoginDroid");
		go.SetActive(true);
		new GameObject("ConfigManager").AddComponent<ConfigManager>();
		Until(() => LEGOSDKFacade.Instance.IsSetUp);
		return login;
	}

	public static void SignIn(LegoIDLogin login)
	{
		bool signedIn = false;
		LegoIDLogin.OnLoginEvent done = () => signedIn = true;
		login.OnLogin += done;
		login.login();
		Until(() => signedIn);
		login.OnLogin -= done;
	}

	/// <summary>The scene's LegoApi with its loading and error canvases.</summary>
	public static LegoApi StartApi()
	{
		GameObject go = new GameObject("LegoApi");
		go.SetActive(false);
		LegoApi api = go.AddComponent<LegoApi>();
		api.loadingCanvas = new GameObject("Loading");
		api.errorCanvas = new GameObject("Error");
		api.droidBackgroundError = Ui<DroidBackground>("ErrorDroid");
		go.SetActive(true);
		return api;
	}

	/// <summary>A saved photo as the booth leaves it: a PNG under the data folder listed in PhotoManager.</summary>
	public string AddPhoto(string name, int width, int height)
	{
		File.WriteAllBytes(DataPath + "/" + name, new Texture2D(width, height).EncodeToPNG());
		PhotoManager.Instance.addPhoto(new UserPhoto { filename = "/" + name });
		return "/" + name;
	}

	/// <summary>Waits until the navigation has loaded the scene (through "Empty").</summary>
	public static void LoadedLevel(string level)
	{
		Until(() => Application.loadedLevelName == level && !GameStateManager.instance.IsCurrentlyLoading);
	}
}
