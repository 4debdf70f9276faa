/*
 * Each physics step sums values read from Transform and RectTransform sources into four targets
 * (local position, rotation, scale and a free Vector3 value), blends them by globalAmount, and
 * eases toward them through a chain of low-pass filters before writing the results to this
 * object's transform. Rules aimed at world-space destinations are converted into the parent's
 * space first. Each filter lerps its own stored state toward its input and hands the output to the
 * next filter, so more filters in series smooth more strongly. Snap pushes targets through with
 * alpha 1, and a changed value result is published on OnValueChanged.
 */
using System;
using LinqTools;
using UnityEngine;
using UniRx;

public class LowPassRectTweener : MonoBehaviour
{
    
    public Boolean snapOnStart = true;
    
    public TransformRule[] transformRules = new TransformRule[]
    {
    };

    public RectTransformRule[] rectTransformRules = new RectTransformRule[]
    {
    };

    /// <summary>
    /// Scales position, rotation and value targets linearly; scale is blended from one instead, so
    /// 0 gives scale (1,1,1) and 0.5 with a target of 3 gives 2.
    /// </summary>
    public float globalAmount = 1f;
    
    /// <summary>
    /// Written only when some rule targets DestinationType.Value; holds the last filtered value.
    /// </summary>
    public Vector3 value;
    /// <summary>
    /// Last value sent through OnValueChanged; starting at zero means a first result of zero is not
    /// published.
    /// </summary>
    private Vector3 _prevValue = Vector3.zero;

    private readonly Subject<Vector3> _onValueChanged = new Subject<Vector3>();
    /// <summary>
    /// Emits from Interpolate whenever the value result differs from the last one emitted, and
    /// completes in OnDestroy.
    /// </summary>
    public IObservable<Vector3> OnValueChanged
    {
        get { return _onValueChanged; }
    }

    /// <summary>
    /// Applied in array order as a chain; with an empty array the summed targets are written to the
    /// transform unfiltered.
    /// </summary>
    public LowPassFilter[] lowPassFilters = new LowPassFilter[]
    {
    };

    /// <summary>
    /// Position, Rotation and LossyScale are world-space and are converted into the parent's space
    /// before being added to the local targets.
    /// </summary>
    public enum DestinationType
    {
        Value,
        LocalPosition,
        LocalRotation,
        LocalScale,
        Position,
        Rotation,
        LossyScale
    }
    
    /// <summary>
    /// Zero and One are constants that need no source; every later member reads from source, which
    /// is why Interpolate tests for values above One.
    /// </summary>
    public enum TransformSourceType
    {
        Zero,
        One,
        
        LocalPosition,
        LocalRotation,
        LocalScale,
        
        Position,
        Rotation,
        LossyScale,
    }
    
    /// <summary>
    /// Same layout as TransformSourceType, so the above-One test also holds here.
    /// </summary>
    public enum RectTransformSourceType
    {
        Zero,
        One,
        
        LocalPosition,
        LocalRotation,
        LocalScale,
        
        Position,
        Rotation,
        LossyScale,

        AnchoredPosition,
        AnchorMax,
        AnchorMin,
        OffsetMax,
        OffsetMin,
        Pivot,
        SizeDelta,
        RectCenter,
        RectMax,
        RectMin,
        RectPosition,
        RectSize,
    }
    
    /// <summary>
    /// alpha is the fraction of the remaining gap closed per step: at 0.1 a filter moves 10% toward
    /// its input each FixedUpdate. The hidden fields are the filter's own state carried between
    /// steps.
    /// </summary>
    [Serializable]
    public struct LowPassFilter
    {
        [Range(0f, 1f)] public float alpha;

        [HideInInspector] public Vector3 localPosition;
        [HideInInspector] public Vector3 localScale;
        [HideInInspector] public Quaternion localRotation;
        [HideInInspector] public Vector3 value;
    }

    /// <summary>
    /// sourceScale multiplies the source component-wise, so a zero component drops that axis.
    /// </summary>
    [Serializable]
    public struct TransformRule
    {
        public DestinationType destinationType;
        public TransformSourceType sourceType;
        public Vector3 sourceScale;
        public Transform source;
    }
    
