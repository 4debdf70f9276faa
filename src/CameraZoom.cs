/*
 * Zooms a camera by dividing its starting field of view by Zoom, shifts the view toward Pivot, and
 * pushes the same zoom and pivot to each active UvZoom. Without cameraOffsetTransform the camera
 * itself is moved in OnPreCull and moved back in OnPostRender, so the shift lasts only for the
 * render. With it, Update writes the shift into that transform's local position and zoom is
 * applied after rendering. FOV and UvZoom updates run only when Zoom or Pivot changed.
 */
using UnityEngine;
using UniRx;

public class CameraZoom : MonoBehaviour
{
    public float shakeDistance3d = 13;
    public Transform shakeDistance3dTarget;

    public Transform cameraOffsetTransform;

    public Camera m_camera;

    public FloatReactiveProperty Zoom = new FloatReactiveProperty(1f);
    public Vector2ReactiveProperty Pivot = new Vector2ReactiveProperty(0.5f * Vector2.one);

    public UvZoom[] uvZooms = new UvZoom[]
    {
    };

    /// <summary>
    /// Starting at float.MinValue makes the first ApplyZoom always see a change.
    /// </summary>
    private float _prevZoom = float.MinValue;
    private Vector2 _prevPivot = new Vector2(float.MinValue, float.MinValue);

    protected Camera Camera
    {
        get { return m_camera != null ? m_camera : GetComponent<Camera>() != null ? GetComponent<Camera>() : Camera.main; }
    }

    private void Start()
    {
    }

    private Vector3 _cameraPosition = Vector3.zero;
    /// <summary>
    /// Captured once, on first use, as the field of view for zoom 1.
    /// </summary>
    private float? _cameraFov;

    private void OnPreCull()
    {
        if (cameraOffsetTransform == null)
        {
            _cameraPosition = Camera.transform.position;
            ApplyZoom();
        }
    }

    private void OnPostRender()
    {
        if (cameraOffsetTransform == null)
            Camera.transform.position = _cameraPosition;
        else
            ApplyZoom();
    }

    private void Update()
    {
        if (cameraOffsetTransform!=null)
            ApplyCameraOffset(Pivot.Value);
    }

    private void ApplyZoom()
    {
        if (_prevZoom != Zoom.Value || _prevPivot != Pivot.Value)
        {
            ApplyZoom(Zoom.Value, Pivot.Value);

            _prevZoom = Zoom.Value;
            _prevPivot = Pivot.Value;
        }
        else if (cameraOffsetTransform == null)
        {
            // The camera position is restored after each render, so the shift is reapplied every frame.
            ApplyCameraOffset(Pivot.Value);
        }
    }

    private void ApplyZoom(float zoom, Vector2 pivot)
    {
        foreach (var i in this.uvZooms)
        {
            if (i != null && i.gameObject.activeInHierarchy && i.enabled)
            {
                i.zoom = zoom;
                i.pivot = pivot;
            }
        }

        if (_cameraFov == null) _cameraFov = this.Camera.fieldOfView;
        // Example: a 60 degree baseline at zoom 2 gives 30 degrees.
        this.Camera.fieldOfView = _cameraFov.Value / zoom;
        if (cameraOffsetTransform == null)
            ApplyCameraOffset(pivot);
    }

    private void ApplyCameraOffset(Vector2 pivot)
    {
        if (_cameraFov == null) _cameraFov = this.Camera.fieldOfView;

        // Distance to the target is measured on each call, so the shift follows the target as it
        // moves.
        var dist = shakeDistance3dTarget != null
            ? Vector3.Distance(shakeDistance3dTarget.position, this.Camera.transform.position)
            : shakeDistance3d;
        
        // The shift grows with how far the FOV has moved from the baseline: from 60 to 30 degrees,
        // sin(-30/90) is about -0.327, times dist 13 gives about -4.25.
        var shift = Mathf.Sin((this.Camera.fieldOfView - _cameraFov.Value) / 90f) * dist;

        // Pivot (0.5, 0.5) gives no offset; pivot.x of 1 moves by twice the shift along the
        // camera's right axis.
        var cameraDelta = shift * Camera.transform.right * (pivot.x - 0.5f) * 4
                          + shift * Camera.transform.up * (pivot.y - 0.5f) * 4;

        if (this.cameraOffsetTransform != null)
        {
            this.cameraOffsetTransform.localPosition = -cameraDelta;
        }
        else
        {
            if (cameraDelta != Vector3.zero)
            {
                Camera.transform.position -= cameraDelta;
            }
        }
    }
}
