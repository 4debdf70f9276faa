// Stand-in for the UniRx plug-in: ReactiveCollection and its change events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public int Index { get; private set; }
        public T Value { get; private set; }
        public CollectionAddEvent(int index, T value) : this() { Index = index; Value = value; }
    }

    public struct CollectionRemoveEvent<T>
    {
        public int Index { get; private set; }
        public T Value { get; private set; }
        public CollectionRemoveEvent(int index, T value) : this() { Index = index; Value = value; }
    }

    public struct CollectionMoveEvent<T>
    {
        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
        public T Value { get; private set; }
        public CollectionMoveEvent(int oldIndex, int newIndex, T value) : this() { OldIndex = oldIndex; NewIndex = newIndex; Value = value; }
    }

    public struct CollectionReplaceEvent<T>
    {
        public int Index { get; private set; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
        public CollectionReplaceEvent(int index, T oldValue, T newValue) : this() { Index = index; OldValue = oldValue; NewValue = newValue; }
    }

    // A list that reports every change: add, remove (Clear removes item by item from the end), move, replace.
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>
    {
        [NonSerialized] Subject<CollectionAddEvent<T>> add;
        [NonSerialized] Subject<CollectionRemoveEvent<T>> remove;
        [NonSerialized] Subject<CollectionMoveEvent<T>> move;
        [NonSerialized] Subject<CollectionReplaceEvent<T>> replace;
        [NonSerialized] Subject<int> count;

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) { foreach (var x in collection) Items.Add(x); }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (add != null) add.OnNext(new CollectionAddEvent<T>(index, item));
            if (count != null) count.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            if (remove != null) remove.OnNext(new CollectionRemoveEvent<T>(index, old));
            if (count != null) count.OnNext(Count);
        }

        protected override void ClearItems()
        {
            while (Count > 0) RemoveItem(Count - 1);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            if (replace != null) replace.OnNext(new CollectionReplaceEvent<T>(index, old, item));
        }

        public void Move(int oldIndex, int newIndex)
        {
            var item = this[oldIndex];
            Items.RemoveAt(oldIndex);
            Items.Insert(newIndex, item);
            if (move != null) move.OnNext(new CollectionMoveEvent<T>(oldIndex, newIndex, item));
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() { return add ?? (add = new Subject<CollectionAddEvent<T>>()); }
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() { return remove ?? (remove = new Subject<CollectionRemoveEvent<T>>()); }
        public IObservable<CollectionMoveEvent<T>> ObserveMove() { return move ?? (move = new Subject<CollectionMoveEvent<T>>()); }
        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() { return replace ?? (replace = new Subject<CollectionReplaceEvent<T>>()); }
        public IObservable<int> ObserveCountChanged() { return count ?? (count = new Subject<int>()); }
    }
}
