/*
 * Runs the hangar scene: it picks an entry animation from the previous scene, then turns button
 * and hatch clicks into animations or scene loads. A countdown in _animationProgress, the
 * Animating flag and the CurrentAnimation kind work as a small state machine. Each transition
 * method sets the kind, raises Animating and sets the countdown. Update counts it down and, when
 * it runs out, loads the next scene or re-enables the droid menu, then resets the kind to None.
 * Camera zoom runs on its own through _animatingFOV, easing every camera's field of view toward a
 * target after an optional delay.
 */
using UnityEngine;
using UniRx;
using MoreLinq;

public class Hangar : MonoBehaviour {
	public HangarDoor _door;
	public HangarHatch _hatch;

	public GameObject _tunnelMask;

	public GameObject _ship;
	public GameObject _shipContainer;
	public GameObject _noiseContainer;

	public GameObject _mainUI;
	public GameObject _shipUI;
	public GameObject[] _shipUIButtons;

	public HangarShip _hangarShip;
	public SelectPilot _selectPilot;
	public Droid _droid;


	/// <summary>
	/// Kind of transition in progress. Update reads it when the countdown expires to choose what
	/// happens next, and StartReactive reads it to toggle the tunnel mask.
	/// </summary>
	public readonly ReactiveProperty<HangarAnimation> CurrentAnimation = new ReactiveProperty<HangarAnimation>(HangarAnimation.None);
	public readonly BoolReactiveProperty Animating = new BoolReactiveProperty();

	/// <summary>
	/// Seconds left in the current hangar animation; only counted down while Animating is true.
	/// </summary>
	private float _animationProgress;

	public CameraSwipeController _swipeController;

	public float _cameraDefaultFOV = 26.4f;
	public float _cameraZoomedShipFOV = 15f;

	private float _currentCameraFOV;
	/// <summary>
	/// Field of view the cameras ease toward while _animatingFOV is set.
	/// </summary>
	private float _currentTargetCamearFOV;
	private bool _animatingFOV;
	/// <summary>
	/// Seconds to wait before easing starts; the zoom begins once this drops below zero.
	/// </summary>
	private float _animatingFOVDelay = 0f;
	public Camera[] _cameras;

	public HangarTutorial hangarTutorial;

	public GameObject newPartsObject;

	void Start()
	{
		_currentCameraFOV = _cameraDefaultFOV;

		GameStateManager.instance.currentMission = null; //so that is calling GoBack it will show the dashboard not the mission details ;)

		// Returning from the tunnel: touch is locked, the view starts turned to 10 and the door is
		// opened at once so the ship can fly back in.
		if (GameStateManager.instance.getPreviousScene() == Scene.TUNNEL)
		{
			_swipeController.touchDisabled = true;
			_swipeController.touchDisabledAfterAnimation = false;
			_swipeController.rotation = 10f;

			CurrentAnimation.Value = HangarAnimation.FromTunnel;
			_door.Open(false);
			FromTunnel(true);
		}else if (GameStateManager.instance.getPreviousScene() == Scene.GARAGE)
		{
			FromGarage();
		}
		else
		{
			// A plain entry starts at -3, the same resting rotation that HideShipOptions and
			// FromGarage return to.
			_swipeController.rotation = -3f;
		}
		StartReactive();
	}

	protected virtual void StartReactive()
	{
		// The mask is on only while an animation runs and its kind is a tunnel transition.
		// DistinctUntilChanged skips repeated values, and AddTo ends the subscription with this
		// component.
		Animating.CombineLatest(CurrentAnimation.Select(x => x == HangarAnimation.ToTunnel || x == HangarAnimation.FromTunnel), (l, r) => l && r)
			.DistinctUntilChanged()
			.Where(x => _tunnelMask != null)
			.Subscribe(x => _tunnelMask.SetActive(x))
			.AddTo(this);
	}

