// Stand-in for the game engine (UnityEngine): RectTransformUtility, GeometryUtility, GUIUtility. The engine is a host and is not rebuilt.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Without a camera (overlay canvas) world space is screen space; with one, the point's ray meets the rect's plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100000f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter))
            {
                // The ray may start on the plane's far side; a plane is two-sided here.
                var flipped = new Plane(-plane.normal, rect.position);
                if (!flipped.Raycast(ray, out enter)) return false;
            }
            localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near, far; normals point into the frustum.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var n = new Vector3[4]; var f = new Vector3[4];
            for (int i = 0; i < 4; i++)
            {
                float x = i & 1, y = i >> 1;
                n[i] = camera.ViewportToWorldPoint(new Vector3(x, y, camera.nearClipPlane));
                f[i] = camera.ViewportToWorldPoint(new Vector3(x, y, camera.farClipPlane));
            }
            Vector3 center = Vector3.zero;
            for (int i = 0; i < 4; i++) center += n[i] + f[i];
            center /= 8f;
            // Corner index: bit 0 = right, bit 1 = top.
            return new[]
            {
                Inward(n[0], n[2], f[0], center), Inward(n[1], f[1], n[3], center),
                Inward(n[0], f[0], n[1], center), Inward(n[2], n[3], f[2], center),
                Inward(n[0], n[1], n[2], center), Inward(f[0], f[2], f[1], center),
            };
        }
        static Plane Inward(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            var p = new Plane(a, b, c);
            return p.GetDistanceToPoint(inside) < 0 ? new Plane(-p.normal, a) : p;
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                Vector3 n = p.normal, c = bounds.center, e = bounds.extents;
                float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (p.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }

    public static class GUIUtility
    {
        // No system clipboard here: a process-wide buffer.
        public static string systemCopyBuffer { get; set; }
    }
}
