/*
 * Each FixedUpdate moves currentTransform toward targetTransform and currentValue toward
 * targetValue by lowPassAlpha of the remaining gap. ABSOLUTE mode matches world position, rotation
 * and lossy scale; RELATIVE mode matches local values. Setting targetTweener makes this tweener's
 * value follow another's current value, so tweeners can be chained.
 */
using UnityEngine;

public class LowPassTweener : MonoBehaviour
{
    public enum TransformMode
    {
        RELATIVE,
        ABSOLUTE
    }

    /// <summary>
    /// Fraction of the gap closed per physics step: at 0.05 a gap of 10 shrinks to 9.5, then 9.025.
    /// </summary>
    public float lowPassAlpha = 0.05F;

    public bool tweenValue;
    public Vector4 currentValue;
    public Vector4 targetValue;
    public LowPassTweener targetTweener;

    public bool tweenTransform = true;
    public TransformMode transformMode;
    public Transform currentTransform;
    public Transform targetTransform;

    /// <summary>
    /// Virtual overloads let a subclass change the easing per type; rotations use Slerp.
    /// </summary>
    public virtual float Interpolate(float current, float target)
    {
        return Mathf.Lerp(current, target, lowPassAlpha);
    }

    public virtual Vector2 Interpolate(Vector2 current, Vector2 target)
    {
        return Vector2.Lerp(current, target, lowPassAlpha);
    }

    public virtual Vector3 Interpolate(Vector3 current, Vector3 target)
    {
        return Vector3.Lerp(current, target, lowPassAlpha);
    }

    public virtual Vector4 Interpolate(Vector4 current, Vector4 target)
    {
        return Vector4.Lerp(current, target, lowPassAlpha);
    }

    public virtual Quaternion Interpolate(Quaternion current, Quaternion target)
    {
        return Quaternion.Slerp(current, target, lowPassAlpha);
    }

    private void FixedUpdate()
    {
        if (tweenTransform)
        {
            if (currentTransform != null && targetTransform != null)
            {
                if (transformMode == TransformMode.ABSOLUTE)
                {
                    currentTransform.position = this.Interpolate(currentTransform.position, targetTransform.position);
                    currentTransform.rotation = this.Interpolate(currentTransform.rotation, targetTransform.rotation);
                    // While unparented, localScale equals world scale, so the target's lossyScale
                    // can be matched; the parent is then restored.
                    var currentParent = currentTransform.parent;
                    currentTransform.parent = null;
                    currentTransform.localScale =
                        this.Interpolate(currentTransform.localScale, targetTransform.lossyScale);
                    currentTransform.parent = currentParent;
                }
                else
                {
                    currentTransform.localPosition = this.Interpolate(currentTransform.localPosition,
                        targetTransform.localPosition);
                    currentTransform.localRotation = this.Interpolate(currentTransform.localRotation,
                        targetTransform.localRotation);
                    currentTransform.localScale =
                        this.Interpolate(currentTransform.localScale, targetTransform.localScale);
                }
            }
        }

        if (tweenValue)
        {
            if (targetTweener != null)
            {
                // Reads the other tweener's value as it stands this step, so the result depends on
                // which FixedUpdate runs first.
                targetValue = targetTweener.currentValue;
            }

            currentValue = this.Interpolate(currentValue, targetValue);
        }
    }
}
