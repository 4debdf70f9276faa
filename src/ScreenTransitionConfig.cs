using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// One directional wipe of ScreenTransition: the pivot (in viewport units) and the angle of the
/// wipe edge move from start to stop over Duration seconds; Feather softens the edge and Invert
/// runs the wipe backwards.
/// </summary>
[Serializable]
public class ScreenTransitionConfig
{
    const float RANDOM_FEATHER = 0.1f;
    const float RANDOM_DURATION = 0.6f;
    const float RANDOM_TURN_MAX = Mathf.PI / 4f;

    public Vector2 PivotStart = new Vector2(0.5f, 0.5f);
    public Vector2 PivotStop = new Vector2(0.5f, 0.5f);
    public float AngleRadiansStart;
    public float AngleRadiansStop;
    public bool Invert;
    public float Feather = RANDOM_FEATHER;
    public float Duration = RANDOM_DURATION;

    /// <summary>
    /// A wipe from a random pivot toward another, at a random angle turning by at most 45 degrees.
    /// </summary>
    public static ScreenTransitionConfig RandomConfig()
    {
        var angle = Random.Range(0f, 2f * Mathf.PI);
        return new ScreenTransitionConfig {
            PivotStart = new Vector2(Random.value, Random.value),
            PivotStop = new Vector2(Random.value, Random.value),
            AngleRadiansStart = angle,
            AngleRadiansStop = angle + Random.Range(-RANDOM_TURN_MAX, RANDOM_TURN_MAX),
            Invert = Random.value < 0.5f,
            Feather = RANDOM_FEATHER,
            Duration = RANDOM_DURATION,
        };
    }
}
