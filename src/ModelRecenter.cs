/*
 * Repositions a model's transform using a center computed from its child box colliders, either
 * easing there over physics steps or snapping at once. Centers come from the corner points of
 * every child BoxCollider, reduced to a mean, a bounding sphere, or a pick between the two.
 * CalculateOffset turns the chosen center into a local-space offset, and ReCenter stores that
 * offset as the target localPosition. Start subscribes to the collider tracker so that
 * collider-count changes and model changes recompute the target; a model change also sets
 * snapPending so LateUpdate snaps. FixedUpdate blends offset and localPosition toward the target
 * with a self-adjusting rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using ArabicSupport;
using PopupDialog;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ModelRecenter : MonoBehaviour
{
    /// <summary>
    /// Defaults for FindCenter are 15 passes, each keeping the nearest 90% of the points, so 100
    /// points shrink to 90, then 81, then 73, and so on.
    /// </summary>
    public const int FIND_CENTER_REDUCTION_ITERATIONS_DEFAULT = 15;
    public const float FIND_CENTER_REDUCTION_FACTOR_DEFAULT = 0.9f;

    /// <summary>
    /// Center choice for CalculateOffset; Minimum and AxisMinimum both compare the corner mean with
    /// the bounding-sphere center.
    /// </summary>
    public enum CENTER_MODE
    {
        Mean,
        BoundingSphere,
        Minimum,
        AxisMinimum
    }

    /// <summary>
    /// Center choice for FindCenter; SphericalThenAverage uses the bounding sphere on the first
    /// pass only and Average on every later pass.
    /// </summary>
    public enum CenterMode
    {
        Average,
        SphericalBounds,
        SphericalThenAverage
    }
    
    
    /// <summary>
    /// Per-step blend factor that FixedUpdate uses for both offset and localPosition; Start sets it
    /// to targetAlpha.
    /// </summary>
    float alpha = 1;

    float targetAlpha = .125f;

    /// <summary>
    /// The rate alpha eases toward while offset keeps changing; it has no initializer, so it starts
    /// at 0.
    /// </summary>
    float modificationAlpha;

    /// <summary>
    /// targetOffset is the localPosition ReCenter asks for, offset is the eased value FixedUpdate
    /// moves toward it, and prevOffset is the offset seen on the previous physics step.
    /// </summary>
    Vector3 targetOffset = Vector3.zero;
    Vector3 offset = Vector3.zero;
    Vector3 prevOffset = Vector3.zero;

    public ModelSegmentMeshColliderTracker m_colliderTracker;

    /// <summary>
    /// Falls back to a tracker on this GameObject when the field is not assigned.
    /// </summary>
    ModelSegmentMeshColliderTracker ColliderTracker { get { return m_colliderTracker != null ? m_colliderTracker : GetComponent<ModelSegmentMeshColliderTracker>(); } }


    /// <summary>
    /// alphaAlpha is how fast alpha eases; it drops to alphaModificationAlpha whenever offset
    /// changes and creeps back toward alphaTargetAlpha at rate alphaAlphaAlpha while offset holds
    /// still.
    /// </summary>
    float alphaAlpha = .0125f;

    float alphaModificationAlpha = .001f;

    float alphaTargetAlpha = .002f;

    float alphaAlphaAlpha = .04f;

    /// <summary>
    /// Set on a model change so that LateUpdate snaps instead of easing.
    /// </summary>
    private bool snapPending = false;

    private CENTER_MODE m_centerMode = CENTER_MODE.Minimum;
    private void Start()
    {
        alpha = targetAlpha;

        if (ColliderTracker != null)
        {
            // Recomputes only when the count of child box colliders differs from the last count,
            // passing along any pending snap.
            ColliderTracker.OnCollidersInvalidated.Select(x => GetComponentsInChildren<BoxCollider>().Length).DistinctUntilChanged().Subscribe(x => ReCenter(snapPending)).AddTo(this);

            if (ColliderTracker.m_modelSegment != null)
            {
                // A new model value requests a snap and immediately snaps to the new target.
                ColliderTracker.m_modelSegment.Model.Subscribe(x =>
                    {
                        snapPending = true;
                        ReCenter(snapPending);
                    })
                    .AddTo(this);
            }
        }
    }

    /// <summary>
    /// Flattens the corners of every child BoxCollider into one list; an object without colliders
    /// yields an empty list.
    /// </summary>
    private static IList<Vector3> GetCorners(Transform transform)
    {
        var corners = transform
            .GetComponentsInChildren<BoxCollider>()
            .Select(x => BoxColliderIntersection.GetCorners(x))
            .ToList()
            .SelectMany(x => x).ToList();

        return corners;
    }

    public static BoundingSphere CalculateBounds(IList<Vector3> pts)
    {
        var bounds = new BoundingSphere();
        bounds.ComputeFromPoints(pts);

        return bounds;
    }
    public static BoundingSphere CalculateBounds(Transform transform)
    {
        var pts = GetCorners(transform);

        return CalculateBounds(pts);
    }

    /// <summary>
    /// Uses the BoxCollider GameObject positions, not their corners, and falls back to this
    /// transform's position when no point exists.
    /// </summary>
    public static Vector3 FindCenter(Transform transform, int reductionIterations = FIND_CENTER_REDUCTION_ITERATIONS_DEFAULT, float reductionFactor = FIND_CENTER_REDUCTION_FACTOR_DEFAULT, CenterMode centerMode = CenterMode.SphericalBounds, Vector3? fallbackPosition = null)
    {
        var pts = transform.GetComponentsInChildren<BoxCollider>().Select(x => x.gameObject.transform.position).ToList();

        return FindCenter(pts, reductionIterations, reductionFactor, centerMode, fallbackPosition.HasValue ? fallbackPosition.Value : transform.position);
    }

    /// <summary>
    /// Recursively reduces the points until only 1 remains
    /// </summary>
    public static Vector3 FindCenter(IList<Vector3> pts, int reductionIterations = FIND_CENTER_REDUCTION_ITERATIONS_DEFAULT, float reductionFactor = FIND_CENTER_REDUCTION_FACTOR_DEFAULT, CenterMode centerMode = CenterMode.SphericalBounds, Vector3? fallbackPosition = null)
    {
        // Empty input ends the recursion; in a recursive call the fallback is the previous pass's
        // center.
        if (pts == null || pts.Count == 0) return fallbackPosition.HasValue ? fallbackPosition.Value : Vector3.zero;

        Vector3 center;

        switch (centerMode)
        {
            case CenterMode.SphericalBounds:
            case CenterMode.SphericalThenAverage:

                center = CalculateBounds(pts).Center;

                break;

            default:
            case CenterMode.Average:

                center = pts.Aggregate(Vector3.zero, (acc, it) => acc + it) / pts.Count;

                break;

        }
        
        // Each pass keeps the points closest to the current center and recurses, so outliers drop
        // out; a single point survives because RoundToInt(0.9) is 1.
        if (reductionIterations > 0)
        {
            var reduced = pts.OrderBy(x => (x - center).sqrMagnitude)
                .Take(Mathf.RoundToInt(pts.Count * reductionFactor))
                .ToList();

            return FindCenter(reduced, reductionIterations - 1, reductionFactor, centerMode == CenterMode.SphericalThenAverage ? CenterMode.Average : centerMode, center);
        }

        return center;
    }

    public static Vector3 CalculateGeometryBiasedCenterPoint(Transform transform)
    {
        return CalculateGeometryBiasedCenterPoint(transform.GetComponentsInChildren<BoxCollider>().Select(x => x.gameObject.transform.position).ToList(), transform.position);
    }

    /// <summary>
    /// Takes a bunch of points and averages them geometrically with a falloff relative to their mean
    ///
    /// pts      - points    - the points to average
    /// fallback - Vector3   - unused
    /// </summary>
    public static Vector3 CalculateGeometryBiasedCenterPoint(IList<Vector3> pts, Vector3 fallback = default(Vector3))
    {
        // Farther points count less: for x = 0, 1, 5 the mean is 2, the distances are 2, 1 and 3,
        // and the weights are 1/3, 2/3 and 0, giving x ≈ 0.67 instead of 2.
        var numPts = pts.Count;
        if (numPts == 0) return Vector3.zero;

        var center = pts.Aggregate(Vector3.zero, (acc, it) => acc + it) / numPts;

        var maxDist = 0f;

        // calculate farthest distance
        var distances = new float[numPts];
        for (var i = 0; i < numPts; i++)
        {
            var dist = Vector3.Distance(center, pts[i]);
            distances[i] = dist;
            maxDist = Mathf.Max(maxDist, dist);
        }

        // All points coincide, so there is no spread to weight by.
        if (maxDist <= 0f) return center;

        var sum = 0f;
        var centerPoint = Vector3.zero;
        for (var i = 0; i < numPts; i++)
        {
            // [0..1]
            var multiplier = 1f - distances[i] / maxDist;
            centerPoint += pts[i] * multiplier;
            sum += multiplier;
        }

        // The sum is zero when every point sits at maxDist, for example two points, where each
        // weight is 0; the plain mean is returned then.
        if (sum <= 0f) return center;

        return centerPoint / sum;
    }

    private void LateUpdate()
    {
        // ReCenter(true) assigns localPosition directly, so this check normally holds right away
        // and clears the flag.
        if (snapPending)
        {
            ReCenter(true);

            if (transform.localPosition == targetOffset)
            {
                snapPending = false;
            }
        }
    }

    public static void ReCenter(Transform transform, CENTER_MODE mode, bool autoRotate = true)
    {
        var offset = CalculateOffset(transform, mode);

        if (offset.HasValue)
        {
            // FromToRotation maps +Y onto -Z, so an offset along up becomes one along back.
            if (autoRotate)
                transform.localPosition = Quaternion.FromToRotation(Vector3.up, Vector3.back) * offset.Value;
            else
                transform.localPosition = offset.Value;
        }
    }

    /// <summary>
    /// Returns null in Mean, Minimum or AxisMinimum mode when there are no child box colliders;
    /// otherwise it returns the vector from the center to this transform's position, expressed in
    /// the transform's own local axes.
    /// </summary>
    public static Vector3? CalculateOffset(Transform transform, CENTER_MODE mode)
    {
        Vector3? center = null;

        switch (mode)
        {
            case CENTER_MODE.Mean:

                var bounds = GetCorners(transform);

                if (bounds.Count > 0)
                    center = bounds.Aggregate((sum, it) => sum + it) / bounds.Count;

                break;

            case CENTER_MODE.BoundingSphere:

                center = CalculateBounds(transform).Center;
                break;

            case CENTER_MODE.Minimum:
            case CENTER_MODE.AxisMinimum:

                var bounds1 = GetCorners(transform);
                
                if (bounds1.Count > 0)
                {
                    // The comparison is made relative to the parent, or to the transform itself
                    // when it has no parent.
                    var t = transform.parent != null ? transform.parent : transform;
                    
                    var center1 = bounds1.Aggregate((sum, it) => sum + it) / bounds1.Count;
                    
                    var center2 = CalculateBounds(transform).Center;

                    if (mode == CENTER_MODE.AxisMinimum)
                    {
                        var relC1 = t.InverseTransformVector(center1 - t.position);
                        var relC2 = t.InverseTransformVector(center2 - t.position);

                        // Each axis keeps the component with the smaller magnitude, so (1, -3,
                        // 0.5) and (-2, 1, 1) give (1, 1, 0.5).
                        var newC = new Vector3(Mathf.Abs(relC1.x) < Mathf.Abs(relC2.x) ? relC1.x : relC2.x, Mathf.Abs(relC1.y) < Mathf.Abs(relC2.y) ? relC1.y : relC2.y, Mathf.Abs(relC1.z) < Mathf.Abs(relC2.z) ? relC1.z : relC2.z);

                        center = t.TransformVector(newC) + t.position;
                    }
                    else
                    {
                        // Picks whichever candidate center lies nearer the reference transform's
                        // position.
                        center = Vector3.Distance(t.position, center1) < Vector3.Distance(t.position, center2) ? center1 : center2;
                    }
                }

                break;
        }

        return center == null ? (Vector3?) null : transform.InverseTransformVector(transform.position - center.Value);
    }

    /// <summary>
    /// Without immediate, only targetOffset changes and FixedUpdate eases toward it; with
    /// immediate, localPosition and offset jump there, leaving nothing to ease.
    /// </summary>
    public void ReCenter(bool immediate = false)
    {
        var offset = CalculateOffset(transform, m_centerMode);

        // With no colliders, the blend rate resets and the target falls back to zero.
        if (!offset.HasValue)
        {
            alpha = targetAlpha;

        }

        targetOffset = Vector3.zero;

        targetOffset = offset.HasValue ? offset.Value : Vector3.zero;

        if (immediate)
        {
            transform.localPosition = this.offset = targetOffset;
        }
    }

    void FixedUpdate()
    {
        if (prevOffset != offset)
        {
            // While offset moves, alpha is pulled toward modificationAlpha and its own rate is
            // dropped, which slows the easing.
            alpha = Mathf.Lerp(alpha, modificationAlpha, alphaAlpha);
            
            alphaAlpha = alphaModificationAlpha;
            
            prevOffset = offset;
        }
        else
        {
            // Once offset holds still, alpha recovers toward targetAlpha and its rate grows back
            // toward alphaTargetAlpha.
            alpha = Mathf.Lerp(alpha, targetAlpha, alphaAlpha);
            
            alphaAlpha = Mathf.Lerp(alphaAlpha, alphaTargetAlpha, alphaAlphaAlpha);
        }

        // Easing happens in two stages: offset moves alpha of its remaining distance (12.5% at
        // alpha 0.125), then localPosition moves the same fraction toward offset.
        offset = Vector3.Lerp(offset, targetOffset, alpha);
        transform.localPosition = Vector3.Lerp(transform.localPosition, offset, alpha);
    }
}
