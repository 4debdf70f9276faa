/*
 * Tests whether two box colliders overlap by casting rays. First a ray runs from one box's center
 * toward the other box's center, then rays run along the twelve edges of the one box against the
 * other. CheckBoxIntersection tries both orders of the two colliders. GetCorners builds the same
 * eight world-space corners, in the same order, as the edge test.
 */
using UnityEngine;

public static class BoxColliderIntersection
{
    /// <summary>
    /// Checks whether two boxes intersect. Thinner lines might not be taken into account due performance purposes.
    /// </summary>
    /// <param name="first">Collider of the first object.</param>
    /// <param name="second">Collider of the second object.</param>
    public static bool Intersects(this BoxCollider first, BoxCollider second)
    {
        RaycastHit hit;
        return CheckBoxIntersection(first, second, out hit);
    }

    /// <summary>
    /// Checks whether two boxes intersect. Thinner lines might not be taken into account due performance purpouses.
    /// If the boxes does not intersect the hit.distance is equal 0.
    /// </summary>
    /// <param name="first">Collider of the first object.</param>
    /// <param name="second">Collider of the second object.</param>
    /// <param name="hit">Detected contact point.</param>
    public static bool Intersects(this BoxCollider first, BoxCollider second, out RaycastHit hit)
    {
        return CheckBoxIntersection(first, second, out hit);
    }

    public static bool CheckBoxIntersection(BoxCollider first, BoxCollider second, out RaycastHit hit)
    {
        // The second call runs only when the first returns false, and it then overwrites hit. The
        // reported hit therefore comes from whichever order decided the result.
        return CheckBoxIntersectionInternal(first, second, out hit) || CheckBoxIntersectionInternal(second, first, out hit);
    }

    private static bool CheckBoxIntersectionInternal(BoxCollider first, BoxCollider second, out RaycastHit hit)
    {
        var firstTransform = first.transform;
        var secondTransform = second.transform;

        Vector3 firstCenter = firstTransform.position + firstTransform.TransformVector(first.center);
        Vector3 secondCenter = secondTransform.position + secondTransform.TransformVector(second.center);

        Ray ray = new Ray(secondCenter, (firstCenter - secondCenter));

        // A miss counts as overlap. Collider.Raycast does not report a hit for a ray that starts
        // inside the collider, so a miss here covers the case where the second box's center lies
        // inside the first box; hit then holds its default value.
        if (!first.Raycast(ray, out hit, float.MaxValue))
        {
            return true;
        }

        // TransformVector applies rotation and scale but not translation, so each scaled vector is
        // one full world-space edge of the second box.
        Vector3 scaledX = secondTransform.TransformVector(Vector3.right*second.size.x);
        Vector3 scaledY = secondTransform.TransformVector(Vector3.up*second.size.y);
        Vector3 scaledZ = secondTransform.TransformVector(Vector3.forward*second.size.z);
        Vector3 pt0 = secondCenter - (scaledX + scaledY + scaledZ)*0.5f;
        Vector3 pt1 = pt0 + scaledZ;
        Vector3 pt2 = pt0 + scaledY;
        Vector3 pt3 = pt2 + scaledZ;
        Vector3 pt4 = pt0 + scaledX;
        Vector3 pt5 = pt4 + scaledZ;
        Vector3 pt6 = pt4 + scaledY;
        Vector3 pt7 = pt6 + scaledZ;

        // The first four edges form the face without the Z step (pt0, pt2, pt6, pt4). The next
        // four form the opposite face. The last four join the two faces along Z.
        if (CheckEdge(pt0, pt2, first, out hit)) return true;
        if (CheckEdge(pt2, pt6, first, out hit)) return true;
        if (CheckEdge(pt6, pt4, first, out hit)) return true;
        if (CheckEdge(pt4, pt0, first, out hit)) return true;
        if (CheckEdge(pt1, pt3, first, out hit)) return true;
        if (CheckEdge(pt3, pt7, first, out hit)) return true;
        if (CheckEdge(pt7, pt5, first, out hit)) return true;
        if (CheckEdge(pt5, pt1, first, out hit)) return true;
        if (CheckEdge(pt0, pt1, first, out hit)) return true;
        if (CheckEdge(pt2, pt3, first, out hit)) return true;
        if (CheckEdge(pt4, pt5, first, out hit)) return true;
        if (CheckEdge(pt6, pt7, first, out hit)) return true;

        // Reached only when the second box's center is outside the first box and none of its edges
        // touches the first box.
        return false;
    }

    /// <summary>
    /// Casts from both ends, each limited to the edge length. A ray starting inside the collider
    /// finds nothing, so an edge with one end inside is still caught by the cast from the other
    /// end.
    /// </summary>
    private static bool CheckEdge(Vector3 from, Vector3 to, Collider collider, out RaycastHit hit)
    {
        Vector3 relativePosition = to - from;
        float distance = relativePosition.magnitude;
        return collider.Raycast(new Ray(from, relativePosition), out hit, distance)
               || collider.Raycast(new Ray(to, -relativePosition), out hit, distance);
    }

    public static Vector3[] GetCorners(BoxCollider collider, Vector3[] storage = null)
    {
        // A supplied array is filled in place and must hold at least eight elements.
        storage = storage ?? new Vector3[8];
        GetCorners(collider,
            out storage[0],
            out storage[1],
            out storage[2],
            out storage[3],
            out storage[4],
            out storage[5],
            out storage[6],
            out storage[7]);
        return storage;
    }

    public static void GetCorners(BoxCollider collider,
        out Vector3 corner0, out Vector3 corner1, out Vector3 corner2, out Vector3 corner3,
        out Vector3 corner4, out Vector3 corner5, out Vector3 corner6, out Vector3 corner7)
    {
        Vector3 scaledX = collider.transform.TransformVector(Vector3.right*collider.size.x);
        Vector3 scaledY = collider.transform.TransformVector(Vector3.up*collider.size.y);
        Vector3 scaledZ = collider.transform.TransformVector(Vector3.forward*collider.size.z);
        // Corner0 is the world center minus half of all three scaled edges, so it is the local
        // minimum corner. For an unrotated, unscaled box at the origin with size (2,2,2), corner0
        // is (-1,-1,-1) and corner7 is (1,1,1).
        corner0 = collider.transform.position + collider.transform.TransformVector(collider.center) - (scaledX + scaledY + scaledZ)*0.5f;
        corner1 = corner0 + scaledZ;
        corner2 = corner0 + scaledY;
        corner3 = corner2 + scaledZ;
        corner4 = corner0 + scaledX;
        corner5 = corner4 + scaledZ;
        corner6 = corner4 + scaledY;
        corner7 = corner6 + scaledZ;
    }
}
