/*
 * Holds one tunnel segment's obstacle. configObstacle() destroys any current obstacle and puts a
 * new instance of the given prefab at the segment's local origin.
 */
using UnityEngine;

public class TunnelSegment : MonoBehaviour {

	public TunnelObstacle currentObstacle;
	
	public bool last;

    public TunnelTutorialHand.Gesture tutorialGesture = TunnelTutorialHand.Gesture.None;

	public void configObstacle(TunnelObstacle obstacle){


		if (currentObstacle) {
			Destroy(currentObstacle.gameObject);
			currentObstacle = null;
		}

		currentObstacle = Instantiate (obstacle);
		currentObstacle.transform.SetParent(this.transform);
		currentObstacle.transform.position = Vector3.zero;
		// The localPosition assignment comes last, so it decides where the obstacle ends up.
		currentObstacle.transform.localPosition = Vector3.zero;
	}
}
