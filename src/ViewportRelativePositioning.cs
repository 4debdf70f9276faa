/*
 * Each fixed step moves a transform to a point on the camera ray through viewportPosition, at
 * TargetDistance along that ray. The move is smoothed by the tweener when one is set. The
 * transform falls back to the object's own, and the camera to Camera.main.
 */
using UnityEngine;

public class ViewportRelativePositioning : MonoBehaviour
{
    public enum AnchorMode
    {
        ABSOLUTE,
        RELATIVE
    }

    public Transform m_targetTransform;
    public Camera m_camera;
    public Vector2 viewportPosition = new Vector2(0.5f, 0.5f);
    public AnchorMode anchorMode;
    public Vector3 anchorPosition = Vector3.zero;
    public float anchorDistance;
    public LowPassTweener tweener;

    protected Transform TargetTransform
    {
        get { return m_targetTransform != null ? m_targetTransform : transform; }
    }

    protected Camera Camera
    {
        get { return m_camera != null ? m_camera : Camera.main; }
    }

    public float TargetDistance
    {
        get
        {
            // ABSOLUTE measures from the camera to anchorPosition and then adds anchorDistance.
            // RELATIVE uses anchorDistance alone.
            if (anchorMode == AnchorMode.ABSOLUTE)
                return Vector3.Distance(Camera.transform.position, anchorPosition) + anchorDistance;
            return anchorDistance;
        }
    }

    public Vector3 TargetPosition
    {
        get
        {
            Ray track = Camera.ViewportPointToRay(viewportPosition);
            if (anchorMode == AnchorMode.ABSOLUTE)
                return track.GetPoint(TargetDistance);
            // In RELATIVE mode, anchorPosition is a world-space offset added to the point on the
            // ray.
            return track.GetPoint(TargetDistance) + anchorPosition;
        }
    }

    void FixedUpdate()
    {
        if (tweener == null)
            TargetTransform.position = TargetPosition;
        else
            TargetTransform.position = tweener.Interpolate(TargetTransform.position, TargetPosition);
    }
}
