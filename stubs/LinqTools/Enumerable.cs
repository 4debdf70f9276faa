// Stand-in for the LinqTools plug-in: the LINQ operators the game calls, handed on to System.Linq.
// Every operator takes a trailing optional `Tie` that callers never pass: where a file imports System.Linq
// too (UICoreList.cs), System.Linq's operator needs no default argument and so is the better candidate,
// and the call is not ambiguous.
using System;
using System.Collections;
using System.Collections.Generic;
using L = System.Linq.Enumerable;

namespace LinqTools
{
    /// <summary>Never constructed; only marks the optional parameter that settles overloads (see above).</summary>
    public sealed class Tie { private Tie() { } }

    public interface IGrouping<TKey, TElement> : IEnumerable<TElement>
    {
        TKey Key { get; }
    }

    public static class Enumerable
    {
        sealed class Grouping<TKey, TElement> : IGrouping<TKey, TElement>
        {
            readonly System.Linq.IGrouping<TKey, TElement> m_group;
            public Grouping(System.Linq.IGrouping<TKey, TElement> group) { m_group = group; }
            public TKey Key { get { return m_group.Key; } }
            public IEnumerator<TElement> GetEnumerator() { return m_group.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public static IEnumerable<T> Empty<T>() { return L.Empty<T>(); }
        public static IEnumerable<T> Repeat<T>(T element, int count) { return L.Repeat(element, count); }
        public static IEnumerable<int> Range(int start, int count) { return L.Range(start, count); }

        /// <summary>The sequence as it is, typed as a sequence.</summary>
        public static IEnumerable<T> AsSafeEnumerable<T>(this IEnumerable<T> source, Tie _ = null) { return source; }
        /// <summary>The sequence as a list: the list itself when it already is one, else a new list of it.</summary>
        public static IList<T> AsList<T>(this IEnumerable<T> source, Tie _ = null) { return source as IList<T> ?? new List<T>(source); }

        public static IEnumerable<TResult> Zip<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector, Tie _ = null)
        {
            if (first == null) throw new ArgumentNullException("first");
            if (second == null) throw new ArgumentNullException("second");
            if (resultSelector == null) throw new ArgumentNullException("resultSelector");
            return ZipIterator(first, second, resultSelector);
        }

        static IEnumerable<TResult> ZipIterator<TFirst, TSecond, TResult>(IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector)
        {
            using (var a = first.GetEnumerator())
            using (var b = second.GetEnumerator())
                while (a.MoveNext() && b.MoveNext())
                    yield return resultSelector(a.Current, b.Current);
        }

        public static IEnumerable<IGrouping<TKey, T>> GroupBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, Tie _ = null)
        {
            return L.Select(L.GroupBy(source, keySelector), g => (IGrouping<TKey, T>)new Grouping<TKey, T>(g));
        }

        public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector, Tie _ = null) { return L.Select(source, selector); }
        public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> source, Func<T, int, TResult> selector, Tie _ = null) { return L.Select(source, selector); }
        public static IEnumerable<TResult> SelectMany<T, TResult>(this IEnumerable<T> source, Func<T, IEnumerable<TResult>> selector, Tie _ = null) { return L.SelectMany(source, selector); }
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate, Tie _ = null) { return L.Where(source, predicate); }
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, IEnumerable<T> second, Tie _ = null) { return L.Concat(first, second); }
        public static IEnumerable<T> Cast<T>(this IEnumerable source, Tie _ = null) { return L.Cast<T>(source); }
        public static IEnumerable<T> AsEnumerable<T>(this IEnumerable<T> source, Tie _ = null) { return source; }
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source, Tie _ = null) { return L.Distinct(source); }
        public static IEnumerable<T> Skip<T>(this IEnumerable<T> source, int count, Tie _ = null) { return L.Skip(source, count); }
        public static IEnumerable<T> Take<T>(this IEnumerable<T> source, int count, Tie _ = null) { return L.Take(source, count); }
        public static IEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, Tie _ = null) { return L.OrderBy(source, keySelector); }
        public static IEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IComparer<TKey> comparer, Tie _ = null) { return L.OrderBy(source, keySelector, comparer); }

        public static IEnumerable<T> OrderByDescending<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, Tie _ = null) { return L.OrderByDescending(source, keySelector); }

        public static T[] ToArray<T>(this IEnumerable<T> source, Tie _ = null) { return L.ToArray(source); }
        public static List<T> ToList<T>(this IEnumerable<T> source, Tie _ = null) { return L.ToList(source); }
        public static Dictionary<TKey, T> ToDictionary<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, Tie _ = null) { return L.ToDictionary(source, keySelector); }
        public static Dictionary<TKey, TValue> ToDictionary<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector, Tie _ = null) { return L.ToDictionary(source, keySelector, valueSelector); }

        public static T First<T>(this IEnumerable<T> source, Tie _ = null) { return L.First(source); }
        public static T First<T>(this IEnumerable<T> source, Func<T, bool> predicate, Tie _ = null) { return L.First(source, predicate); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Tie _ = null) { return L.FirstOrDefault(source); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, Tie _ = null) { return L.FirstOrDefault(source, predicate); }
        public static T Last<T>(this IEnumerable<T> source, Tie _ = null) { return L.Last(source); }
        public static T LastOrDefault<T>(this IEnumerable<T> source, Tie _ = null) { return L.LastOrDefault(source); }
        public static T LastOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, Tie _ = null) { return L.LastOrDefault(source, predicate); }
        public static T ElementAt<T>(this IEnumerable<T> source, int index, Tie _ = null) { return L.ElementAt(source, index); }

        public static bool Any<T>(this IEnumerable<T> source, Tie _ = null) { return L.Any(source); }
        public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate, Tie _ = null) { return L.Any(source, predicate); }
        public static bool All<T>(this IEnumerable<T> source, Func<T, bool> predicate, Tie _ = null) { return L.All(source, predicate); }
        public static bool Contains<T>(this IEnumerable<T> source, T value, Tie _ = null) { return L.Contains(source, value); }
        public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second, Tie _ = null) { return L.SequenceEqual(first, second); }
        public static int Count<T>(this IEnumerable<T> source, Tie _ = null) { return L.Count(source); }
        public static int Count<T>(this IEnumerable<T> source, Func<T, bool> predicate, Tie _ = null) { return L.Count(source, predicate); }

        public static T Max<T>(this IEnumerable<T> source, Tie _ = null) { return L.Max(source); }
        public static T Aggregate<T>(this IEnumerable<T> source, Func<T, T, T> func, Tie _ = null) { return L.Aggregate(source, func); }
        public static TAccumulate Aggregate<T, TAccumulate>(this IEnumerable<T> source, TAccumulate seed, Func<TAccumulate, T, TAccumulate> func, Tie _ = null) { return L.Aggregate(source, seed, func); }
    }
}
