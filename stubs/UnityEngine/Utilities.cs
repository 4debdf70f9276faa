// Stand-in for the game engine (UnityEngine): RectTransformUtility and GeometryUtility (real geometry of screen points, rects and camera frustums), GUIUtility. The engine is a host and is not rebuilt.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // With no camera (overlay canvas) screen and world coordinates coincide, the root overlay canvases being placed so.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) Canvas.PlaceOverlayRoots();
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            if (cam == null) Canvas.PlaceOverlayRoots();
            return ToLocal(rect, screenPoint, cam, out localPoint);
        }

        // As above, the overlay canvases already placed.
        internal static bool ToLocal(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (cam == null) world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            else
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                var plane = new Plane(rect.rotation * Vector3.back, rect.position);
                float enter;
                if (!plane.Raycast(ray, out enter)) return false;
                world = ray.GetPoint(enter);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// An in-memory string that starts empty, unlike Unity, where this reads and writes the
        /// system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            System.Func<float, float, float, Vector3> p = (x, y, z) => camera.ViewportToWorldPoint(new Vector3(x, y, z));
            var inside = p(0.5f, 0.5f, (n + f) * 0.5f);
            var planes = new[]
            {
                new Plane(p(0, 0, n), p(0, 1, n), p(0, 0, f)),
                new Plane(p(1, 0, n), p(1, 0, f), p(1, 1, n)),
                new Plane(p(0, 0, n), p(0, 0, f), p(1, 0, n)),
                new Plane(p(0, 1, n), p(1, 1, n), p(0, 1, f)),
                new Plane(p(0, 0, n), p(1, 0, n), p(0, 1, n)),
                new Plane(p(0, 0, f), p(0, 1, f), p(1, 0, f)),
            };
            for (var i = 0; i < planes.Length; i++)
                if (planes[i].GetDistanceToPoint(inside) < 0f) planes[i] = new Plane(-planes[i].normal, -planes[i].distance);
            return planes;
        }

        // False once the box lies wholly behind any plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var plane in planes)
            {
                var nrm = plane.normal;
                var far = bounds.center + new Vector3(nrm.x >= 0 ? bounds.extents.x : -bounds.extents.x, nrm.y >= 0 ? bounds.extents.y : -bounds.extents.y, nrm.z >= 0 ? bounds.extents.z : -bounds.extents.z);
                if (plane.GetDistanceToPoint(far) < 0f) return false;
            }
            return true;
        }
    }
}
