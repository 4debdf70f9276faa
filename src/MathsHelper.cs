/*
 * Provides static helpers for linear remapping, a there-and-back interpolation between vectors,
 * and cubic and quadratic Bezier evaluation on single floats.
 */
using UnityEngine;

public class MathsHelper
{
    public static float Map(float x, float in_min, float in_max, float out_min, float out_max)
    {
        // Linear remap that does not clamp, so inputs outside the range extrapolate. For example,
        // Map(5, 0, 10, 0, 100) gives 50. If in_min equals in_max, the float division by zero
        // gives infinity or NaN.
        return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
    }

    /// <summary>
    /// Map the specified x, out_min, out_max.
    /// Considering x is a value between 0 and 1
    /// </summary>
    public static float Map01(float x, float out_min, float out_max)
    {
        return x * (out_max - out_min) / (1.0f - 0.0f) + out_min;
    }

    public static Vector3 MapVector3 (float progress, Vector3 from, Vector3 to)
    { 
        return new Vector3(
            Map01 (progress, from.x, to.x),
            Map01 (progress, from.y, to.y),
            Map01 (progress, from.z, to.z)
        );
    }

    public static Vector3 MapVector3Loop(float progress, Vector3 from, Vector3 to)
    {
        // The first half of progress goes from "from" to "to" at double speed, and the second half
        // comes back. For example, progress 0.75 gives newProgress 0.5, the midpoint on the return
        // leg. Every call writes a log line.
        if (progress < 0.5)
        {
            Debug.Log("progress1 : " + (progress * 2f));
            return new Vector3(
                Map01(progress * 2f, from.x, to.x),
                Map01(progress * 2f, from.y, to.y),
                Map01(progress * 2f, from.z, to.z)
            );
        }
        else
        {
            float newProgress = (progress -0.5f) * 2f;
            Debug.Log("progress2 : " + newProgress);
            return new Vector3(
                Map01 (newProgress, to.x, from.x),
                Map01 (newProgress, to.y, from.y),
                Map01 (newProgress, to.z, from.z)
                );
        }
    }

    public static float CurveBezier (float t, float start, float c1, float c2, float end)
    {
        // The cubic Bezier written as a polynomial in t. The coefficients sum to end, so t=1 gives
        // end and t=0 gives start.
        float cubicTerm = (end - 3.0f * c2 + 3.0f * c1 - start) * t * t * t;
        float quadraticTerm = (3.0f * c2 - 6.0f * c1 + 3.0f * start) * t * t;
        float linearTerm = (3.0f * c1 - 3.0f * start) * t;
        float constantTerm = (start);

        return cubicTerm + quadraticTerm + linearTerm + constantTerm;
    }

    public static float QuadBezier (float t, float start, float c1, float end)
    {
        float u = 1f - t;
        float tt = t * t;
        float uu = u * u;

        // The Bernstein form. For example, t=0.5 weights start, c1 and end as 0.25, 0.5 and 0.25.
        return start * uu + 2f * c1 * u * t + end * tt;
    }
}
