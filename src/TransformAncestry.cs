/*
 * Extension methods that walk a transform's hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TransformAncestry
{
	/// <summary>
	/// Yields parents lazily, excluding the transform itself; null yields nothing.
	/// </summary>
	public static IEnumerable<Transform> GetAncestors(this Transform transform)
	{
		if (transform == null)
		{
			yield break;
		}
		transform = transform.parent;
		while (transform != null)
		{
			yield return transform;
			transform = transform.parent;
		}
	}

	/// <summary>
	/// Includes the transform itself; inactive children are skipped.
	/// </summary>
	public static IEnumerable<Transform> GetDescendants(this Transform transform)
	{
		return transform.GetComponentsInChildren<Transform>();
	}
}
