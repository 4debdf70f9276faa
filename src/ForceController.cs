using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LinqTools;

using UniRx;
using UniRx.Triggers;
using System;

/// <summary>
/// Drives the force that builds or removes connectors of the brick model.
/// Holding on a connector builds up power; once the power is full, the attached state of the target connector toggles.
/// The force also drives the progress bar, the vignette, the camera zoom and shake, vibration and sounds.
/// </summary>
public class ForceController: MonoBehaviour
{
	//! Constructions are snapped once this percentage is passed
	public const float FORCE_SNAP_THRESHOLD = 0.875f;
	//! Delay between the core being removed and the core picker being shown
	public const float DESTRUCTION_CORE_PICKER_DELAY_MILLIS = 1000;
	//! The radius the finger may move without dropping the target, relative to the screen height.
	public const float FORCE_IN_RADIUS = 0.075f;
	//! The delay before the power starts rising.
	public const float FORCE_IN_DELAY = 0.15f;
	//! The time the power takes to fill when adding.
	public const float FORCE_IN_DURATION_ADD = 2f;
	//! The time the power takes to fill when removing.
	public const float FORCE_IN_DURATION_REMOVE = 2f;
	//! The time the power takes to fall off.
	public const float FORCE_OUT_DURATION = 0.75f;
	public const int VIBRATION_RATE_MILLIS = 400;
	private const int VIBRATION_SAMPLE_MAX = 10;
	private const int VIBRATION_RATE_OVERLAP = 2 * VIBRATION_SAMPLE_MAX;
	private const float VIBRATION_POWER_IN_MIN = .5f;
	private const float VIBRATION_POWER_IN_MAX = .95f;
	private const float VIBRATION_POWER_OUT_MIN = .2f;
	private const float VIBRATION_POWER_OUT_MAX = .5f;

