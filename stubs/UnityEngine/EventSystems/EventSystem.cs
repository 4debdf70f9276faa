// Stand-in for the game engine (UnityEngine.EventSystems): pointer event data, handler interfaces and their dispatch. The engine is a host and is not rebuilt; the host or a test calls the handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, whereas Unity's BaseEventData keeps a
        /// reference to it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    /// <summary>
    /// Only Left exists in this stub; Unity also defines Right and Middle.
    /// </summary>
    public enum PointerButton { Left }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public PointerButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem _current;
        public static EventSystem current
        {
            get { return _current != null ? _current : null; }
            set { _current = value; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object, unlike Unity, which also sends deselect and select events to the
        /// previous and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        /// <summary>
        /// Only one system is tracked: disabling the current one leaves current null, whereas Unity
        /// falls back to another enabled EventSystem.
        /// </summary>
        protected virtual void OnEnable() { if (_current == null) _current = this; }
        protected virtual void OnDisable() { if (_current == this) _current = null; }

        // The graphics of enabled canvases whose rect holds the screen point, topmost first (higher sorting order, then later in the hierarchy).
        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Canvas.PlaceOverlayRoots();
            var hits = new List<KeyValuePair<List<int>, GameObject>>();
            // Unlike Unity, no raycaster components are consulted: each Graphic found is tested
            // against its canvas directly, and physics objects are never hit.
            foreach (var g in FindObjectsOfType<UI.Graphic>())
            {
                Canvas root = null;
                var blocked = false;
                for (var t = g.transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) { if (!c.enabled) blocked = true; root = c; }
                }
                if (blocked || root == null) continue;
                var cam = root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
                var pos = eventDataCurrentPosition.position;
                Vector2 local;
                if (!RectTransformUtility.ToLocal(g.rectTransform, pos, cam, out local) || !g.rectTransform.rect.Contains(local) || !g.Raycast(pos, cam)) continue;
                var key = new List<int> { root.sortingOrder };
                var path = new List<int>();
                for (var t = g.transform; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
                key.AddRange(path);
                hits.Add(new KeyValuePair<List<int>, GameObject>(key, g.gameObject));
            }
            hits.Sort((a, b) => Compare(b.Key, a.Key));
            foreach (var h in hits) raycastResults.Add(new RaycastResult { gameObject = h.Value });
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (var i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

        // Calls the handler on every active, enabled component of the object that implements it.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handled = false;
            foreach (var component in target.GetComponents<Component>())
            {
                if (!(component is T)) continue;
                var behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled) continue;
                // An exception thrown by a handler propagates out of this loop, unlike Unity,
                // which catches and logs it so the remaining handlers still run.
                functor((T)(object)component, eventData);
                handled = true;
            }
            return handled;
        }
    }
}
