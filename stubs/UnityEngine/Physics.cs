// Stand-in for the game engine (UnityEngine): physics as plain state; rays are cast against the colliders' shapes (boxes in their own space, spheres), nothing is simulated
// but trigger contacts (overlapping world boxes) are sent. The engine is a host and is not rebuilt.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's force modes are defined here, and any other value takes the
    /// VelocityChange path in AddForce; Unity also has Impulse and Acceleration, which divide by
    /// mass or scale by the time step.
    /// </summary>
    public enum ForceMode { Force = 0, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        /// <summary>
        /// FreezeAll, with Unity's own value, is the only constraint defined here, and the value is
        /// only stored; Unity also has per-axis freeze flags and enforces them on the body.
        /// </summary>
        FreezeAll = 126,
    }

    public partial struct RaycastHit
    {
        public Collider collider;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];
        public Vector3 relativeVelocity;
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    // Velocity bookkeeping only: forces change the velocity by the engine's rules, no body moves.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public RigidbodyConstraints constraints { get; set; }
        public bool freezeRotation { get; set; }
        public bool detectCollisions { get; set; } = true;

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                default: velocity += force; break;
            }
        }

        // Force falls off linearly to zero at the radius, pushing away from the centre.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            var away = transform.position - explosionPosition;
            var d = away.magnitude;
            if (explosionRadius > 0f && d > explosionRadius) return;
            var falloff = explosionRadius > 0f ? 1f - d / explosionRadius : 1f;
            AddForce((d > 0f ? away / d : Vector3.up) * (explosionForce * falloff), ForceMode.Force);
        }
    }

    public class ConstantForce : Behaviour
    {
        public Vector3 force { get; set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        [SerializeField] bool m_IsTrigger;
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        // The body the collider moves with: a Rigidbody on its object or the nearest parent.
        internal Rigidbody Body
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public abstract Bounds bounds { get; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Vector3 point, normal;
            if (!enabled || !Hit(ray, out point, out normal)) return false;
            var distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = point, normal = normal, distance = distance, collider = this, transform = transform };
            return true;
        }

        internal abstract bool Hit(Ray ray, out Vector3 point, out Vector3 normal);

        // A ray against a box given in the transform's own space; as in the engine, a ray that starts inside does not hit.
        internal bool HitBox(Ray ray, Vector3 center, Vector3 size, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            var t = transform;
            var localDir = t.InverseTransformVector(ray.direction);
            if (localDir.sqrMagnitude == 0f) return false;
            var local = new Ray(t.InverseTransformPoint(ray.origin), localDir);
            float enter;
            var box = new Bounds(center, size);
            if (box.Contains(local.origin) || !box.IntersectRay(local, out enter)) return false;
            var p = local.GetPoint(enter);
            var rel = p - center;
            Vector3 n;
            float ax = Mathf.Abs(rel.x) / Mathf.Max(size.x, 1e-6f), ay = Mathf.Abs(rel.y) / Mathf.Max(size.y, 1e-6f), az = Mathf.Abs(rel.z) / Mathf.Max(size.z, 1e-6f);
            if (ax >= ay && ax >= az) n = new Vector3(Mathf.Sign(rel.x), 0f, 0f);
            else if (ay >= az) n = new Vector3(0f, Mathf.Sign(rel.y), 0f);
            else n = new Vector3(0f, 0f, Mathf.Sign(rel.z));
            point = t.TransformPoint(p);
            normal = t.TransformDirection(n).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public override Bounds bounds { get { return Physics.WorldBox(transform, center, size); } }

        internal override bool Hit(Ray ray, out Vector3 point, out Vector3 normal) { return HitBox(ray, center, size, out point, out normal); }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public override Bounds bounds { get { var r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f); } }

        internal override bool Hit(Ray ray, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            var c = transform.TransformPoint(center);
            var r = WorldRadius;
            var oc = ray.origin - c;
            if (oc.sqrMagnitude < r * r) return false;
            var b = Vector3.Dot(oc, ray.direction);
            var disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0f) return false;
            var s = Mathf.Sqrt(disc);
            var enter = -b - s;
            if (enter < 0f) return false;
            point = ray.GetPoint(enter);
            normal = (point - c).normalized;
            return true;
        }
    }

    // The mesh is not read: the collider stands for the unit cube around its transform.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds { get { return Physics.WorldBox(transform, Vector3.zero, Vector3.one); } }

        internal override bool Hit(Ray ray, out Vector3 point, out Vector3 normal) { return HitBox(ray, Vector3.zero, Vector3.one, out point, out normal); }
    }

    public static class Physics
    {
        static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
        static Physics() { EngineHost.Resetting += () => { gravity = DefaultGravity; touching.Clear(); }; }
        public static Vector3 gravity { get; set; } = DefaultGravity;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }

        public static bool Raycast(Ray ray, float maxDistance) { RaycastHit hit; return Raycast(ray, out hit, maxDistance); }

        // The nearest hit among the enabled colliders of active objects.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            var found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                RaycastHit hit;
                if (c.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        // After each fixed step: two enabled colliders whose world boxes overlap, one a trigger and one on a body (not
        // the same body), send OnTriggerEnter(other) to the scripts of both objects once per contact.
        static HashSet<long> touching = new HashSet<long>();
        /// <summary>
        /// Only OnTriggerEnter is sent; a pair that stops overlapping is just dropped from the set.
        /// Unity also sends OnTriggerStay each step while two colliders touch and OnTriggerExit
        /// when they part.
        /// </summary>
        internal static void SendTriggers()
        {
            var colliders = Object.FindObjectsOfType<Collider>();
            var now = new HashSet<long>();
            var enters = new List<Collider[]>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.enabled || !b.enabled || (!a.isTrigger && !b.isTrigger)) continue;
                    Rigidbody ra = a.Body, rb = b.Body;
                    if ((ra == null && rb == null) || ra == rb || !a.bounds.Intersects(b.bounds)) continue;
                    long key = ((long)Math.Min(a.id, b.id) << 32) | (uint)Math.Max(a.id, b.id);
                    now.Add(key);
                    if (!touching.Contains(key)) enters.Add(new[] { a, b });
                }
            touching = now;
            foreach (var pair in enters)
            {
                if (!pair[0].destroyed && !pair[1].destroyed) EngineHost.SendToObject(pair[0].gameObject, "OnTriggerEnter", pair[1]);
                if (!pair[0].destroyed && !pair[1].destroyed) EngineHost.SendToObject(pair[1].gameObject, "OnTriggerEnter", pair[0]);
            }
        }

        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var e = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (var i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }
}
