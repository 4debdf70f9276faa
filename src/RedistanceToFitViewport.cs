/*
 * Each frame sets viewportPositioning.anchorDistance so that a sphere of the given radius spans
 * the camera's half-extent along one screen axis. The optional flags allow or block moving closer
 * or further.
 */
using UnityEngine;

public class RedistanceToFitViewport : MonoBehaviour
{
    public enum FitMode
    {
        Inside,
        Outside
    }

    public Camera m_camera;
    public ViewportRelativePositioning viewportPositioning;
    public float distanceOffset;
    public float radius;
    public bool closer;
    public bool further = true;
    public FitMode fitMode;

    protected Camera Camera
    {
        get { return m_camera != null ? m_camera : Camera.main; }
    }

    void Update()
    {
        ReDistance();
    }

    private void ReDistance()
    {
        if (radius <= 0)
        {
            viewportPositioning.anchorDistance = 0f;
            return;
        }

        float distance = viewportPositioning.TargetDistance;
        Ray center = Camera.ViewportPointToRay(0.5f * Vector2.one);
        Ray size;

        // Outside measures along the longer screen axis and Inside along the shorter one.
        if ((Camera.pixelWidth > Camera.pixelHeight) == (fitMode == FitMode.Outside))
            size = Camera.ViewportPointToRay(new Vector2(1f, 0.5f));
        else
            size = Camera.ViewportPointToRay(new Vector2(0.5f, 1f));

        float cameraWidth = Vector3.Distance(center.GetPoint(distance), size.GetPoint(distance));
        // The view half-extent grows linearly with distance. With distance 10, half-extent 5 and
        // radius 2, newDistance is 4.
        float newDistance = radius * distance / cameraWidth;

        float delta = viewportPositioning.anchorDistance + (newDistance - distance);

        // A change in a disallowed direction resets anchorDistance to distanceOffset alone.
        if ((!closer && delta < 0) || (!further && delta > 0))
            viewportPositioning.anchorDistance = distanceOffset;
        else
            viewportPositioning.anchorDistance = delta + distanceOffset;
    }
}
