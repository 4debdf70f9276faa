/*
 * Pins a UI element to a world object's viewport position every LateUpdate, after the frame's
 * movement. It shows its badge child only when that object's mesh renderer is enabled and the
 * badge is not marked hidden.
 */
using UnityEngine;

public class HangarFollowObject : MonoBehaviour {

	public GameObject objectToFollow;
	public RectTransform rectTransform;

	public HangarNewPartsContainer childObject;

	private MeshRenderer objectToFollowMeshRenderer;

	void Start()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	void LateUpdate ()
	{
		if(objectToFollow != null)
		{
			if (objectToFollowMeshRenderer == null) {
				// The renderer is cached from the first followed object and is not looked up again
				// if the target changes.
				objectToFollowMeshRenderer = objectToFollow.GetComponent<MeshRenderer>();
			}

			// Viewport coordinates run from 0 to 1 across the screen, the same unit anchors use,
			// so equal anchors place the element over the object.
			Vector3 screenPos = Camera.main.WorldToViewportPoint (objectToFollow.transform.position);

			rectTransform.anchorMin = rectTransform.anchorMax = screenPos;
		
			if (childObject.hidden) {
				childObject.gameObject.SetActive (false);
			} else {
				childObject.gameObject.SetActive (objectToFollowMeshRenderer.enabled);
			}

		}else{
			if(childObject != null)
			{
				childObject.gameObject.SetActive(false);
			}
		}
	}

}
