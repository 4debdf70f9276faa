/*
 * Turns touch movement into a smoothed velocity: Update sums position change and elapsed time
 * while a touch is held, and FixedUpdate turns those sums into a scaled target that the published
 * vector eases toward.
 */
using UnityEngine;
using UniRx;

public class ReactiveTouchLowPassFilter : MonoBehaviour
{
    public ReactiveTouch reactiveTouch;
    
    float _deltaTime;
    Vector2 _prevMousePosition, _mouseOffset;
    Vector2 _currentTarget;
    readonly Vector2ReactiveProperty _currentVector = new Vector2ReactiveProperty();
    
    public IReadOnlyReactiveProperty<Vector2> Vector
    {
        get
        {
            return _currentVectorRO ??
                   (_currentVectorRO = _currentVector.ToReadOnlyReactiveProperty());            
        }
    }
    public IReadOnlyReactiveProperty<float> Magnitude
    {
        get { return _magnitude ?? (_magnitude = Vector.DistinctUntilChanged().Select(x => x.magnitude).ToReadOnlyReactiveProperty()); }
    }        
    public IReadOnlyReactiveProperty<float> MagnitudeSqr
    {
        get { return _magnitudeSqr ?? (_magnitudeSqr = Vector.DistinctUntilChanged().Select(x => x.sqrMagnitude).ToReadOnlyReactiveProperty()); }
    }
    
    public float vectorScaleFactor = 0.1f;
    public float lowPassFilterAlpha = 0.82f;

    public IReadOnlyReactiveProperty<Vector2> _currentVectorRO;
    public IReadOnlyReactiveProperty<float> _magnitude;
    public IReadOnlyReactiveProperty<float> _magnitudeSqr;


    void Update()
    {
        // With no current touch, the last known position is used, so the previous position stays
        // current.
        var p = reactiveTouch.CurrentPosition.Value ?? reactiveTouch.LastPosition.Value;

        // The press frame is skipped so the jump from the old position isn't counted as motion.
        if (reactiveTouch.AnyActive.Value && !reactiveTouch.AnyDown.Value)
        {
            _deltaTime += Time.deltaTime;
            _mouseOffset += p - _prevMousePosition;
        }
        else
        {
            _currentTarget = Vector3.zero;
        }

        _prevMousePosition = p;
    }

    void FixedUpdate()
    {
        if (0 < _deltaTime)
        {
            // For example, an offset of (10, 0) over 0.02 seconds with scale 0.1 gives a target of
            // (50, 0).
            _currentTarget = (_mouseOffset / _deltaTime) * vectorScaleFactor;
            _deltaTime = 0.0f;
            _mouseOffset = Vector3.zero;
        }

        // Each fixed step keeps 82% of the old vector and moves 18% toward the target.
        _currentVector.Value = Vector3.Lerp(_currentTarget, _currentVector.Value, lowPassFilterAlpha);
    }
}
