// Stand-in for the game engine (UnityEngine canvas and UnityEngine.UI scaler/raycaster): plain state, nothing is drawn. The engine is a host and is not rebuilt.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] int m_SortingOrder;
        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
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
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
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
