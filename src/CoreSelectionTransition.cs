/*
 * Moves a Unity scene between a core-picker view and a ship-builder view using UniRx reactive
 * properties. Zoomed holds the requested view, TargetZoom turns it into 1 or ZoomMax, and Zoom
 * eases the shared _zoomValue toward that target on every fixed update. BuilderActive (zoom near
 * 1) and PickerActive (zoom near ZoomMax) come from Zoom and switch object and component lists,
 * cameras, canvases, physics and sounds. StartReactive sets up all of these subscriptions from
 * Start. Accept loads the selected core prefab into modelRoot, and a non-null model then sets
 * Zoomed to false. Pick returns to the picker, and Back saves or discards the ship before leaving
 * the scene.
 */
using System;

using LinqTools;

using UnityEngine;
using UnityEngine.UI;

using UniRx;
using UniRx.Triggers;

public class CoreSelectionTransition : MonoBehaviour
{
	public const bool CAMERA_ZOOM_ENABLED = false;
	/// <summary>
	/// How long, in seconds, _delayedZoom must stay quiet after the last Pick on a built model
	/// before Throttle sets Zoomed to true.
	/// </summary>
	public const float DESTROY_ZOOM_DELAY = 0.75f;

	/// <summary>
	/// Set to alpha 0.275 whenever BuilderActive is false, and to 1 otherwise.
	/// </summary>
	public CanvasGroup[] m_transparentCanvasGroups = new CanvasGroup[0];

	/// <summary>
	/// The four "Picking" lists follow BuilderActive. Entries in "inactive"/"disabled" are on only
	/// while zoom is near 1, and the other two lists get the opposite. Null entries are skipped.
	/// </summary>
	public GameObject[] inactiveWhilePicking = new GameObject[0];
	public MonoBehaviour[] disabledWhilePicking = new MonoBehaviour[0];

	public GameObject[] activeWhilePicking = new GameObject[0];
	public MonoBehaviour[] enabledWhilePicking = new MonoBehaviour[0];

	/// <summary>
	/// The four "NotPicking" lists follow PickerActive instead, so "inactive"/"disabled" entries
	/// here are on only once zoom has reached ZoomMax. During a transition both flags are false.
	/// </summary>
	public GameObject[] inactiveWhileNotPicking = new GameObject[0];
	public MonoBehaviour[] disabledWhileNotPicking = new MonoBehaviour[0];

	public GameObject[] activeWhileNotPicking = new GameObject[0];
	public MonoBehaviour[] enabledWhileNotPicking = new MonoBehaviour[0];

	public LowPassRectTweener[] offscreenTween = new LowPassRectTweener[0];

	public Vector2ReactiveProperty zoomPivot = new Vector2ReactiveProperty (Vector2.one * 0.5f);
	/// <summary>
	/// Zoom value used when Zoomed is true. A value of 1 means the builder view.
	/// </summary>
	public FloatReactiveProperty ZoomMax = new FloatReactiveProperty(2f);
	/// <summary>
	/// True asks for the picker view and false for the builder view. Zoom animates between them.
	/// </summary>
	public readonly BoolReactiveProperty Zoomed = new BoolReactiveProperty(false);

	public BuilderTutorial builderTutorial;

	public ModelSegment modelRoot;
	public TouchGlobeRotation rotation;
	public ForceController force;
	public ModelPhysics physics;

	public Canvas pickerCanvas;

	public Transform shipTransform;
	public Transform shipTransformTarget;
	public Vector3 shipOffsetMid;

	public Transform shadowCaster;
	public Vector3 shadowCasterOffset;

	public UICoreList coreList;

	public Camera m_backgroundCamera;
	public Camera m_transparentCoreCamera;

	public ViewportRelativePositioning viewportRelativePositioning;

	private const float ZOOM_TARGET_THRESHOLD = 0.0125f;
	/// <summary>
	/// _zoomAlpha eases toward MIN once zoom has settled and toward MAX while it is moving, each
	/// fixed step, at the rate ZOOM_ALPHA_ALPHA. This gives a slow start to every transition.
	/// </summary>
	public const float ZOOM_ALPHA_MIN = 0.025f;
	public const float ZOOM_ALPHA_MAX = 0.042275f;
	public const float ZOOM_ALPHA_ALPHA = 0.04225f;
	private float _zoomAlpha = 0f;	

	public CameraZoom cameraZoom;

	private readonly Subject<Unit> _delayedZoom = new Subject<Unit>();
	