    /// <summary>
    /// Like TransformRule but can read RectTransform layout properties; two-component sources
    /// arrive with z = 0.
    /// </summary>
    [Serializable]
    public struct RectTransformRule
    {
        public DestinationType destinationType;
        public RectTransformSourceType sourceType;
        public Vector3 sourceScale;
        public RectTransform source;
    }

    private void Start()
    {
        if (snapOnStart)
            Snap();
        else
        {
            // The filters start from the current transform and ease from there; their value state
            // is left as it is, so a value target eases in from it.
            for (int i = 0; i < lowPassFilters.Length; i++)
            {
                lowPassFilters[i].localPosition = transform.localPosition;
                lowPassFilters[i].localRotation = transform.localRotation;
                lowPassFilters[i].localScale = transform.localScale;
            }
        }
    }

    /// <summary>
    /// Runs at the fixed physics rate, so filter alpha acts per physics step, not per rendered
    /// frame.
    /// </summary>
    private void FixedUpdate()
    {
        Interpolate();
    }

    public void Snap()
    {
        Interpolate(true);
    }

    /// <summary>
    /// Snap maps to an alpha override of 1; otherwise null lets each filter use its own alpha.
    /// </summary>
    public void Interpolate(bool snap = false)
    {
        Interpolate(snap ? 1f : (float?) null);
    }

