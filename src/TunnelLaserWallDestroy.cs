using UnityEngine;

/// <summary>
/// A marker component: TunnelObstacle.Hit checks for it to pick the disappear behaviour.
/// </summary>
public class TunnelLaserWallDestroy : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
