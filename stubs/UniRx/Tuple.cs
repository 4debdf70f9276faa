// Stand-in for the UniRx plug-in: Tuple classes (1 to 7 items; reference types, equal by items).
using System;

namespace UniRx
{
    public static class Tuple
    {
        public static Tuple<T1> Create<T1>(T1 item1) { return new Tuple<T1>(item1); }
        public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2) { return new Tuple<T1, T2>(item1, item2); }
        public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3) { return new Tuple<T1, T2, T3>(item1, item2, item3); }
        public static Tuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4) { return new Tuple<T1, T2, T3, T4>(item1, item2, item3, item4); }
        public static Tuple<T1, T2, T3, T4, T5> Create<T1, T2, T3, T4, T5>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5) { return new Tuple<T1, T2, T3, T4, T5>(item1, item2, item3, item4, item5); }
        public static Tuple<T1, T2, T3, T4, T5, T6> Create<T1, T2, T3, T4, T5, T6>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6) { return new Tuple<T1, T2, T3, T4, T5, T6>(item1, item2, item3, item4, item5, item6); }
        public static Tuple<T1, T2, T3, T4, T5, T6, T7> Create<T1, T2, T3, T4, T5, T6, T7>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7) { return new Tuple<T1, T2, T3, T4, T5, T6, T7>(item1, item2, item3, item4, item5, item6, item7); }
    }

    // Equality, hash and text by the items, written once for every size.
    [Serializable]
    public abstract class TupleItems
    {
        readonly object[] items;
        protected TupleItems(params object[] items) { this.items = items; }
        public override bool Equals(object obj)
        {
            var t = obj as TupleItems;
            if (t == null || t.GetType() != GetType()) return false;
            for (int i = 0; i < items.Length; i++)
                if (!Equals(items[i], t.items[i])) return false;
            return true;
        }
        public override int GetHashCode()
        {
            int h = 17;
            foreach (var x in items) h = h * 31 + (x == null ? 0 : x.GetHashCode());
            return h;
        }
        public override string ToString() { return "(" + string.Join(", ", Array.ConvertAll(items, x => "" + x)) + ")"; }
    }

    [Serializable]
    public class Tuple<T1> : TupleItems
    {
        public T1 Item1 { get; private set; }
        public Tuple(T1 item1) : base(item1) { Item1 = item1; }
    }

    [Serializable]
    public class Tuple<T1, T2> : TupleItems
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public Tuple(T1 item1, T2 item2) : base(item1, item2) { Item1 = item1; Item2 = item2; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3> : TupleItems
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }
        public Tuple(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3) { Item1 = item1; Item2 = item2; Item3 = item3; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4> : TupleItems
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }
        public T4 Item4 { get; private set; }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4) : base(item1, item2, item3, item4) { Item1 = item1; Item2 = item2; Item3 = item3; Item4 = item4; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4, T5> : TupleItems
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }
        public T4 Item4 { get; private set; }
        public T5 Item5 { get; private set; }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5) : base(item1, item2, item3, item4, item5) { Item1 = item1; Item2 = item2; Item3 = item3; Item4 = item4; Item5 = item5; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4, T5, T6> : TupleItems
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }
        public T4 Item4 { get; private set; }
        public T5 Item5 { get; private set; }
        public T6 Item6 { get; private set; }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6) : base(item1, item2, item3, item4, item5, item6) { Item1 = item1; Item2 = item2; Item3 = item3; Item4 = item4; Item5 = item5; Item6 = item6; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4, T5, T6, T7> : TupleItems
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }
        public T4 Item4 { get; private set; }
        public T5 Item5 { get; private set; }
        public T6 Item6 { get; private set; }
        public T7 Item7 { get; private set; }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7) : base(item1, item2, item3, item4, item5, item6, item7) { Item1 = item1; Item2 = item2; Item3 = item3; Item4 = item4; Item5 = item5; Item6 = item6; Item7 = item7; }
    }
}
