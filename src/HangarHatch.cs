/*
 * Moves the hatch and the ship object with iTween and exposes the hatch state as reactive
 * properties. Open and Close set IsOpen, raise Animating and start a countdown. Update clears
 * Animating when the countdown ends, and both calls are ignored while a move runs. FullyOpen and
 * FullyClosed combine these two flags.
 */
using UnityEngine;
using UniRx;

public class HangarHatch : MonoBehaviour {

	public readonly BoolReactiveProperty Animating = new BoolReactiveProperty(false);

	public readonly BoolReactiveProperty IsOpen = new BoolReactiveProperty(false);

	private IReadOnlyReactiveProperty<bool> _fullyOpen;
	public IReadOnlyReactiveProperty<bool> FullyOpen {
		get {
			// Built on first access and cached. It is true when open and not animating.
			// ThrottleFrame(1) passes only the value that holds for a whole frame, so the brief
			// state inside Open, where IsOpen is set before Animating, never shows.
			return _fullyOpen ?? (_fullyOpen = IsOpen.CombineLatest(Animating, (l, r) => l && !r)
				.ThrottleFrame(1)
				.DistinctUntilChanged()
				.ToReadOnlyReactiveProperty());
		}
	}

	private IReadOnlyReactiveProperty<bool> _fullyClosed;
	public IReadOnlyReactiveProperty<bool> FullyClosed {
		get {
			return _fullyClosed ?? (_fullyClosed = IsOpen.Select(x => !x)
				.CombineLatest(Animating, (l, r) => l && !r)
				.ThrottleFrame(1)
				.DistinctUntilChanged()
				.ToReadOnlyReactiveProperty());
		}
	}

	public GameObject _hatchMask;
	public GameObject _ship;

	private float _animationProgress;

	void Start()
	{
		StartReactive();
	}

	protected virtual void StartReactive()
	{
		// The mask is active exactly while Animating is true. ReactiveProperty emits its current
		// value on subscribe, so the mask also starts off.
		Animating.Where(x => _hatchMask != null)
			.Subscribe(x => _hatchMask.SetActive(x))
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
			}
		}
	}

	public void Open()
	{
		if (Animating.Value)
		{
			return;
		}
		IsOpen.Value = true;
		Animating.Value = true;
		// The same 2 s is used as the countdown and as the tween time, so Animating clears about
		// when the moves end.
		_animationProgress = 2f;

		iTween.MoveBy (this.gameObject, iTween.Hash ("y", -3.5, "islocal", true, "time", _animationProgress));
		iTween.MoveBy (_ship, iTween.Hash ("z", -3.5, "islocal", true, "time", _animationProgress));

	}
	
	public void Close()
	{
		if (Animating.Value)
		{
			return;
		}
		IsOpen.Value = false;
		Animating.Value = true;
		_animationProgress = .9f;

		// Snaps the hatch z and the ship y to -3.5 before closing. The tweens then start after 0.1
		// s and last 0.9 s, so Animating clears about 0.1 s before the moves finish.
		Vector3 pos = this.gameObject.transform.localPosition;
		pos.z = -3.5f;
		this.gameObject.transform.localPosition = pos;

		Vector3 ship = _ship.transform.localPosition;
		ship.y = -3.5f;
		_ship.transform.localPosition = ship;

		iTween.MoveBy (this.gameObject, iTween.Hash ("y", 3.5, "islocal", true, "delay", 0.1f, "time", _animationProgress));
		iTween.MoveBy (_ship, iTween.Hash ("z", 3.5, "islocal", true, "delay", 0.1f, "time", _animationProgress));
	}

	public void Toggle()
	{
		if (IsOpen.Value)
		{
			Close();

		} else {
			Open();
		}

	}
}
