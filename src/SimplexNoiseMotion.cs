/*
 * Each frame places the object at a local offset whose direction comes from coherent noise sampled
 * over time. The offset is then scaled along local axes and along world axes.
 */
using UnityEngine;

public class SimplexNoiseMotion : MonoBehaviour
{
    private readonly SimplexNoiseGenerator gen = new SimplexNoiseGenerator();
    /// <summary>
    /// Each axis samples the noise at a different fixed offset, so the three components read
    /// different places in the noise field.
    /// </summary>
    private Vector3 axisOffsetX = new Vector3(113.0f, 7.0f, 21.0f);
    private Vector3 axisOffsetY = new Vector3(2.0f, -141.0f, 31.0f);
    private Vector3 axisOffsetZ = new Vector3(17.0f, -9.0f, 215.0f);
    private float timeOffset = 137.0f;

    public float timeScale = 1.0f;

    public int octaves = 1;
    public int multiplier = 25;
    public float lacunarity = 2.0f;
    public float persistence = 0.9f;

    public Vector3 globalScale = Vector3.one;
    public Vector3 localScale = Vector3.one;

    public float RandomComponent(Vector3 offset, float amplitude = 0.5f)
    {
        // A timeScale of zero freezes the motion.
        float time = timeOffset + Time.time * timeScale;

        return gen.coherentNoise(
            time + offset.x,
            time + offset.y,
            time + offset.z,
            octaves, multiplier, amplitude, lacunarity, persistence);
    }

    private Vector3 RandomVector()
    {
        return new Vector3(
            RandomComponent(axisOffsetX, 1.0f),
            RandomComponent(axisOffsetY, 1.0f),
            RandomComponent(axisOffsetZ, 1.0f)).normalized;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 positionChange = RandomVector();
        // localScale scales the direction along the object's local axes.
        positionChange.Scale(localScale);
        // The offset goes to world space, is multiplied component-wise by globalScale times the
        // inverse-transformed unit vector, then returns to local space.
        positionChange = transform.TransformVector(positionChange);
        Vector3 currentGlobalScale = globalScale;
        currentGlobalScale.Scale(transform.InverseTransformVector(Vector3.one));
        positionChange.Scale(currentGlobalScale);
        positionChange = transform.InverseTransformVector(positionChange);
        // The offset replaces localPosition each frame rather than adding to it, so the object
        // stays near its parent's origin.
        transform.localPosition = positionChange;
    }
}
