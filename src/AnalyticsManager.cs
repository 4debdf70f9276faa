/*
 * Sends app analytics events to a singleton analytics service and turns Unity scene changes into
 * timed scene events. The lazily built Instance starts the service session, logs an app-start
 * event and subscribes InitRx to ActiveScene, which combines the loaded scene name (CurrentScene)
 * with whether the app is focused and unpaused (Active). Each change of ActiveScene ends the
 * previous scene's timed event and begins the next one. LogEvent, BeginLogEvent and EndLogEvent
 * merge caller parameters with global ones (current scene, current mission, hangar ship core)
 * before forwarding. BeginLogEvent and EndLogEvent also pass the name through RemapSceneName and
 * drop any name it does not list.
 */
using LinqTools;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UniRx.Triggers;
using Analytics;

public class AnalyticsManager
{
	// Config
	public enum LogMode
	{
		Log,
		DebugPrintAndLog,
		DebugPrint
	}
	/// <summary>
	/// Gates every call to the service through ShouldLog.
	/// </summary>
	private const bool               ENABLE_LOGGING = true;
	public const LogMode             LOG_MODE       = LogMode.Log;
	private readonly string          _androidAPIKey;
	private readonly string          _iOSAPIKey;
	private static AnalyticsManager  _instance;
	private TrackingComponent        _trackingComponent;
	/// <summary>
	/// These fields cache the streams their properties build on first access, so each stream is
	/// built and subscribed to once and then shared.
	/// </summary>
	private IReadOnlyReactiveProperty<bool> _active;
	private IReadOnlyReactiveProperty<string>_currentScene;
	private IReadOnlyReactiveProperty<string> _activeScene;

	public static string EVENT_ENTER_SECTION           = "Active section";
	public static string PARAM_KEY_CURRENT_SCENE       = "current-section";
	public static string PARAM_KEY_PREVIOUS_SCENE      = "previous-section";
	public static string PARAM_KEY_CURRENT_MISSION_ID   = "current-mission-id";
	public static string PARAM_KEY_CURRENT_MISSION_TYPE   = "current-mission-type";
	public static string PARAM_KEY_HANGAR_SHIP_CORE     = "hangar-ship-core";

	public static string EVENT_APP_STARTED = "start-application";

	public static string EVENT_CRAWL_SKIP           = "crawl-skip";

	public static string EVENT_INTRO_SKIP           = "intro-skip";

	public static string EVENT_BUILD_DROID          = "build-droid";

	public static string EVENT_HANGAR_BUILD_AREA    = "hangar-build-area";

	public static string EVENT_PROGRESS_SCREEN      = "progress-screen";


	public static string EVENT_BUILDER_ADD_CORE     = "builder-add-core";
	public static string PARAM_KEY_CORE_ID 			= "core-id";
	
	public static string EVENT_BUILDER_COLOR_MENU 	= "builder-color-menu";

	public static string EVENT_BUILDER_COLOR_PALETTE =  "builder-color-palette";
	public static string PARAM_COLOR_ID				=   "color-id";

	public static string EVENT_BUILDER_COLOR_EDIT	=  "builder-color-edit";
	public static string EVENT_BUILDER_COLOR_DELETE	=  "builder-color-delete";
	public static string EVENT_BUILDER_COLOR_ADD	=  "builder-color-add";


	public static string EVENT_GARAGE_ADD_SHIP 		= "garage-add-ship";
	public static string PARAM_NUMBER_OF_SHIPS =  "number-of-ships";

	public static string EVENT_MISSIONS_BILLBOARD 	= "missions-billboard";
	public static string EVENT_MISSIONS_BILLBOARD_INFO 	= "missions-billboard-info";

	public static string EVENT_MISSION_BUILDER		= "mission-builder";
	public static string PARAM_MISSION_ID 			= "mission-id";
	public static string EVENT_MISSION_ABORT		= "mission-abort";

	public static string EVENT_MISSIONS_LOG_REPLAY 		= "missions-log-replay";

	public static string EVENT_TEST_TUNNEL_PILOT 		= "test-tunnel-pilot";
	public static string PARAM_PILOT_ID	= "pilot-id";
	public static string EVENT_TEST_TUNNEL_REBUILD		= "test-tunnel-rebuild";
	public static string EVENT_TEST_TUNNEL_COMPLETE		= "test-tunnel-complete";
	public static string EVENT_TEST_TUNNEL_ABORT		= "test-tunnel-abort";