    public virtual void Interpolate(float? overrideFilterAlpha)
    {
        // Each flag says whether any rule feeds that channel; a channel with no rule is neither
        // filtered nor written, so the transform keeps what other code sets.
        var localPositionEnabled =
            transformRules.AsSafeEnumerable().WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.LocalPosition ||
                          x.Item1.destinationType == DestinationType.Position) ||
            rectTransformRules.WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.LocalPosition ||
                          x.Item1.destinationType == DestinationType.Position);
        
        var localRotationEnabled =
            transformRules.AsSafeEnumerable().WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.LocalRotation ||
                          x.Item1.destinationType == DestinationType.Rotation) ||
            rectTransformRules.WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.LocalRotation ||
                          x.Item1.destinationType == DestinationType.Rotation);
        
        var localScaleEnabled =
            transformRules.AsSafeEnumerable().WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.LocalScale ||
                          x.Item1.destinationType == DestinationType.LossyScale) ||
            rectTransformRules.WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.LocalScale ||
                          x.Item1.destinationType == DestinationType.LossyScale);
        
        var valueEnabled =
            transformRules.AsSafeEnumerable().WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.Value) ||
            rectTransformRules.WrapValueToClass()
                .Any(x => x.Item1.destinationType == DestinationType.Value);

        // Scale starts at one, so LocalScale rules add to (1,1,1): a rule with source One gives
        // scale 2.
        var localPositionDestination = Vector3.zero;
        var localRotationDestination = Vector3.zero;
        var localScaleDestination = Vector3.one;
        var valueDestination = Vector3.zero;

        foreach (var i in transformRules)
        {
            Vector3 sourceValue;
            // A rule that needs a source but has none contributes nothing, since its destination
            // switch is skipped.
            if (i.sourceType > TransformSourceType.One && i.source == null)
                sourceValue = Vector3.zero;
            else

            {
                switch (i.sourceType)
                {
                    case TransformSourceType.Zero:
                    default:
                        sourceValue = Vector3.zero;
                        break;
                    case TransformSourceType.One:
                        sourceValue = Vector3.one;
                        break;
                    case TransformSourceType.LocalPosition:
                        sourceValue = i.source.localPosition;
                        break;
                    case TransformSourceType.LocalScale:
                        sourceValue = i.source.localScale;
                        break;
                    case TransformSourceType.LocalRotation:
                        // Rotations are read as Euler angles, so they are summed and scaled per
                        // axis in degrees.
                        sourceValue = i.source.localEulerAngles;
                        break;
                    case TransformSourceType.Position:
                        sourceValue = i.source.position;
                        break;
                    case TransformSourceType.LossyScale:
                        sourceValue = i.source.lossyScale;
                        break;
                    case TransformSourceType.Rotation:
                        sourceValue = i.source.eulerAngles;
                        break;
                }

                // Component-wise multiply: source (10,20,30) with scale (1,0,0.5) gives (10,0,15).
                sourceValue.Scale(i.sourceScale);

                switch (i.destinationType)
                {
                    case DestinationType.Value:
                    default:
                        valueDestination += sourceValue;
                        break;
                    case DestinationType.LocalPosition:
                        localPositionDestination += sourceValue;
                        break;
                    case DestinationType.LocalScale:
                        localScaleDestination += sourceValue;
                        break;
                    case DestinationType.LocalRotation:
                        localRotationDestination += sourceValue;
                        break;
                    case DestinationType.Position:
                        // InverseTransformVector undoes the parent's rotation and scale but not
                        // its position.
                        if (transform.parent == null)
                            localPositionDestination += sourceValue;
                        else
                            localPositionDestination +=
                                (transform.parent.InverseTransformVector(sourceValue));
                        break;
                    case DestinationType.LossyScale:
                        // Converted with the same vector transform as Position.
                        if (transform.parent == null)
                            localScaleDestination += sourceValue;
                        else
                            localScaleDestination +=
                                (transform.parent.InverseTransformVector(sourceValue));
                        break;
                    case DestinationType.Rotation:
                        // Removes the parent's rotation, then returns to Euler angles; eulerAngles
                        // yields 0 to 360, so -10 degrees is added as 350.
                        if (transform.parent == null)
                            localRotationDestination += sourceValue;
                        else
                            localRotationDestination +=
                                (Quaternion.Inverse(transform.parent.rotation) * Quaternion.Euler(sourceValue)).eulerAngles;
                        break;
                }
            }
        }

        // Mirrors the Transform loop above with extra RectTransform sources; destination handling
        // is the same.
        foreach (var i in rectTransformRules)
        {
            Vector3 sourceValue;
            if (i.sourceType > RectTransformSourceType.One && i.source == null)
                sourceValue = Vector3.zero;
            else

            {
                switch (i.sourceType)
                {
                    case RectTransformSourceType.Zero:
                    default:
                        sourceValue = Vector3.zero;
                        break;
                    case RectTransformSourceType.One:
                        sourceValue = Vector3.one;
                        break;
                    case RectTransformSourceType.LocalPosition:
                        sourceValue = i.source.localPosition;
                        break;
                    case RectTransformSourceType.LocalScale:
                        sourceValue = i.source.localScale;
                        break;
                    case RectTransformSourceType.LocalRotation:
                        sourceValue = i.source.localEulerAngles;
                        break;
                    case RectTransformSourceType.Position:
                        sourceValue = i.source.position;
                        break;
                    case RectTransformSourceType.LossyScale:
                        sourceValue = i.source.lossyScale;
                        break;
                    case RectTransformSourceType.Rotation:
                        sourceValue = i.source.eulerAngles;
                        break;
                    case RectTransformSourceType.AnchoredPosition:
                        // anchoredPosition3D keeps its z; the Vector2 sources below arrive with z
                        // = 0.
                        sourceValue = i.source.anchoredPosition3D;
                        break;
                    case RectTransformSourceType.AnchorMax:
                        sourceValue = i.source.anchorMax;
                        break;
                    case RectTransformSourceType.AnchorMin:
                        sourceValue = i.source.anchorMin;
                        break;
                    case RectTransformSourceType.OffsetMax:
                        sourceValue = i.source.offsetMax;
                        break;
                    case RectTransformSourceType.OffsetMin:
                        sourceValue = i.source.offsetMin;
                        break;
                    case RectTransformSourceType.Pivot:
                        sourceValue = i.source.pivot;
                        break;
                    case RectTransformSourceType.SizeDelta:
                        sourceValue = i.source.sizeDelta;
                        break;
                    case RectTransformSourceType.RectCenter:
                        // rect values are in the source's own local space.
                        sourceValue = i.source.rect.center;
                        break;
                    case RectTransformSourceType.RectMax:
                        sourceValue = i.source.rect.max;
                        break;
                    case RectTransformSourceType.RectMin:
                        sourceValue = i.source.rect.min;
                        break;
                    case RectTransformSourceType.RectPosition:
                        sourceValue = i.source.rect.position;
                        break;
                    case RectTransformSourceType.RectSize:
                        sourceValue = i.source.rect.size;
                        break;
                }

                sourceValue.Scale(i.sourceScale);

                switch (i.destinationType)
                {
                    case DestinationType.Value:
                    default:
                        valueDestination += sourceValue;
                        break;
                    case DestinationType.LocalPosition:
                        localPositionDestination += sourceValue;
                        break;
                    case DestinationType.LocalScale:
                        localScaleDestination += sourceValue;
                        break;
                    case DestinationType.LocalRotation:
                        localRotationDestination += sourceValue;
                        break;
                    case DestinationType.Position:
                        if (transform.parent == null)
                            localPositionDestination += sourceValue;
                        else
                            localPositionDestination +=
                                (transform.parent.InverseTransformVector(sourceValue));
                        break;
                    case DestinationType.LossyScale:
                        if (transform.parent == null)
                            localScaleDestination += sourceValue;
                        else
                            localScaleDestination +=
                                (transform.parent.InverseTransformVector(sourceValue));
                        break;
                    case DestinationType.Rotation:
                        if (transform.parent == null)
                            localRotationDestination += sourceValue;
                        else
                            localRotationDestination +=
                                (Quaternion.Inverse(transform.parent.rotation) * Quaternion.Euler(sourceValue)).eulerAngles;
                        break;
                }
            }
        }

        // globalAmount 0.5 turns a summed local position of (4,0,0) into (2,0,0).
        localPositionDestination *= globalAmount;
        localRotationDestination *= globalAmount;
        // Converted to a quaternion after scaling, so the filters blend rotations rather than
        // Euler angles.
        var localRotationDestinationQuat = Quaternion.Euler(localRotationDestination);
        localScaleDestination = (1f - globalAmount) * Vector3.one + globalAmount * localScaleDestination;
        valueDestination *= globalAmount;

        for (var i = 0; i < lowPassFilters.Length; i++)
        {
            // With alpha 1 each filter jumps to its input and stores it, so later steps ease from
            // there.
            float alpha = overrideFilterAlpha.HasValue ? overrideFilterAlpha.Value : lowPassFilters[i].alpha;
            if (localPositionEnabled)
            {
                // The filter output replaces the target before the next filter runs: two filters
                // of alpha 0.5 at 0 with target 8 give 4, then 2, on the first step.
                localPositionDestination = lowPassFilters[i].localPosition =
                    Vector3.Lerp(lowPassFilters[i].localPosition, localPositionDestination, alpha);
                
            }

            if (localRotationEnabled)
            {
                localRotationDestinationQuat = lowPassFilters[i].localRotation =
                    Quaternion.Lerp(lowPassFilters[i].localRotation, localRotationDestinationQuat, alpha);
            }

            if (localScaleEnabled)
            {
                localScaleDestination = lowPassFilters[i].localScale =
                    Vector3.Lerp(lowPassFilters[i].localScale, localScaleDestination, alpha);
            }

            if (valueEnabled)
            {
                valueDestination = lowPassFilters[i].value =
                    Vector3.Lerp(lowPassFilters[i].value, valueDestination, alpha);
            }
        }

        // Written only on a difference; channels without a rule are left untouched.
        if (localPositionEnabled && transform.localPosition != localPositionDestination)
            transform.localPosition = localPositionDestination;
        if (localRotationEnabled && transform.localRotation != localRotationDestinationQuat)
            transform.localRotation = localRotationDestinationQuat;
        if (localScaleEnabled && transform.localScale != localScaleDestination)
            transform.localScale = localScaleDestination;
        if (valueEnabled)
            value = valueDestination;

        // Compares the computed result, so a Snap emits too; with no Value rule the result stays
        // zero and nothing is emitted.
        if (_prevValue != valueDestination)
        {
            _prevValue = valueDestination;
            _onValueChanged.OnNext(valueDestination);
        }
    }

    private void OnDestroy()
    {
        // Signals completion to subscribers when the component is destroyed.
        _onValueChanged.OnCompleted();
    }
}
