// Stand-in for the game engine (UnityEngine canvas and UnityEngine.UI scaler/raycaster): plain state, nothing is drawn. The engine is a host and is not rebuilt.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;

        internal bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        // The engine drives a root overlay canvas to cover the screen: centred, scaled by scaleFactor, so its world units are pixels.
        internal static void PlaceOverlayRoots()
        {
            foreach (var c in Object.FindObjectsOfType<Canvas>())
            {
                var rt = c.transform as RectTransform;
                if (c.renderMode != RenderMode.ScreenSpaceOverlay || rt == null || !c.isRootCanvas) continue;
                var s = c.scaleFactor;
                rt.localScale = new Vector3(s, s, s);
                rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
        float _alpha = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        // Scale with screen size, matching width or height: 2 to the power of the blend of the two size ratios' logarithms.
        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || uiScaleMode != ScaleMode.ScaleWithScreenSize || screenMatchMode != ScreenMatchMode.MatchWidthOrHeight) return;
            if (referenceResolution.x <= 0f || referenceResolution.y <= 0f) return;
            var logWidth = Mathf.Log(Screen.width / referenceResolution.x, 2f);
            var logHeight = Mathf.Log(Screen.height / referenceResolution.y, 2f);
            canvas.scaleFactor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
        }
    }
}
