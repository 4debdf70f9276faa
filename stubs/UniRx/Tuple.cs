// Stand-in for the UniRx plug-in: Tuple classes (1 to 7 items; reference types, equal by items).
using System;
using System.Collections.Generic;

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

    [Serializable]
    public class Tuple<T1>
    {
        readonly T1 item1;
        public T1 Item1 { get { return item1; } }
        public Tuple(T1 item1) { this.item1 = item1; }
        public override bool Equals(object obj)
        {
            var t = obj as Tuple<T1>;
            return t != null && EqualityComparer<T1>.Default.Equals(item1, t.item1);
        }
        public override int GetHashCode() { int h = 17; h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1); return h; }
        public override string ToString() { return "(" + item1 + ")"; }
    }

    [Serializable]
    public class Tuple<T1, T2>
    {
        readonly T1 item1;
        readonly T2 item2;
        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }
        public Tuple(T1 item1, T2 item2) { this.item1 = item1; this.item2 = item2; }
        public override bool Equals(object obj)
        {
            var t = obj as Tuple<T1, T2>;
            return t != null && EqualityComparer<T1>.Default.Equals(item1, t.item1) && EqualityComparer<T2>.Default.Equals(item2, t.item2);
        }
        public override int GetHashCode() { int h = 17; h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1); h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2); return h; }
        public override string ToString() { return "(" + item1 + ", " + item2 + ")"; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3>
    {
        readonly T1 item1;
        readonly T2 item2;
        readonly T3 item3;
        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }
        public T3 Item3 { get { return item3; } }
        public Tuple(T1 item1, T2 item2, T3 item3) { this.item1 = item1; this.item2 = item2; this.item3 = item3; }
        public override bool Equals(object obj)
        {
            var t = obj as Tuple<T1, T2, T3>;
            return t != null && EqualityComparer<T1>.Default.Equals(item1, t.item1) && EqualityComparer<T2>.Default.Equals(item2, t.item2) && EqualityComparer<T3>.Default.Equals(item3, t.item3);
        }
        public override int GetHashCode() { int h = 17; h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1); h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2); h = h * 31 + EqualityComparer<T3>.Default.GetHashCode(item3); return h; }
        public override string ToString() { return "(" + item1 + ", " + item2 + ", " + item3 + ")"; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4>
    {
        readonly T1 item1;
        readonly T2 item2;
        readonly T3 item3;
        readonly T4 item4;
        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }
        public T3 Item3 { get { return item3; } }
        public T4 Item4 { get { return item4; } }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4) { this.item1 = item1; this.item2 = item2; this.item3 = item3; this.item4 = item4; }
        public override bool Equals(object obj)
        {
            var t = obj as Tuple<T1, T2, T3, T4>;
            return t != null && EqualityComparer<T1>.Default.Equals(item1, t.item1) && EqualityComparer<T2>.Default.Equals(item2, t.item2) && EqualityComparer<T3>.Default.Equals(item3, t.item3) && EqualityComparer<T4>.Default.Equals(item4, t.item4);
        }
        public override int GetHashCode() { int h = 17; h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1); h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2); h = h * 31 + EqualityComparer<T3>.Default.GetHashCode(item3); h = h * 31 + EqualityComparer<T4>.Default.GetHashCode(item4); return h; }
        public override string ToString() { return "(" + item1 + ", " + item2 + ", " + item3 + ", " + item4 + ")"; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4, T5>
    {
        readonly T1 item1;
        readonly T2 item2;
        readonly T3 item3;
        readonly T4 item4;
        readonly T5 item5;
        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }
        public T3 Item3 { get { return item3; } }
        public T4 Item4 { get { return item4; } }
        public T5 Item5 { get { return item5; } }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5) { this.item1 = item1; this.item2 = item2; this.item3 = item3; this.item4 = item4; this.item5 = item5; }
        public override bool Equals(object obj)
        {
            var t = obj as Tuple<T1, T2, T3, T4, T5>;
            return t != null && EqualityComparer<T1>.Default.Equals(item1, t.item1) && EqualityComparer<T2>.Default.Equals(item2, t.item2) && EqualityComparer<T3>.Default.Equals(item3, t.item3) && EqualityComparer<T4>.Default.Equals(item4, t.item4) && EqualityComparer<T5>.Default.Equals(item5, t.item5);
        }
        public override int GetHashCode() { int h = 17; h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1); h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2); h = h * 31 + EqualityComparer<T3>.Default.GetHashCode(item3); h = h * 31 + EqualityComparer<T4>.Default.GetHashCode(item4); h = h * 31 + EqualityComparer<T5>.Default.GetHashCode(item5); return h; }
        public override string ToString() { return "(" + item1 + ", " + item2 + ", " + item3 + ", " + item4 + ", " + item5 + ")"; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4, T5, T6>
    {
        readonly T1 item1;
        readonly T2 item2;
        readonly T3 item3;
        readonly T4 item4;
        readonly T5 item5;
        readonly T6 item6;
        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }
        public T3 Item3 { get { return item3; } }
        public T4 Item4 { get { return item4; } }
        public T5 Item5 { get { return item5; } }
        public T6 Item6 { get { return item6; } }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6) { this.item1 = item1; this.item2 = item2; this.item3 = item3; this.item4 = item4; this.item5 = item5; this.item6 = item6; }
        public override bool Equals(object obj)
        {
            var t = obj as Tuple<T1, T2, T3, T4, T5, T6>;
            return t != null && EqualityComparer<T1>.Default.Equals(item1, t.item1) && EqualityComparer<T2>.Default.Equals(item2, t.item2) && EqualityComparer<T3>.Default.Equals(item3, t.item3) && EqualityComparer<T4>.Default.Equals(item4, t.item4) && EqualityComparer<T5>.Default.Equals(item5, t.item5) && EqualityComparer<T6>.Default.Equals(item6, t.item6);
        }
        public override int GetHashCode() { int h = 17; h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1); h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2); h = h * 31 + EqualityComparer<T3>.Default.GetHashCode(item3); h = h * 31 + EqualityComparer<T4>.Default.GetHashCode(item4); h = h * 31 + EqualityComparer<T5>.Default.GetHashCode(item5); h = h * 31 + EqualityComparer<T6>.Default.GetHashCode(item6); return h; }
        public override string ToString() { return "(" + item1 + ", " + item2 + ", " + item3 + ", " + item4 + ", " + item5 + ", " + item6 + ")"; }
    }

    [Serializable]
    public class Tuple<T1, T2, T3, T4, T5, T6, T7>
    {
        readonly T1 item1;
        readonly T2 item2;
        readonly T3 item3;
        readonly T4 item4;
        readonly T5 item5;
        readonly T6 item6;
        readonly T7 item7;
        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }
        public T3 Item3 { get { return item3; } }
        public T4 Item4 { get { return item4; } }
        public T5 Item5 { get { return item5; } }
        public T6 Item6 { get { return item6; } }
        public T7 Item7 { get { return item7; } }
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7) { this.item1 = item1; this.item2 = item2; this.item3 = item3; this.item4 = item4; this.item5 = item5; this.item6 = item6; this.item7 = item7; }
        public override bool Equals(object obj)
        {
            var t = obj as Tuple<T1, T2, T3, T4, T5, T6, T7>;
            return t != null && EqualityComparer<T1>.Default.Equals(item1, t.item1) && EqualityComparer<T2>.Default.Equals(item2, t.item2) && EqualityComparer<T3>.Default.Equals(item3, t.item3) && EqualityComparer<T4>.Default.Equals(item4, t.item4) && EqualityComparer<T5>.Default.Equals(item5, t.item5) && EqualityComparer<T6>.Default.Equals(item6, t.item6) && EqualityComparer<T7>.Default.Equals(item7, t.item7);
        }
        public override int GetHashCode() { int h = 17; h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1); h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2); h = h * 31 + EqualityComparer<T3>.Default.GetHashCode(item3); h = h * 31 + EqualityComparer<T4>.Default.GetHashCode(item4); h = h * 31 + EqualityComparer<T5>.Default.GetHashCode(item5); h = h * 31 + EqualityComparer<T6>.Default.GetHashCode(item6); h = h * 31 + EqualityComparer<T7>.Default.GetHashCode(item7); return h; }
        public override string ToString() { return "(" + item1 + ", " + item2 + ", " + item3 + ", " + item4 + ", " + item5 + ", " + item6 + ", " + item7 + ")"; }
    }
}
