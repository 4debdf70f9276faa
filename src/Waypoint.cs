/*
 * Holds the targets reachable from this point and removes its own mesh renderer at Awake, so it is
 * invisible in play.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour
{
	public WaypointTarget[] connectedWaypoints;

	void Awake()
	{
		Destroy(GetComponent<MeshRenderer>());
	}
}
