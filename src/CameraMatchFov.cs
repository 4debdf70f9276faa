/*
 * Copies src's field of view every frame onto dst, falling back to this object's camera.
 */
using UnityEngine;

public class CameraMatchFov : MonoBehaviour
{
    public Camera src;
    public Camera dst;

    void Update()
    {
        Camera c = dst != null ? dst : GetComponent<Camera>();
        if (src != null && c != null)
        {
            c.fieldOfView = src.fieldOfView;
        }
    }
}