	private IReadOnlyReactiveProperty<float> _targetZoom;
	public IReadOnlyReactiveProperty<float> TargetZoom
	{
		// Created lazily. With ZoomMax 2, Zoomed true gives 2 and false gives 1. Changing ZoomMax
		// while zoomed moves the target.
		get { return _targetZoom ?? (_targetZoom = Observable.CombineLatest(
			Zoomed,
			ZoomMax,
			(zoom, max) => zoom ? max : 1f).ToReadOnlyReactiveProperty()); }
	}

	private IReadOnlyReactiveProperty<float> _zoom;
	public IReadOnlyReactiveProperty<float> Zoom
	{
		get
		{
			// Each fixed update lerps the stored _zoomValue toward the target by _zoomAlpha, or
			// snaps to it once within the threshold, and writes it back. The emitted value is a
			// remap that sticks to the ends. With max 2, raw values up to 1.0125 emit 1, 1.5 emits
			// 1.5, and raw values from 1.9875 emit 2. This makes the exact threshold checks in
			// BuilderActive/PickerActive reachable.
			return _zoom ?? (_zoom = Observable.CombineLatest(
				Observable.EveryFixedUpdate().Select(x => _zoomValue),
				TargetZoom,
				(zoom, target) =>
				{
					var done = Mathf.Abs(_zoomValue - target) <= ZOOM_TARGET_THRESHOLD;

					var targetZoomAlpha = done ? ZOOM_ALPHA_MIN : ZOOM_ALPHA_MAX;

					_zoomAlpha = Mathf.Lerp(_zoomAlpha, targetZoomAlpha, ZOOM_ALPHA_ALPHA);

					// The assignment inside the call updates _zoomValue as a side effect. The next
					// tick's Select reads this new value.
					return Mathf.Lerp(1f, ZoomMax.Value, Mathf.InverseLerp(ZOOM_TARGET_THRESHOLD, ZoomMax.Value - 1f - ZOOM_TARGET_THRESHOLD, (_zoomValue = Mathf.Lerp(zoom, target, done ? 1f : _zoomAlpha)) - 1f));
				}).DistinctUntilChanged()
				.ToReadOnlyReactiveProperty());
		}
	}

	/// <summary>
	/// Raw, unremapped zoom state. StartReactive sets it to TargetZoom.Value so the first frame
	/// does not animate.
	/// </summary>
	private float _zoomValue = 1f;

	private IReadOnlyReactiveProperty<bool> _builderActive;
	public IReadOnlyReactiveProperty<bool> BuilderActive { get { return _builderActive ?? (_builderActive = Zoom.Select (x => Mathf.Abs (x - 1f) <= ZOOM_TARGET_THRESHOLD).DistinctUntilChanged ().ToReadOnlyReactiveProperty ()); } }

	private IReadOnlyReactiveProperty<bool> _pickerActive;
	public IReadOnlyReactiveProperty<bool> PickerActive { get { return _pickerActive ?? (_pickerActive = Observable.CombineLatest (Zoom, ZoomMax, (z, zm) => Mathf.Abs (z - zm) <= ZOOM_TARGET_THRESHOLD).DistinctUntilChanged ().ToReadOnlyReactiveProperty ()); } }

	private IReadOnlyReactiveProperty<Vector3> _selectedCorePosition;
	public IReadOnlyReactiveProperty<Vector3> SelectedCorePosition
	{
		get
		{
			// Polls the current core's first child position every frame, but only while Zoomed is
			// true. In the builder view it keeps the last position it emitted.
			return _selectedCorePosition ?? (_selectedCorePosition = Observable.CombineLatest(
				Observable.EveryUpdate(),
				coreList.CurrentItem,
				(update, current) => coreList.cores[current].GetChild(0).position)
				.Where(x => Zoomed.Value)
				.DistinctUntilChanged()
				.ToReadOnlyReactiveProperty());
		}
	}

	private AudioSource shipRotateSound;

	void Awake()
	{
		AwakeReactive ();
	}

	void Start ()
	{
		// Fetched before StartReactive because the rotation-sound subscriptions write to this
		// source.
		shipRotateSound = SoundManager.instance.getAudioSource (SoundEvent.BUILDER_ROTATE_SHIP);
		StartReactive ();

		// Deferred until the end of the next frame. Arriving from the hangar reloads the current
		// ship. Otherwise, a list with exactly one core accepts it automatically.
		Observable.Return (true)
			.DelayFrame (1, FrameCountType.EndOfFrame)
			.Subscribe (x => 
			{
				if (GameStateManager.instance.getPreviousScene () == Scene.HANGAR) {
					modelRoot.LoadSpecification (GameStateManager.instance.specificationsManager.currentShip);
				}
				else if (coreList.cores.Count () == 1) 
				{
					Accept ();
				}
			})
			.AddTo (this);

		BuilderActive
			.Select (x => !x)
			.Subscribe (x =>
			{
				// Outside the builder, the background camera clears only depth and the transparent
				// core camera draws over it.
				m_backgroundCamera.clearFlags = x ? CameraClearFlags.Depth : CameraClearFlags.Color;
				m_transparentCoreCamera.enabled = x;
				foreach (var canvasGroup in m_transparentCanvasGroups)
					canvasGroup.alpha = x ? 0.275f : 1f;
			})
			.AddTo (this);
	}

