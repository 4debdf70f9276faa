/*
 * Builds the hangar scene inside the test engine in two calls. Begin resets the engine, gives it
 * the test's data folder, loads the "Hangar" level, starts the game state with a scene history and
 * adds a SoundManager. The caller then sets tutorial flags and saved ships on the returned
 * manager. Open builds the cameras, hatch, ship, door, droid and its path, UI, tutorial, pilot
 * picker, force meter, droid menu and the Hangar controller under one inactive root, and wires
 * their fields to each other. It then activates the root and steps once, so every script starts
 * with its references already set. Messages, Message and CloseInfoTexts read and close the
 * InfoText overlays those scripts open.
 */
using UnityEngine;
using UnityEngine.UI;

// The objects the hangar scene holds, with the fields its scripts read, built under one inactive root and then
// activated as a scene load would. The game's managers (GameStateManager, SoundManager) come first, as they do.
public class HangarScene
{
    /// <summary>
    /// The saved ship the hangar tests add: an OB1_Core with one OB1_Engine on its engine
    /// connector. HangarTest expects OB1_Core as the first child of the ship's segment.
    /// </summary>
    public const string SHIP = "{\"Core\":{\"Connectors\":{\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"OB1_Engine\"}},\"Model\":\"OB1_Core\"}}";

    public GameStateManager game;
    public Camera camera, background;
    public CameraSwipeController swipe;
    public Hangar hangar;
    public HangarDoor door;
    public HangarHatch hatch;
    public HangarShip ship;
    public HangarTutorial tutorial;
    public SelectPilot selectPilot;
    public CharacterPicker picker;
    public Droid droid;
    public DroidMenu menu;
    public DroidManager droidManager;
    public Waypoint waypointA, waypointB;

    // A fresh engine with its own data folder; flags and ships are set on the returned manager before Open.
    public static HangarScene Begin(string dataPath, params Scene[] history)
    {
        // The engine is reset and pointed at the folder before the level loads, so the game state
        // started below works in this test's folder.
        EngineHost.Reset();
        EngineHost.PersistentDataPath = dataPath;
        Application.LoadLevel("Hangar");
        // The level load finishes on this step, before any scene object is made, so the level
        // change does not remove them.
        EngineHost.Step();
        var s = new HangarScene();
        // The scenes passed become the history the hangar reads; for example, Scene.TUNNEL makes
        // the hangar open as if the player were back from the tunnel.
        s.game = CoreScene.StartGameState(history);
        var sound = new GameObject("SoundManager");
        // The object stays inactive while its sources are added, so SoundManager's start-up runs
        // only once both SoundEventSource children exist.
        sound.SetActive(false);
        foreach (var e in new[] { SoundEvent.DROID_MOVE_LOOP, SoundEvent.DROID_HEADTURN_LOOP })
        {
            var source = new GameObject(e.ToString());
            source.transform.SetParent(sound.transform, false);
            source.AddComponent<AudioSource>();
            source.AddComponent<SoundEventSource>().soundEvent = e;
        }
        sound.AddComponent<SoundManager>();
        sound.SetActive(true);
        return s;
    }