	public static string EVENT_DROID_MENU 				= "droid-menu";

	public static string EVENT_VIDEO_PLAY 				= "video-play";
	public static string PARAM_VIDEO_ID	= "video-id";

	public static string EVENT_SETTINGS 				= "settings";

	public static string EVENT_LEGO_ID  				= "lego-id";
	public static string PARAM_LOGGED_IN_SUCCESS = "logged-in-success";

	public static string EVENT_PHOTOBOOTH_TAKE_PHOTO 	= "photobooth-take-photo";

	public static string EVENT_PHOTOBOOTH_SAVE_PHOTO 	= "photobooth-save-photo";

	/// <summary>
	/// The field initializer runs before the constructor body, so LogAppStart and every later call
	/// use this reference.
	/// </summary>
	private IAnalytics service = MonoSingleton<Flurry>.Instance;

	private bool ShouldLog
	{
		get { return ENABLE_LOGGING; }
	}
	private bool ShouldDebugPrint
	{
		get { return false; }
	}

	public static AnalyticsManager Instance
	{
		get 
		{
			// The first access builds the manager, which starts the session, logs app start and
			// sets up scene tracking; Init reads this property to do all of that up front.
			if (_instance == null) 
			{
				_instance = new AnalyticsManager("YOUR_ANDROID_FLURRY_API_KEY", "YOUR_IOS_FLURRY_API_KEY");
			}
			return _instance;
		}
	}

	private TrackingComponent TrackingComponent
	{
		get
		{
			if (_trackingComponent == null)
			{
				// Hosts a MonoBehaviour so the level-loaded trigger has an object to attach to;
				// DontDestroyOnLoad keeps it across scene loads, otherwise the next load would
				// destroy it and level loads would no longer be reported.
				_trackingComponent = new GameObject("AnalyticsManager").AddComponent<TrackingComponent>();
				Object.DontDestroyOnLoad(_trackingComponent.gameObject);
			}
			return _trackingComponent;
		}
	}

	private IReadOnlyReactiveProperty<bool> Active
	{
		get
		{
			if (_active == null)
			{
				// Emits true at once, then focus && !pause whenever either value changes
				// (CombineLatest waits until both have reported once), and a final false when the
				// app quits; DistinctUntilChanged drops repeats. Example: losing focus gives
				// false, and regaining focus while unpaused gives true.
				_active = Observable.Concat(
					Observable.Concat(
						Observable.Return(true),
						Observable.CombineLatest(
							Observable.EveryApplicationFocus(),
							Observable.EveryApplicationPause(),
							(focus, pause) => focus && !pause))
						.TakeUntil(Observable.OnceApplicationQuit()),
					Observable.Return(false))
					.DistinctUntilChanged()
					.ToReadOnlyReactiveProperty();
			}
			return _active;
		}
	}
	private IReadOnlyReactiveProperty<string> CurrentScene 
	{
		get 
		{
			if (_currentScene == null)
			{
				// Starts with the scene loaded now and adds the name after every level load; empty
				// names and a scene named "Empty" are skipped, and names are stored with a prefix,
				// e.g. "Hangar" becomes "Scene: Hangar". The value is null until a name passes the
				// filters.
				_currentScene = Observable.Return(Application.loadedLevelName)
					.Concat(TrackingComponent.OnLevelWasLoadedAsObservable()
						.Select(x => Application.loadedLevelName))
					.Where(x => !string.IsNullOrEmpty(x))
					.Where(x => !"Empty".Equals(x))
					.Select(x => GetSceneLogName(x))
					.ToReadOnlyReactiveProperty<string>(null);
			}
			return _currentScene;
		}
	}
	private IReadOnlyReactiveProperty<string> ActiveScene
	{
		get
		{
			// Null while the app is inactive, so pausing or losing focus ends the current scene
			// event and resuming begins it again.
			if (_activeScene == null)
			{
				// DistinctUntilChanged: eliminates duplicates
				// ToReadOnlyReactiveProperty(): avoids repeated subscription
				_activeScene = CurrentScene.CombineLatest(Active, (scene, active) => active ? scene : null)
					.DistinctUntilChanged()
					.ToReadOnlyReactiveProperty();
			}
			return _activeScene;
		}
	}

	/// <summary>
	/// Explicitly initializes the instance
	/// </summary>
	public static void Init() { var ignored = Instance; }

