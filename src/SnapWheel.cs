/*
 * Turns pointer drags on a UI Selectable into z-rotation of a target RectTransform, then eases the
 * wheel into one of SnapSteps evenly spaced slots once the pointer is released. Every derived
 * value is a lazily built UniRx property, cached on first access, so the getters also wire up the
 * subscriptions. Touching drives StartRotation, TargetAngle and the angular-velocity filter.
 * Release turns the measured velocity into a SnapData, whose CurrentPosition is written to the
 * target every frame while not touching. Start must run before dragging has any effect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using LinqTools;

public class SnapWheel : MonoBehaviour
{
	public const float SNAP_DURATION_DEFAULT = 1f;
	public RectTransform m_target;
	public UnityEngine.UI.Selectable m_touchSource;
	/// <summary>
	/// Per-slot span: a value s moves the slot's stop by s half-slots, and null counts as 0.
	/// </summary>
	public readonly int?[] SnapSpans = new int?[] { -1, null, null, null };
	/// <summary>
	/// Per-slot redirect: a non-null entry replaces the aimed slot index with this one. Indices at
	/// or past the array length read as null.
	/// </summary>
	public readonly int?[] SnapPositions = new int?[] { null, null, null, 0 };
	/// <summary>
	/// Number of slots; it must be positive, since GetSnappedPosition divides and takes a modulo by
	/// it.
	/// </summary>
	public UniRx.IntReactiveProperty SnapSteps = new IntReactiveProperty(4);
	/// <summary>
	/// Distances in TouchRect local units: inside the inner radius a drag does not pull
	/// TargetAngle, and beyond the outer radius it follows the pointer fully.
	/// </summary>
	public FloatReactiveProperty DeadZoneRadiusInner = new FloatReactiveProperty(8f);
	public FloatReactiveProperty DeadZoneRadiusOuter = new FloatReactiveProperty(64f);
	/// <summary>
	/// Weight of the previous velocity per fixed step: 0.75 keeps 75% of the old value and takes
	/// 25% of the newly measured one.
	/// </summary>
	public FloatReactiveProperty AngularVelocityFilterAlpha = new FloatReactiveProperty(0.75f);
	public FloatReactiveProperty DecelerationRate = new FloatReactiveProperty(0.135f);
	public FloatReactiveProperty SnapDuration = new FloatReactiveProperty(SNAP_DURATION_DEFAULT);
	public BoolReactiveProperty AutoSnap = new BoolReactiveProperty(true);
	public BoolReactiveProperty TapRotate = new BoolReactiveProperty(true);
	readonly ReactiveProperty<float> _targetAngle = new ReactiveProperty<float>();
	readonly FloatReactiveProperty _angularVelocity = new FloatReactiveProperty();
	/// <summary>
	/// Falls back to a Selectable on this same GameObject when none is assigned.
	/// </summary>
	public Selectable TouchSource => m_touchSource != null ? m_touchSource : GetComponent<Selectable>();
	public RectTransform TouchRect => TouchSource.transform as RectTransform;
	IReadOnlyReactiveProperty<float> _radius;

	public IReadOnlyReactiveProperty<float> Radius
	{
		get
		{
			// Observable.Return gives the first value at once; after that the value is recomputed
			// whenever the touch rect resizes. It is half the larger side, so a 200×100 rect gives
			// 100.
			return _radius = _radius ?? new[] { Observable.Return(Unit.Default), TouchSource.OnRectTransformDimensionsChangeAsObservable() }
				.Merge()
				.Select(x => Mathf.Max(TouchRect.rect.width, TouchRect.rect.height) / 2)
				.ToReadOnlyReactiveProperty();
		}
	}

	public Canvas Canvas =>
		gameObject.transform
			.GetAncestors()
			.Select(x => x.GetComponent<Canvas>())
			.FirstOrDefault(x => x != null);

	IReadOnlyReactiveProperty<bool> _enabled;

	public IReadOnlyReactiveProperty<bool> Enabled
	{
		get
		{
			// Starts from the current enabled flag and then follows OnEnable and OnDisable.
			return _enabled = _enabled ?? new[] {
				Observable.Return(enabled),
				this.OnEnableAsObservable().Select(x => true),
				this.OnDisableAsObservable().Select(x => false)
				}.Merge().ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<float> _currentRotation;

	public IReadOnlyReactiveProperty<float> CurrentRotation
	{
		get
		{
			// Polled once per frame; Unity reports localEulerAngles in the 0–360 range.
			return _currentRotation = _currentRotation ?? this.ObserveEveryValueChanged(x => x.m_target.localEulerAngles.z).ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<bool> _touching;

	public IReadOnlyReactiveProperty<bool> Touching
	{
		get
		{
			// Becomes true only for a press inside Radius while enabled. Release or disabling sets
			// it back to false.
			return _touching = _touching ?? new[] {
				Observable.Return(false),
				TouchSource.OnPointerDownAsObservable()
					.Where(x => enabled)
					.Select(x => ScreenToLocalPosition(x.position))
					.Where(x => x.magnitude < Radius.Value)
					.Select(x => true),
				new[] {
					Enabled.Where(x => !x	).AsUnitObservable(),
					TouchSource.OnPointerUpAsObservable().AsUnitObservable()
				}.Merge()
				.Select(x => false)
			}.Merge().ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<float> _startRotation;

	public IReadOnlyReactiveProperty<float> StartRotation
	{
		get
		{
			// Samples the target's z angle once at start and again on each press, giving the base
			// that drag offsets are added to.
			return _startRotation = _startRotation ?? new[] {
				Observable.Return(true),
				Touching
			}
			.Merge()
			.Where(x => x)
			.Select(x => m_target.localEulerAngles.z)
			.ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<float> _startTouchAngle;

	public IReadOnlyReactiveProperty<float> StartTouchAngle
	{
		get
		{
			// Pointer angle in radians relative to the TouchRect pivot, filtered like Touching so
			// both change on the same presses.
			return _startTouchAngle = _startTouchAngle ?? TouchSource.OnPointerDownAsObservable()
				.Where(x => enabled)
				.Select(x => ScreenToLocalPosition(x.position))
				.Where(x => x.magnitude < Radius.Value)
				.Select(x => Mathf.Atan2(x.y, x.x))
				.ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<Vector2> _lastTouch;

	public IReadOnlyReactiveProperty<Vector2> LastTouch
	{
		get
		{
			// Emits the mouse position in local space each frame it moves while touching. Skip(1)
			// drops the combined value produced at subscription.
			return _lastTouch = _lastTouch ?? Touching
				.CombineLatest(Observable.EveryUpdate().Select(x => Input.mousePosition).DistinctUntilChanged(),
					(touching, point) => touching ? (Vector2?)(Vector2)point : null)
				.Skip(1)
				.Where(x => x.HasValue)
				.Select(x => x.Value)
				.Select(x => ScreenToLocalPosition(x))
				.ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<float> _lastTouchAngle;

	public IReadOnlyReactiveProperty<float> LastTouchAngle
	{
		get
		{
			return _lastTouchAngle = _lastTouchAngle ?? LastTouch
				.Select(x => Mathf.Atan2(x.y, x.x))
				.ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<float> _targetAngleRO;

	public IReadOnlyReactiveProperty<float> TargetAngle
	{
		get
		{
			if (_targetAngleRO == null)
			{
				// A press resets the target to the touch angle, so a new drag starts with zero
				// offset.
				StartTouchAngle.Subscribe(x => _targetAngle.Value = x).AddTo(this);
				Observable.EveryFixedUpdate()
					.Where(x => Touching.Value)
					.Select(x => LastTouch.Value)
					.Subscribe(x =>
					{
						// The 0.2 power followed by the 1/fixedDeltaTime power gives roughly t^10
						// for a 0.02 s step. A touch halfway between the radii (t = 0.5) yields lp
						// ≈ 0.001, so the pull only becomes strong near the outer radius.
						var pull = Mathf.Clamp01(Mathf.Pow(Mathf.InverseLerp(DeadZoneRadiusInner.Value, DeadZoneRadiusOuter.Value, x.magnitude), 0.2f));
						var lp = Mathf.Pow(pull, 1f / Time.fixedDeltaTime);
						// LerpAngle works in degrees and steps the short way from the current
						// value, so the result stays continuous instead of wrapping at ±π.
						_targetAngle.Value =
							Mathf.LerpAngle(_targetAngle.Value * Mathf.Rad2Deg, Mathf.Atan2(x.y, x.x) * Mathf.Rad2Deg, lp) * Mathf.Deg2Rad;
					}).AddTo(this);
				_targetAngleRO = _targetAngle.ToReadOnlyReactiveProperty();
			}
			return _targetAngleRO;
		}
	}

	public IReadOnlyReactiveProperty<float> _angularVelocityRO;

	public IReadOnlyReactiveProperty<float> AngularVelocity
	{
		get
		{
			return _angularVelocityRO = _angularVelocityRO ?? _angularVelocity.ToReadOnlyReactiveProperty();
		}
	}

	ReactiveProperty<SnapData?> _currentSnap = new ReactiveProperty<SnapData?>();

	IReadOnlyReactiveProperty<SnapData?> _currentSnapRO;

	public IReadOnlyReactiveProperty<SnapData?> CurrentSnap
	{
		get
		{
			return _currentSnapRO = _currentSnapRO ?? _currentSnap.ToReadOnlyReactiveProperty();
		}
	}

	IReadOnlyReactiveProperty<bool> _snapping;

	public IReadOnlyReactiveProperty<bool> Snapping
	{
		get
		{
			if (_snapping == null)
			{
				// Only AbortSnap stores null, so this stays true after a snap motion has settled.
				var raw = _currentSnap
					.Select(x => x != null);
				_snapping = raw
					.DistinctUntilChanged()
					.ToReadOnlyReactiveProperty();
			}
			return _snapping;
		}
	}

	IReadOnlyReactiveProperty<int> _currentItem;

	public IReadOnlyReactiveProperty<int> CurrentItem
	{
		get
		{
			if (_currentItem == null)
			{
				var raw = CurrentRotation
					.CombineLatest<float, int, int>(SnapSteps, (rot, steps) =>
						GetSnappedPosition(rot, steps));
				_currentItem = raw
					.DistinctUntilChanged()
					.ToReadOnlyReactiveProperty();
			}
			return _currentItem;
		}
	}

	IReadOnlyReactiveProperty<int> _targetItem;

	public IReadOnlyReactiveProperty<int> TargetItem
	{
		get
		{
			if (_targetItem == null)
			{
				// Uses the pending snap target when there is one, so it shows the slot the wheel
				// is heading to rather than the one it is passing.
				var raw = CurrentRotation.CombineLatest(CurrentSnap, (rot, snap) => snap?.Target ?? rot)
					.CombineLatest(SnapSteps, (rot, steps) => GetSnappedPosition(rot, steps));
				_targetItem = raw
					.DistinctUntilChanged()
					.ToReadOnlyReactiveProperty();
			}
			return _targetItem;
		}
	}
	IReadOnlyReactiveProperty<float> _targetRotation;

	public IReadOnlyReactiveProperty<float> TargetRotation
	{
		get
		{
			if (_targetRotation == null)
			{
				var raw = CurrentRotation.CombineLatest(CurrentSnap, (rot, snap) => snap?.Target ?? rot);
				_targetRotation = raw
					.DistinctUntilChanged()
					.ToReadOnlyReactiveProperty();
			}
			return _targetRotation;
		}
	}

	void Start()
	{
		StartReactive();
	}

	protected virtual void StartReactive()
	{
		// Rotation equals the start angle plus the drag offset since the press, converted from
		// radians to degrees.
		TargetAngle
			.Where(x => Touching.Value)
			.Select(x => StartRotation.Value + (x - StartTouchAngle.Value) * Mathf.Rad2Deg)
			.Subscribe(x => m_target.localEulerAngles = Vector3.forward * x)
			.AddTo(this);

		// On each release (the initial false is skipped), projects the current velocity forward
		// and starts a snap. It picks a slot only when AutoSnap is on.
		Touching
			.Skip(1)
			.Where(x => !x)
			.Select(x => new SnapData(this, CurrentRotation.Value + CalculateTravel(AngularVelocity.Value * Mathf.Rad2Deg, DecelerationRate.Value), AutoSnap.Value, false))
			.Subscribe(x => _currentSnap.Value = x)
			.AddTo(this);

		// A tap picks the slot under the pointer, measured relative to the wheel. One frame later
		// it acts only if the snap set by the release lands on the same slot that StartRotation
		// snaps to, so a drag that changed slots is not also treated as a tap.
		TouchSource.OnPointerClickAsObservable()
			.Where(x => TapRotate.Value)
			.Select(x => x.position)
			.Select(x => ScreenToLocalPosition(x))
			.Select(x => Mathf.Atan2(x.y, x.x))
			.Select(x => x * Mathf.Rad2Deg - CurrentRotation.Value)
			.Select(x => GetSnappedPosition(x))
			.DelayFrame(1)
			.Where(x => CurrentSnap.Value != null && 0 == Mathf.DeltaAngle(GetSnappedAngle(SnapData.GetSnapSpannedRotation(GetSnappedAngle(StartRotation.Value), this)), GetSnappedAngle(CurrentSnap.Value.Value.Target)))
			.Subscribe(x => Snap(x))
			.AddTo(this);

		// Playback: while released, the current snap's position overrides the rotation every
		// frame.
		Observable.EveryUpdate()
				.Where(x => !Touching.Value)
				.Select(x => CurrentSnap.Value)
				.Where(x => x != null)
				.Select(x => x.Value)
				.Select(x => x.CurrentPosition)
				.Subscribe(x => m_target.localEulerAngles = Vector3.forward * x)
				.AddTo(this);

		InitAngularVelocityFilter();
	}

	protected virtual void InitAngularVelocityFilter()
	{
		// State shared by the two closures below: Update accumulates the angle change, and
		// FixedUpdate turns it into a rate.
		bool _prevTouching = false;
		float _prevTargetAngle = 0;
		float _cumulativeAngleOffset = 0;
		float _deltaTime = 0;
		float _targetAngularVelocity = 0;

		// We need to calculate angular velocity per frame to increase the accuracy
		Observable.EveryUpdate()
			.Subscribe(x =>
			{
				if (Touching.Value)
				{
					// The first touching frame only records the angle, so the reset of TargetAngle
					// on press is not counted as motion.
					if (!_prevTouching)
					{
						_prevTargetAngle = TargetAngle.Value;
					}
					else
					{
						_cumulativeAngleOffset += TargetAngle.Value - _prevTargetAngle;
						_deltaTime += Time.deltaTime;
					}
				}
				else
				{
					// Not touching sets the measured target to zero, so the filtered velocity
					// decays toward 0.
					_targetAngularVelocity = 0;
					_cumulativeAngleOffset = 0;
					_deltaTime = 0;
				}
				_prevTouching = Touching.Value;
				_prevTargetAngle = TargetAngle.Value;
			})
			.AddTo(this);

		// Filtered angular velocity for the smoothness
		// This should apply per fixed update frame due to accuracy
		Observable.EveryFixedUpdate()
			.Subscribe(x =>
			{
				if (_deltaTime > 0)
				{
					_targetAngularVelocity = _cumulativeAngleOffset / _deltaTime;
					_deltaTime = 0;
					_cumulativeAngleOffset = 0;
				}
				// The result is in radians per second, because TargetAngle is in radians; callers
				// convert it with Rad2Deg.
				_angularVelocity.Value = Mathf.Lerp(_targetAngularVelocity, _angularVelocity.Value, AngularVelocityFilterAlpha.Value);
			})
			.AddTo(this);
	}

	Vector2 ScreenToLocalPosition(Vector2 screenPoint)
	{
		Vector2 localPoint = Vector2.zero;
		var canvas = Canvas;
		// RectTransformUtility expects a null camera for overlay canvases.
		var camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(TouchRect, screenPoint, camera, out localPoint);
		return localPoint;
	}

	float GetSnappedAngle(float angle)
	{
		// Rounds to the nearest slot angle: with 4 steps, 100° becomes 90°.
		var θ = 360f / SnapSteps.Value;
		angle = θ * Mathf.Round(angle / θ);
		return angle;
	}

	int GetSnappedPosition(float angle)
	{
		return GetSnappedPosition(angle, SnapSteps.Value);
	}

	static int GetSnappedPosition(float angle, int steps)
	{
		// Adding steps*100 keeps the dividend non-negative for angles down to −100 turns, because
		// C# % keeps the sign. For example, −90° with 4 steps gives 399 % 4 = 3.
		return (Mathf.RoundToInt(angle / 360f * steps) + steps * 100) % steps;
	}

	public void Snap()
	{
		// Snaps from the current rotation plus the projected travel, with slot snapping on.
		_currentSnap.Value = new SnapData(this);
	}

	public void Snap(int item, bool immediate = false)
	{
		// Negating the angle rotates the wheel so that the item ends at local angle 0, which is
		// where the tap path measures its slot from. Immediate also writes the final position at
		// once.
		_currentSnap.Value = new SnapData(this, -GetSnappedAngle((float)item * 360f / SnapSteps.Value), immedate: immediate);
		if (immediate) {
			m_target.localEulerAngles = Vector3.forward * _currentSnap.Value.Value.CurrentPosition;
		}
	}

	public void AbortSnap()
	{
		_currentSnap.Value = null;
	}

	// velocity in rad/s
	// returns travel distance in degrees
	static float CalculateTravel(float velocity, float decelerationRate)
	{
		// For example, 180 × 0.135 = 24.3 of travel.
		return velocity * decelerationRate;
	}

	// velocity in degrees/s
	static float CalculateVelocity(float initialVelocity, float decelerationRate, float elapsedTime)
	{
		return initialVelocity * Mathf.Pow(decelerationRate, elapsedTime);
	}

	public struct SnapData
	{
		/// <summary>
		/// Same projection as the release path in StartReactive, but with snapping always on.
		/// </summary>
		public SnapData(SnapWheel wheel) : this(wheel, wheel.CurrentRotation.Value + CalculateTravel(wheel.AngularVelocity.Value * Mathf.Rad2Deg, wheel.DecelerationRate.Value))
		{
		}

		public SnapData(SnapWheel wheel, float targetRotation, bool snap = true, bool immedate = false) : this()
		{
			if (snap)
			{
				var snapAngle = targetRotation;
				snapAngle = wheel.GetSnappedAngle(snapAngle);
				targetRotation = GetSnapSpannedRotation(snapAngle, wheel);
			}
			// Backdating by SnapDuration makes the velocity blend already complete.
			this.Time = UnityEngine.Time.time - (immedate ? wheel.SnapDuration.Value : 0f);
			this.Origin = wheel.CurrentRotation.Value;
			this.Target = targetRotation;
			this.InitialVelocity = -wheel.AngularVelocity.Value * Mathf.Rad2Deg;
			this.DecelerationRate = wheel.DecelerationRate.Value;
			this.SnapDuration = wheel.SnapDuration.Value;
			var deltaAngle = Mathf.DeltaAngle(this.Origin, this.Target);
			// Chosen so that −SnapVelocity × DecelerationRate equals the shortest signed angle to
			// Target, which is the limit that CurrentPosition approaches.
			this.SnapVelocity = -deltaAngle / this.DecelerationRate;
			Immediate = immedate;
		}

		public float Time { get; private set; }
		public float Origin { get; private set; }
		public float Target { get; private set; }
		public float InitialVelocity { get; private set; }
		public float DecelerationRate { get; private set; }
		public float SnapVelocity { get; private set; }
		public float SnapDuration { get; private set; }
		public bool Immediate { get; private set; }

		internal static float GetSnapSpannedRotation(float targetRotation, SnapWheel wheel)
		{
			var θ = 360f / wheel.SnapSteps.Value;
			// find last index of aimed angle
			var pos = Mathf.RoundToInt(targetRotation / θ);  // was floor, but zero was rounded to negative position, which resulted in zero span offset from the same index
			// The slot index is wrapped so that negative positions work (for example, −1 → 3 with
			// 4 steps). With the defaults, slot 3 redirects to 0.
			pos = wheel.SnapPositions.Skip((pos % wheel.SnapSteps.Value + wheel.SnapSteps.Value) % wheel.SnapSteps.Value)
				.FirstOrDefault() ?? pos;
			var offset = θ * pos;
			pos = (pos % wheel.SnapSteps.Value + wheel.SnapSteps.Value) % wheel.SnapSteps.Value;
			// With the defaults (4 steps, θ = 90), both 0° and 270° resolve to slot 0 with span
			// −1, giving −45°, so those two slots share one stop. 90° stays at 90°.
			var span = wheel.SnapSpans.Skip(pos)
				.FirstOrDefault() ?? 0;
			var innerOffset = θ / 2f * span;
			offset = offset + innerOffset;

			return offset;
		}
		public float CurrentVelocity => CalculateVelocity(InitialVelocity, DecelerationRate, UnityEngine.Time.time - Time);
		public float CurrentPosition
		{
			get
			{
				float positionDelta;
				if (Immediate)
				{
					// Equals the shortest delta from Origin to Target, for example 80 when Origin
					// is 10 and Target is 90.
					positionDelta = -SnapVelocity * DecelerationRate;
				}
				else
				{
					var elapsedTime = UnityEngine.Time.time - Time;
					// Blends from the release velocity to the snap velocity over SnapDuration. The
					// expression below is 0 at elapsed 0 and tends to −v × DecelerationRate as
					// time grows, so with v = SnapVelocity it settles on the shortest delta.
					var dynamicVelocity = UnityEngine.Mathf.SmoothStep(InitialVelocity, SnapVelocity, UnityEngine.Mathf.Clamp01(elapsedTime / SnapDuration));
					// We are using analytical integration rather than numeric to save some computing.
					positionDelta =
						dynamicVelocity * UnityEngine.Mathf.Pow(DecelerationRate, elapsedTime + 1f) / (elapsedTime + 1f) -
						dynamicVelocity * DecelerationRate;
				}
				// Origin plus a delta within ±180, so the result can differ from Target by whole
				// turns.
				return Origin + positionDelta;
			}
		}
	}
}
