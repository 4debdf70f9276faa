// Stand-in for the UniRx plug-in: triggers (components that turn engine messages and UI events into streams) and UI extensions.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx.Triggers;

namespace UniRx.Triggers
{
    // Receives the engine's lifecycle and transform messages for its game object.
    [DisallowMultipleComponent]
    public class ObservableLifecycleTrigger : MonoBehaviour
    {
        /// <summary>
        /// UniRx adds a separate trigger component for each kind of message. Here one component
        /// holds all of these streams, so every lifecycle extension below adds or reuses the same
        /// component.
        /// </summary>
        internal readonly Subject<Unit> enable = new Subject<Unit>();
        internal readonly Subject<Unit> disable = new Subject<Unit>();
        internal readonly Subject<Unit> destroy = new Subject<Unit>();
        internal readonly Subject<Unit> childrenChanged = new Subject<Unit>();
        internal readonly Subject<Unit> parentChanged = new Subject<Unit>();
        internal readonly Subject<Unit> dimensionsChanged = new Subject<Unit>();
        internal readonly Subject<int> levelLoaded = new Subject<int>();
        internal readonly Subject<Collision> collisionEnter = new Subject<Collision>();
        internal bool destroyed;

        void OnEnable() { enable.OnNext(Unit.Default); }
        void OnDisable() { disable.OnNext(Unit.Default); }
        /// <summary>
        /// Only the destroy stream completes here. UniRx's triggers also complete their other
        /// streams when the object is destroyed, so subscriptions to enable, disable, transform or
        /// collision streams stay open in this stub.
        /// </summary>
        void OnDestroy()
        {
            destroyed = true;
            destroy.OnNext(Unit.Default);
            destroy.OnCompleted();
        }
        void OnTransformChildrenChanged() { childrenChanged.OnNext(Unit.Default); }
        void OnTransformParentChanged() { parentChanged.OnNext(Unit.Default); }
        void OnRectTransformDimensionsChange() { dimensionsChanged.OnNext(Unit.Default); }
        void OnLevelWasLoaded(int level) { levelLoaded.OnNext(level); }
        void OnCollisionEnter(Collision collision) { collisionEnter.OnNext(collision); }
    }

    // Receives the event system's pointer and drag events for its game object.
    [DisallowMultipleComponent]
    public class ObservablePointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IEndDragHandler
    {
        internal readonly Subject<PointerEventData> down = new Subject<PointerEventData>();
        internal readonly Subject<PointerEventData> up = new Subject<PointerEventData>();
        internal readonly Subject<PointerEventData> click = new Subject<PointerEventData>();
        internal readonly Subject<PointerEventData> beginDrag = new Subject<PointerEventData>();
        internal readonly Subject<PointerEventData> endDrag = new Subject<PointerEventData>();

        public void OnPointerDown(PointerEventData eventData) { down.OnNext(eventData); }
        public void OnPointerUp(PointerEventData eventData) { up.OnNext(eventData); }
        public void OnPointerClick(PointerEventData eventData) { click.OnNext(eventData); }
        public void OnBeginDrag(PointerEventData eventData) { beginDrag.OnNext(eventData); }
        public void OnEndDrag(PointerEventData eventData) { endDrag.OnNext(eventData); }
    }

    public static class ObservableTriggerExtensions
    {
        internal static T Trigger<T>(Component component) where T : Component
        {
            var t = component.GetComponent<T>();
            if (t == null) t = component.gameObject.AddComponent<T>();
            return t;
        }

        static IObservable<TV> Lifecycle<TV>(Component component, Func<ObservableLifecycleTrigger, IObservable<TV>> pick)
        {
            if (component == null) return Observable.Empty<TV>();
            return pick(Trigger<ObservableLifecycleTrigger>(component));
        }

        static IObservable<PointerEventData> Pointer(Component component, Func<ObservablePointerTrigger, IObservable<PointerEventData>> pick)
        {
            if (component == null) return Observable.Empty<PointerEventData>();
            return pick(Trigger<ObservablePointerTrigger>(component));
        }

        public static IObservable<Unit> OnEnableAsObservable(this Component component) { return Lifecycle(component, t => t.enable); }
        public static IObservable<Unit> OnDisableAsObservable(this Component component) { return Lifecycle(component, t => t.disable); }
        public static IObservable<Unit> OnTransformChildrenChangedAsObservable(this Component component) { return Lifecycle(component, t => t.childrenChanged); }
        public static IObservable<Unit> OnTransformParentChangedAsObservable(this Component component) { return Lifecycle(component, t => t.parentChanged); }
        public static IObservable<Unit> OnRectTransformDimensionsChangeAsObservable(this Component component) { return Lifecycle(component, t => t.dimensionsChanged); }
        public static IObservable<Collision> OnCollisionEnterAsObservable(this Component component) { return Lifecycle(component, t => t.collisionEnter); }

        // Sends one value and completes when the game object is destroyed (at once if it already is).
        public static IObservable<Unit> OnDestroyAsObservable(this Component component)
        {
            if (component == null) return Observable.Return(Unit.Default);
            var t = Trigger<ObservableLifecycleTrigger>(component);
            return Observable.Defer(() => t.destroyed || t == null ? Observable.Return(Unit.Default) : t.destroy);
        }

        /// <summary>
        /// These pointer extensions take any Component, while UniRx defines them on UIBehaviour.
        /// The pointer trigger here also completes none of its streams on destroy.
        /// </summary>
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component) { return Pointer(component, t => t.down); }
        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component) { return Pointer(component, t => t.up); }
        public static IObservable<PointerEventData> OnPointerClickAsObservable(this Component component) { return Pointer(component, t => t.click); }
        public static IObservable<PointerEventData> OnBeginDragAsObservable(this Component component) { return Pointer(component, t => t.beginDrag); }
        public static IObservable<PointerEventData> OnEndDragAsObservable(this Component component) { return Pointer(component, t => t.endDrag); }
    }
}

namespace UniRx
{
    // Reachable with `using UniRx` alone, as the callers have it.
    public static class LevelLoadedExtensions
    {
        public static IObservable<int> OnLevelWasLoadedAsObservable(this Component component)
        {
            if (component == null) return Observable.Empty<int>();
            return ObservableTriggerExtensions.Trigger<ObservableLifecycleTrigger>(component).levelLoaded;
        }
    }

    public static class UnityUIComponentExtensions
    {
        static IObservable<Unit> AsObservable(UnityEvent unityEvent)
        {
            return Observable.Create<Unit>(o =>
            {
                UnityAction call = () => o.OnNext(Unit.Default);
                unityEvent.AddListener(call);
                return Disposable.Create(() => unityEvent.RemoveListener(call));
            });
        }

        static IObservable<T> AsObservable<T>(UnityEvent<T> unityEvent)
        {
            return Observable.Create<T>(o =>
            {
                UnityAction<T> call = x => o.OnNext(x);
                unityEvent.AddListener(call);
                return Disposable.Create(() => unityEvent.RemoveListener(call));
            });
        }

        public static IObservable<Unit> OnClickAsObservable(this Button button) { return AsObservable(button.onClick); }

        // Sends the current position on subscribe, then each change.
        public static IObservable<Vector2> OnValueChangedAsObservable(this ScrollRect scrollRect) { return Observable.Defer(() => Observable.Return(scrollRect.normalizedPosition).Concat(AsObservable(scrollRect.onValueChanged))); }
    }
}

// Only imported by the game (LowPassRx.cs); the namespace has to exist for the `using`.
namespace UniRx.Operators { internal static class NamespacePlaceholder { } }
