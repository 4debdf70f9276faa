/*
 * Spins the object about one random axis, chosen at start, at speed degrees per second.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{

    Vector3 dir;
    public float speed = 20f;
    void Start()
    {
        dir = Random.onUnitSphere;
    }

    void Update()
    {
        transform.Rotate(dir, Time.deltaTime * speed);
    }
}
