/*
 * Shows a wheel item's highlight image and sets its alpha from the wheel's target item, touch
 * state and current rotation.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using LinqTools;

public class ColorWheelSelectionHighlight : MonoBehaviour {

  public SnapWheel m_wheel;
  public int m_index;
  public Image m_target;

  /// <summary>
  /// Buffer(2, 1) pairs each target with the next one, and First keeps the earlier value, giving
  /// the previous target.
  /// </summary>
  IReadOnlyReactiveProperty<int> PreviousTarget {
    get {
      if (_previousTarget == null) {
        _previousTarget = m_wheel.TargetItem
          .Buffer(2, 1)
          .Select(x => x.First())
          .DistinctUntilChanged()
          .ToReadOnlyReactiveProperty();
      }
      return _previousTarget;
    }
  }
  IReadOnlyReactiveProperty<int> _previousTarget;

  float SpanAngle {
    get {
      if (_spanAngle == null) {
        // The width is computed once, for example (1 + 0) * 180 / 8 steps = 22.5 degrees, and
        // later step changes are not picked up.
        _spanAngle = (1 + Mathf.Abs(m_wheel.SnapSpans.Skip(m_index).FirstOrDefault() ?? 0))*180f / m_wheel.SnapSteps.Value;
      }
      return _spanAngle.Value;
    }
  }
  float? _spanAngle;

  float TargetAngle {
    get {
      if (_targetAngle == null) {
        _targetAngle = SnapWheel.SnapData.GetSnapSpannedRotation(m_index * 360f / m_wheel.SnapSteps.Value, m_wheel);
      }
      return _targetAngle.Value;
    }
  }
  float? _targetAngle;

  void Update() {
    // Alpha is 1 when this item is the target and the wheel is not touched. It fades smoothly from
    // 1 at the item's angle to 0 at SpanAngle away while touched or when this was the previous
    // target. Otherwise it is 0.
    var alpha = m_index == m_wheel.TargetItem.Value && !m_wheel.Touching.Value
      ? 1
      : (m_index == PreviousTarget.Value ||
          m_wheel.Touching.Value) ? Mathf.SmoothStep(1, 0,
            Mathf.InverseLerp(0, SpanAngle,
              Mathf.Abs(Mathf.DeltaAngle(TargetAngle, m_wheel.CurrentRotation.Value))))
      : 0;

    m_target.color = new Color(1, 1, 1, alpha);
    m_target.enabled = alpha > 0;
  }
}
