/*
 * Spins three ring sprites about the world Z axis at different speeds and directions, and pulses
 * their shared transparency. Start caches each ring's SpriteRenderer, so Update depends on Start
 * having run.
 */
using UnityEngine;

public class MinifigSpinner : MonoBehaviour {

    public Transform circle1;
    public Transform circle2;
    public Transform circle3;

    private SpriteRenderer circle1Sprite;
    private SpriteRenderer circle2Sprite;
    private SpriteRenderer circle3Sprite;

    /// <summary>
    /// Base speed in degrees per second. Ring one turns at 1.1x (17.6), ring two at -16 (the
    /// opposite way), and ring three at 1.2x (19.2).
    /// </summary>
    private float rotateSpeed = 16.0f;
	
	void Start () {
        circle1Sprite = circle1.GetComponent<SpriteRenderer>();
        circle2Sprite = circle2.GetComponent<SpriteRenderer>();
        circle3Sprite = circle3.GetComponent<SpriteRenderer>();
	}
	
	void Update () {
        circle1.Rotate(Vector3.forward * Time.deltaTime * 1.1f * rotateSpeed, Space.World);
        circle2.Rotate(Vector3.forward * Time.deltaTime * -rotateSpeed, Space.World);
        circle3.Rotate(Vector3.forward * Time.deltaTime * 1.2f * rotateSpeed, Space.World);

        // PingPong(Time.time * 0.5, 0.5) climbs from 0 to 0.5 in one second and falls back in the
        // next, so alpha cycles between 0.5 and 1.0 every two seconds.
        var currentColor = new Color(1.0f, 1.0f, 1.0f, 0.5f + Mathf.PingPong(Time.time * 0.5f, 0.5f));
        circle1Sprite.color = currentColor;
        circle2Sprite.color = currentColor;
        circle3Sprite.color = currentColor;
	}
}
