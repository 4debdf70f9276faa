/*
 * Extension methods that build a new vector or tuple by passing each component through one
 * function and placing each result in the same position. The Unity vector overloads map float to
 * float. The tuple overloads, for two to seven items, require every item to share one input type,
 * and the results may be of another type. Each call returns a new value.
 */
using UnityEngine;
using UniRx;
using System;

/// <summary>
/// Apply function componentwise to a Vector#
/// </summary>
public static class ComponentwiseExtensions {
	
	//
	// Unity Vector's
	//
	
	public static Vector2 Componentwise (this Vector2 vector, Func<float, float> apply) {
		// C# evaluates constructor arguments left to right, so apply runs on x before y; for
		// example, (1.5, -2) with Mathf.Abs gives (1.5, 2).
		return new Vector2 (apply(vector.x), apply(vector.y));
	}
	
	public static Vector3   Componentwise(this Vector3   vector, Func<float, float> apply) {
		return new Vector3 (apply(vector.x), apply(vector.y), apply(vector.z));
	}
	
	public static Vector4 Componentwise(this Vector4 vector, Func<float, float> apply) {
		return new Vector4 (apply(vector.x), apply(vector.y), apply(vector.z), apply(vector.w));
	}
	
	//
	// Tuple's
	//
	
	public static Tuple<R, R> Componentwise<T, R> (this Tuple<T, T> vector, Func<T, R> apply) {
		// The item type may change: a pair of strings passed through s => s.Length becomes a pair
		// of ints.
		return Tuple.Create(apply(vector.Item1), apply(vector.Item2));
	}
	
	public static Tuple<R, R, R> Componentwise<T, R> (this Tuple<T, T, T> vector, Func<T, R> apply) {
		return Tuple.Create(apply(vector.Item1), apply(vector.Item2), apply(vector.Item3));
	}
	
	public static Tuple<R, R, R, R> Componentwise<T, R> (this Tuple<T, T, T, T> vector, Func<T, R> apply) {
		return Tuple.Create(apply(vector.Item1), apply(vector.Item2), apply(vector.Item3), apply(vector.Item4));
	}
	
	public static Tuple<R, R, R, R, R> Componentwise<T, R> (this Tuple<T, T, T, T, T> vector, Func<T, R> apply) {
		return Tuple.Create(apply(vector.Item1), apply(vector.Item2), apply(vector.Item3), apply(vector.Item4), apply(vector.Item5));
	}
	
	public static Tuple<R, R, R, R, R, R> Componentwise<T, R> (this Tuple<T, T, T, T, T, T> vector, Func<T, R> apply) {
		return Tuple.Create(apply(vector.Item1), apply(vector.Item2), apply(vector.Item3), apply(vector.Item4), apply(vector.Item5), apply(vector.Item6));
	}
	
	public static Tuple<R, R, R, R, R, R, R> Componentwise<T, R> (this Tuple<T, T, T, T, T, T, T> vector, Func<T, R> apply) {
		return Tuple.Create(apply(vector.Item1), apply(vector.Item2), apply(vector.Item3), apply(vector.Item4), apply(vector.Item5), apply(vector.Item6), apply(vector.Item7));
	}
	
}