    /// <summary>
    /// The parent is set without keeping the world position, so the position given is local to the
    /// parent; it defaults to zero.
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 position = default(Vector3))
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// The object is made with a RectTransform from the start, so UI components added to it lay out
    /// as UI elements.
    /// </summary>
    static T Ui<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public HangarScene Open()
    {
        var root = new GameObject("Hangar");
        // Nothing under the root wakes until it is activated at the end of Open, after every field
        // below has been filled in.
        root.SetActive(false);
        var r = root.transform;

        var cam = Make("Main Camera", r, new Vector3(0, 1, -10));
        // The tag lets Camera.main find this camera.
        cam.tag = "MainCamera";
        camera = cam.AddComponent<Camera>();
        swipe = cam.AddComponent<CameraSwipeController>();
        Make("EventSystem", r).AddComponent<UnityEngine.EventSystems.EventSystem>();
        var back = Make("BackgroundCamera", r);
        background = back.AddComponent<Camera>();
        back.AddComponent<TrackMainCamera>();
        // The background camera follows the main camera and copies its field of view; the swipe
        // and zoom tests check that rotation and field of view match.
        back.AddComponent<CameraMatchFov>().src = camera;

        // The ship on its hatch, and the hangar door.
        var hatchGo = Make("Hatch", r);
        hatch = hatchGo.AddComponent<HangarHatch>();
        hatch._hatchMask = Make("HatchMask", r);
        var shipContainer = Make("ShipContainer", r);
        var shipGo = Make("Ship", shipContainer.transform);
        hatch._ship = shipGo;
        ship = shipGo.AddComponent<HangarShip>();
        ship.segment = Make("Segment", shipGo.transform).AddComponent<ModelSegment>();
        door = Make("Door", r).AddComponent<HangarDoor>();
        door._upperDoor = Make("UpperDoor", door.transform).transform;
        door._lowerDoor = Make("LowerDoor", door.transform).transform;

        // The droid, its waypoints A (start) and B, joined both ways by one straight spline from A to B.
        var droidGo = Make("Droid", r);
        droid = droidGo.AddComponent<Droid>();
        droid.floor = Make("Floor", r).transform;
        // The floor is turned 90 degrees about x.
        droid.floor.rotation = Quaternion.Euler(90, 0, 0);
        droid.droidContainer = Make("DroidContainer", droidGo.transform, new Vector3(-2, 0, 0)).transform;
        droid.droidBody = Make("Body", droid.droidContainer).transform;
        droid.droidHead = Make("Head", droid.droidBody).transform;
        var hitArea = Make("HitArea", droid.droidContainer);
        hitArea.AddComponent<BoxCollider>();
        droid.droidAnimator = droidGo.AddComponent<Animator>();
        droid.waypointsContainer = Make("Waypoints", r).transform;
        var spline = Make("Path", r).AddComponent<BezierSpline>();
        // These are the four control points of one cubic curve along x from -3 to 3, so it ends
        // exactly at waypoints A and B.
        spline.points = new[] { new Vector3(-3, 0, 0), new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(3, 0, 0) };
        waypointA = Make("A", droid.waypointsContainer, new Vector3(-3, 0, 0)).AddComponent<Waypoint>();
        waypointB = Make("B", droid.waypointsContainer, new Vector3(3, 0, 0)).AddComponent<Waypoint>();
        waypointA.connectedWaypoints = new[] { new WaypointTarget { path = new[] { spline }, waypoint = waypointB } };
        waypointB.connectedWaypoints = new[] { new WaypointTarget { path = new[] { spline }, waypoint = waypointA } };
        // The droid starts at A.
        droid.startWaypoint = waypointA;

        // UI: main buttons, ship info buttons, the tutorial's arrows, the pilot screen with its picker (an item template:
        // frame, portrait, pointer forwarding, click sound), the force meter.
        var canvas = Ui<Canvas>("Canvas", r).transform;
        var mainUI = Make("MainUI", canvas);
        var shipUI = Make("ShipUI", canvas);
        var shipButton = Make("TunnelButton", shipUI.transform);
        shipButton.AddComponent<Animator>();

        var tutorialGo = Make("HangarTutorial", r);
        tutorial = tutorialGo.AddComponent<HangarTutorial>();
        // The camera swipe is switched off while the tutorial runs.
        tutorial.disabledDuringTutorial = new MonoBehaviour[] { swipe };
        tutorial.garageArrow = Make("GarageArrow", mainUI.transform);
        tutorial.missionBayArrow = Make("MissionBayArrow", mainUI.transform);
        tutorial.missionBayButton = Make("MissionBayButton", mainUI.transform);
        tutorial.galleryButton = Make("GalleryButton", mainUI.transform);
        tutorial.tunneltestShipArrow = Make("TunnelTestShipArrow", mainUI.transform);
        tutorial.tunneltestArrow = Make("TunnelTestArrow", shipUI.transform);
        tutorial.garageButton = Make("GarageButton", mainUI.transform);
        // All four arrows start hidden; the tutorial turns on the ones for its current step, which
        // the tutorial test reads back.
        foreach (var arrow in new[] { tutorial.garageArrow, tutorial.missionBayArrow, tutorial.tunneltestShipArrow, tutorial.tunneltestArrow })
            arrow.SetActive(false);
        tutorial.hangarShip = ship;
        tutorial.droid = droid;

        var pilotGo = Ui<CanvasGroup>("SelectPilot", canvas).gameObject;
        // The pilot screen stays hidden until Hangar.TunnelClicked shows it.
        pilotGo.SetActive(false);
        selectPilot = pilotGo.AddComponent<SelectPilot>();
        selectPilot.droidBackground = Ui<DroidBackground>("DroidBackground", canvas);
        picker = Ui<CharacterPicker>("CharacterPicker", pilotGo.transform);
        var template = new GameObject("Pilot", typeof(RectTransform));
        // The template itself stays inactive. The tunnel test later finds a
        // CharacterPickerItemDown under the picker, so the pickable items come from this template.
        template.SetActive(false);
        var item = template.AddComponent<CharacterPickerItem>();
        item.itemFrame = Ui<Image>("Frame", template.transform);
        item.itemPortrait = Ui<Image>("Portrait", template.transform);
        item.emptyFrameSprite = Resources.Load<Sprite>("empty");
        item.normalFrameSprite = Resources.Load<Sprite>("normal");
        item.selectedFrameSprite = Resources.Load<Sprite>("selected");
        item.characterPicker = picker;
        template.AddComponent<CharacterPickerItemDown>().characterPickerItem = item;
        template.AddComponent<ButtonSound>();
        picker._characterContainer = item;

        // The new-parts badge that follows the ship icon on screen.
        var badge = Ui<HangarFollowObject>("NewPartsFollow", canvas);
        badge.childObject = Ui<HangarNewPartsContainer>("NewParts", badge.transform);
        badge.childObject.text = Ui<Text>("Count", badge.childObject.transform);
        // The ship moves this badge; the hatch test checks that its anchorMin equals the ship
        // icon's viewport point.
        ship.followObject = badge;

        var meterGo = Ui<RectTransform>("ForceMeter", canvas).gameObject;
        var meter = meterGo.AddComponent<ForceMeter>();
        meter.forceNumber = Ui<Text>("Number", meter.transform);
        meter.forceTitle = Ui<Text>("Title", meter.transform);
        meter.badgeIcon = Ui<Image>("BadgeIcon", meter.transform);
        meter.badgeFrame = Ui<Image>("BadgeFrame", meter.transform);
        meter.badgeCircle = Ui<Image>("BadgeCircle", meter.transform);
        meter.animationIcon = Ui<Image>("AnimationIcon", meter.transform);
        meter.infoIcon = Ui<Image>("InfoIcon", meter.transform);
        meter.forceBarTransform = Ui<RectTransform>("Bar", meter.transform);
        meter.levelupSound = meterGo.AddComponent<AudioSource>();
        meter.cameraSwipeController = swipe;

        // The droid's menu and the manager on one object (the manager looks the menu up on its own object).
        var droidUi = Make("DroidUI", r);
        menu = droidUi.AddComponent<DroidMenu>();
        menu.droidHitArea = hitArea.transform;
        menu.droid = droid;
        menu.droidMenuAnimator = Make("MenuAnimator", droidUi.transform).AddComponent<Animator>();
        menu.droidCanvas = Ui<Canvas>("DroidCanvas", droidUi.transform);
        // The droid's canvas starts hidden.
        menu.droidCanvas.gameObject.SetActive(false);
        menu.flicker = Ui<DroidBackground>("Flicker", droidUi.transform);
        menu.closeButton = Make("Close", droidUi.transform).transform;
        meter.droidMenu = menu;
        droidManager = droidUi.AddComponent<DroidManager>();
        // While the droid menu is open, swiping and the main UI are off. During droid assembly the
        // force meter is hidden as well.
        droidManager.disableScriptsDuringMenu = new MonoBehaviour[] { swipe };
        droidManager.disableGameObjectsDuringMenu = new[] { mainUI };
        droidManager.disableGameObjectsDuringAssembly = new[] { mainUI, meterGo };
        droidManager.hangarTutorial = tutorial;
        droidManager.droid = droid;
        droidManager.cameraSwipeController = swipe;
        // The manager is given a camera start point at (0, 5, -20).
        droidManager.mainCameraStartPosition = Make("CameraStart", r, new Vector3(0, 5, -20)).transform;
        droidManager.forceMeter = meter;

        var hangarGo = Make("HangarController", r);
        hangar = hangarGo.AddComponent<Hangar>();
        hangar._door = door;
        hangar._hatch = hatch;
        hangar._tunnelMask = Make("TunnelMask", r);
        hangar._ship = shipGo;
        hangar._shipContainer = shipContainer;
        hangar._noiseContainer = Make("Noise", r);
        hangar._mainUI = mainUI;
        hangar._shipUI = shipUI;
        hangar._shipUIButtons = new[] { shipButton };
        hangar._hangarShip = ship;
        hangar._selectPilot = selectPilot;
        hangar._droid = droid;
        hangar._swipeController = swipe;
        // Only the main camera is listed; the background camera follows it on its own.
        hangar._cameras = new[] { camera };
        hangar.hangarTutorial = tutorial;
        hangar.newPartsObject = badge.childObject.gameObject;
        selectPilot.hangar = hangar;
        // The tests call MouseUp on this component to zoom to the ship.
        hatchGo.AddComponent<HangarHatchClick>().hangar = hangar;

        // The ship UI starts hidden; zooming to the ship shows it.
        shipUI.SetActive(false);
        root.SetActive(true);
        // One step lets the scripts start up, so the tutorial messages and ship model exist as
        // soon as Open returns.
        EngineHost.Step();
        return this;
    }

    // The messages of the open info texts (InfoText builds its overlay in code), and a key's message.
    public static string[] Messages()
    {
        var list = new System.Collections.Generic.List<string>();
        // Each message is the first Text under an InfoText. The array has one entry per open
        // overlay.
        foreach (var t in Object.FindObjectsOfType<InfoText>())
            list.Add(t.GetComponentInChildren<Text>().text);
        return list.ToArray();
    }

    public static string Message(string key)
    {
        // The key is translated in the current language, so expected texts follow whatever
        // language is set.
        return LocalizationManager.Instance.Translate(key);
    }

    public static void CloseInfoTexts()
    {
        foreach (var t in Object.FindObjectsOfType<InfoText>()) t.close();
        // The step lets the closing take effect. The tutorial test's loop depends on this, since
        // it calls Messages again right after.
        EngineHost.Step();
    }
}
