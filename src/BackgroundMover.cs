/*
 * Scrolls a background object rightward in steps scaled by its parent's scale, snapping it back to
 * its start position once it has moved one full width. In Start, when the parent is named
 * "Background", it spawns a copy of itself as a child one width to the left so the scrolling strip
 * has no visible gap.
 */
using UnityEngine;

public class BackgroundMover : MonoBehaviour
{

	private Vector3 skyWidth;
	private Vector3 initialPosition;
	private GameObject skyClone;


	void Start()
	{
		// Full world-space size of the renderer; only x is used, as the scroll length and the
		// clone offset.
		skyWidth = GetComponent<Renderer>().bounds.size;

		initialPosition = gameObject.transform.position;
		Vector3 skyRM = new Vector3(gameObject.transform.position.x - skyWidth.x, gameObject.transform.position.y, gameObject.transform.position.z);

		if (gameObject.transform.parent.name == "Background") {
			// The copy carries this component too, but its parent becomes this object rather than
			// "Background", so it makes no copies of its own and skips the movement branch.
			skyClone = Instantiate(gameObject, skyRM, transform.rotation) as GameObject;
			skyClone.transform.parent = gameObject.transform;
			skyClone.transform.localScale = new Vector3(skyClone.transform.localScale.x * gameObject.transform.parent.transform.lossyScale.x, skyClone.transform.localScale.y * gameObject.transform.parent.transform.lossyScale.y, skyClone.transform.localScale.z * gameObject.transform.parent.transform.lossyScale.x);
		
		}
	}



	void FixedUpdate()
	{
		// Checked before moving: once x reaches start plus one width it snaps back, e.g. width 10
		// starting at x 0 resets at x 10.
		if (gameObject.transform.position.x >= initialPosition.x + skyWidth.x) {
			gameObject.transform.position = initialPosition;
		} else {
			if (gameObject.transform.parent.name == "Background") {
				gameObject.transform.position = new Vector3((gameObject.transform.position.x + (0.0021f * gameObject.transform.parent.lossyScale.x)), gameObject.transform.position.y, gameObject.transform.position.z);
				// Re-pins the child copy at local x -1 on every step.
				skyClone.transform.localPosition = new Vector3(-1, 0, 0);
			}
		}
	}
}
