/*
 * Tracks which scene is showing, moves between scenes with a back stack, and keeps four tutorial
 * progress flags. GameStateManager is a single instance that survives scene loads: loadScene and
 * its delayed and back variants push the scene being left onto sceneStack, or pop it for BACK.
 * loadLevel then may capture a screen transition, pauses time and starts the LoadLevel coroutine,
 * which passes through the Empty scene before the target. The currentlyLoading and
 * currentlyLoadingDelayed flags are shared by these methods and refuse new requests until
 * LoadLevel finishes or a request fails. GameState maps Scene values to scene names and caches the
 * tutorial flags, reading and writing PlayerPrefs according to TEST_TUTORIAL.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LinqTools;
using UniRx;

/// <summary>
/// Each value names a scene through sceneMapping, except BACK, which loadScene treats as a request
/// to pop the back stack. NONE must stay the first value: as the enum's zero it is what a default
/// key pair yields, and it maps to a null name, so loading it fails with a logged error.
/// </summary>
public enum Scene
{
    NONE,

    INTRO,
    WHEEL,
    BUILDER,
    HANGAR,
	REMOVED_SELECTPILOT_REMOVED,
    TUNNEL,

    EMPTY,
    GARAGE,

    PHOTOBOOTH,
    GALLERY,

    BACK,

    PHOTOS,
    VIDEOS,

    MISSIONSLOG,
    MISSIONSOVERVIEW,
    MISSIONSBRIEFING,
    MISSIONSCOMPLETED,
    PUBLISH
}

public class GameState
{
    /// <summary>
    /// Selects where tutorial flags come from. NONE makes every flag read true and FULL makes every
    /// flag read false. Any other mode reads PlayerPrefs, and only PRODUCTION lets writes reach
    /// PlayerPrefs.
    /// </summary>
    private static TutorialMode TEST_TUTORIAL = TutorialMode.PRODUCTION;
    /// <summary>
    /// Caches for the flag properties below. Null means not yet read, so each PlayerPrefs key is
    /// read at most once per GameState instance, and not at all if a setter fills the cache first.
    /// </summary>
    private bool? _isDroidAssembled;
    private bool? _hasCreatedShip;
    private bool? _hasVisitMissionBay;
    private bool? _hasVisitTunnelTest;

    /// <summary>
    /// Reads lazily and writes through: the setter stores the value in PlayerPrefs (in PRODUCTION
    /// mode) and in the cache, so the next get returns it without another read. The other three
    /// flags follow the same pattern with their own keys.
    /// </summary>
    public bool isDroidAssembled
    {
        get
        {
            if (!_isDroidAssembled.HasValue)
            {
                _isDroidAssembled = getTutorialValue("is_droid_assembled");
            }
            return _isDroidAssembled.Value;
        }
        set
        {
            setTutorialValue("is_droid_assembled", value);
            _isDroidAssembled = value;
        }
    }

	public bool hasCreatedShip
    {
        get
        {
            if (!_hasCreatedShip.HasValue)
            {
                _hasCreatedShip = getTutorialValue("has_created_ship");
            }
			return _hasCreatedShip.Value;
        }
        set
        {
            setTutorialValue("has_created_ship", value);
			_hasCreatedShip = value;
        }
    }

	public bool hasVisitMissionBay
	{
		get
		{
			if (!_hasVisitMissionBay.HasValue)
			{
				_hasVisitMissionBay = getTutorialValue("has_visit_mission_bay");
			}
			return _hasVisitMissionBay.Value;
		}
		set
		{
			setTutorialValue("has_visit_mission_bay", value);
			_hasVisitMissionBay = value;
		}
	}

    public bool hasVisitTunnelTest
    {
        get
        {
            if (!_hasVisitTunnelTest.HasValue)
            {
                _hasVisitTunnelTest = getTutorialValue("has_visit_tunneltest");
            }
            return _hasVisitTunnelTest.Value;
        }
        set
        {
            setTutorialValue("has_visit_tunneltest", value);
            _hasVisitTunnelTest = value;
        }
    }

    /// <summary>
    /// Holds one entry per Scene value, so getSceneName finds a key for every declared value. NONE
    /// maps to null, which loadScene treats as unknown; BACK maps to an empty string; EMPTY names
    /// the scene LoadLevel loads between any two scenes.
    /// </summary>
    private static Dictionary<Scene, string> sceneMapping = new Dictionary<Scene, string>
    {
        { Scene.NONE, null },
        { Scene.INTRO, "Intro" },
        { Scene.WHEEL, "Wheel" },
        { Scene.BUILDER, "Builder" },
        { Scene.HANGAR, "Hangar" },
		{ Scene.REMOVED_SELECTPILOT_REMOVED, "SelectPilot" },
        { Scene.TUNNEL, "Tunnel" },
        { Scene.GARAGE, "Garage" },
        { Scene.PHOTOBOOTH, "PhotoBooth" },
        { Scene.GALLERY, "Gallery" },
        { Scene.BACK, String.Empty },
        { Scene.PHOTOS, "Photos" },
        { Scene.VIDEOS, "Videos" },
        { Scene.MISSIONSLOG, "MissionsLog" },
        { Scene.MISSIONSOVERVIEW, "MissionsOverview" },
        { Scene.MISSIONSBRIEFING, "MissionsBriefing" },
        { Scene.MISSIONSCOMPLETED, "MissionsCompleted" },
        { Scene.PUBLISH, "Publish" },
        { Scene.EMPTY, "Empty" },
    };

    public static string getSceneName(Scene scene){
        return sceneMapping[scene];
    }

    /// <summary>
    /// Reverse lookup by the loaded level name: the first pair whose name equals it supplies the
    /// Scene. While LoadLevel sits in its intermediate scene, this reads EMPTY.
    /// </summary>
    public Scene getCurrentScene()
    {
        var loadedLevel = Application.loadedLevelName;
        var key = sceneMapping.FirstOrDefault(x => x.Value == loadedLevel);
        // When the lookup gives its default pair, Key is Scene.NONE, the enum's zero value.
        return key.Key;
    }

    private static bool getTutorialValue(string key)
    {
        if (TEST_TUTORIAL == TutorialMode.NONE)
        {
            return true;
        }
        else if (TEST_TUTORIAL == TutorialMode.FULL)
        {
            return false;
        }
        else
        {
            // Stored as an int: any non-zero value counts as true, and a missing key counts as
            // false.
            return PlayerPrefs.GetInt(key, 0) != 0;
        }
    }

    private static void setTutorialValue(string key, bool value)
    {
        if (TEST_TUTORIAL == TutorialMode.PRODUCTION)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }
    }
}

/// <summary>
/// Owns scene navigation, the load lock, the current mission and access to the tutorial flags. One
/// instance is kept across scene loads.
/// </summary>
public class GameStateManager : MonoBehaviour
{

    public enum LoadingScreenMode
    {
        None,
        IncludeInTransition,
        ExcludeFromTransition,
    }

    public const string CURRENT_VERSION = "1.0.0.24";
    public const float LOAD_SCENE_DELAY_DEFAULT = 0.8f;
    public const bool LOAD_SCENE_PAUSE_TIME_DEFAULT = true;
    public const LoadingScreenMode LOADING_SCREEN_MODE_DEFAULT = LoadingScreenMode.ExcludeFromTransition;
    public const bool USE_TRANSITION_DEFAULT = true;

    public StoredSpecificationsManager specificationsManager = new StoredSpecificationsManager();

    /// <summary>
    /// Set by the first manager to run Awake; managers that run Awake later are destroyed there.
    /// </summary>
    public static GameStateManager instance;
    private GameState gameState;

    /// <summary>
    /// Back stack of scenes. loadScene pushes the scene being left and BACK pops it. Awake pushes
    /// the debugPath entries, so the last one ends up on top.
    /// </summary>
    private Stack<Scene> sceneStack = new Stack<Scene>();
    private bool currentlyLoading;
    private bool currentlyLoadingDelayed;

    public Scene[] debugPath;
    private bool useTestMission = false;

    /// <summary>
    /// Scene that was current when the last accepted loadScene call started. Awake seeds it with
    /// the top of the back stack.
    /// </summary>
    private Scene previousScene;
    public LegoCharacter tunnelCharacter;

    /// <summary>
    /// True from the moment a load is requested, delayed or not, until LoadLevel ends or the
    /// request fails.
    /// </summary>
    public bool IsCurrentlyLoading { get { return currentlyLoading || currentlyLoadingDelayed; } }

    private Mission _currentMission;
    public Mission currentMission
    {
        get
        {

            // The flag is cleared before the lookup, so this fallback mission is fetched at most
            // once.
            if (_currentMission == null && useTestMission)
            {
                useTestMission = false;
                _currentMission = MissionsManager.Instance.missionForMissionNumber(36);
            }
            return _currentMission;
        }
        set { _currentMission = value; }
    }

    /// <summary>
    /// Reads through the currentMission getter, so it can trigger that fallback.
    /// </summary>
    public bool IsReplicaMission { get { return currentMission != null && currentMission.missionType == Mission.MissionTypes.Replica; } }

    private void Awake()
    {

        DontDestroyOnLoad(transform.gameObject);
        Application.targetFrameRate = 60;

        gameState = new GameState();

        UnityEngine.Object[] managers = Resources.FindObjectsOfTypeAll(typeof(GameStateManager));

        // When a manager already exists, every manager other than instance is destroyed, this one
        // included, so the first manager keeps its stack and flags.
        if (instance != null)
        {
            foreach (UnityEngine.Object manager in managers)
            {
                GameStateManager manager2 = ((GameStateManager)manager);
                if (manager != instance)
                {
                    Destroy(manager2.gameObject);
                }
            }
        }
        else
        {
            // The value is unused; only the read of Instance happens here.
            AnalyticsManager temp = AnalyticsManager.Instance;

            // Example: debugPath {INTRO, HANGAR} leaves HANGAR on top, so the first back() loads
            // Hangar and the next one loads Intro.
            foreach (Scene scene in debugPath)
            {
                sceneStack.Push(scene);
            }

            instance = this;
            // With an empty debugPath this is Scene.NONE.
            previousScene = getParentScene();
        }
    }

    public void loadSceneDelayed(
        Scene scene,
        LoadingScreenMode loadingScreen = LoadingScreenMode.ExcludeFromTransition,
        bool useTransition = GameStateManager.USE_TRANSITION_DEFAULT,
        ScreenTransition transitionOverride = null,
        ScreenTransitionCaptureMode? transitionCaptureModeOverride = null,
        Camera[] transitionCameras = null,
        float delay = GameStateManager.LOAD_SCENE_DELAY_DEFAULT,
        bool pauseTime = GameStateManager.LOAD_SCENE_PAUSE_TIME_DEFAULT)
    {
        // The delayed flag is set now, not when the delay runs out, so a second request made
        // during the delay is refused. LoadLevel clears it again, as does a load that fails.
        if (!currentlyLoading && !currentlyLoadingDelayed)
        {
            // Ambient sound starts fading right away, at the start of the delay rather than when
            // the scene load begins.
            SoundManager.instance.fadeOutAmbients();
            currentlyLoadingDelayed = true;
            StartCoroutine(loadSceneDelayedCoroutine(scene, loadingScreen, useTransition, transitionOverride, transitionCaptureModeOverride, transitionCameras, delay, pauseTime));
        }
    }

    private IEnumerator loadSceneDelayedCoroutine(Scene scene,
        LoadingScreenMode loadingScreen = LoadingScreenMode.ExcludeFromTransition,
        bool useTransition = GameStateManager.USE_TRANSITION_DEFAULT,
        ScreenTransition transitionOverride = null,
        ScreenTransitionCaptureMode? transitionCaptureModeOverride = null,
        Camera[] transitionCameras = null,
        float delay = GameStateManager.LOAD_SCENE_DELAY_DEFAULT,
        bool pauseTime = GameStateManager.LOAD_SCENE_PAUSE_TIME_DEFAULT)
    {
        // WaitForSeconds counts scaled time, so the delay lasts longer if Time.timeScale is
        // lowered while it runs.
        yield return new WaitForSeconds(delay);
        // A direct loadScene call during the delay is allowed, because loadScene checks only
        // currentlyLoading. If that load is still running when the delay ends, this call returns
        // without loading.
        loadScene(scene, loadingScreen, useTransition, transitionOverride, transitionCaptureModeOverride, transitionCameras,  pauseTime);
    }

    public void loadScene(Scene scene, 
        LoadingScreenMode loadingScreen = LoadingScreenMode.ExcludeFromTransition,
        bool useTransition = GameStateManager.USE_TRANSITION_DEFAULT, 
        ScreenTransition transitionOverride = null,
        ScreenTransitionCaptureMode? transitionCaptureModeOverride = null,
        Camera[] transitionCameras = null,
        bool pauseTime = GameStateManager.LOAD_SCENE_PAUSE_TIME_DEFAULT)
    {

        // Refuses while another load is in progress; a refused call changes no state, including
        // the back stack.
        if (currentlyLoading)
        {
            return;
        }
        currentlyLoading = true;

        if (this.gameState != null)
        {
            // Taken before the stack changes and before the level unloads, so it names the scene
            // being left.
            previousScene = getCurrentScene();
        }

        if (scene == Scene.BACK)
        {
            // Going back pops without pushing, so the back stack shrinks by one. An empty stack
            // only logs an error.
            if (sceneStack.Count > 0)
            {
                // The entry is popped before its name is checked, so a NONE entry is dropped even
                // though loading it fails.
                var destinationScene = sceneStack.Pop();
                var sceneName = GameState.getSceneName(destinationScene);
                if (sceneName != null)
                {
                    loadLevel(sceneName, loadingScreen, useTransition, transitionCaptureModeOverride, transitionOverride, transitionCameras, pauseTime);
                }
                else
                {
                    Debug.LogError("GameStateManager: scene not found " + destinationScene);
                    // Both flags are cleared on every failure path, so later requests are not
                    // refused.
                    currentlyLoading = false;
                    currentlyLoadingDelayed = false;
                }
            }
            else
            {
                Debug.LogError("GameStateManager: no previous view to go back to");
                currentlyLoading = false;
                currentlyLoadingDelayed = false;
            }
        }
        else
        {
            var sceneName = GameState.getSceneName(scene);
            if (sceneName != null)
            {
                // Example: in Hangar, loadScene(TUNNEL) pushes HANGAR, so a later back() pops it
                // and loads Hangar.
                sceneStack.Push(getCurrentScene());
                loadLevel(sceneName, loadingScreen, useTransition, transitionCaptureModeOverride, transitionOverride, transitionCameras, pauseTime);
            }
            else
            {
                currentlyLoading = false;
                currentlyLoadingDelayed = false;
                Debug.LogError("GameStateManager: scene not found " + scene);
            }
        }
    }

    private void loadLevel(
        string sceneName, 
        LoadingScreenMode loadingScreen,
        bool useTransition,
        ScreenTransitionCaptureMode? screenTransitionCaptureModeOverride,
        ScreenTransition transitionOverride = null,
        Camera[] transitionCameras = null,
        bool pauseTime = GameStateManager.LOAD_SCENE_PAUSE_TIME_DEFAULT)
    {

        // Lowers the priority of background loading for the LoadLevelAsync calls that follow.
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        GameObject loadingObject = null;

        // Without a transition, both IncludeInTransition and ExcludeFromTransition show the
        // loading screen; only None skips it.
        if (!useTransition)
        {
            if (loadingScreen != LoadingScreenMode.None)
            {
                loadingObject = showLoadingScreen();
            }

            finalizeCurrentScene(pauseTime);
            StartCoroutine(LoadLevel(sceneName, loadingObject));
            return;
        }

        // IncludeInTransition shows the loading screen before the screenshot is prepared.
        // ExcludeFromTransition shows it afterwards, inside Do below.
        if (loadingScreen == LoadingScreenMode.IncludeInTransition)
        {
            loadingObject = showLoadingScreen();
        }

        // Take a screenshot for the transition
        var screenTransitionObservable =
            ScreenTransition.PrepareTransition(transitionOverride, screenTransitionCaptureModeOverride, transitionCameras)
            .Do(x =>
            {
                // The transition object must survive the coming level loads, because LoadLevel
                // plays it only after the target scene is in.
                DontDestroyOnLoad(x.gameObject);

                if (loadingScreen == LoadingScreenMode.ExcludeFromTransition)
                {
                    // The assignment goes to the captured local, so the Subscribe callback sees it
                    // and passes it to LoadLevel.
                    loadingObject = showLoadingScreen();
                }
            })
            .DelayFrame(1, FrameCountType.EndOfFrame);

        // With DelayFrame, the callback runs one frame later, at end of frame. AddTo ties the
        // subscription to this component's lifetime.
        screenTransitionObservable
            .Subscribe(x =>
            {
                // Display the screenshot.
                x.Display();

                // Clean up the scene.
                finalizeCurrentScene(pauseTime);

                // The transition is handed over, so LoadLevel plays it once the new scene has
                // loaded.
                StartCoroutine(LoadLevel(sceneName, loadingObject, true, x));

            }).AddTo(this);
    }

    /// <summary>
    /// Pauses the game by zeroing Time.timeScale when pauseTime is set. LoadLevel sets it back to 1
    /// at its end in either case.
    /// </summary>
    private void finalizeCurrentScene(bool pauseTime)
    {
        if (!pauseTime)
        {
            return;
        }

        Time.timeScale = 0f;
    }

    IEnumerator LoadLevel(
        string levelName,
        GameObject loadingObject,
        bool viaEmpty = true,
        ScreenTransition playWhenLoaded = null )
    {

        if (loadingObject != null)
        {
            // The loading screen must survive both the Empty load and the target load; it is
            // destroyed after the target scene is in.
            DontDestroyOnLoad(loadingObject);
        }
        // Unity freezes if loading a scene while another scene is loading in the background, so load an empty scene in between only to unloading the previously loaded scene
        if (viaEmpty)
        {
            yield return Application.LoadLevelAsync("Empty");
            ResetMainThreadDispatcher();
            QualityAdjustments.AutoAdjustQualitySettings();
            yield return Resources.UnloadUnusedAssets();
        }

        //NOTE: For some reason when left out this freezes for ~ 1s, so wait 2 frames to get around it.
        var frameCount = 2;
        while (frameCount > 0)
        {
            frameCount--;
            yield return null;
        }

        yield return Application.LoadLevelAsync(levelName);

        yield return Resources.UnloadUnusedAssets();

        // The loading screen is removed before the transition plays.
        if (loadingObject != null)
        {
            Destroy(loadingObject);
        }

        // Reveal the real view by playing the transition.
        if (playWhenLoaded != null)
        {
            // Waits for the transition to finish before time resumes and the flags clear, so new
            // loads stay refused while it plays.
            yield return StartCoroutine(playWhenLoaded.PlayAsync());
        }

        // Resumes time and releases the load lock. This is the only place a successful load clears
        // both flags.
        Time.timeScale = 1f;
        currentlyLoading = false;
        currentlyLoadingDelayed = false;
    }

    /// <summary>
    /// Destroys the GameObject of the UniRx MainThreadDispatcher that FindObjectOfType returns, if
    /// any. LoadLevel calls it right after the Empty scene loads.
    /// </summary>
    private void ResetMainThreadDispatcher()
    {
        var mtd = UnityEngine.Object.FindObjectOfType<UniRx.MainThreadDispatcher>();
        if (mtd != null && mtd.gameObject != null)
        {
            Destroy(mtd.gameObject);
        }
    }

    /// <summary>
    /// Loads the prefab from Resources and instantiates a fresh copy on every call; LoadLevel later
    /// destroys that copy.
    /// </summary>
    private GameObject showLoadingScreen()
    {
        return Instantiate(Resources.Load<GameObject>("Prefabs/loadingscreen"));
    }

    public Scene getCurrentScene()
    {
        return gameState.getCurrentScene();
    }

    public Scene getPreviousScene()
    {
        return previousScene;
    }

    /// <summary>
    /// Peeks without popping: returns the scene back() would load, or NONE when the stack is empty.
    /// </summary>
    public Scene getParentScene()
    {
        if (sceneStack.Count == 0)
        {
            return Scene.NONE;
        }
        return sceneStack.Peek();
    }


    /// <summary>
    /// Uses all loadScene defaults: a screen transition, the loading screen excluded from it, and
    /// time paused.
    /// </summary>
    public void back()
    {
        loadScene(Scene.BACK);
    }

    /// <summary>
    /// These accessors forward to GameState, where reads are cached and writes reach PlayerPrefs
    /// only in PRODUCTION mode.
    /// </summary>
    public bool isDroidAssembled()
    {
        return gameState.isDroidAssembled;
    }

    public void setDroidAssebled(bool value)
    {
        gameState.isDroidAssembled = value;
    }

	public bool hasCreatedShip()
	{
		return gameState.hasCreatedShip;
	}
	
	public void setCreatedShip(bool value)
	{
		gameState.hasCreatedShip = value;
	}

	public bool hasVisitMissionBay()
	{
		return gameState.hasVisitMissionBay;
	}
	
	public void setVisitMissionBay(bool value)
	{
		gameState.hasVisitMissionBay = value;
	}

    public bool hasVisitTunnelTest()
    {
        return gameState.hasVisitTunnelTest;
    }

    public void setVisitTunnelTest(bool value)
    {
        gameState.hasVisitTunnelTest = value;
    }
}


static class GameStateManagerExtensions
{
    /// <summary>
    /// Sets Time.timeScale back to 1 when the sequence terminates, whether it completes, errors or
    /// is disposed.
    /// </summary>
    public static UniRx.IObservable<T> UnpauseWhenDone<T>(this UniRx.IObservable<T> asyncOperation)
    {
        return asyncOperation.Finally(() => Time.timeScale = 1);
    }
}
