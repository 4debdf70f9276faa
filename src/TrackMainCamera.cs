/*
 * Keeps this object's camera aligned with the main camera, copying the field of view once at Awake
 * and the position and rotation every frame.
 */
using UnityEngine;

public class TrackMainCamera : MonoBehaviour
{

	private Camera camera;
	private Camera mainCamera;

	void Awake()
	{
		camera = GetComponent<Camera>();
		mainCamera = Camera.main;
        camera.fieldOfView = mainCamera.fieldOfView;
	}

	/// <summary>
	/// Runs after all Update calls, so it picks up the main camera's movement from the same frame.
	/// </summary>
	void LateUpdate()
	{
		camera.transform.position = mainCamera.transform.position;
		camera.transform.rotation = mainCamera.transform.rotation;
	}
}
