/*
 * Watches the multi-touch state of TouchGlobeRotation and treats a short, fast multi-touch release
 * as a fling. While multi-touching with FlingEnabled set, globe rotation scale is set to 0, and it
 * is 1 otherwise. The start time of each multi-touch is recorded. On release, the touch duration
 * and the low-pass filtered swipe magnitude, relative to screen height, are checked against the
 * fling window. OnFling wraps an internal subject that is completed when the component is
 * destroyed.
 */
using System;
using UnityEngine;
using UniRx;

public partial class MultiTouchForceController : MonoBehaviour
{
	const float GROUP_DISCARD_MINIMUM_FRACTION = 0.33F;

	const float FLING_LENGTH_MAX = 0.5F;
	const float FLING_LENGTH_MIN = 0.0625F;
	const float FLING_MAGNITUDE_MIN = 0.0475F;
	const float FLING_MAGNITUDE_MAX = 0.275F;
	const float FLING_MAGNITUDE_RANGE = FLING_MAGNITUDE_MAX - FLING_MAGNITUDE_MIN;

	const float FLING_EFFECT_RANGE_MIN = 1.25F;
	const float FLING_EFFECT_RANGE_MAX = 3.25F;
	const float FLING_EFFECT_RANGE_SPAN = FLING_EFFECT_RANGE_MAX - FLING_EFFECT_RANGE_MIN;
	const float FLING_EFFECT_RANGE_MAX_SQ = FLING_EFFECT_RANGE_MAX * FLING_EFFECT_RANGE_MAX;

	const float FLING_LENGTH_SCALE = 2.0F;
	const float FLING_FORCE_MAGNITUDE = 80.0F;
	const float FLING_FORCE_Z_BIAS_1 = 1.5F;
	const float FLING_FORCE_Z_BIAS_2 = 4.0F;
	const float FLING_FORCE_DIRECTIONAL_BIAS_1 = 4.25F;
	const float FLING_FORCE_DIRECTIONAL_BIAS_2 = 0.5F;

	private readonly Subject<FlingEvent> _onFlingSubject = new Subject<FlingEvent>();

	private IReadOnlyReactiveProperty<FlingEvent> _onFling;
	public IReadOnlyReactiveProperty<FlingEvent> OnFling
	{
		get
		{
			// Created on first access and reused, so every caller shares one read-only property.
			if (_onFling == null)
				_onFling = _onFlingSubject.ToReadOnlyReactiveProperty();
			return _onFling;
		}
	}

	private float _mouseDownTime;

	public Camera m_camera;

	/// <summary>
	/// Uses the main camera when no camera is assigned.
	/// </summary>
	protected Camera Camera { get { return m_camera != null ? m_camera : Camera.main; } }

	public TouchGlobeRotation rotation;
	public ReactiveTouchLowPassFilter lowPassTouch;
	public ForceController force;

	public BoolReactiveProperty FlingEnabled = new BoolReactiveProperty(false);

	void Awake ()
	{
		AwakeReactive();
	}


	protected virtual void AwakeReactive()
	{
		rotation.MultiTouching
			.CombineLatest(FlingEnabled, (mt, fling) => mt && fling)
			.Select(x => x ? 0F : 1F)
			.Subscribe(x => rotation.RotationScale.Value = x)
			.AddTo(this);

		rotation.MultiTouching
			.Skip(1)
			.Where(x => x)
			.Subscribe(x => _mouseDownTime = Time.time)
			.AddTo(this);

		rotation.MultiTouching
			.Skip(1)
			.Where(x => !x && FlingEnabled.Value)
			.Subscribe(x => {
				var length = Time.time - _mouseDownTime;
				var magnitude = lowPassTouch.Magnitude.Value / Camera.pixelHeight;
				// Example: a 0.3 s touch with magnitude 0.16 passes, since it lies within 0.0625
				// to 0.5 s and exceeds 0.0475. It scales to (0.16 - 0.0475) / 0.2275 ≈ 0.49.
				if (length <= FLING_LENGTH_MAX &&
					length >= FLING_LENGTH_MIN &&
					magnitude > FLING_MAGNITUDE_MIN)
				{
					var scaledMagnitude = Mathf.Clamp01((magnitude - FLING_MAGNITUDE_MIN)/FLING_MAGNITUDE_RANGE);
					Debug.Log("Fling: " + lowPassTouch.Vector.Value.normalized + ", Power: " + scaledMagnitude);
				}
			})
			.AddTo(this);
	}

	private void OnDestroy()
	{
		// Completing the subject also completes everything subscribed through OnFling.
		_onFlingSubject.OnCompleted();
	}
}
