using System;
using UnityEngine;
using LinqTools;

/// <summary>
/// Represents values comprising a bounding sphere.
/// </summary>
[Serializable]
public class BoundingSphere 
{
    /// <summary>
    /// This factor is slightly over 1 and inflates radii so that points on the boundary still count
    /// as inside. RadiusEpsilon - 1 is the small tolerance itself.
    /// </summary>
    private const float RadiusEpsilon = 0.00001f + 1.0f;
    protected Vector3 _center;
    protected float _radius;

    #region Constructors

    public BoundingSphere()
    {
        _center = Vector3.zero;
        _radius = 0.0f;
    }

    public BoundingSphere(Vector3 center, float radius)
    {
        _center = center;
        _radius = radius;
    }

    public BoundingSphere(BoundingSphere source)
    {
        _center = source.Center;
        _radius = source.Radius;
    }

    #endregion

    /// <summary>
    /// Gets or sets the center point of the bounding sphere.
    /// </summary>
    public Vector3 Center
    {
        get { return _center; }
        set { _center = value; }
    }

    /// <summary>
    /// Gets or sets the radius of the bounding sphere.
    /// </summary>
    public float Radius
    {
        get { return _radius; }
        set { _radius = value; }
    }

    public float Volume
    {
        // This constant is 4/3 times pi.
        get { return 4.1887902047863909846168578443727f * _radius * _radius * _radius; }
    }

    /// <summary>
    /// Copies all values from this bounding sphere and returns a new instance of a bounding sphere.
    /// </summary>
    /// <returns>New instance of a bounding sphere.</returns>
    public BoundingSphere Clone()
    {
        return new BoundingSphere(this);
    }

    /// <summary>
    /// Returns distance to sphere edge from given point. Positive value means point is outside of sphere.
    /// Negative value means that point is within sphere. 
    /// Zero values means that point is exactly on the sphere edge.
    /// </summary>
    /// <param name="point">Point to check.</param>
    /// <returns>Positive value if point is outside of sphere, negative if point is within sphere, 0 if point is on sphere edge.</returns>
    public float DistanceToEdge(Vector3 point)
    {
        return Vector3.Distance(_center, point) - _radius;
    }

    /// Computes the smallest bounding sphere that can contain the specified array of points.
    /// points: Vector3[] of points to create the bounding sphere from.
    public void ComputeFromPoints(Vector3[] points)
    {
        // The points are copied because the Welzl recursion reorders the array in place.
        Vector3[] pts = new Vector3[points.Length];
        Array.Copy(points, pts, points.Length);
        // For an empty array the loop never runs, leaving center zero and radius zero.
        CalculateWelzl(pts, pts.Length, 0, 0);
    }

    public void ComputeFromPoints(System.Collections.Generic.IList<Vector3> pts)
    {
        ComputeFromPoints(pts.ToArray());
    }

    /// <summary>
    /// In this recursive Welzl step, the supportCount points just before index lie on the boundary.
    /// length is the number of points after them still to check.
    /// </summary>
    private void CalculateWelzl(Vector3[] points, int length, int supportCount, int index)
    {
        switch (supportCount)
        {
            case 0:
                _radius = 0.0f;
                _center = Vector3.zero;
                break;
            case 1:
                // This radius comes out as about -0.00001, so the next point is always treated as
                // outside.
                _radius = 1.0f - RadiusEpsilon;
                _center = points[index - 1];
                break;
            case 2:
                SetSphere(points[index - 1], points[index - 2]);
                break;
            case 3:
                SetSphere(points[index - 1], points[index - 2], points[index - 3]);
                break;
            case 4:
                // Four support points fix the sphere uniquely, so the recursion stops here.
                SetSphere(points[index - 1], points[index - 2], points[index - 3], points[index - 4]);
                return;
        }

        for (int i = 0; i < length; i++)
        {
            Vector3 p = points[i + index];
            float distSquared;
            DistanceSquared(ref p, ref _center, out distSquared);

            if (distSquared - (_radius * _radius) > RadiusEpsilon - 1.0f)
            {
                // The outlier is bubbled to the front to become a support point. This
                // move-to-front keeps the expected time linear.
                for (int j = i; j > 0; j--)
                {
                    Vector3 temp = points[j + index];
                    Vector3 temp2 = points[j - 1 + index];
                    points[j + index] = temp2;
                    points[j - 1 + index] = temp;
                }

                CalculateWelzl(points, i, supportCount + 1, index + 1);
            }
        }
    }

    /// <summary>
    /// Set the center of the bounding sphere.
    /// </summary>
    /// <param name="x">Center X coordinate.</param>
    /// <param name="y">Center Y coordinate.</param>
    /// <param name="z">Center Z coordinate.</param>
    public void SetCenter(float x, float y, float z)
    {
        _center.x = x;
        _center.y = y;
        _center.z = z;
    }

