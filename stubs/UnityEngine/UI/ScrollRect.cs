// Stand-in for the game engine (UnityEngine.UI): ScrollRect (content placement, drags fed by the host, inertia) and the layout components (a plain row/column layout). The engine is a host and is not rebuilt.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [System.Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        // Serialized under the engine's field names, so placeholder prefabs can set them.
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public float decelerationRate { get; set; } = 0.135f;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        bool _dragging;
        Vector2 _lastNormalized = new Vector2(float.NaN, float.NaN);

        RectTransform View { get { return transform as RectTransform; } }

        // Content and view extents in the view's own space.
        bool Extents(out Vector2 contentMin, out Vector2 contentSize, out Vector2 viewMin, out Vector2 viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = Vector2.zero;
            var view = View;
            if (content == null || view == null) return false;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            var b = new Bounds(view.InverseTransformPoint(corners[0]), Vector3.zero);
            for (var i = 1; i < 4; i++) b.Encapsulate(view.InverseTransformPoint(corners[i]));
            contentMin = b.min;
            contentSize = b.size;
            var r = view.rect;
            viewMin = r.min;
            viewSize = r.size;
            return true;
        }

        float GetNormalized(int axis)
        {
            Vector2 cMin, cSize, vMin, vSize;
            if (!Extents(out cMin, out cSize, out vMin, out vSize)) return 0f;
            if (cSize[axis] <= vSize[axis]) return vMin[axis] > cMin[axis] ? 1f : 0f;
            return (vMin[axis] - cMin[axis]) / (cSize[axis] - vSize[axis]);
        }

        void SetNormalized(float value, int axis)
        {
            Vector2 cMin, cSize, vMin, vSize;
            if (!Extents(out cMin, out cSize, out vMin, out vSize)) return;
            var target = vMin[axis] - value * (cSize[axis] - vSize[axis]);
            var p = content.anchoredPosition;
            p[axis] += target - cMin[axis];
            content.anchoredPosition = p;
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
        public Vector2 normalizedPosition { get { return new Vector2(GetNormalized(0), GetNormalized(1)); } }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerButton.Left || !IsActive()) return;
            _dragging = true;
            velocity = Vector2.zero;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || content == null) return;
            var d = eventData.delta;
            if (!horizontal) d.x = 0f;
            if (!vertical) d.y = 0f;
            // The raw screen delta moves the content with no clamp or elastic pull at the edges.
            // Unity converts the pointer into the view's local space and applies the movement
            // type, which is elastic by default.
            content.anchoredPosition += d;
            var dt = Time.unscaledDeltaTime;
            // Velocity is blended only when a drag event arrives, and it uses the event's delta.
            // Unity blends it every frame from how far the content moved, so here a pointer held
            // still keeps its last velocity.
            if (dt > 0f) velocity = Vector2.Lerp(velocity, d / dt, dt * 10f);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { _dragging = false; }

        // Inertia after a drag, then the change of position is reported once per frame.
        protected virtual void LateUpdate()
        {
            if (content == null) return;
            var dt = Time.unscaledDeltaTime;
            if (!_dragging && velocity != Vector2.zero && dt > 0f)
            {
                var v = velocity * Mathf.Pow(decelerationRate, dt);
                // Motion stops when the whole vector's length falls under 1, whereas Unity zeroes
                // each axis on its own. There is no inertia switch, and no clamp or elastic return
                // to the content bounds.
                if (v.magnitude < 1f) v = Vector2.zero;
                velocity = v;
                content.anchoredPosition += v * dt;
            }
            var n = normalizedPosition;
            if (n != _lastNormalized)
            {
                _lastNormalized = n;
                onValueChanged.Invoke(n);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    // Children are laid out in a row (horizontal) or column (vertical) in sibling order, each at its own or preferred size.
    [RequireComponent(typeof(RectTransform))]
    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        internal float preferredSize;
        internal abstract int Axis { get; }

        static float ChildSize(RectTransform child, int axis)
        {
            var e = child.GetComponent<LayoutElement>();
            var preferred = e == null ? -1f : axis == 0 ? e.preferredWidth : e.preferredHeight;
            // Without a LayoutElement, the child's current rect size is used. Unity would ask the
            // child's other layout elements, such as Text or Image, for a preferred size.
            return preferred >= 0f ? preferred : child.rect.size[axis];
        }

        void Calculate(int axis)
        {
            if (axis != Axis) return;
            preferredSize = 0f;
            foreach (Transform t in transform)
            {
                var child = t as RectTransform;
                if (child != null && child.gameObject.activeSelf) preferredSize += ChildSize(child, axis);
            }
        }

        void Place(int axis)
        {
            if (axis != Axis) return;
            var own = (RectTransform)transform;
            var offset = 0f;
            foreach (Transform t in transform)
            {
                var child = t as RectTransform;
                if (child == null || !child.gameObject.activeSelf) continue;
                var size = ChildSize(child, axis);
                child.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
                var p = child.localPosition;
                if (axis == 0) p.x = own.rect.xMin + offset + child.pivot.x * size;
                else p.y = own.rect.yMax - offset - (1f - child.pivot.y) * size;
                child.localPosition = p;
                // No padding or spacing is added, and the cross axis is left as it is, unlike
                // Unity's groups.
                offset += size;
            }
        }

        // The engine's layout pass before the canvases render: every active group places its children
        // along its axis, and a size fitter on it takes the group's size.
        internal static void RebuildAll()
        {
            foreach (var group in FindObjectsOfType<HorizontalOrVerticalLayoutGroup>())
            {
                if (!group.isActiveAndEnabled) continue;
                group.Calculate(group.Axis);
                var fitter = group.GetComponent<ContentSizeFitter>();
                if (fitter != null && fitter.enabled)
                {
                    if (group.Axis == 0) fitter.SetLayoutHorizontal(); else fitter.SetLayoutVertical();
                }
                group.Place(group.Axis);
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { Calculate(0); }
        public virtual void CalculateLayoutInputVertical() { Calculate(1); }
        public virtual void SetLayoutHorizontal() { Place(0); }
        public virtual void SetLayoutVertical() { Place(1); }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis { get { return 0; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis { get { return 1; } }
    }

    // Sizes its rect to the layout group's preferred size on the same object.
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { PreferredSize = 2 }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        void Fit(int axis, FitMode mode)
        {
            if (mode != FitMode.PreferredSize) return;
            var group = GetComponent<HorizontalOrVerticalLayoutGroup>();
            // Only a row or column group on this object, and only on that group's own axis, gives
            // a size. Unity's fitter reads any layout element on the object, on both axes.
            if (group == null || group.Axis != axis) return;
            ((RectTransform)transform).SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, group.preferredSize);
        }

        public virtual void SetLayoutHorizontal() { Fit(0, horizontalFit); }
        public virtual void SetLayoutVertical() { Fit(1, verticalFit); }
    }
}
