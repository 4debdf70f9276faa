/*
 * Shifts a camera by a noise-driven shake vector just before it is culled and restores its local
 * position after it renders, so the shake shows up in the rendered image but not in the position
 * seen between frames. The vector blends a fresh random direction with a smooth direction sampled
 * from simplex noise over scaled time, then scales it by intensity. OnPreCull saves the position
 * and OnPostRender puts it back.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public Transform[] m_shakeWith = new Transform[0];

    public float intensity = 1f;

    public float simplexNoiseRatio = 0.9f;
    public float simplexNoiseSpeed = 25f;
    public int simplexNoiseOctaves = 3;

    public Camera m_camera;

    private Vector3 _originalPosition;
    private static readonly SimplexNoiseGenerator NOISE_GEN = new SimplexNoiseGenerator();
    private static readonly Vector3 AXIS_OFFSET_X = Vector3.left * 123;
    private static readonly Vector3 AXIS_OFFSET_Y = Vector3.up * 321;
    private static readonly Vector3 AXIS_OFFSET_Z = Vector3.back * 37;
    private static readonly Vector3 AXIS_OFFSET_W = Vector3.one * 812;

    protected Camera Camera
    {
        get
        {
            if (m_camera != null) return m_camera;
            if (GetComponent<Camera>() != null) return GetComponent<Camera>();
            return Camera.main;
        }
    }

    /// <summary>
    /// Lerp clamps the ratio, so 0 gives pure random jitter and 1 pure smooth noise; the default
    /// 0.9 takes 10% random and 90% smooth. The smooth part is a unit direction times a fourth
    /// noise channel (offset W) times 2.
    /// </summary>
    public static Vector3 GetShakeVector(float simplexNoiseSpeed = 25f, float simplexNoiseRatio = 0.9f, int simplexNoiseOctaves = 3, float intensity = 1f)
    {
        var time = Time.time * simplexNoiseSpeed;
        var random = SimpleRandomDirection() * Random.value;
        var smooth = SimplexRandomDirection(time, simplexNoiseOctaves) *
                     SimplexRandomAxis(time, AXIS_OFFSET_W, simplexNoiseOctaves) * 2f;
        return (Vector3.Lerp(random, smooth, simplexNoiseRatio)) * intensity;
    }

    private void OnPreCull()
    {
        // Saved each frame so OnPostRender undoes exactly this frame's offset and shakes never
        // accumulate.
        _originalPosition = this.Camera.transform.localPosition;
        var shakeVector = GetShakeVector(simplexNoiseSpeed, simplexNoiseRatio, simplexNoiseOctaves, intensity);
        this.Camera.transform.localPosition = this.Camera.transform.localPosition + shakeVector;
    }

    private static Vector3 SimpleRandomDirection()
    {
        return new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f).normalized;
    }

    private static Vector3 SimplexRandomDirection(float time, int simplexNoiseOctaves)
    {
        // Each axis samples the same noise at its own fixed offset, so the three components vary
        // independently.
        return new Vector3(SimplexRandomAxis(time, AXIS_OFFSET_X, simplexNoiseOctaves) - 0.5f,
            SimplexRandomAxis(time, AXIS_OFFSET_Y, simplexNoiseOctaves) - 0.5f,
            SimplexRandomAxis(time, AXIS_OFFSET_Z, simplexNoiseOctaves) - 0.5f).normalized;
    }

    private static float SimplexRandomAxis(float time, Vector3 offset, int simplexNoiseOctaves)
    {
        // Only the first coordinate moves with time; the offset's y and z pick a separate slice of
        // noise per axis.
        return NOISE_GEN.coherentNoise(time + offset.x, offset.y, offset.z, simplexNoiseOctaves, 25, 0.5f, 2f,
            0.9f);
    }

    private void OnPostRender()
    {
        this.Camera.transform.localPosition = _originalPosition;
    }
}