    private void SetSphere(Vector3 O, Vector3 A)
    {
        // The radius is half the distance between the two points plus the tolerance, and the
        // center is their midpoint.
        Radius =
            (float)
            Math.Sqrt(
                ((A.x - O.x) * (A.x - O.x) + (A.y - O.y) * (A.y - O.y) + (A.z - O.z) * (A.z - O.z)) / 4.0f) +
            RadiusEpsilon - 1.0f;
        float xc = 0.5f * O.x + 0.5f * A.x;
        float yc = 0.5f * O.y + 0.5f * A.y;
        float zc = 0.5f * O.z + 0.5f * A.z;
        SetCenter(xc, yc, zc);
    }

    private void SetSphere(Vector3 O, Vector3 A, Vector3 B)
    {
        Vector3 a = A - O;
        Vector3 b = B - O;
        Vector3 o = Vector3.Cross(a, b);

        float w = 2 * Dot(o, o);
        // Collinear points leave no circumcircle, so the sphere is reset to zero.
        if (w == 0)
        {
            _center = Vector3.zero;
            _radius = 0f;

        }
        else
        {
            // This is the circumcenter of the triangle relative to O, within its plane.
            Vector3 r = Vector3.Cross(o, a) * b.sqrMagnitude + Vector3.Cross(b, o) * a.sqrMagnitude;
            r /= w;
            _radius = r.magnitude * RadiusEpsilon;
            _center = O + r;
        }
    }

    private void SetSphere(Vector3 O, Vector3 A, Vector3 B, Vector3 C)
    {
        Vector3 a = A - O;
        Vector3 b = B - O;
        Vector3 c = C - O;

        // w is twice the determinant of a, b and c. It is zero when the four points are coplanar.
        float w = 2.0f * (a.x * (b.y * c.z - c.y * b.z) - b.x * (a.y * c.z - c.y * a.z) + c.x * (a.y * b.z - b.y * a.z));
        if (w == 0)
        {
            _center = Vector3.zero;
            _radius = 0f;
        }
        else
        {
            Vector3 p = Vector3.Cross(a, b) * c.sqrMagnitude
                + Vector3.Cross(c, a) * b.sqrMagnitude + Vector3.Cross(b, c) * a.sqrMagnitude;
            p /= w;
            _radius = p.magnitude * RadiusEpsilon;
            _center = O + p;
        }
    }

    public bool Intersects(BoundingSphere sphere)
    {
        if (sphere == null) return false;

        Vector3 distance;
        Vector3 otherSphereCenter = sphere.Center;
        Subtract(ref _center, ref otherSphereCenter, out distance);

        float radius = sphere.Radius + _radius;
        float resultLenght;

        Dot(ref distance, ref distance, out resultLenght);
        // Squared distances are compared so no square root is needed. Touching spheres count as
        // intersecting.
        return resultLenght <= radius*radius;
    }

    public bool Intersects(Ray ray)
    {
        Vector3 rayOrigin = ray.origin;
        Vector3 m;
        Subtract(ref rayOrigin, ref _center, out m);

        float raduisSqr = _radius*_radius;
        float c;
        Dot(ref m, ref m, out c);

        float c2 = c - raduisSqr;
        // A ray that starts inside the sphere or on its surface intersects it.
        if (c2 <= 0f)
        {
            return true; //true intersection for sure
        }

        Vector3 rayDirection = ray.direction;
        float b;
        Dot(ref rayDirection, ref m, out b);
        // Starting outside and pointing away means no hit.
        if (b >= 0f)
        {
            return false;
        }

        // The discriminant test assumes a unit-length ray direction.
        return b*b >= c2;
    }

    /// <summary>
    /// This is the same test as Intersects(Ray), returning its result through an out parameter.
    /// </summary>
    public void Intersects(ref Ray ray, out bool result)
    {
        Vector3 rayOrigin = ray.origin;
        Vector3 m;
        Subtract(ref rayOrigin, ref _center, out m);

        float raduisSqr = _radius * _radius;
        float c;
        Dot(ref m, ref m, out c);

        float c2 = c - raduisSqr;
        if (c2 <= 0f)
        {
            result = true; //true intersection for sure
            return;
        }

        Vector3 rayDirection = ray.direction;
        float b;
        Dot(ref rayDirection, ref m, out b);
        if (b >= 0f)
        {
            result = false;
            return;
        }

        result = b * b >= c2;
    }

    #region Helper methods where UnityEngine.Vector3 doesn't have ones.
    public static float DistanceSquared(Vector3 start, Vector3 end)
    {
        float num3 = start.x - end.x;
        float num2 = start.y - end.y;
        float num = start.z - end.z;
        return num3 * num3 + num2 * num2 + num * num;
    }

    public static void DistanceSquared(ref Vector3 start, ref Vector3 end, out float result)
    {
        float num3 = start.x - end.x;
        float num2 = start.y - end.y;
        float num = start.z - end.z;

        result = num3 * num3 + num2 * num2 + num * num;

    }

    public static Vector3 Subtract(Vector3 a, Vector3 b)
    {
        return a - b;
    }

    public static void Subtract(ref Vector3 a, ref Vector3 b, out Vector3 result)
    {
        result = a - b;
    }

    public static float Dot(Vector3 a, Vector3 b)
    {
        return Vector3.Dot(a, b);
    }

    public static void Dot(ref Vector3 a, ref Vector3 b, out float result)
    {
        result = Vector3.Dot(a, b);
    }
    #endregion
}