	//! The camera the force computes its transform from.
	public Camera m_camera;
	protected Camera Camera
	{
		// Falls back to a camera on this object, then to the main camera.
		get { return this.m_camera != null ? this.m_camera : this.GetComponent<Camera>() != null ? this.GetComponent<Camera>() : Camera.main; }
	}
	//! Optional script that rotates the target.
	public TouchGlobeRotation touchRotation;
	//! Controls which connector are valid targets.
	public ConnectorSelection connectorSelection;
	//! The connector physics simulation.
	public ModelPhysics physics;
	public CoreSelectionTransition coreSelectionTransition;
	public PaintingModeController paintingController;
	public MissionsBuilderUIReplica missionsReplicaUI;
	//! The connector to attempt to generate into
	public IReadOnlyReactiveProperty<ConnectorContainer> Target { get; private set; }
	IReadOnlyReactiveProperty<bool> _targetAllowed;
	public IReadOnlyReactiveProperty<bool> TargetAllowed
	{
		get
		{
			// Built lazily and cached; it requires touchRotation and paintingController to be
			// assigned before the first access.
			return _targetAllowed 
				?? (_targetAllowed = 
					AllowTarget.CombineLatest(
						touchRotation.MultiTouching.CombineLatest(AllowForceDuringMultiTouch, (mt, allow) => !mt || allow)
						.CombineLatest(paintingController.PaintMode.Select(x => !x), (mtAllowed, paintAllowed) => mtAllowed && paintAllowed),
						(internalAllowed, externalAllowed) => internalAllowed && externalAllowed)
						.ToReadOnlyReactiveProperty());
		}
	}
	//! Allows targeting the selected detached connector when no connector is hit.
	public BoolReactiveProperty AllowForceOnBackground = new BoolReactiveProperty(true);
	//! Allows the force while multiple fingers touch the screen.
	public BoolReactiveProperty AllowForceDuringMultiTouch = new BoolReactiveProperty(false);
	//! The force should follow the target
	[HideInInspector]
	public readonly BoolReactiveProperty ForceFollowsFinger = new BoolReactiveProperty(true);
	//! Controls whether ForceController accepts input for new targets.
	private BoolReactiveProperty AllowTarget = new BoolReactiveProperty(false);
	//! Power override from elsewhere
	public BoolReactiveProperty FakeForceActive = new BoolReactiveProperty();
	//! Position override from elsewhere
	public Vector2ReactiveProperty FakeForcePosition = new Vector2ReactiveProperty();
	//! The percentage of force the target is tipped, 0 to 1
	public FloatReactiveProperty power = new FloatReactiveProperty(0);
	public FloatReactiveProperty fakePower = new FloatReactiveProperty(0);
	//! How much to zoom based on power. 1 if no zoom at all.
	public FloatReactiveProperty zoomMax = new FloatReactiveProperty(1);
	public CameraZoom cameraZoom;
	//! Whether a real or a fake force is active.
	public IReadOnlyReactiveProperty<bool> DisplayForceActive
	{
		get
		{
			return _displayForceActive
				?? (_displayForceActive = Observable.Return(false).Concat(RealForceActive).CombineLatest(FakeForceActive, (x, y) => x || y)
				.ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<bool> _displayForceActive;

	//! Whether to use the fake power for display effects or not.
	public BoolReactiveProperty GlowUseFakePower = new BoolReactiveProperty(false);

	//! A real force is active and the target is set
	public IReadOnlyReactiveProperty<bool> RealForceActive
	{
		get
		{
			return _realForceActive
				?? (_realForceActive = Target.Select(x => x != null).DistinctUntilChanged().ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<bool> _realForceActive;

	//! The visible force power for display purposes, using fake power if it is higher than the real power.
	public IReadOnlyReactiveProperty<float> DisplayPower
	{
		get 
		{ 
			return _displayPower
					?? (_displayPower = power.CombineLatest(fakePower, (x, y) => Mathf.Max(x, y)).ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<float> _displayPower;

	public IReadOnlyReactiveProperty<bool> ForceDisplayHidden 
	{
		get 
		{
			return _forceDisplayHidden
					?? (_forceDisplayHidden = Observable.Merge(
						Observable.Return(false),
						DisplayPower.Select(x => x == 1.0f).DistinctUntilChanged().Where(x => x).Select(x => true),
						DisplayForceActive.DistinctUntilChanged().Where(x => x).Select(x => false)
						).ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<bool> _forceDisplayHidden;

	//! The target force power for glow and vignette shader effect purposes, based on fake power or real power depending on the situation.
	public IReadOnlyReactiveProperty<float> GlowPower
	{
		get
		{
			return _glowPower
					?? (_glowPower = Observable.Concat(Observable.Return(0.0f), power).CombineLatest(Observable.Concat(Observable.Return(0.0f), fakePower), (x, y) => Tuple.Create(x, y))
						.CombineLatest(GlowUseFakePower, (tuple, useFake) => useFake? tuple.Item2 : tuple.Item1)
					.ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<float> _glowPower;
	//! The point towards which the camera zooms in
	public ReadOnlyReactiveProperty<Vector2> zoomPivot
	{
		get
		{
			return _pivotReadOnly ?? (_pivotReadOnly = _pivot.ToReadOnlyReactiveProperty());
		}
	}
	ReadOnlyReactiveProperty<Vector2> _pivotReadOnly;
	Vector2ReactiveProperty _pivot = new Vector2ReactiveProperty (0.5f * Vector2.one);

	//! Vignette image behind UI.
	public RawImage vignette;
	private Material _vignetteMaterial;
	private int? _vignetteShaderPowerId;
	public Transform shakeDistance3dTarget;
	//! The strength of the camera shake, scaled by the power
	[Range(0f, 1f)]
	public float shakeIntensity2d = 0.5f;
	public float shakeDistance3d = 13;
	//! The transform that follows the force position
	public Transform progressBarTransform;
	//! The image containing the progress bar texture itself
	public RawImage progressBarImage;
	//! The progress bar textures for building and destroying
	public Texture2D progressBarTextureDefault;
	public Texture2D progressBarTextureDestroy;
	//! The background image behind the progress bar that outlines it
	public UnityEngine.UI.Image progressBarBackgroundImage;
	public Sprite progressBarBackgroundDefault;
	public Sprite progressBarBackgroundDestroy;
	private Material _progressBarMaterial;
	private float _progressBarOutlineTargetAlpha;
	private Material _progressBarOutlineMaterial;
	private Color _mainColor;
	public Color destructionColor;
	//! Holding this button targets the core for destruction
	public Button deleteButton;
	public IReadOnlyReactiveProperty<bool> ForceDestroy
	{
		get
		{
			return _forceDestroy
					?? (_forceDestroy = Observable.Merge(
					Observable.Return(true),
					DisplayPower.Select(x => x == 0.0f).DistinctUntilChanged()
					).CombineLatest(FakeForceActive.CombineLatest(Observable.Merge(connectorSelection != null
							? connectorSelection.modelRoot.SelectedContainer.Select(x => x != null && x.Attached.Value)
							: Observable.Empty<bool>(), Observable.Return(true)), (fake, attached) => fake || attached),
						(allowed, destroy) => Tuple.Create(allowed, destroy))
				.Where(x => x.Item1)
				.Select(x => x.Item2)
				.ToReadOnlyReactiveProperty(false));
		}
	}
	private IReadOnlyReactiveProperty<bool> _forceDestroy;

	public IReadOnlyReactiveProperty<Color> ForceColor
	{
		get
		{
			return _forceColor
					?? (_forceColor = ForceDestroy.CombineLatest(Observable.Return(false).Concat(missionsReplicaUI
				? missionsReplicaUI.replicaPreviewShowing
				: Observable.Empty<bool>()), (destroy, preview) => destroy && !preview).Select(x => x? destructionColor : _mainColor)
					.ToReadOnlyReactiveProperty(destructionColor));
		}
	}
	private IReadOnlyReactiveProperty<Color> _forceColor;

	private static IObservable<float> GetPowerWithFalloff(IObservable<float> observable, Func<float> getCurrentValue)
    {
		return Observable.Merge(
						observable.Buffer(2, 1).Select(x => Tuple.Create(x.Last() < x.First(), x.First())).DistinctUntilChanged(x => x.Item1)
							.Select(tuple => 
							{
								bool powerDecreased = tuple.Item1;
								if (powerDecreased) 
								{
									// On a decrease, eases from the value before the drop toward
									// the current value over FORCE_OUT_DURATION, instead of
									// jumping down.
									return InterpolateRx.Interpolate(Observable.Concat(Observable.Return(0.0f), Observable.Return(1.0f)), FORCE_OUT_DURATION, t => 1 - Mathf.Pow(1 - t, 2))
									.Select(t => Mathf.SmoothStep(tuple.Item2, getCurrentValue(), t));
								}
								else 
								{
									return observable;
								}
							})
							.Switch()
						.DistinctUntilChanged(),
					Observable.Return(0.0f)
						);
    }
	//! The display power with a falloff when it decreases.
	public IReadOnlyReactiveProperty<float> DisplayPowerWithFalloff
	{
		get
		{
			return _displayPowerWithFalloff
					?? (_displayPowerWithFalloff = GetPowerWithFalloff(DisplayPower, () => DisplayPower.Value).ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<float> _displayPowerWithFalloff;
	public IReadOnlyReactiveProperty<float> Zoom
	{
		get
		{
			return _zoom
				?? (_zoom = DisplayPowerWithFalloff.CombineLatest(zoomMax, (p, z) => Mathf.SmoothStep(1, z, p)).ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<float> _zoom;
	public IReadOnlyReactiveProperty<Transform> SelectedDetachedConnector
	{
		get
		{
			return _selectedDetachedConnector
				?? (_selectedDetachedConnector = 
					(physics != null
					? Observable.Merge(
							physics.rootSegment.SelectedConnector.Where(x => !ModelSegment.IsAttached(x)),
							physics.rootSegment.OnContainerAttached.Where(x => physics.rootSegment.SelectedConnector.Value == x.transform).Select(x => (Transform)null),
							physics.rootSegment.OnContainerDetached.Where(x => physics.rootSegment.SelectedConnector.Value == x.transform).Select(x => x.transform)
						)
					: Observable.Return((Transform)null)
					).Select(x => x != null && !ModelSegment.IsAttached(x) && ModelSegment.GetConnectorType(x) != ModelSegmentType.Core ? x : null).ThrottleFrame(1)
				.ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<Transform> _selectedDetachedConnector;

	public IReadOnlyReactiveProperty<bool> DeleteButtonPressed
	{
		get
		{
			return _deleteButtonPressed
				?? (_deleteButtonPressed = (deleteButton
					? Observable.Merge(
						deleteButton.OnPointerDownAsObservable().Select(x => true),
						deleteButton.OnPointerUpAsObservable().Select(x => false)
					)
					: Observable.Return(false)
					).ToReadOnlyReactiveProperty());
		}
	}
	private IReadOnlyReactiveProperty<bool> _deleteButtonPressed;

	//! The point of the icon interface the center of the delete button is mapped to
	public Vector2 DeleteButtonPosition
	{
		get
		{
			return deleteButton
				? (Vector2)deleteButton.transform.TransformPoint(((RectTransform)deleteButton.transform.transform).rect.center)
				: Vector2.zero;
		}
	}

	public bool vibrate = true;

	bool? _vibrationEnabled;
	bool VibrationEnabled
	{
		get 
		{
			// Reads the setting once and caches it for the lifetime of this component.
			return (_vibrationEnabled = _vibrationEnabled ?? ConfigManager.instance.isVibrationOn()).Value;
		}
	}

	//! Initialize
	void Start()
	{
		// The build colour is taken from the vignette material as configured, before any copy
		// replaces it.
		_mainColor = vignette.material.color;
		this.vignette.gameObject.SetActive(true);
		this.progressBarTransform.gameObject.SetActive(true);

		StartReactive();
	}

	protected void StartReactive()
	{
		if (connectorSelection != null && touchRotation != null)
		{
			// Award force points when the force has fully passed.
			power.Select(x => x >= 1.0f).DistinctUntilChanged()
				.Where(x => x).Subscribe(x =>
				{
					// Fires once for each time power rises to 1, not on every frame that it stays
					// full.
					ForcePointsManager.Instance.addForcePoints(10);
				})
				.AddTo(this);

			// Don't track a connector with the force when the power input is not intentional.
			touchRotation.LastDown
				.CombineLatest(touchRotation.LastPosition, (down, pos) => down != null && Vector2.Distance(down.Item2, pos) > Camera.pixelHeight * FORCE_IN_RADIUS && Mathf.Abs(power.Value) < 0.001f)
				.Select(x => x && !ForceFollowsFinger.Value)
				.DistinctUntilChanged()
				.Where(x => x)
				.Subscribe(x =>
				{
					AllowTarget.Value = false;
				})
				.AddTo(this);

			// Reenable targeting on any touch up or down.
			Observable.CombineLatest(touchRotation.AnyUp, touchRotation.AnyDown)
				.Subscribe(x =>
				{
					// Emits only after both an up and a down have been seen at least once.
					AllowTarget.Value = true;
				}).AddTo(this);

			Target = TargetAllowed.CombineLatest(
				Observable.Merge(
					DeleteButtonPressed.Select(x => x? connectorSelection.modelRoot.Root.ParentContainer.Value : null),
					touchRotation.LastDown.CombineLatest(touchRotation.LastUp, (down, up) =>
					{
						// A press is only live while the last down is newer than the last up;
						// equal timestamps count as still pressed.
						if (down != null && (up == null || up.Item1 <= down.Item1))
						{
							ConnectorContainer target = null;
							if (connectorSelection.blueprintPicker.m_list.transform != null
									&& connectorSelection.blueprintPicker.m_list.transform.gameObject != null
									&& RectTransformUtility.RectangleContainsScreenPoint(connectorSelection.blueprintPicker.m_list.transform as RectTransform, Input.mousePosition))
							{
								target = null;
							}
							else
							{
								bool onShip;
								Transform t = connectorSelection.GetConnectorAtPoint(down.Item2, out onShip,
										connectorSelection.modelRoot.SelectedConnector.Value != null ? (bool?)false : null);
								var cs = connectorSelection.GetConnectorAtPoint(down.Item2, out onShip, true);
								if (t == null || cs == connectorSelection.modelRoot.SelectedConnector.Value)
									t = cs;
								target = ModelSegment.GetContainer(t);
							}

							// A hit inside the selected container's hierarchy is redirected to
							// that container itself.
							if (target != null && connectorSelection.modelRoot.SelectedContainer.Value != null
											&& TransformAncestry.GetAncestors(target.transform).AsSafeEnumerable().Contains(connectorSelection.modelRoot.SelectedContainer.Value.transform))
							{
								target = connectorSelection.modelRoot.SelectedContainer.Value;
							}
							if (target == null && SelectedDetachedConnector.Value != null && AllowForceOnBackground.Value)
							{
								target = ModelSegment.GetContainer(SelectedDetachedConnector.Value);
							}
							return target;
						}
						return default(ConnectorContainer);
					}),
					connectorSelection.modelRoot.OnConnectorSelected.Select(x => ModelSegment.GetContainer(x.Item2))
						.Where(x => connectorSelection.immediateSelection && x != null && x.Filled.Value && x.Attached.Value),
					connectorSelection.modelRoot.OnConnectorDeselected.Select(x => default(ConnectorContainer))
				).Select(x => x != null && x.Selected.Value && x.Filled.Value ? x : default(ConnectorContainer)),
				(allowed, target) => allowed ? target : null
			).ToReadOnlyReactiveProperty();

			// Disable target rotation
			// while a force is active or the blueprint list is dragged.
			Observable.EveryUpdate()
				.Select(x => !RealForceActive.Value)
				.CombineLatest(connectorSelection.blueprintPicker.m_list.Dragging, (l, r) => l && !r)
				.Subscribe(x => touchRotation.AllowRotation.Value = x)
				.AddTo(this);
		}
		else
		{
			// Without selection or rotation input, the real target never becomes non-null.
			Target = Observable.Return(default(ConnectorContainer)).ToReadOnlyReactiveProperty();
		}
		// Force position

		Observable.Merge(
			
			Observable.Return(Vector2.zero),

			(touchRotation
				? Observable.Merge(
					touchRotation.LastDown.Select(x => x != null ? (Vector2?)x.Item2 : null),
					touchRotation.LastPosition.Where(x => ForceFollowsFinger.Value || power.Value > 0.001f).Select(x => (Vector2?)x)
				)
				: Observable.Return((Vector2?)null)
			).CombineLatest(DisplayForceActive, (down, target) => target && down != null ? down : default(Vector2?))
			.Where(x => x != null && x != null && touchRotation != null && !touchRotation.MultiTouching.Value).Select(x => x.Value),

			DeleteButtonPressed.Where(x => x).Select(x => DeleteButtonPosition)
		)
		.CombineLatest(Observable.Merge(
			Observable.Return(false),
			Target.Where(x => x != null).Select(x => DeleteButtonPressed.Value)
		), (pos, del) => !del ? pos : DeleteButtonPosition)
		.CombineLatest(Observable.Merge(
			fakePower.Select(x => x > 0).CombineLatest(FakeForcePosition, (active, pos) => active ? (Vector2?)pos : null),
			Observable.Return((Vector2?)null)
		), (def, fake) => fake != null ? fake.Value : def)
		.DistinctUntilChanged()
		.Where(x => progressBarTransform != null)
		.Subscribe(x => progressBarTransform.transform.position = x).AddTo(this);

		// Stop following the finger once no force is displayed.
		DisplayForceActive.Select(x => !x)
		.Where(x => x)
		.Subscribe(x => ForceFollowsFinger.Value = false)
		.AddTo(this);

		// Force power
		// Interpolates the power towards 1 while a target is set, and back to 0 otherwise.
		RealForceActive
		.Select(x => new
			{
				to = x ? 1.0f : 0.0f,
				from = ForceDisplayHidden.Value && x ? 0.001f : power.Value,
				startTime = Time.time + (x ? FORCE_IN_DELAY : 0.0f),
				duration = power.Value >= 1.0f ? 0.01f : x ? (connectorSelection.modelRoot.SelectedContainer.Value != null && connectorSelection.modelRoot.SelectedContainer.Value.Attached.Value ? FORCE_IN_DURATION_REMOVE : FORCE_IN_DURATION_ADD) : FORCE_OUT_DURATION,
			}
		)
		.Select(x =>
			Observable.Concat(
				Observable.EveryUpdate().Select(y =>
					{
						// Fill time scales with the distance still to cover, so a partial fill
						// takes a share of the full duration. Example: from 0.4 to 1 with a 2 s
						// duration takes 0.6 × 2 = 1.2 s after the start delay.
						float time = Mathf.Clamp01(Mathf.InverseLerp(x.startTime, x.startTime + x.duration*Mathf.Abs(x.from-x.to), Time.time));
						return new { t = time, d = Mathf.SmoothStep(x.from, x.to, time) };
					}).TakeWhile(z => z.t < 1.0f).Select(z => z.d),
				Observable.Return(x.to))
		)
		.Switch()
		.Subscribe(x => power.Value = x)
		.AddTo(this); 

		// The fake power eventually equals either 0 or 1.
		Observable.EveryUpdate()
		.CombineLatest(
			FakeForceActive.Select(x => new
			{
				to = x ? 1 : 0.0f,
				from = fakePower.Value,
				startTime = Time.time + (x ? FORCE_IN_DELAY : 0.0f),
				duration = x ? FORCE_IN_DURATION_ADD : FORCE_OUT_DURATION,
			}), (update, interpolation) => interpolation)
		.Select(x =>
			{
				float time = Mathf.Clamp01(Mathf.InverseLerp(x.startTime, x.startTime + x.duration * Mathf.Abs(x.from - x.to), Time.time));
				return Mathf.SmoothStep(x.from, x.to, time);
			}).Subscribe(x => fakePower.Value = x).AddTo(this);

		// When the model target has been filled, send a new attach request.
		power.Select(x => x == 1).DistinctUntilChanged()
			.Where(x => x)
			.Select(x => Target.Value)
			.Where(x => x != null)
			.Subscribe(x =>
			{
				x.Attached.Value = !x.Attached.Value;

				if (physics != null)
					physics.PlayBrickSound(x.transform.position, 1, 1f);

				if (connectorSelection != null)
					connectorSelection.DeselectAll();
				
				// Mark the current click as consumed by the force.
				if (touchRotation.AnyActive.Value)
				{
					touchRotation.SkipCurrentClick.Value = true;
				};


				// Removing the core returns to the core picker after a delay.
				if (!x.Attached.Value && x == connectorSelection.modelRoot.Root.ParentContainer.Value)
				{
					// The core picker opens after the delay only when the removed container is the
					// root's core.
					Observable.Return(Unit.Default).Delay(TimeSpan.FromMilliseconds(DESTRUCTION_CORE_PICKER_DELAY_MILLIS)).Subscribe(y => coreSelectionTransition.Pick()).AddTo(this);

				}
			}).AddTo(this);

		Observable.CombineLatest(
			DisplayPower.Select(x => x > 0).DistinctUntilChanged(),
			ForceDisplayHidden,
			(powered, hidden) => 
			{
				if(progressBarImage != null)
				{
					progressBarImage.enabled = powered && !hidden;
					progressBarBackgroundImage.enabled = powered && !hidden;
				}
				return Unit.Default;
			}).Subscribe().AddTo(this);

		// Update the progress bar shader.
		DisplayPower.Do(x => ApplyProgress(x))
		.Subscribe().AddTo(this);
			

		// Update the vignette.
		DisplayPowerWithFalloff.CombineLatest(
			ForceColor.CombineLatest(DisplayPowerWithFalloff.Select(y => y == 0.0f).DistinctUntilChanged(), (l, r) => Tuple.Create(l, r)).Where(y => y.Item2 || y.Item1 == destructionColor).Select(y => y.Item1),
			(x, color) => { ApplyVignette(x, color); return x; })
		.Select(x => x > 0)
		.DistinctUntilChanged()
		.Where(x => this.vignette != null)
		.Do(x => this.vignette.enabled = x)
		.Subscribe()
		.AddTo(this);

		// Fake a touch once the force passes the snap threshold.
		power.Select(x => x >= FORCE_SNAP_THRESHOLD).DistinctUntilChanged()
			.Where(x => x && touchRotation.AnyActive.Value)
			.Subscribe(x =>
			{
				touchRotation.fakeTouch.Value = true;
			}).AddTo(this);

		// Then release it if the generation finishes or if the target is lost.
		if (connectorSelection != null && touchRotation != null)
			power.Select(x => x >= 1 || x <= 0)
			.CombineLatest(connectorSelection.modelRoot.SelectedContainer.Select(x => x == null), (done, deselected) => done || deselected)
			.DistinctUntilChanged()
				.Subscribe(x =>
				{
					touchRotation.fakeTouch.Value = false;
				}).AddTo(this);

		// Vibrate according to the power, averaged over each vibration period.
		DisplayPower.Where(x => x > 0 && vibrate)
			.Select(x => Mathf.SmoothStep(VIBRATION_POWER_OUT_MIN, VIBRATION_POWER_IN_MIN, Mathf.InverseLerp(VIBRATION_POWER_IN_MIN, VIBRATION_POWER_IN_MAX, x)))
			.Buffer(TimeSpan.FromMilliseconds(VIBRATION_RATE_MILLIS))
			.Select(x => x.Count > 0 ? x.AsSafeEnumerable().Take(VIBRATION_SAMPLE_MAX).Aggregate((acc, it) => acc += it) / Mathf.Min(x.Count, VIBRATION_SAMPLE_MAX) : 0.0f)
			.Buffer(2, 1)
		.Where(x => VibrationEnabled)
		.Subscribe(x =>
			{
				float from = x.FirstOrDefault();
				float to = x.LastOrDefault();
				if (to > 0)
				{
					Vibration.Cancel();
					// The pulse lasts slightly longer than the window, 420 ms, so consecutive
					// pulses overlap without gaps.
					Vibration.Vibrate( to, (long)(VIBRATION_RATE_MILLIS*1.05f));
				}
				else if (from > 0)
				{
						Vibration.Cancel();
				}
			}).AddTo(this);

		// zoom in on the selected connector
		if (this.cameraZoom != null)
		{
			Zoom.Subscribe(x => this.cameraZoom.Zoom.Value = x).AddTo(this);
		}

		DisplayPowerWithFalloff.Select(x => x > 0).DistinctUntilChanged()
			.Where(x => !ForceDestroy.Value)
			.Subscribe(x =>
			{
				if (x)
				{
					SoundManager.instance.playRandomSound(SoundEvent.FORCE_BUILD_START);
					SoundManager.instance.stopSound(SoundEvent.FORCE_BUILD_STOP);
					SoundManager.instance.playSound(SoundEvent.BUILDER_SWEEP_BRICKS);
				}
				else
				{
					// The stop sound plays only if the build was interrupted midway, not after a
					// completed fill.
					if (DisplayPower.Value > 0 && DisplayPower.Value < 1) 
					{
						SoundManager.instance.playSound(SoundEvent.FORCE_BUILD_STOP);
					}
					if (DisplayPower.Value < 1) 
					{ 
						SoundManager.instance.stopSound(SoundEvent.FORCE_BUILD_START); 
					}
					SoundManager.instance.stopSound(SoundEvent.BUILDER_SWEEP_BRICKS);
				}
			})
			.AddTo(this);

		DisplayForceActive.CombineLatest(DisplayPower, (l, r) => l && r > 0).DistinctUntilChanged()
			.Where(x => ForceDestroy.Value)
			.Subscribe(x =>
			{
				if (x)
				{
					SoundManager.instance.playSound(SoundEvent.FORCE_DESTROY_START);
					SoundManager.instance.stopSound(SoundEvent.FORCE_DESTROY_STOP);
				}
				else if (DisplayPower.Value > 0 && DisplayPower.Value < VIBRATION_POWER_IN_MAX)
				{
					SoundManager.instance.stopSound(SoundEvent.FORCE_DESTROY_START);
					SoundManager.instance.playSound(SoundEvent.FORCE_DESTROY_STOP);
				}
		}).AddTo(this);

		DisplayPower.Select(x => x == 1)
			.Where(x => !ForceDestroy.Value)
			.DistinctUntilChanged()
			.Where(x => x).Subscribe(x =>
			{
				// Delayed by FORCE_IN_DELAY to line up with the toggle feedback.
				SoundManager.instance.playSoundDelayed(SoundEvent.FORCE_BUILD_COMPLETE, FORCE_IN_DELAY);
			}).AddTo(this);

		DeleteButtonPressed.DistinctUntilChanged().Where(x => !x).Subscribe(x =>
		{
			SoundManager.instance.stopSound(SoundEvent.FORCE_DESTROY_START);
		}).AddTo(this);

		if(missionsReplicaUI != null)
		{
			missionsReplicaUI.replicaPreviewShowing.DistinctUntilChanged().Where(showing => !showing).Subscribe(showing => {
				// Restart the creator from scratch.
				connectorSelection.blueprintPicker.ResetSelectedPrefab = true;
			});
		}

	}

	//! Update shake effect
	void OnPreCull()
	{
		if(this.cameraZoom != null)
		{
			// Add some shaking while in force lock.
			this.cameraZoom.Pivot.Value = (Vector2.one * 0.5f) + (Vector2)CameraShake.GetShakeVector(25.0f, .95f, 3, 0.5f * DisplayPower.Value * shakeIntensity2d);

		}
	}


	private void ApplyVignette(float power, Color forceColor)
	{
		Material vignetteMaterial = this.vignette != null ? this.vignette.material : null;
		if (vignetteMaterial != null)
		{
			if (this._vignetteMaterial == null)
			{
				// Copies the shared material once so the shader changes affect only this vignette.
				var material = new Material(vignetteMaterial);
				this.vignette.material = material;
				this._vignetteMaterial = material;
			}
			if (!this._vignetteShaderPowerId.HasValue)
			{
				this._vignetteShaderPowerId = Shader.PropertyToID("_Power");
			}
			// The colour alpha scales the shader power.
			this._vignetteMaterial.SetFloat(this._vignetteShaderPowerId.Value, power * forceColor.a);
			this._vignetteMaterial.color = forceColor;
		}
	}

	ProgressShaderController _progressShaderController;
	public ProgressShaderController ProgressShaderController
	{
		get
		{
			// Prepare is called on every access while a progress bar image exists; the cached
			// value is only reused when there is no image.
			if(_progressShaderController == null || progressBarImage != null)
			{
				_progressShaderController = ProgressShaderController.Prepare(progressBarImage.gameObject);
			}
			return _progressShaderController;
		}
	}

	public float Progress
	{
		get
		{
			var controller = ProgressShaderController;
			return controller != null ? controller.Progress.Value : 0.0f;
		}
		set
		{
			var controller = ProgressShaderController;
			if(controller != null)
			{
				controller.Progress.Value = value;
			}
		}
	}

	private void ApplyProgress(float power)
	{
		if (progressBarImage != null) 
		{
			Progress = power;
			if (progressBarImage.material != null || _progressBarMaterial != null)
			{
				if(_progressBarMaterial == null)
				{
					this._progressBarMaterial = this.ProgressShaderController.material;
				}
			}
			// Apply on the outline behind the progress bar
			if (progressBarBackgroundImage.material != null || _progressBarOutlineMaterial != null)
			{
				if (_progressBarOutlineMaterial == null)
				{
					var material = new Material(progressBarBackgroundImage.material);
					progressBarBackgroundImage.material = material;
					this._progressBarOutlineMaterial = material;
					// Reads the alpha from the progress bar material, so that material must
					// already be cached by the earlier branch.
					this._progressBarOutlineTargetAlpha = _progressBarMaterial.color.a;
				}
				// Rises steeply from zero: a power of 0.01 gives sqrt(0.92) ≈ 0.96, almost the
				// full outline alpha. From about 1/92 of power upward the outline is fully
				// visible.
				var percentile = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Sqrt(power * 92.0f));
				_progressBarOutlineMaterial.color = new Color(_progressBarOutlineMaterial.color.r, _progressBarOutlineMaterial.color.g, _progressBarOutlineMaterial.color.b, _progressBarOutlineTargetAlpha * percentile);
				Texture2D newTexture = ForceDestroy.Value ? progressBarTextureDestroy : progressBarTextureDefault;
				if(progressBarImage.texture != newTexture)
				{
					progressBarImage.texture = newTexture;
				}

				Sprite newSprite = ForceDestroy.Value ? progressBarBackgroundDestroy : progressBarBackgroundDefault;
				if(progressBarBackgroundImage.sprite != newSprite)
				{
					progressBarBackgroundImage.sprite = newSprite;
				}

			}

		}
	}

}
