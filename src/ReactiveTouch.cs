/*
 * Turns left-mouse and touch input into reactive state once per frame and derives click,
 * multi-touch span and pinch from it. UpdateState writes the private ReactiveProperty fields. The
 * public getters expose them as read-only views and build them on first access. A press that
 * starts over a qualifying UI element is ignored until it is released. StartReactive sets up the
 * press/release timestamps and the click logic, so Click can only fire after Start. Holding a
 * modifier key while dragging the mouse simulates a second pointer, fixed where the mouse was last
 * released without the modifier.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UniRx;
using LinqTools;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class ReactiveTouch : MonoBehaviour {
  /// <summary>
  /// When true, any UI element blocks input unless it lies under an excludeUI root. When false,
  /// only elements under an includeUI root block input. Exclusion always wins.
  /// </summary>
  public bool inclusiveUI = true;
  public Transform[] includeUI = new Transform[0];
  public Transform[] excludeUI = new Transform[0];
  /// <summary>
  /// Key names passed to Input.GetKey. Holding any of them during a left-button drag makes that
  /// drag count as a two-pointer gesture.
  /// </summary>
  public string[] multiTouchModifiers = new[] { "left ctrl", "right ctrl" };

  /// <summary>
  /// While true, Click emits nothing. AwakeReactive clears it one frame after the next AnyUp, so
  /// setting it during a press drops only the click that press would produce.
  /// </summary>
  public BoolReactiveProperty SkipCurrentClick = new BoolReactiveProperty(false);

  /// <summary>
  /// These private sources are written only by UpdateState; consumers see them through the
  /// read-only getters below.
  /// </summary>
  private readonly ReactiveProperty<bool> _mouseActive = new ReactiveProperty<bool>();
  private readonly ReactiveProperty<bool> _mouseDown = new ReactiveProperty<bool>();
  private readonly ReactiveProperty<bool> _mouseUp = new ReactiveProperty<bool>();

  private readonly ReactiveProperty<bool> _touchActive = new ReactiveProperty<bool>();
  private readonly ReactiveProperty<bool> _touchDown = new ReactiveProperty<bool>();
  private readonly ReactiveProperty<bool> _touchUp = new ReactiveProperty<bool>();

  private readonly ReactiveProperty<bool> _anyActive = new ReactiveProperty<bool>();
  private readonly ReactiveProperty<bool> _anyDown = new ReactiveProperty<bool>();
  private readonly ReactiveProperty<bool> _anyUp = new ReactiveProperty<bool>();

  private readonly ReactiveProperty<Vector2?> _currentPosition = new ReactiveProperty<Vector2?>();
  /// <summary>
  /// Added to the averaged pointer position so that CurrentPosition does not jump when pointers are
  /// added or removed. It is reset to zero whenever nothing is active.
  /// </summary>
  private Vector2 _currentOffset;

  /// <summary>
  /// Pairs of (Time.time, screen position) for the latest press and release, filled in by
  /// StartReactive.
  /// </summary>
  private readonly ReactiveProperty<Tuple<float, Vector2>> _lastDown = new ReactiveProperty<Tuple<float, Vector2>>();
  private readonly ReactiveProperty<Tuple<float, Vector2>> _lastUp = new ReactiveProperty<Tuple<float, Vector2>>();

  private IReadOnlyReactiveProperty<bool> _mouseActiveRO;
  public  IReadOnlyReactiveProperty<bool> MouseActive {
    // Each getter builds its read-only wrapper on first call and returns the cached instance
    // afterwards.
    get { return _mouseActiveRO ?? (_mouseActiveRO = _mouseActive.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _mouseDownRO;
  public  IReadOnlyReactiveProperty<bool> MouseDown {
    get { return _mouseDownRO ?? (_mouseDownRO = _mouseDown.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _mouseUpRO;
  public  IReadOnlyReactiveProperty<bool> MouseUp {
    get { return _mouseUpRO ?? (_mouseUpRO = _mouseUp.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _touchActiveRO;
  public  IReadOnlyReactiveProperty<bool> TouchActive {
    get { return _touchActiveRO ?? (_touchActiveRO = _touchActive.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _touchDownRO;
  public  IReadOnlyReactiveProperty<bool> TouchDown {
    get { return _touchDownRO ?? (_touchDownRO = _touchDown.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _touchUpRO;
  public  IReadOnlyReactiveProperty<bool> TouchUp {
    get { return _touchUpRO ?? (_touchUpRO = _touchUp.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _anyActiveRO;
  public  IReadOnlyReactiveProperty<bool> AnyActive {
    get { return _anyActiveRO ?? (_anyActiveRO = _anyActive.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _anyDownRO;
  public  IReadOnlyReactiveProperty<bool> AnyDown {
    get { return _anyDownRO ?? (_anyDownRO = _anyDown.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _anyUpRO;
  public  IReadOnlyReactiveProperty<bool> AnyUp {
    get { return _anyUpRO ?? (_anyUpRO = _anyUp.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<Vector2?> _currentPositionRO;
  public  IReadOnlyReactiveProperty<Vector2?> CurrentPosition {
    get { return _currentPositionRO ?? (_currentPositionRO = _currentPosition.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<Vector2> _lastPositionRO;
  public  IReadOnlyReactiveProperty<Vector2> LastPosition {
    // Filters out nulls so it keeps the last known position after release. It only tracks values
    // from its first access onward; before any non-null value it reads Vector2.zero.
    get { return _lastPositionRO ?? (_lastPositionRO = CurrentPosition.Where(x => x != null).Select(x => x.Value).ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<Tuple<float, Vector2>> _lastDownRO;
  public  IReadOnlyReactiveProperty<Tuple<float, Vector2>> LastDown {
    get { return _lastDownRO ?? (_lastDownRO = _lastDown.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<Tuple<float, Vector2>> _lastUpRO;
  public  IReadOnlyReactiveProperty<Tuple<float, Vector2>> LastUp {
    get { return _lastUpRO ?? (_lastUpRO = _lastUp.ToReadOnlyReactiveProperty()); }
  }

  private IntReactiveProperty _touchCount = new IntReactiveProperty(0);
  private IReadOnlyReactiveProperty<int> _touchCountRO;
  public  IReadOnlyReactiveProperty<int> TouchCount {
    get { return _touchCountRO ?? (_touchCountRO = _touchCount.ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _multiTouchModifierPressed;
  public  IReadOnlyReactiveProperty<bool> MultiTouchModifierPressed {
    // Polled every frame and emits only on change. A null modifier list reads as not pressed.
    get { return _multiTouchModifierPressed ?? (_multiTouchModifierPressed = this.ObserveEveryValueChanged(x => multiTouchModifiers == null ? false : multiTouchModifiers.Any(y => Input.GetKey(y))).ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<Vector2?> _multiTouchModifierPositionBase;
  public  IReadOnlyReactiveProperty<Vector2?> MultiTouchModifierPositionBase {
    // Mouse position at each left-button release made without the modifier. This becomes the fixed
    // second pointer for simulated multi-touch. It is null until such a release happens.
    get { return _multiTouchModifierPositionBase ?? (_multiTouchModifierPositionBase = Observable.EveryUpdate().Select(x => Input.GetMouseButtonUp(0)).Where(x => x && MultiTouchModifierPressed.Value == false).Select(x => (Vector2?)Input.mousePosition).DistinctUntilChanged().ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<Vector2?> _multiTouchModifierPositionCurrent;
  public  IReadOnlyReactiveProperty<Vector2?> MultiTouchModifierPositionCurrent {
    // Mouse position while the left button and the modifier are both held, otherwise null. It
    // re-evaluates on every update tick.
    get { return _multiTouchModifierPositionCurrent ?? (_multiTouchModifierPositionCurrent = Observable.EveryUpdate().Select(x => Input.GetMouseButton(0)).CombineLatest(MultiTouchModifierPressed, (mouse, modifier) => mouse && modifier).Select(x => x ? (Vector2?)Input.mousePosition : null).ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<bool> _multiTouching;
  public  IReadOnlyReactiveProperty<bool> MultiTouching {
    // True with two or more touches, or with an active mouse plus the modifier (1 + 1 = 2). One
    // touch plus the mouse without the modifier gives 1 and 1, which is false.
    get { return _multiTouching ?? (_multiTouching = TouchCount.CombineLatest(MouseActive.CombineLatest(MultiTouchModifierPressed, (mouse, modifier) => (mouse ? 1 : 0) + (modifier ? 1 : 0)), (touchCount, mouseCount) => touchCount > 1 || mouseCount > 1).DistinctUntilChanged().ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<float> _multiTouchSpan;
  public  IReadOnlyReactiveProperty<float> MultiTouchSpan {
    // Recomputed every frame as the mean distance of all pointers from GetMultiTouchCenter. The
    // simulated mouse contributes two points. For example, with base (0,0), current (100,0) and no
    // touches, the center is (50,0) and the span is (50 + 50) / 2 = 50.
    get { return _multiTouchSpan ?? (_multiTouchSpan = MultiTouching.CombineLatest(Observable.EveryUpdate(), (mt, every) => mt).Select(x => {
        if (!x) return 0f;
        var center = GetMultiTouchCenter();
        if (center == null) return 0f;
        int count = 0;
        float span = 0;
        foreach(var touch in Input.touches){
          span += Vector2.Distance(touch.position, center.Value);
          count++;
        }
        if(MultiTouchModifierPositionCurrent.Value != null){
          span += Vector2.Distance(MultiTouchModifierPositionBase.Value != null ? MultiTouchModifierPositionBase.Value.Value : MultiTouchModifierPositionCurrent.Value.Value, center.Value) + Vector2.Distance(MultiTouchModifierPositionCurrent.Value.Value, center.Value);
          count += 2;
        }
        return span / count;
      }).DistinctUntilChanged().ToReadOnlyReactiveProperty()); }
  }

  private IReadOnlyReactiveProperty<float> _pinch;
  public  IReadOnlyReactiveProperty<float> Pinch {
    // Compares consecutive end-of-frame samples, pairing them with Buffer(2,1). It emits the span
    // change only if both frames are multi-touching with the same touch count, so a finger landing
    // or lifting causes no jump. A span of 80 then 95 gives +15 (spreading); a negative value
    // means pinching. The result is published one frame later.
    get { return _pinch ?? (_pinch = Observable.EveryEndOfFrame().Select(x => new { touchCount = TouchCount.Value, multiTouching = MultiTouching.Value, span = MultiTouchSpan.Value }).Buffer(2, 1).Where(x => x[0].touchCount == x[1].touchCount && x[1].multiTouching && x[0].multiTouching && x[1].span != x[0].span).Select(x => x[1].span - x[0].span).DelayFrame(1).ToReadOnlyReactiveProperty()); }
  }

  /// <summary>
  /// Counts as an active pointer in AnyActive even with no mouse button or touch down.
  /// </summary>
  public BoolReactiveProperty fakeTouch = new BoolReactiveProperty();

  private const float clickTimeThreshold = 0.65f;
  /// <summary>
  /// A fraction of screen size, not pixels. With clickButton it is relative to the camera's pixel
  /// height: 1080 px allows about 113 px. Otherwise it is relative to the diagonal: 1920x1080 gives
  /// about 2203 px, allowing about 231 px.
  /// </summary>
  private const float clickDistanceThreshold = 0.105f;

  /// <summary>
  /// When assigned, Click follows this button's onClick instead of pairing raw presses and
  /// releases.
  /// </summary>
  public Button clickButton;
  private readonly Subject<Vector2> _click = new Subject<Vector2>();
  public IObservable<Vector2> Click {
    get { return _click; }
  }

  private void Awake() {
    AwakeReactive();
  }

  protected virtual void AwakeReactive() {
    // The reset is delayed a frame so that click checks running in the release frame still see the
    // flag set.
    this.AnyUp.CombineLatest(SkipCurrentClick, (up, skip) => up && skip).Where(x => x).DelayFrame(1).Subscribe(x => SkipCurrentClick.Value = false).AddTo(this);
  }

  private void Start() {
    StartReactive();
  }

  protected virtual void StartReactive() {
    // Delayed a frame because UpdateState raises AnyDown before it updates CurrentPosition; in the
    // press frame the position would still be null or stale.
    this.AnyDown.Where(x => x).DelayFrame(1).Select(x => CurrentPosition.Value).Where(x => x != null).Select(x => x.Value).Subscribe(x => _lastDown.Value = Tuple.Create(Time.time, x)).AddTo(this);
    // Uses LastPosition so a non-null release point is recorded, stamped with the release time.
    this.AnyUp.Where(x => x).Select(x => LastPosition.Value).Subscribe(x => _lastUp.Value = Tuple.Create(Time.time, x)).AddTo(this);

    if (clickButton != null) {
      // The button click passes when nothing has been recorded yet, or when the last press was at
      // most 0.65 s ago and the current position is within the height-relative distance of the
      // press point.
      clickButton.OnClickAsObservable().Select(x => LastPosition.Value).Where(x => !SkipCurrentClick.Value && (this.LastDown.Value == null || this.LastUp.Value == null || (Vector2.Distance(LastDown.Value.Item2, x) / Camera.main.pixelHeight <= clickDistanceThreshold && Time.time - LastDown.Value.Item1 <= clickTimeThreshold))).Subscribe(x => _click.OnNext(x)).AddTo(this);
    } else {
      this.LastDown.CombineLatest(this.LastUp, (down, up) => {
        // This fires whenever either timestamp changes. Requiring the release to be later than the
        // press rejects a new press paired with an old release. Example: a press stamped 1.00 s
        // and a release at 1.40 s gives 0.40 ≤ 0.65, which qualifies if the movement is small
        // enough.
        if (down != null && up != null && up.Item1 > down.Item1 && up.Item1 - down.Item1 <= clickTimeThreshold && Vector2.Distance(up.Item2, down.Item2) / Mathf.Sqrt(Camera.main.pixelWidth * Camera.main.pixelWidth + Camera.main.pixelHeight * Camera.main.pixelHeight) <= clickDistanceThreshold) {
          return (Vector2?)up.Item2;
        } else {
          return null;
        }
      }).Where(x => x != null).Select(x => x.Value).Where(x => !SkipCurrentClick.Value).Subscribe(x => _click.OnNext(x)).AddTo(this);
    }
  }

  /// <summary>
  /// Walks up the parent chain, starting with the object itself.
  /// </summary>
  private static bool IsAncestor(Transform current, Transform checkFor) {
    while (current != null) {
      if (current == checkFor) {
        return true;
      }

      current = current.parent;
    }

    return false;
  }

  private static bool IsAncestor(Transform current, Transform[] checkFor) {
    // A null or empty list matches nothing.
    if (checkFor == null) return false;

    return checkFor.Any(x => IsAncestor(current, x));
  }

  public static bool IsUIElement(GameObject obj, bool inclusive = true, Transform[] include = null, Transform[] exclude = null) {
    // An object qualifies if it has a Button or InputField, or if it is a non-root object with any
    // UIBehaviour. It is then filtered by the include/exclude rules.
    if (obj.GetComponent<Button>() != null || obj.GetComponent<InputField>() != null || (obj.GetComponent<UIBehaviour>() != null && obj.transform.parent != null)) {
      return (!IsAncestor(obj.transform, exclude) && (inclusive || IsAncestor(obj.transform, include)));
    }

    return false;
  }

  public bool IsOverUIElement(Vector2 position) {
    return ReactiveTouch.IsOverUIElement(position, this.inclusiveUI, this.includeUI, this.excludeUI);
  }

  public static bool IsOverUIElement(Vector2 position, bool inclusive, Transform[] include, Transform[] exclude) {
    // Requires EventSystem.current; the raycast hits every UI object under the screen point.
    PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
    eventDataCurrentPosition.position = position;

    List<RaycastResult> results = new List<RaycastResult>();
    EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

    var isUI = false;
    foreach(var it in results){
      if (IsUIElement(it.gameObject, inclusive, include, exclude)) {
        isUI = true;
        break;
      }
    }

    // A qualifying currently selected object also counts, so while it stays selected every press
    // is treated as over UI.
    return isUI || (EventSystem.current.currentSelectedGameObject != null && IsUIElement(EventSystem.current.currentSelectedGameObject, inclusive, include, exclude));
  }

  private bool _prevAnyActive;
  private bool _ignoreMouse;
  private bool _ignoreTouch;

  protected virtual void UpdateState() {
    // The ignore decision is made once at press and held until release, so a drag that starts on
    // UI stays ignored throughout.
    if (Input.GetMouseButtonDown(0)) {
      _ignoreMouse = this.IsOverUIElement(Input.mousePosition);
    } else
    if (Input.GetMouseButtonUp(0)) {
      _ignoreMouse = false;
    }

    // If down and up occur in the same frame, only the down branch above runs, so the ignore flag
    // reflects that press.
    _mouseDown.Value = !_ignoreMouse && Input.GetMouseButtonDown(0);
    _mouseUp.Value = !_ignoreMouse && Input.GetMouseButtonUp(0);
    _mouseActive.Value = !_ignoreMouse && Input.GetMouseButton(0);

    // Touch edges are detected only when the touch count changes. The ignore decision uses the
    // first touch when the count rises from zero.
    var touchCountChanged = !(Input.touchCount == _touchCount.Value);
    if (touchCountChanged) {
      if (_touchCount.Value == 0) {
        _ignoreTouch = this.IsOverUIElement(Input.touches[0].position);
      } else
      if (Input.touchCount == 0) {
        _ignoreTouch = false;
      }
      _touchCount.Value = Input.touchCount;
    }
    // A second finger joining also raises TouchDown, because the count changes and that touch has
    // begun.
    _touchDown.Value = !_ignoreTouch && touchCountChanged && Input.touches.Any(x => x.phase == TouchPhase.Began);
    _touchUp.Value = !_ignoreTouch && touchCountChanged && Input.touches.Any(x => x.phase == TouchPhase.Canceled || x.phase == TouchPhase.Ended);
    _touchActive.Value = !_ignoreTouch && Input.touchCount > 0 && Input.touches.Any(x => !(x.phase == TouchPhase.Canceled || x.phase == TouchPhase.Ended));

    _anyActive.Value = _mouseActive.Value || _touchActive.Value || fakeTouch.Value;
    // Edges of AnyActive, each true for one frame only. Inactive then active gives AnyDown; active
    // then inactive gives AnyUp.
    _anyDown.Value = (_anyActive.Value && !_prevAnyActive);
    _anyUp.Value = (!_anyActive.Value && _prevAnyActive);
    _prevAnyActive = AnyActive.Value;

    if (!AnyActive.Value) {
      // No positions if nothing is touched.
      _currentPosition.Value = null;
      _currentOffset = Vector2.zero;
    } else {
      var prevPosition = _currentPosition.Value;
      var position = Vector2.zero;

      // The raw position is the mean of all touches plus the mouse, if it is active.
      var count = Input.touchCount;
      foreach (var touch in Input.touches) {
        position += touch.position;
      }
      if (_mouseActive.Value) {
        count++;
        position += (Vector2)Input.mousePosition;
      }

      if (count > 0) {
        var newPosition = position / count;
        // When pointers are added or removed, the offset absorbs the jump in the mean. With one
        // touch at (100,100) and a second landing at (300,100), the raw mean is (200,100) and the
        // offset becomes (-100,0), so CurrentPosition stays at (100,100).
        if (prevPosition != null && (_mouseDown.Value || _mouseUp.Value || touchCountChanged)) {
          _currentOffset = prevPosition.Value - newPosition;
        }

        _currentPosition.Value = newPosition + _currentOffset;
      } else {
        // Active only through fakeTouch, with no pointers: keep the current value or fall back to
        // the last known position.
        if (_currentPosition.Value == null) {
          _currentPosition.Value = LastPosition.Value;
        }
      }
    }

  }
  // Update time for the specific input type:
  // For mouse: we must consume mouse button events on Update because otherwise
  //            they would be triggered again and/or lost and this breaks stuff.
  // For the rest: doesn't matter, https://forum.unity3d.com/threads/important-design-issue-on-input-gettouch-and-input-getbutton-behaviors-should-be-made-coherents.279768/
  void Update() {
    UpdateState();
  }

  void OnDestroy() {
    // Completes Click so its subscribers are notified when the component is destroyed.
    _click.OnCompleted();
  }

  public Vector2? GetMultiTouchCenter() {
    // Two or more real touches: the center is their mean, and the simulated mouse is ignored.
    if (Input.touchCount > 1) {
      return Input.touches.Select(x => x.position).Aggregate(Vector2.zero, (acc, it) => acc + it) / Input.touchCount;
    }

    // Simulated pair: the center is the midpoint of the release point and the dragged point.
    if (Input.GetMouseButton(0) && MultiTouchModifierPositionCurrent.Value != null && MultiTouchModifierPositionBase.Value != null) {
      return (MultiTouchModifierPositionBase.Value.Value + MultiTouchModifierPositionCurrent.Value.Value) * 0.5f;
    }

    return null;
  }
}
