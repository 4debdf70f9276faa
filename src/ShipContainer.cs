/*
 * Holds a ship model in a scene. spawnShip builds it from a specification under this object, and
 * when an engine fire prefab is assigned, it also adds engine flames and mesh colliders.
 * startHovering bobs the ship up and down without end. On the completed screen,
 * performMissionCompleteFlight starts the Fly animation. Update then waits for the Completed
 * state, destroys the ship and notifies the part 2 controller once.
 */
using UnityEngine;
using System.Collections;

public class ShipContainer : MonoBehaviour 
{
	public CompletedPart2Controller part2Controller;

	public GameObject engineFirePrefab;
	ModelSegment modelSegment;
	Animator animator;

	Transform ship;

	void Awake()
	{
		modelSegment = GetComponent<ModelSegment>();
	}

	public void spawnShip(ModelSpecification specification, float scale, bool setRotation = false) 
	{
		ship = modelSegment.LoadSpecification (specification);
		ship.localScale = new Vector3 (scale, scale, scale);
		ship.parent = transform;

		if (setRotation) {
			transform.rotation = specification.rotation;
		}

		// Passing true includes inactive children. The container itself is also in the result, so
		// it gets the same layer.
		Transform[] MyChildren = GetComponentsInChildren<Transform>(true);

		foreach (Transform child in MyChildren) {
			child.gameObject.layer = 22;
		}

		if (engineFirePrefab != null) {
			addEngineFire ();
		}
	}

	public void startHovering ()
	{
		// Moves up 0.3 world units over 2 s and back, looping with no end.
		Hashtable args = iTween.Hash ("y", 0.3f, "time", 2, "space", "world", "looptype", iTween.LoopType.pingPong, "easeType", iTween.EaseType.easeInOutQuad);
		iTween.MoveBy (this.gameObject, args);
	}

	public void performMissionCompleteFlight()
	{
		transform.rotation = Quaternion.Euler (0.0f, 0.0f, 0.0f);

		// The animator is fetched only here, so the check in Update does nothing until the flight
		// starts.
		animator = GetComponent(typeof(Animator)) as Animator;
		animator.SetTrigger ("Fly");
	}

	void addEngineFire()
	{
		foreach (Transform child in GetComponentsInChildren<Transform>())
		{
			if (child.name.Equals("Nozzle")) {
				GameObject fire = Instantiate(engineFirePrefab) as GameObject;
				fire.transform.SetParent(child);
				fire.transform.localPosition = new Vector3(-0.004f, 0, 0);
				fire.gameObject.layer = 8;
			}
		}

		// add mesh collider for all meshes
		foreach (MeshRenderer mesh in GetComponentsInChildren<MeshRenderer>()) {
			// Colliders are added only on this path, so without an engine fire prefab the ship's
			// meshes get none.
			mesh.gameObject.AddComponent<MeshCollider>().sharedMesh = mesh.gameObject.GetComponent <MeshFilter> ().mesh;
		}
	}

	void Update()
	{
		if (animator != null)
		{
			if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.Completed"))
			{
				// After DestroyImmediate, ship compares equal to null, so flightCompleted runs
				// once even though the state check stays true.
				if (ship != null && part2Controller != null) 
				{
					DestroyImmediate (ship.gameObject);
					part2Controller.flightCompleted();
				}
			}
		}
	}
}
