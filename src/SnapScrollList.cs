/*
 * Makes a Unity ScrollRect settle on one child item after a drag or on request, by driving its
 * normalized position every frame while a snap is active. Scroll and layout state is exposed as
 * UniRx reactive properties that are each built on first access and then reused. A single private
 * reactive field holds the active SnapData, and Snap, SnapImmediate and AbortSnap replace it.
 * Awake sets the start position, then AwakeReactive wires drag end to auto-snapping, per-frame
 * position writes, and the click-selection components on the items. SnapData records velocity,
 * origin and target when it is created, then derives its position from elapsed time alone.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using LinqTools;

public class SnapScrollList : MonoBehaviour
{
	public const float SNAP_DURATION_DEFAULT = 2f;

	/// <summary>
	/// Shared scratch buffer that every corner helper overwrites, so each helper reduces it to a
	/// number before returning.
	/// </summary>
	private static Vector3[] CORNERS = new Vector3[4];
	private IReadOnlyReactiveProperty<float> _flingVelocityMultiplierAdjusted;

	public ScrollRect m_scrollRect;
	public RectTransform m_itemContainer;
	public BoolReactiveProperty Vertical = new BoolReactiveProperty(true);
	public BoolReactiveProperty AutoSnap = new BoolReactiveProperty(true);
	public BoolReactiveProperty ClickSelection = new BoolReactiveProperty(false);
	public FloatReactiveProperty SnapDuration = new FloatReactiveProperty(SNAP_DURATION_DEFAULT);
	public FloatReactiveProperty FlingVelocityMultiplier = new FloatReactiveProperty(1f);
	public FloatReactiveProperty FlingTimeMultiplier = new FloatReactiveProperty(1f);
	public FloatReactiveProperty FlingSnapTweenExponent = new FloatReactiveProperty(1f);
	private IReadOnlyReactiveProperty<float> FlingVelocityMultiplierAdjusted
	{
		get
		{
			if (_flingVelocityMultiplierAdjusted == null)
			{
				// Ratio of this rect's world span to the pixel height of the first ancestor canvas
				// camera that is not screen-space overlay, times FlingVelocityMultiplier; with no
				// such camera the height is 0 and the ratio is 1. Example: span 5 units, 1000 px
				// camera, multiplier 2 gives 0.01. Recomputed on parent, Vertical or dimension
				// changes.
				_flingVelocityMultiplierAdjusted = Observable.CombineLatest(
					Observable.Return(Unit.Default).Concat(transform.OnTransformParentChangedAsObservable().AsUnitObservable())
						.Select(_ => TransformAncestry.GetAncestors(this.transform).Select(x => x.GetComponent<Canvas>()).Where(x => x != null && x.renderMode != RenderMode.ScreenSpaceOverlay && x.worldCamera != null).Select(x => x.worldCamera.pixelHeight).
						FirstOrDefault())
						.CombineLatest(Vertical, (l, r) => Tuple.Create(l, r))
						.CombineLatest(Observable.Return(Unit.Default).Concat(transform.OnRectTransformDimensionsChangeAsObservable()), (l, r) => l.Item1 <= 0 ? 1f : GetWorldSpan(transform as RectTransform, l.Item2) / l.Item1),
					FlingVelocityMultiplier, (l, r) => l * r)
					.DistinctUntilChanged()
					.ToReadOnlyReactiveProperty(1f);
			}

			return _flingVelocityMultiplierAdjusted;
		}
	}
	public ScrollRect ScrollRect => m_scrollRect != null ? m_scrollRect : GetComponent<ScrollRect>();
	/// <summary>
	/// Tried in order: the assigned field, the ScrollRect content when the ScrollRect object has
	/// children, this object's first child, else null.
	/// </summary>
	public RectTransform ItemContainer 
	{
		get
		{
			if (m_itemContainer != null)
			{
				return m_itemContainer;
			}

			if (ScrollRect != null && ScrollRect.transform.childCount > 0)
			{
				return ScrollRect.content.transform as RectTransform;
			}

			if (transform.childCount > 0)
			{
				return transform.GetChild(0) as RectTransform;
			}

			return null;
		}
	}

	/// <summary>
	/// Null means no snap is running; a non-null value is replayed every frame by AwakeReactive.
	/// </summary>
	private ReactiveProperty<SnapData?> _currentSnap = new ReactiveProperty<SnapData?>();

	private IReadOnlyReactiveProperty<bool> _dragging;
	private IReadOnlyReactiveProperty<SnapData?> _currentSnapRO;
	private IReadOnlyReactiveProperty<bool> _snapping;
	private IReadOnlyReactiveProperty<float> _baseVelocity;
	private IReadOnlyReactiveProperty<float> _currentVelocity;
	private IReadOnlyReactiveProperty<float> _normalizedPosition;
	private IReadOnlyReactiveProperty<RectTransform> _currentItemTransform;
	private IReadOnlyReactiveProperty<int> _currentItemIndex;
	private IReadOnlyReactiveProperty<RectTransform> _targetItemTransform;
	private IReadOnlyReactiveProperty<int> _targetItemIndex;
	private IReadOnlyReactiveProperty<float> _scrollRange;
	private ReadOnlyReactiveProperty<int> _currentItem;

	/// <summary>
	/// Starts false, turns true on begin drag, and false on pointer down or end drag; repeats are
	/// dropped.
	/// </summary>
	public IReadOnlyReactiveProperty<bool> Dragging =>
	_dragging = _dragging ?? Observable.Return(false)
		.Merge(ScrollRect.OnBeginDragAsObservable().Select(x => true))
		.Merge(ScrollRect.OnPointerDownAsObservable().Select(x => false))
        .Merge(ScrollRect.OnEndDragAsObservable().Select(x => false))
		.DistinctUntilChanged().ToReadOnlyReactiveProperty();
	public IReadOnlyReactiveProperty<SnapData?> CurrentSnap =>
		_currentSnapRO = _currentSnapRO ?? _currentSnap.ToReadOnlyReactiveProperty();
	public IReadOnlyReactiveProperty<bool> Snapping =>
		_snapping = _snapping ?? _currentSnap.Select(x => x.HasValue).DistinctUntilChanged().ToReadOnlyReactiveProperty();
	/// <summary>
	/// Sampled every frame on the active axis and scaled into the units used by the snap maths;
	/// zero while no ScrollRect is found.
	/// </summary>
	public IReadOnlyReactiveProperty<float> BaseVelocity =>
	_baseVelocity = _baseVelocity ?? 
			Observable.Merge(Observable.Return(Unit.Default), Observable.EveryUpdate().AsUnitObservable()).Select(x => ScrollRect).Select(x => x != null ? x.velocity : Vector2.zero)
				 .CombineLatest(Vertical, (velocity, vertical) => vertical ? velocity.y : velocity.x)
				 .DistinctUntilChanged()
				 .CombineLatest(FlingVelocityMultiplierAdjusted, (velocity, flingVelocityMultiplierAdjusted) => velocity * flingVelocityMultiplierAdjusted)
				 .ToReadOnlyReactiveProperty();
	/// <summary>
	/// Polled each frame because a snap's velocity changes with time while the snap value itself
	/// stays the same.
	/// </summary>
	public IReadOnlyReactiveProperty<float> CurrentVelocity =>
		_currentVelocity = _currentVelocity ??
			CurrentSnap.Merge(Observable.EveryUpdate().Select(x => CurrentSnap.Value))
				.CombineLatest(BaseVelocity, (snap, baseVelocity) => snap.HasValue ? snap.Value.CurrentGlobalVelocity : baseVelocity)
				.DistinctUntilChanged().ToReadOnlyReactiveProperty();
	/// <summary>
	/// Emits only when the ScrollRect reports a change, so Value is the last reported position on
	/// the active axis.
	/// </summary>
	public IReadOnlyReactiveProperty<float> NormalizedPosition =>
		_normalizedPosition = _normalizedPosition ?? 
			(ScrollRect.OnValueChangedAsObservable().CombineLatest(Vertical, (normalized, Vertical) => Vertical ? normalized.y : normalized.x)
				.DistinctUntilChanged().ToReadOnlyReactiveProperty());
	/// <summary>
	/// Picks the child nearest the viewport center; trigger events are ignored while this object is
	/// inactive or disabled.
	/// </summary>
	public IReadOnlyReactiveProperty<RectTransform> CurrentItemTransform =>
		_currentItemTransform = _currentItemTransform ??
			(Observable.Merge(Observable.Return(Unit.Default),
				Observable.Merge(
					ItemContainer.OnTransformChildrenChangedAsObservable(),
					ItemContainer.OnRectTransformDimensionsChangeAsObservable(),
					ScrollRect.OnValueChangedAsObservable().AsUnitObservable())
				   .Where(x => gameObject.activeInHierarchy && enabled))
				.CombineLatest(Observable.Return(ItemContainer), (l, r) => r)
				.Select(x => GetSnappedTransform(x)))
				.ToReadOnlyReactiveProperty();
	/// <summary>
	/// Counts only active siblings; -1 when there is no current item.
	/// </summary>
	public IReadOnlyReactiveProperty<int> CurrentItemIndex =>
		_currentItemIndex = _currentItemIndex ??
			CurrentItemTransform.Select(x => x != null ? IndexOf(x, 0) : -1).ToReadOnlyReactiveProperty();
	/// <summary>
	/// During a snap with a target item this is that item, otherwise the item currently nearest the
	/// center.
	/// </summary>
	public IReadOnlyReactiveProperty<RectTransform> TargetItemTransform => 
		_targetItemTransform = _targetItemTransform ?? (CurrentSnap.CombineLatest(CurrentItemTransform, (snap, current) => snap.HasValue && snap.Value.SnapItem != null ? snap.Value.SnapItem : current).DistinctUntilChanged()).ToReadOnlyReactiveProperty();
	/// <summary>
	/// Negative indices are clamped to 0.
	/// </summary>
	public IReadOnlyReactiveProperty<int> TargetItemIndex =>
		_targetItemIndex = _targetItemIndex ??
			(TargetItemTransform.CombineLatest(CurrentItemIndex, (target, curIndex) => target != null ? IndexOf(target, curIndex) : curIndex)
			 .Select(x => Mathf.Max(0, x)).DistinctUntilChanged())
			.ToReadOnlyReactiveProperty();
	/// <summary>
	/// Polled every frame through ObserveEveryValueChanged, emitting only when the computed range
	/// changes.
	/// </summary>
	public IReadOnlyReactiveProperty<float> ScrollRange =>
		_scrollRange = _scrollRange ??
			this.ObserveEveryValueChanged(x => x.CalculateScrollRange()).ToReadOnlyReactiveProperty();
			

	/// <summary>
	/// Offset shifts every child's center before comparing, which lets a fling's predicted travel
	/// choose the landing item. Example: viewport center 0, children at -1 and 2, offset 1.5 gives
	/// distances 0.5 and 3.5, so the first child wins. Inactive children are included.
	/// </summary>
	private RectTransform GetSnappedTransform(RectTransform container, float offset = 0f)
	{
		var worldCenter = GetWorldCenter(ScrollRect.transform as RectTransform, Vertical.Value);
		return (from RectTransform x in container.transform orderby Mathf.Abs(GetWorldCenter(x, Vertical.Value) + offset - worldCenter) select x).FirstOrDefault();
	}

	/// <summary>
	/// Content span minus viewport span on the active axis, floored at 0: content 10 and viewport 4
	/// give 6.
	/// </summary>
	private float CalculateScrollRange()
	{
		if (ItemContainer == null || ScrollRect == null)
		{
			return 0;
		}

		return Mathf.Max(0, GetWorldSpan(ItemContainer, Vertical.Value) - GetWorldSpan(ScrollRect.transform as RectTransform, Vertical.Value));
	}

	/// <summary>
	/// Signed world distance from the viewport center to the item center; 0 when any rect is
	/// missing.
	/// </summary>
	public float CalculateOffset(RectTransform itemTransform)
	{
		if (ItemContainer == null || ScrollRect == null || itemTransform == null)
		{
			return 0;
		}

		return GetWorldCenter(itemTransform, Vertical.Value) - GetWorldCenter(ScrollRect.transform as RectTransform, Vertical.Value);
	}

	/// <summary>
	/// Example: offset 3 over range 6 gives 0.5; a range of 0 or less returns 0 instead of
	/// dividing.
	/// </summary>
	public float CalculateNormalizedOffset(RectTransform itemTransform)
	{
		var range = CalculateScrollRange();
		var offset = CalculateOffset(itemTransform);
		if (range <= 0 || offset == 0)
		{
			return 0;
		}

		return offset / range;
	}

	public static float GetWorldCenter(RectTransform rt, bool vertical) { rt.GetWorldCorners(CORNERS); return GetCenter(ref CORNERS, vertical); }
	public static float GetLocalCenter(RectTransform rt, bool vertical) { rt.GetLocalCorners(CORNERS); return GetCenter(ref CORNERS, vertical); }
	public static float GetWorldSpan(RectTransform rt, bool vertical) { rt.GetWorldCorners(CORNERS); return GetSpan(ref CORNERS, vertical); }
	public static float GetLocalSpan(RectTransform rt, bool vertical) { rt.GetLocalCorners(CORNERS); return GetSpan(ref CORNERS, vertical); }

	/// <summary>
	/// Unity fills corners as bottom-left, top-left, top-right, bottom-right, so corners 0 and 1
	/// span the height and corners 0 and 2 span the width.
	/// </summary>
	private static float GetCenter(ref Vector3[] corners, bool vertical) => (vertical ? (corners[0].y + corners[1].y) : (corners[0].x + corners[2].x)) / 2f;
	private static float GetSpan(ref Vector3[] corners, bool vertical) => Mathf.Abs(vertical ? (corners[1].y - corners[0].y) : (corners[2].x - corners[0].x));

	private static float CalculateTravel(float velocity, float decelerationRate) => velocity * decelerationRate;
	/// <summary>
	/// Exponential decay: 100 at rate 0.135 after 1 second is 13.5.
	/// </summary>
	private static float CalculateVelocity(float initialVelocity, float decelerationRate, float elapsedTime) => initialVelocity * Mathf.Pow(decelerationRate, elapsedTime);

	/// <summary>
	/// Captures the list's state once when created; later changes to the list's settings do not
	/// affect a running snap.
	/// </summary>
	public struct SnapData
	{
		private readonly float _scrollRange;

		/// <summary>
		/// Chooses the item nearest the center after shifting every item by the fling's predicted
		/// travel.
		/// </summary>
		public SnapData(SnapScrollList list, bool immediate = false) : this(list, list.GetSnappedTransform(list.ItemContainer, CalculateTravel(list.BaseVelocity.Value, list.ScrollRect.decelerationRate)), immediate) {}
		public SnapData(SnapScrollList list, RectTransform snapItem, bool immediate = false) : this()
		{
			_scrollRange = list.CalculateScrollRange();
			Time = UnityEngine.Time.time;
			Origin = list.NormalizedPosition.Value;
			// Velocity divided by scroll range so it matches normalized positions; 0 when nothing
			// can scroll.
			InitialVelocity = _scrollRange > 0 ? list.BaseVelocity.Value / _scrollRange : 0;
			DecelerationRate = list.ScrollRect.decelerationRate;
			FlingTimeMultiplier = list.FlingTimeMultiplier.Value;
			SnapTweenExponent = list.FlingSnapTweenExponent.Value;
			SnapItem = snapItem;
			Immediate = immediate;

			// Without a target item the blend keeps InitialVelocity throughout, so the list simply
			// coasts.
			if (snapItem == null)
			{
				SnapDuration = immediate ? 0 : list.SnapDuration.Value;
				SnapVelocity = InitialVelocity;
			}
			else
			{
				SnapDuration = immediate ? 0 : list.SnapDuration.Value;
				var normalizedOffset = list.CalculateNormalizedOffset(snapItem);
				// Chosen so that the settled displacement, -SnapVelocity times DecelerationRate,
				// equals the normalized offset: offset 0.5 at rate 0.135 gives about -3.70, and
				// -(-3.70 × 0.135) returns 0.5.
				SnapVelocity = -normalizedOffset / DecelerationRate;
			}
		}

		public float Time { get; private set; }
		public float Origin { get; private set; }
		public float InitialVelocity { get; private set; }
		public float DecelerationRate { get; private set; }
		public RectTransform SnapItem { get; private set; }
		public float SnapVelocity { get; private set; }
		public float SnapDuration { get; private set; }
		public float FlingTimeMultiplier { get; private set; }
		public float SnapTweenExponent { get; private set; }

		public bool Immediate { get; private set; }

		public float CurrentVelocity => CalculateVelocity(InitialVelocity, DecelerationRate, UnityEngine.Time.time - Time);
		/// <summary>
		/// Converts the normalized velocity back to world units for CurrentVelocity.
		/// </summary>
		public float CurrentGlobalVelocity => CurrentVelocity * _scrollRange;
		public float CurrentNormalizedPosition
		{
			get
			{
				float fromOrigin;

				if (Immediate)
				{
					// Jumps straight to the settled displacement with no easing.
					fromOrigin = -SnapVelocity * DecelerationRate;
				}
				else
				{
					var time = UnityEngine.Time.time - Time;
					time *= FlingTimeMultiplier;
					time = TransformTime(time, SnapTweenExponent);
					// Blends from the fling velocity toward the snap velocity, reaching
					// SnapVelocity once the scaled time reaches SnapDuration.
					var mul = Mathf.SmoothStep(InitialVelocity, SnapVelocity, Mathf.Pow(Mathf.Clamp01(time / SnapDuration), 2));
					// Evaluates to 0 at time 0, so motion starts at Origin. As time grows the
					// first term fades and the result tends to -mul times DecelerationRate, which
					// equals the immediate result once mul is SnapVelocity.
					fromOrigin = (mul * Mathf.Pow(DecelerationRate, time + 1)) / (time + 1) - mul * DecelerationRate;
				}

				return Origin + fromOrigin;
			}
		}

		private float TransformTime(float time, float exponent)
		{
			if (Immediate || DecelerationRate <= 0 || InitialVelocity == 0)
			{
				return time;
			}

			// Time scale derived from the decay rate and fling speed. Time is divided by it,
			// reshaped by the exponent and scaled back; an exponent of 1 leaves time unchanged,
			// because both lerp ends are equal.
			var adjoin = Mathf.Abs((Mathf.Log(2) / Mathf.Log(DecelerationRate)) * InitialVelocity) * 2f;
			var joined = time / adjoin;
			var tween = Mathf.Lerp(joined, Mathf.Pow(joined, exponent), Mathf.Pow(joined, 1f / exponent));
			return adjoin * tween;
		}
	}

	public void SetNormalizedPosition(float position)
	{
		if (ScrollRect == null)
		{
			return;
		}

		if (Vertical.Value)
		{
			ScrollRect.verticalNormalizedPosition = position;
		}
		else
		{
			ScrollRect.horizontalNormalizedPosition = position;
		}
	}

	public void Snap() => _currentSnap.Value = new SnapData(this);
	public void SnapImmediate() => _currentSnap.Value = new SnapData(this, true);
	/// <summary>
	/// Position counts only active children; when out of range, the item is null and the snap
	/// coasts without a target.
	/// </summary>
	public void Snap(int position, bool immediate = false) => Snap(ItemContainer.Cast<Transform>().Where(x => x.gameObject.activeSelf).Skip(position).FirstOrDefault() as RectTransform, immediate);
	public void Snap(RectTransform item, bool immediate = false) => _currentSnap.Value = new SnapData(this, item, immediate);
	public void AbortSnap() => _currentSnap.Value = null;

	private void Awake()
	{
		// 1 is the top of a vertical ScrollRect and the right end of a horizontal one.
		SetNormalizedPosition(1);

		AwakeReactive();
	}

	protected virtual void AwakeReactive()
	{
		// Skip(1) ignores the initial false, so only a real drag release starts an auto-snap, or
		// clears the snap when AutoSnap is off.
		Dragging
			.Skip(1)
			.Where(x => !x)
			.Select(x => AutoSnap.Value ? (SnapData?)new SnapData(this) : null)
			.Subscribe(x => _currentSnap.Value = x)
			.AddTo(this);

		// The snap is not cleared on arrival, so this keeps holding the list at the target until a
		// new snap, AbortSnap or the next drag release replaces it.
		Observable.EveryUpdate()
			.Where(x => !Dragging.Value)
			.Select(x => CurrentSnap.Value)
			.Where(x => x.HasValue)
			.Select(x => x.Value)
			.Select(x => x.CurrentNormalizedPosition)
			.DistinctUntilChanged()
			.Subscribe(x => SetNormalizedPosition(x))
			.AddTo(this);

		// Re-evaluated on child changes and ClickSelection changes. Only children whose enabled
		// click component disagrees with ClickSelection are touched: the component is added or
		// enabled when the option is on, and disabled when it is off.
		Observable.Merge(Observable.Return<Unit>(Unit.Default), ItemContainer.OnTransformChildrenChangedAsObservable())
		   .CombineLatest(ClickSelection, (changed, add) => ItemContainer.Cast<Transform>().Select(x => Tuple.Create(add, x)))
		   .SelectMany(x => x)
		   .Where(x => (x.Item2.GetComponent<SnapScrollListItemClickSelection>() != null && x.Item2.GetComponent<SnapScrollListItemClickSelection>().enabled) != x.Item1)
		   .Subscribe(x => {
			   if (x.Item1)
			   {
				   if (x.Item2.GetComponent<SnapScrollListItemClickSelection>() == null)
				   {
					   x.Item2.gameObject.AddComponent<SnapScrollListItemClickSelection>();
				   }
				   else
				   {
					   x.Item2.gameObject.GetComponent<SnapScrollListItemClickSelection>().enabled = true;
				   }
			   }
			   else
			   {
				   x.Item2.GetComponent<SnapScrollListItemClickSelection>().enabled = false;
			   }
		   })
		   .AddTo(this);
	}

	/// <summary>
	/// Position among siblings that pass the active filter; an excluded or missing transform
	/// returns the fallback. The transform must have a parent.
	/// </summary>
	private static int IndexOf(Transform transform, int fallback = -1, bool activeOnly = true)
	{
		var result = fallback;
		var index = 0;
		foreach (var item in transform.parent.Cast<RectTransform>().ToList().Where(x => !activeOnly || x.gameObject.activeSelf))
		{
			result = item == transform ? index : result;
			++index;
		}

		return result;
	}
}
