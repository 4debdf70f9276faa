/*
 * Describes one link to a waypoint and the alternative spline paths that lead to it.
 */
using UnityEngine;

[System.Serializable]
public class WaypointTarget
{

	public BezierSpline[] path;
	public Waypoint waypoint;

	public BezierSpline getRandomPath()
	{
		// The int overload excludes the upper bound, so any index can be picked; an empty array
		// throws.
		return path[Random.Range(0, path.Length)];
	}

	public int pathCount {
		get {
            return path.Length;
		}
	}
}
