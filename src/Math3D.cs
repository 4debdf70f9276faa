using UnityEngine;

public static class Math3D
{
    /// <summary>
    /// The foot of the perpendicular from point onto the plane through planePoint with the given
    /// unit normal.
    /// </summary>
    public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
    {
        var distance = Vector3.Dot(planeNormal, point - planePoint);
        return point - planeNormal * distance;
    }
}