	void Update()
	{
		if (Animating.Value)
		{
			_animationProgress -= Time.deltaTime;
			if (_animationProgress <= 0f)
			{
				Animating.Value = false;

				// For example, ToGarage sets the countdown to 1, so the garage loads about one
				// second after the hatch starts to open.
				if (CurrentAnimation.Value == HangarAnimation.ToGarage)
				{
					GameStateManager.instance.loadScene(Scene.GARAGE, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
				}else if (CurrentAnimation.Value == HangarAnimation.FromTunnel)
				{
					DroidMenu.instance.canBeShown = true;

					if (hangarTutorial.shouldShowTip)
					{
						// Random.Range with int arguments excludes the upper bound, so the key
						// suffix is 1 through 8.
						InfoText infoText = InfoText.showMessage("TUNNELTEST/TIP" + Random.Range(1, 9));
						infoText.OnClose += onTunnelTipClose;
					}

				}else if (CurrentAnimation.Value == HangarAnimation.ToTunnel)
				{
					GameStateManager.instance.loadScene(Scene.TUNNEL, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
				}

				// The reset to None also turns the tunnel mask off through StartReactive.
				CurrentAnimation.Value = HangarAnimation.None;
			}else if (CurrentAnimation.Value == HangarAnimation.FromTunnel)
			{
				// While the ship flies back in, the icon is hidden again on every frame.
				_hangarShip.hideIcon ();
			}
		}

		if (_animatingFOV)
		{
			if (_animatingFOVDelay < 0f)
			{
				// Each frame closes 20% of the remaining gap. From 26.4 toward 15, that gives
				// 24.12, then 22.30, and so on. The step size depends on the frame rate.
				_currentCameraFOV = Mathf.Lerp (_currentCameraFOV, _currentTargetCamearFOV, 0.2f);

				// Easing stops within 0.1 of the target. The cameras still get this frame's value,
				// and the final step is not snapped to the target.
				if (_currentCameraFOV > _currentTargetCamearFOV - 0.1 && _currentCameraFOV < _currentTargetCamearFOV + 0.1)
				{
					_animatingFOV = false;
				}

				foreach (Camera camera in _cameras)
				{
					camera.fieldOfView = _currentCameraFOV;
				}

			}else{
				_animatingFOVDelay -= Time.deltaTime;
			}

		}
	}

	/// <summary>
	/// Runs when the post-tunnel tip closes. Closing the door starts a one-second countdown while
	/// the kind is None, so only the countdown runs.
	/// </summary>
	void onTunnelTipClose()
	{
		if (_door.IsOpen)
		{
			_door.Close();
			Animating.Value = true;
			_animationProgress = 1f;
		}
	}

	/// <summary>
	/// Opens pilot selection and swaps the ambient sound to the pilot-select loops; ShipInfoShow
	/// reverses these sound changes.
	/// </summary>
	public void TunnelClicked()
	{
		_selectPilot.Show ();
		CloseShipInfo ();
		_droid.stopTalking ();

		SoundManager.instance.fadeOut (SoundEvent.GENERAL_AMBIENT);
		SoundManager.instance.fadeIn (SoundEvent.TUNNELTEST_PILOT_SELECT_AMBIENT);
		SoundManager.instance.fadeIn (SoundEvent.DROID_MENU_LOOP);
	}

	public void CharacterSelected()
	{
		// The kind is set before ToTunnel raises Animating, so the mask subscription sees a tunnel
		// animation as soon as it becomes true.
		CurrentAnimation.Value = HangarAnimation.ToTunnel;
		ToTunnel (true);
	}

	public void HatchClicked()
	{
		SoundManager.instance.playSound (SoundEvent.GENERIC_OK);

		// With no current ship there are no ship options to show, so the click goes straight to
		// the garage.
		if (GameStateManager.instance.specificationsManager.currentShip == null) {
			ToGarage ();
			return;
		}

		ShowShipOptions();
	}

	public void ShipBackClicked()
	{
		HideShipOptions();
	}

	public void GarageClicked()
	{
		ToGarage();
	}

	public void BuilderClicked()
	{
		ToBuilder();

	}

	public void MissionBayClicked()
	{
		GameStateManager.instance.currentMission = null;
		GameStateManager.instance.loadSceneDelayed (Scene.MISSIONSOVERVIEW, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, GameStateManager.LOAD_SCENE_DELAY_DEFAULT);
	}

	/// <summary>
	/// Zooms onto the ship. The cameras ease to the zoomed FOV, the view turns to -12 with touch
	/// locked, and the ship spins with its icon hidden. HideShipOptions undoes each of these steps.
	/// </summary>
	private void ShowShipOptions()
	{
		_shipUI.SetActive (true);
		_mainUI.SetActive(false);

		_swipeController.touchDisabled = true;
		_swipeController.targetRotation = -12f;
		_swipeController.targetRotationVelocity = 0.2f;
		_swipeController.touchDisabledAfterAnimation = true;

		_animatingFOV = true;
		_currentTargetCamearFOV = _cameraZoomedShipFOV;

		_hangarShip.hideIcon ();
		_hangarShip.startRotation ();

		hangarTutorial.showShipInfo ();

		SoundManager.instance.playSound (SoundEvent.HANGAR_ZOOM_SHIP_IN);

		AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_HANGAR_BUILD_AREA);
	}

	private void HideShipOptions()
	{
		_shipUI.SetActive (false);
		_mainUI.SetActive (true);

		_swipeController.targetRotation = -3f;
		_swipeController.touchDisabledAfterAnimation = false;

		_animatingFOV = true;
		_currentTargetCamearFOV = _cameraDefaultFOV;

		_hangarShip.showIcon (false);
		_hangarShip.endRotation ();

		hangarTutorial.hideShipInfo ();

		SoundManager.instance.playSound (SoundEvent.HANGAR_ZOOM_SHIP_OUT);

		ShowNewPartsDot ();
	}

	void HideNewPartsDot()
	{
		// Shrinks the new-parts badge to zero scale over 0.25 s; the object stays active at scale
		// zero.
		LeanTween.value(gameObject, 1f, 0f, 0.25f).setEase(LeanTweenType.easeOutQuad).setOnUpdate( 
			(float progress) => {
				newPartsObject.transform.localScale = new Vector3(progress, progress, progress);
			}
		).setOnComplete( 
			(System.Object param) => {
			}
		);
	}

	void ShowNewPartsDot()
	{
		// The badge is deactivated first so it stays invisible during the 0.35 s delay; the first
		// tween update turns it back on.
		newPartsObject.SetActive (false);

		LeanTween.value(gameObject, 0f, 1f, 0.25f).setDelay(0.35f).setEase(LeanTweenType.easeOutBack).setOnUpdate( 
			(float progress) => {
				newPartsObject.SetActive (true);
				newPartsObject.transform.localScale = new Vector3(progress, progress, progress);
			}
		).setOnComplete( 
			(System.Object param) => {
			}
		);
	}

	/// <summary>
	/// Hides both UI panels, opens the hatch and starts a one-second countdown; Update loads the
	/// garage when the countdown ends.
	/// </summary>
	private void ToGarage()
	{
		_mainUI.SetActive(false);
		_shipUI.SetActive (false);

		CurrentAnimation.Value = HangarAnimation.ToGarage;
		Animating.Value = true;
		_animationProgress = 1f;
		_hatch.Open();

		_hangarShip.hideIcon ();

		_swipeController.touchDisabled = true;
		_swipeController.targetRotation = -10f;
		_swipeController.targetRotationVelocity = .2f;
		_swipeController.touchDisabledAfterAnimation = true;

		// Skips the sound if it is already playing, so repeated calls do not layer it.
		if (!SoundManager.instance.isPlaying (SoundEvent.HANGAR_HATCH_OPEN)) {
			SoundManager.instance.playSound (SoundEvent.HANGAR_HATCH_OPEN);
		}
	}

	private void ToBuilder()
	{
		GameStateManager.instance.loadSceneDelayed(Scene.BUILDER, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, GameStateManager.LOAD_SCENE_DELAY_DEFAULT);

		HideNewPartsDot ();
		CloseShipInfo ();
	}

	public void PhotoboothClicked()
	{
		GameStateManager.instance.loadSceneDelayed(Scene.PHOTOBOOTH, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true, null, null, null, GameStateManager.LOAD_SCENE_DELAY_DEFAULT);

		HideNewPartsDot ();
		CloseShipInfo ();
	}

	/// <summary>
	/// Entry from the garage. The hatch closes during a 0.3 s countdown while the view eases from
	/// -10 back to -3.
	/// </summary>
	private void FromGarage()
	{
		CurrentAnimation.Value = HangarAnimation.FromGarage;
		_hatch.Close();
		Animating.Value = true;
		_animationProgress = 0.3f;

		_swipeController.touchDisabled = true;
		_swipeController.rotation = -10;
		_swipeController.targetRotation = -3f;
		_swipeController.targetRotationVelocity = .05f;
		_swipeController.touchDisabledAfterAnimation = false;

		// Invoke finds the method by its name string, so renaming PlayCloseHatchSound silently
		// stops the sound.
		Invoke ("PlayCloseHatchSound", 0.05f);
	}

	private void PlayCloseHatchSound()
	{
		SoundManager.instance.playSound (SoundEvent.HANGAR_HATCH_CLOSE);
	}

	private void ToTunnel(bool animated)
	{
		_mainUI.SetActive(false);
		_shipUI.SetActive (false);

		_door.Open (true);

		float duration = 1.4f;

		_animatingFOV = true;
		_currentTargetCamearFOV = _cameraDefaultFOV;

		// Slides the ship container 15 units along local x over 1.4 s after a 0.3 s delay.
		// FromTunnel starts at x = 15 and moves by -15, mirroring this move.
		iTween.MoveBy (_shipContainer, iTween.Hash("x", 15f, "islocal", true, "time", duration, "delay", 0.3f, "easetype", iTween.EaseType.easeInQuint));
		iTween.RotateTo (_ship, iTween.Hash("x", 274f, "y", 192f, "z", 178f, "islocal", true, "time", 0.6f, "easetype", iTween.EaseType.easeOutQuad));

		_swipeController.targetRotation = 10f;
		_swipeController.targetRotationDelay = .6f;
		_swipeController.targetRotationVelocity = .05f;
		// The zoom back to the default FOV waits the same 0.6 s as the rotation, so both start
		// together.
		_animatingFOVDelay = _swipeController.targetRotationDelay;

		Animating.Value = true;
		// With animated false the countdown is 0, so the next Update ends the animation and loads
		// the tunnel at once.
		_animationProgress = animated ? 2f : 0;

		SoundManager.instance.playSound (SoundEvent.HANGAR_TO_TUNNEL);
		SoundManager.instance.playRandomSoundDelayed (SoundEvent.DROID_SCREAMING, 0.7f);
		GameStateManager.instance.setVisitTunnelTest (true);
	}

	private void FromTunnel(bool animated)
	{
		// The droid menu stays off until Update ends the FromTunnel countdown.
		DroidMenu.instance.canBeShown = false;

		Vector3 pos = _shipContainer.transform.localPosition;
		pos.x = 15;
		_shipContainer.transform.localPosition = pos;

		// Moving by -15 from x = 15 brings the container back to local x = 0.
		float duration = animated ? 2 : 0;
		iTween.MoveBy (_shipContainer, iTween.Hash ("x", -15f, "islocal", true, "time", duration, "easetype", iTween.EaseType.easeOutQuint));

		// First snaps the ship to its entry orientation in 0.1 s. After 0.8 s it turns to the
		// resting angles that HangarShip.endRotation also uses.
		iTween.RotateTo (_ship, iTween.Hash ("x", 289.1597f, "y", 194.3948f, "z", 0f, "islocal", true, "delay", 0, "time", animated ? 0.1f : 0f));
		iTween.RotateTo (_ship, iTween.Hash ("x", 274f, "y", 198f, "z", 256f, "islocal", true, "delay", animated ? 0.8f : 0f, "time", animated ? 0.6f : 0, "easetype", iTween.EaseType.easeOutQuad));
		
		_swipeController.targetRotationDelay = .5f;
		_swipeController.targetRotation = -4f;
		_swipeController.targetRotationVelocity = .02f;

		Animating.Value = true;
		// A 2.5 s countdown. When it expires, Update re-enables the droid menu and may show a tip.
		_animationProgress = animated ? 2.5f : 0;

		SoundManager.instance.playSoundDelayed (SoundEvent.HANGAR_FROM_TUNNEL, 1);
	}

	void CloseShipInfo()
	{
		// Plays Pressed on each button; the buttons are deactivated 0.7 s later so the animation
		// can be seen.
		foreach(GameObject button in _shipUIButtons)
		{
			button.GetComponent<Animator>().Play ("Pressed");

			Invoke ("DelayedShipInfoHide", 0.7f);
		}
	}
	void DelayedShipInfoHide()
	{
		foreach(GameObject button in _shipUIButtons)
		{
			button.SetActive(false);
		}
	}
	/// <summary>
	/// Reverses TunnelClicked's sound changes and reactivates the buttons that DelayedShipInfoHide
	/// turned off.
	/// </summary>
	public void ShipInfoShow()
	{
		_droid.startTalking ();

		SoundManager.instance.fadeIn (SoundEvent.GENERAL_AMBIENT);
		SoundManager.instance.fadeOut (SoundEvent.TUNNELTEST_PILOT_SELECT_AMBIENT);
		SoundManager.instance.fadeOut (SoundEvent.DROID_MENU_LOOP);

		foreach(GameObject button in _shipUIButtons)
		{
			button.SetActive(true);
		}
	}
}
