using System;
using System.Collections.Generic;
using LinqTools;
using UniRx;


namespace MoreLinq {
	
	internal static class MoreEnumerable {

		/// <summary>
		/// Executes an action on each element of a sequence.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
			// Both arguments are checked before the loop, so a null throws even for an empty
			// source.
			if (source == null)
				throw new ArgumentNullException("source");
			if (action == null)
				throw new ArgumentNullException("action");

			// Elements are visited in source order, and an exception from action ends the loop.
			foreach (var item in source)
				action(item);
		}
		
		/// <summary>
		/// Returns a sequence of tuples for each element in the source sequence such that Item1
		/// in each tuple represents the index of the element and Item2 in the tuple represents
		/// the corresponding element itself.
		/// </summary>
		public static IEnumerable<Tuple<int, TSource>> Index<TSource>(this IEnumerable<TSource> source) {
			return source.Index(startIndex: 0);
		}

		/// <summary>
		/// Returns a sequence of tuples for each element in the source sequence such that Item1
		/// in each tuple represents the index of the element and Item2 in the tuple represents
		/// the corresponding element itself.
		/// </summary>
		public static IEnumerable<Tuple<int, TSource>> Index<TSource>(this IEnumerable<TSource> source, int startIndex) {
			// With startIndex 1, (a, b) becomes (1, a), (2, b).
			return source.Select((item, index) => Tuple.Create(startIndex + index, item));
		}

	}

}