	/// <summary>
	/// Empty hook run from Awake, for subclasses to override.
	/// </summary>
	protected virtual void AwakeReactive ()
	{

	}

	protected virtual void StartReactive ()
	{
		// Any loaded model switches to the builder view.
		modelRoot.Model.Where (x => x != null).Subscribe (x => Zoomed.Value = false).AddTo (this);
		// One frame plus 0.1 s after start, a scene that still has no model switches to the picker
		// view.
		Observable.Return (Unit.Default).DelayFrame (1).Delay (TimeSpan.FromSeconds (1f/10f)).Select (x => modelRoot.Model.Value).Where (x => x == null).Take (1).Subscribe (x => Zoomed.Value = true).AddTo (this);
		
		// A second path to the picker: the first model value seen at end of frame, if null, sets
		// Zoomed.
		modelRoot.Model.ThrottleFrame (1, FrameCountType.EndOfFrame).Take (1).Where(x => x == null).Subscribe(x => Zoomed.Value = true).AddTo(this);
		_zoomValue = TargetZoom.Value;

		Observable.CombineLatest(Zoom, ZoomMax, (z, zm) => UniRx.Tuple.Create(z, zm))
			.CombineLatest(zoomPivot, (z, p) => new {
				zoom = z.Item1,
				max = z.Item2,
				pivot = p
			}).Subscribe(x => {

				// Remaps zoom to 0..1 between 1 and max. With max 2 and zoom 1.5:
				// (1.4875-1)/0.9875 ≈ 0.49.
				var zoomRemapped = Mathf.InverseLerp(1.0f, x.max - ZOOM_TARGET_THRESHOLD, x.zoom - ZOOM_TARGET_THRESHOLD);
				var targetShipScaleAlpha = Mathf.SmoothStep (0f, 1f, zoomRemapped);
				// Bump curve that is 0 at alpha 0 and 1 and peaks at 1 at alpha 0.5. This means
				// shipOffsetMid only shifts the ship partway through the transition.
				var targetShipScaleAlpha2 = Mathf.Sqrt(Mathf.Sqrt(0.5f - 0.5f * Mathf.Cos(2 * Mathf.PI * targetShipScaleAlpha)));
				// Skips the frame if the current core object has been destroyed. Unity's
				// overloaded null check catches this.
				var coreTransform = coreList.cores[coreList.CurrentItem.Value];
				if (coreTransform == null || coreTransform.gameObject == null)
					return;

				var input = SelectedCorePosition.Value;

				// At alpha 0 the ship sits at the local origin. At alpha 1 it sits at the selected
				// core, pushed back by the viewport anchor distance.
				shipTransform.localPosition = input * targetShipScaleAlpha + shipOffsetMid * targetShipScaleAlpha2 + targetShipScaleAlpha * Vector3.back * viewportRelativePositioning.anchorDistance;
				var targetRotation = coreTransform.rotation;

				// Removes the model's own local rotation so the combined result lines up with the
				// core.
				if (modelRoot.Model.Value != null)
					targetRotation *= Quaternion.Inverse (modelRoot.Model.Value.transform.localRotation);

				shipTransform.rotation = Quaternion.Slerp(shipTransformTarget.rotation, targetRotation, targetShipScaleAlpha);

				// The shadow caster offset scales linearly with the remapped zoom, not with the
				// smoothed value.
				shadowCaster.localPosition = shadowCasterOffset * zoomRemapped;
			}).AddTo(this);

		// Update core visibilities
		Zoomed.Where(x => x && coreList != null && coreList.cores != null)
			.SelectMany(x => coreList.cores)
			.Subscribe(x => x.gameObject.SetActive(true))
			.AddTo(this);
		
		// While zoomed, the picker canvas is shown and globe rotation is turned off.
		Zoomed.DistinctUntilChanged().Subscribe(x => 
			{
				pickerCanvas.enabled = x;
				rotation.AllowRotation.Value = !x;
			}).AddTo(this);

		// Leaving the picker shows the tweens (1) at once. Entering it hides them (0) after 0.5 s.
		// A one-off check 0.8 s after start hides them if no model exists, or shows them if one
		// does.
		Observable.Merge(Zoomed.Where(x => !x), Zoomed.Where(x => x).Delay(TimeSpan.FromSeconds(0.5)), Observable.Return(Unit.Default).DelayFrame(1).Delay(TimeSpan.FromSeconds(8f/10f)).Select(x => modelRoot.Model.Value == null))
			.Select(x => x ? 0f : 1f)
			.Subscribe(x => 
				{
					offscreenTween.ToList().ForEach(y => y.globalAmount = x);
				}).AddTo(this);

		BuilderActive.Subscribe(x => 
			{
				force.enabled = x;
				inactiveWhilePicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y => 
					{
						y.SetActive(x);
					});
				disabledWhilePicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y =>
					{
						y.enabled = x;
					});
				activeWhilePicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y =>
					{
						y.SetActive(!x);
					});
				enabledWhilePicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y => 
					{
						y.enabled = !x;
					});
			}).AddTo(this);

		PickerActive.Subscribe(x =>
			{
				inactiveWhileNotPicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y => 
					{
						y.SetActive(x);
					});
				disabledWhileNotPicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y =>
					{
						y.enabled = x;
					});
				activeWhileNotPicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y =>
					{
						y.SetActive(!x);
					});
				enabledWhileNotPicking.AsSafeEnumerable().Where(y => y != null).ToList().ForEach(y => 
					{
						y.enabled = !x;
					});

			}).AddTo(this);

		// Throttle fires only after calls stop for DESTROY_ZOOM_DELAY, so repeated Picks restart
		// the wait.
		_delayedZoom.Throttle(TimeSpan.FromSeconds(DESTROY_ZOOM_DELAY)).Subscribe(x => Zoomed.Value = true).AddTo(this);

		var prevShipRotation = Quaternion.identity;
		// Each builder frame compares the ship's rotation with the last frame's. For example,
		// turning 0.5° in one frame targets pitch 0.75 and volume 0.5. Volume then moves toward
		// its target by at most 1 per second.
		Observable.EveryUpdate().Where(x => BuilderActive.Value).Subscribe(x =>
			{
				if (shipTransform == null || shipTransform.gameObject == null)
					return;
				
				var volume = 0f;
				if (prevShipRotation != shipTransform.rotation)
				{
					var angle = Quaternion.Angle(prevShipRotation, shipTransform.rotation);
					// Faster rotation per frame raises the pitch, bounded to between
					// 0.75 and 1.25; volume is bounded to between 0 and 0.75.
					var pitch = Mathf.Clamp(angle, 0.75f, 1.25f);
					volume = Mathf.Clamp(angle, 0f, 0.75f);
					shipRotateSound.pitch = Mathf.Lerp(shipRotateSound.pitch, pitch, Time.deltaTime * 4f);


				}
				else
				{
					volume = 0f;
				}
				shipRotateSound.volume = Mathf.MoveTowards(shipRotateSound.volume, volume, Time.deltaTime);
				prevShipRotation = shipTransform.rotation;
			}).AddTo(this);

		// prevShipRotation is shared with the update loop above. It stays identity until a builder
		// frame has recorded a rotation, so the first BuilderActive emission plays and stops no
		// sound.
		BuilderActive.Subscribe(x => 
			{
				if (prevShipRotation != Quaternion.identity)
				{
					if (x)
					{
						SoundManager.instance.playSound (SoundEvent.BUILDER_ROTATE_SHIP);
						SoundManager.instance.playSound (SoundEvent.BUILDER_SHOW_CONNECTORS);
						shipRotateSound.volume = 0f;
					}
					else
					{
						SoundManager.instance.stopSound (SoundEvent.BUILDER_ROTATE_SHIP);
					}
				}

			}).AddTo(this);

		// Reaching the full picker zoom destroys detached bricks.
		PickerActive.Where(x => x).Subscribe(x => physics.DestroyDetachedBricks(1f)).AddTo(this);
	}

	public void Accept()
	{
		// Skip/FirstOrDefault gives false for an index past the end of locked, so such a core
		// counts as unlocked.
		if (!coreList.locked.Skip(coreList.CurrentItem.Value).FirstOrDefault())
		{
			ModelSegment.LoadPrefabAsync(modelRoot.prefabAssetPath, coreList.prefabs[coreList.CurrentItem.Value], true)
				.Subscribe(prefab =>
					{
						// Loading the model sets Zoomed to false through StartReactive's Model
						// subscription. The picked core object is then hidden so it does not
						// overlap the loaded ship.
						modelRoot.LoadModel(prefab);

						// Disable core renderer
						coreList.cores[coreList.CurrentItem.Value].gameObject.SetActive(false);
					})
				.AddTo(this);
			
			SoundManager.instance.playSound (SoundEvent.GENERIC_OK);
			SoundManager.instance.fadeOut (SoundEvent.BUILDER_PICKER_AMBIENT);
            SoundManager.instance.fadeIn(SoundEvent.BUILDER_BUILDING_AMBIENT);

			// Log event - builder - add core
			AnalyticsManager.Instance.LogEvent(
				AnalyticsManager.EVENT_BUILDER_ADD_CORE,
				new[]
				{
					UniRx.Tuple.Create(AnalyticsManager.PARAM_KEY_CORE_ID, coreList.CurrentItem.Value.ToString())
				}.ToDictionary(k => k.Item1, v => v.Item2), true, true);
		}
		else
		{
			SoundManager.instance.playSound (SoundEvent.GENERIC_LOCKED);
		}
	}

	public void Back()
	{		
		// An unfinished tutorial just goes back and saves nothing.
		if (builderTutorial != null && !builderTutorial.TutorialComplete.Value) {
			GameStateManager.instance.back ();
		} else if (GameStateManager.instance.getPreviousScene () == Scene.GARAGE && modelRoot.Model.Value != null) {
			// Looks up the model by the GameObject name "Core". If it is not found, the code
			// simply goes back.
			var ship = GameObject.Find ("Core");
			
			if (ship != null) {
				GameStateManager.instance.setCreatedShip (true);
				var modelSegment = ship.GetComponent<ModelSegment>();
				GameStateManager.instance.specificationsManager.addUserModelSpecification (modelSegment.SaveSpecification (true));
				// The newly saved specification is the last user entry and becomes the current
				// ship.
				GameStateManager.instance.specificationsManager.currentShip = GameStateManager.instance.specificationsManager.userModelSpecifications.Last ();
				GameStateManager.instance.loadSceneDelayed (Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true);
			} else {
				GameStateManager.instance.back ();
			}
		} else if (GameStateManager.instance.getPreviousScene () == Scene.HANGAR) {
			var ship = GameObject.Find ("Core");

			if (ship != null) {
				var modelSegment = ship.GetComponent<ModelSegment>();
				// If the model is empty, the hangar's current specification is deleted instead of
				// replaced.
				if(modelSegment.Model.Value != null) {
					GameStateManager.instance.setCreatedShip (true);
					var modelSpecification = modelSegment.SaveSpecification (true);
					GameStateManager.instance.specificationsManager.replaceUserModelSpecification (GameStateManager.instance.specificationsManager.currentShipIndex, modelSpecification);
					GameStateManager.instance.specificationsManager.currentShip = modelSpecification;
					GameStateManager.instance.loadSceneDelayed (Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true);
				} else {
					Debug.Log("TODO: CHECK IF WORKS");
					var index = GameStateManager.instance.specificationsManager.currentShipIndex;
					GameStateManager.instance.specificationsManager.currentShip = null;
					GameStateManager.instance.specificationsManager.deleteUserModelSpecification(index);
					GameStateManager.instance.back ();
				}
			} else {
				GameStateManager.instance.back ();
			}
		}
		else if (GameStateManager.instance.getPreviousScene () == Scene.MISSIONSBRIEFING) {
			GameStateManager.instance.currentMission = null;
			GameStateManager.instance.loadSceneDelayed(Scene.MISSIONSOVERVIEW, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true);
		}
		else {
			GameStateManager.instance.currentMission = null;
			GameStateManager.instance.back ();
		}
	}

	public void Pick()
	{
		// Removing bricks from a built model delays the zoom through _delayedZoom. An empty scene
		// zooms out immediately.
		if (modelRoot.Model.Value != null)
		{
			physics.RemoveBricks (modelRoot);
			_delayedZoom.OnNext(Unit.Default);
		}
		else
		{
			Zoomed.Value = true;
		}

		SoundManager.instance.fadeIn (SoundEvent.BUILDER_PICKER_AMBIENT);
		SoundManager.instance.fadeOut (SoundEvent.BUILDER_MISSIONS_AMBIENT);
		SoundManager.instance.fadeOut (SoundEvent.BUILDER_BUILDING_AMBIENT);
	}

	void OnDestroy()
	{
		// Completing the subject ends the pending throttle, so no delayed zoom fires after
		// destruction.
		_delayedZoom.OnCompleted();
	}
}
