/*
 * Each frame reapplies a fixed position, scale and rotation to this transform, choosing world or
 * parent-local space for each, or leaving it alone when Off.
 */
using UnityEngine;

public class ResetTransform : MonoBehaviour 
{
	public enum ResetMode {
		Off,
		Global,
		Local
	}

	public ResetMode resetPosition;
	public ResetMode resetScale;
	public ResetMode resetRotation;

	public Vector3	position = Vector3.zero;
	private Vector3 scale = Vector3.one;
	private Quaternion	rotation = Quaternion.identity;

	void Update ()
	{ 
		if(resetPosition == ResetMode.Global)
		{
			transform.position = position;
		}else if(resetPosition == ResetMode.Local)
		{
			transform.localPosition = position;
		}

		if(resetScale == ResetMode.Global)
		{
			// Global scale divides out the parent's scale: under an unrotated parent of scale 2
			// the vector becomes (0.5,0.5,0.5), so the child's world scale ends up 1.
			Vector3 parentScale = transform.parent != null ? transform.parent.InverseTransformVector(Vector3.one) : Vector3.one;
			parentScale.Scale(scale);
			transform.localScale = parentScale;
		}else if(resetScale == ResetMode.Local)
		{
			transform.localScale = scale;
		}

		if(resetRotation == ResetMode.Global)
		{
			transform.rotation = rotation;
		}else if(resetRotation == ResetMode.Local)
		{
			transform.localRotation = rotation;
		}
	}
}
