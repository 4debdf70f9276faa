/*
 * Runs the hangar's first-time setup. If the game state says the droid is not yet assembled, it
 * spawns the assembly prefab, locks camera swiping and the listed scripts and objects, moves the
 * main camera to a start pose, and waits for DroidAssembly's completion event. On completion it
 * restores them, awards force points, shows the hangar tutorial and glides the camera back in
 * Update. It also exposes enable toggles that DroidMenu uses while its menu is open.
 */
using UnityEngine;

public class DroidManager : MonoBehaviour {
	public static DroidManager instance;	
	public MonoBehaviour[] disableScriptsDuringMenu;
	public GameObject[] disableGameObjectsDuringMenu;
	public GameObject[] disableGameObjectsDuringAssembly;

	public HangarTutorial hangarTutorial;

	public Droid droid;
	DroidAssembly droidAssembly;
	public CameraSwipeController cameraSwipeController;
	bool _assemblyJustCompleted = false;

	public Transform mainCameraStartPosition;
	Vector3 mainCameraOriginalPosition;

	Transform mainCameraTransform;

	bool isMovingCamera = false;

	public ForceMeter forceMeter;

	void Awake () {
		// Singleton set in Awake so DroidMenu can reach it from Update.
		instance = this;

		// When the droid is already assembled none of this runs. droidAssembly and
		// mainCameraTransform then stay unset, and the camera glide in Update never starts.
		if (!GameStateManager.instance.isDroidAssembled()) {
			GameObject go = Instantiate(Resources.Load("Prefabs/droid_assembly")) as GameObject;
			droidAssembly = go.GetComponent<DroidAssembly>();
			cameraSwipeController.touchDisabled = true;
			cameraSwipeController.touchDisabledAfterAnimation = true;
			droidAssembly.gameObject.SetActive(true);
			setScriptsEnabled(false);

			setAssemblyGameObjectsEnabled(false);

			droidAssembly.OnDroidAssembled += droidAssembled;


			mainCameraTransform = Camera.main.transform;
			mainCameraOriginalPosition = mainCameraTransform.position;
			mainCameraTransform.position = mainCameraStartPosition.position;

			InfoText infoText = InfoText.showMessage("TUTORIALNEW/HELP");
			// The assembly prefab's touch input is blocked while this help message is showing.
			infoText.disabledDuringTutorial = new MonoBehaviour[] {go.GetComponent<ReactiveTouch>()};
		}
	}

	void droidAssembled() {
		droid.stopMoving();
		droid.showHappy();
		// Invoke looks the method up by name, so renaming startDroidTalking silently stops the
		// delayed talk.
		Invoke("startDroidTalking", 6.24f);
		
		droidAssembly.hideDroid();

		setScriptsEnabled(true);

		ForcePointsManager.Instance.addForcePoints(500);
		forceMeter.updateForceMeter();

		setAssemblyGameObjectsEnabled(true);

		cameraSwipeController.rotation = 2;
		cameraSwipeController.targetRotation = 2;

		// Update consumes this flag on the next left-button release and re-enables camera swiping.
		_assemblyJustCompleted = true;

		InfoText infoText = InfoText.showMessage("TUTORIALNEW/HANGAR");
		infoText.disabledDuringTutorial = new MonoBehaviour[] {gameObject.GetComponent<DroidMenu>()};
		infoText.OnClose += onCloseUseForceTutorial;
		hangarTutorial.hideGarageUI();

		SoundManager.instance.playSoundDelayed(SoundEvent.DROID_COMES_ALIVE, 2f);

		// Update now eases the main camera back to its pre-assembly position, closing 2 ×
		// deltaTime of the gap per frame, about 3.3% at 60 fps. This code never clears the flag.
		isMovingCamera = true;

		SoundManager.instance.playSoundDelayed(SoundEvent.DROID_COMES_ALIVE, 0.5f);

		droidAssembly.gameObject.SetActive(false);
	}

	void onCloseUseForceTutorial() {
		hangarTutorial.showGarageUI();
		droid.startMoving();
		droid.startDroidMovement();
	}

	void startDroidTalking() {
		droid.startTalking();
	}
	 
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonUp(0) && _assemblyJustCompleted) {
			_assemblyJustCompleted = false;
			cameraSwipeController.touchDisabled = false;
			cameraSwipeController.touchDisabledAfterAnimation = false;
		}

		if (isMovingCamera) {
			mainCameraTransform.position = Vector3.Lerp(mainCameraTransform.position, mainCameraOriginalPosition, Time.deltaTime * 2);
		}
	}

	/// <summary>
	/// DroidMenu uses this to pause these scripts while its menu is open, and this class uses it
	/// around assembly.
	/// </summary>
	public void setScriptsEnabled(bool status) {
		foreach(MonoBehaviour go in disableScriptsDuringMenu) {
			go.enabled = status;
		}
	}
	public void setGameObjectsEnabled(bool status) {
		foreach(GameObject go in disableGameObjectsDuringMenu) {
			go.SetActive(status);
		}
	}

	public void setAssemblyGameObjectsEnabled(bool status) {
		foreach(GameObject go in disableGameObjectsDuringAssembly) {
			go.SetActive(status);
		}
	}
}
