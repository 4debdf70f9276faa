/*
 * Compares sequences element by element, in order, instead of by reference. Two nulls are equal
 * and a null hashes to 0; a non-null sequence folds its element hashes starting from 17.
 */
using System.Collections.Generic;
using LinqTools;
using System;

public class IEnumerableComparer<T> : IEqualityComparer<IEnumerable<T>> {
	
	public bool Equals(IEnumerable<T> x, IEnumerable<T> y) {
		return ReferenceEquals(x, y) || (x != null && y != null && x.SequenceEqual(y));
	}

	// magic numbers indicate no special reason for the choice
	private static Func<T, int> elementHash =  e    => e.GetHashCode();
	private static Func<int, int, int> combineHash = (a, b) => 23 * a + b;
	
	public int GetHashCode(IEnumerable<T> obj) {
		if (obj == null) return 0;
		
		return obj.Select(elementHash).Aggregate(17, combineHash);
	}
}
