/*
 * Spins three circle images at different speeds and directions while _isRotating is set, and
 * pulses their transparency every frame regardless. startRotating turns the animator off so it
 * cannot override the rotations; stopRotating turns it back on and switches it from intro to
 * outro.
 */
using UnityEngine;
using UnityEngine.UI;

public class DroidSpinner : MonoBehaviour
{

	public Transform circle1;  
	public Transform circle2;
	public Transform circle3;
	public Animator animator;

	private bool _isRotating = false; 
	private Image circle1Image;
	private Image circle2Image;
	private Image circle3Image;

	private float rotateSpeed = 16;

	void Start()
	{
		circle1Image = circle1.GetComponent<Image>();
		circle2Image = circle2.GetComponent<Image>();
		circle3Image = circle3.GetComponent<Image>();
	}

	void Update()
	{
		if (_isRotating) {			
			// About world Z at 17.6, -16 and 19.2 degrees per second respectively.
			circle1.Rotate(Vector3.forward * Time.deltaTime * 1.1f * rotateSpeed, Space.World);
			circle2.Rotate(Vector3.forward * Time.deltaTime * -1 * rotateSpeed, Space.World);
			circle3.Rotate(Vector3.forward * Time.deltaTime * 1.2f * rotateSpeed, Space.World);
		}

		// Alpha runs from 0.5 to 1 and back, one full cycle every two seconds.
		Color color = new Color(1, 1, 1, 0.5f + Mathf.PingPong(Time.time * 0.5f, 0.5f));
		circle1Image.color = color;
		circle2Image.color = color;
		circle3Image.color = color;
	}

	internal void startRotating()
	{
		_isRotating = true;
		animator.enabled = false;
	}

	public void stopRotating()
	{
		animator.enabled = true;
		animator.SetBool("outro", true);
		animator.SetBool("intro", false);
	}
}
