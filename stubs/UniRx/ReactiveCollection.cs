// Stand-in for the UniRx plug-in: ReactiveCollection and its change events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    /// <summary>
    /// UniRx's add and remove events also carry the item's Index. These stub events hold only the
    /// value.
    /// </summary>
    public struct CollectionAddEvent<T>
    {
        public T Value { get; private set; }
        public CollectionAddEvent(T value) : this() { Value = value; }
    }

    public struct CollectionRemoveEvent<T>
    {
        public T Value { get; private set; }
        public CollectionRemoveEvent(T value) : this() { Value = value; }
    }

    // The game only counts moves and replacements, so these carry nothing.
    public struct CollectionMoveEvent<T> { }
    public struct CollectionReplaceEvent<T> { }

    // A list that reports every change: add, remove (Clear removes item by item from the end), move, replace.
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>
    {
        [NonSerialized] Subject<CollectionAddEvent<T>> add;
        [NonSerialized] Subject<CollectionRemoveEvent<T>> remove;
        [NonSerialized] Subject<CollectionMoveEvent<T>> move;
        [NonSerialized] Subject<CollectionReplaceEvent<T>> replace;
        [NonSerialized] Subject<int> count;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (add != null) add.OnNext(new CollectionAddEvent<T>(item));
            if (count != null) count.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            if (remove != null) remove.OnNext(new CollectionRemoveEvent<T>(old));
            if (count != null) count.OnNext(Count);
        }

        /// <summary>
        /// UniRx clears at once, with one reset event and one count change. Here each removed item
        /// raises its own remove and count change, and there is no reset stream.
        /// </summary>
        protected override void ClearItems()
        {
            while (Count > 0) RemoveItem(Count - 1);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            if (replace != null) replace.OnNext(new CollectionReplaceEvent<T>());
        }

        public void Move(int oldIndex, int newIndex)
        {
            var item = this[oldIndex];
            Items.RemoveAt(oldIndex);
            Items.Insert(newIndex, item);
            if (move != null) move.OnNext(new CollectionMoveEvent<T>());
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() { return add ?? (add = new Subject<CollectionAddEvent<T>>()); }
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() { return remove ?? (remove = new Subject<CollectionRemoveEvent<T>>()); }
        public IObservable<CollectionMoveEvent<T>> ObserveMove() { return move ?? (move = new Subject<CollectionMoveEvent<T>>()); }
        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() { return replace ?? (replace = new Subject<CollectionReplaceEvent<T>>()); }
        public IObservable<int> ObserveCountChanged() { return count ?? (count = new Subject<int>()); }
    }
}