	private AnalyticsManager(string androidAPIKey, string iOSAPIKey)
	{
		 IAnalytics service = MonoSingleton<Flurry>.Instance;


		_iOSAPIKey = iOSAPIKey;
		_androidAPIKey = androidAPIKey;

		service.SetLogLevel(LogLevel.All);
		service.StartSession(_iOSAPIKey, _androidAPIKey);
		// Runs before InitRx, so the app-start event is sent before the first scene event.
		LogAppStart();
		InitRx();
	}
	private void LogAppStart()
	{
		if (ShouldDebugPrint)
		{
			PrintLogEvent("LogAppStart", EVENT_APP_STARTED);
		}
		if (ShouldLog)
		{
			service.LogEvent(EVENT_APP_STARTED);
		}
	}
	private void InitRx()
	{
		// Turns ActiveScene into (previous, current) pairs: Take(1) yields the first value alone,
		// since Buffer(2, 1) emits only once it holds two values, and Buffer then yields each
		// overlapping pair. Example: Intro then Hangar gives [Intro] (begin Intro) and [Intro,
		// Hangar] (end Intro, begin Hangar with previous-section "intro"); a pause gives [Hangar,
		// null], which only ends Hangar, and resuming gives [null, Hangar], which begins it again
		// without previous-section. On quit the last pair passes through and "App quit" is logged.
		ActiveScene
			.Take(1)
			.Select(x => (IList<string>)new[] { x })
			.Merge(ActiveScene.Buffer(2, 1))
			.Select(x => new
			{
				current = x.LastOrDefault(),
				previous = x.Count > 1 ? x.FirstOrDefault() : null
			})
			.Do(x =>
			{
				// end previous scene event
				if (x.previous != null) 
				{ 
					// Ending a scene event adds no current-section or state parameters.
					EndLogEvent(x.previous, null, false, false); 
				}

				// begin current scene event
				if (x.current != null)
				{
					var parameters = new Dictionary<string, string>();
					if (x.previous != null)
					{ 
						parameters[PARAM_KEY_PREVIOUS_SCENE] = RemapSceneName(x.previous);
					}
					// current-section is left out because the event name already names the scene;
					// mission and ship parameters are still added.
					BeginLogEvent(x.current, parameters, false, true);
				}
			})
			.TakeUntil(Observable.OnceApplicationQuit())
			.LastOrDefault()
			.Do(x => Debug.Log("App quit"))
			.Subscribe();
	}
	private static string GetSceneLogName(string sceneName)
	{
		// Produces the prefix that RemapSceneName strips; null or empty input gives null.
		return string.IsNullOrEmpty(sceneName) ? null : string.Format("Scene: {0}", sceneName);
	}
	/// <summary>
	/// Writes into storage, overwriting matching keys; each group is added only when requested and
	/// present. The scene is remapped, so a scene that RemapSceneName does not list is stored with
	/// a null value.
	/// </summary>
	private void AddGlobalParameters(
		IDictionary<string, string> storage,
		bool includeCurrentScene = true,
		bool includeStateParams = true)
	{
		string currentScene = CurrentScene.Value;
		if (includeCurrentScene && !string.IsNullOrEmpty(currentScene))
		{
			storage[PARAM_KEY_CURRENT_SCENE] = RemapSceneName(currentScene);
		}
		GameStateManager state = GameStateManager.instance;
		if (includeStateParams && state != null)
		{
			if (state.currentMission != null)
			{
				storage[PARAM_KEY_CURRENT_MISSION_ID] = state.currentMission.missionNumber.ToString();
				storage[PARAM_KEY_CURRENT_MISSION_TYPE] = state.currentMission.missionType.ToString();
			}

			ModelSpecification currentShipSpec = state.specificationsManager.currentShip;
			if (currentShipSpec != null)
			{
				var core = currentShipSpec.Core;
				if (core != null)
				{
					storage[PARAM_KEY_HANGAR_SHIP_CORE] = core.Model;
				}
			}
		}
	}
	/// <summary>
	/// Fills a new dictionary with globals first and the caller's pairs after, so a caller key
	/// overrides a global one: passing current-section = "x" keeps "x". The caller's dictionary is
	/// left unchanged, and null input gives the globals only.
	/// </summary>
	private Dictionary<string, string> CompleteParameters(
		IDictionary<string, string> paramsIn,
		bool includeCurrentScene = true,
		bool includeStateParams = true)
	{
		var output = new Dictionary<string, string>();
		AddGlobalParameters(output, includeCurrentScene, includeStateParams);
		if (paramsIn != null)
		{
			foreach (var kvp in paramsIn)
			{
				output[kvp.Key] = kvp.Value;
			}
		}
		return output;
	}
	/// <summary>
	/// Sends the name unchanged, unlike BeginLogEvent and EndLogEvent, and includes scene and state
	/// parameters by default.
	/// </summary>
	public void LogEvent(
		string eventName,
		IDictionary<string, string> parameters = null,
		bool includeCurrentScene = true,
		bool includeStateParams = true)
	{
		var completeParameters = CompleteParameters(parameters, includeCurrentScene, includeStateParams);
		if (ShouldDebugPrint)
		{
			PrintLogEvent("LogEvent", eventName, completeParameters);
		}
		if (ShouldLog)
		{
			service.LogEvent(eventName, completeParameters);
		}
	}
	public void BeginLogEvent(
		string eventName,
		IDictionary<string, string> parameters = null,
		bool includeCurrentScene = true,
		bool includeStateParams = true)
	{
		var completeParameters = CompleteParameters(parameters, includeCurrentScene, includeStateParams);
		// Names that RemapSceneName does not list become null and nothing is sent, so only the
		// listed scenes produce timed events.
		eventName = RemapSceneName(eventName);
		if (eventName == null)
		{
			return;
		}
		if (ShouldDebugPrint)
		{
			PrintLogEvent("BeginLogEvent", eventName, completeParameters);
		}
		if (ShouldLog)
		{
			service.BeginLogEvent(eventName, completeParameters);
		}
	}
	public void EndLogEvent(
		string eventName,
		IDictionary<string, string> parameters = null,
		bool includeCurrentScene = true,
		bool includeStateParams = true)
	{
		var completeParameters = CompleteParameters(parameters, includeCurrentScene, includeStateParams);
		// Uses the same mapping as BeginLogEvent, so the end reaches the service under the name
		// that began it.
		eventName = RemapSceneName(eventName);
		if (eventName == null)
		{
			return;
		}
		if (ShouldDebugPrint)
		{
			PrintLogEvent("EndLogEvent", eventName, completeParameters);
		}
		if (ShouldLog)
		{
			service.EndLogEvent(eventName, completeParameters);
		}
	}
	/// <summary>
	/// Example: {a:1, b:2} gives [ "a"="1", "b"="2" ]; null or empty input gives [].
	/// </summary>
	private static string GetParametersString(IDictionary<string, string> parameters = null)
	{
		if (parameters == null || parameters.Count == 0)
		{
			return "[]";
		}
		return string.Format(
			"[ {0} ]",
			string.Join(
				", ",
				parameters.Select(x => string.Format("\"{0}\"=\"{1}\"", x.Key, x.Value)).ToArray()));
	}
	private void PrintLogEvent(
		string methodName,
		string eventName,
		IDictionary<string, string> parameters = null)
	{
		Debug.Log(string.Format(
			"ANALYTICS: {0} [ mode = {1}, eventName = \"{2}\", parameters = {3} ]",
			methodName,
			LOG_MODE,
			eventName,
			GetParametersString(parameters)));
	}
	/// <summary>
	/// Drops the first seven characters, the length of "Scene: ", so input is expected to come from
	/// GetSceneLogName; a shorter string makes Remove throw. Listed scenes map to lowercase or to a
	/// fixed name, and anything else maps to null: "Scene: Tunnel" gives "test-tunnel", "Scene:
	/// Photos" gives "photos", and "Scene: Menu" gives null.
	/// </summary>
	private string RemapSceneName(string eventName)
	{
		eventName = eventName.Remove(0, "Scene: ".Length);
		switch (eventName)
		{
		case "Intro":
		case "Hangar":
		case "Builder":
		case "Garage":
		case "MissionsBriefing":
		case "MissionsCompleted":
		case "Gallery":
		case "Photos":
		case "Publish":
		case "Videos":
		case "PhotoBooth":
		{
			eventName = eventName.ToLower();
			break;
		}
		case "MissionsOverview":
		{
			eventName = "missions-bay";
			break;
		}
		case "MissionsLog":
		{
			eventName = "missions-log";
			break;
		}
		case "Tunnel":
		{
			eventName = "test-tunnel";
			break;
		}
		default:
		{
			return null;
		}
		}
		return eventName;
	}
}
