// Stand-in for the tween plug-ins (LeanTween, iTween): the easing curves they share, t and result 0..1.
using System;

internal static class Easing
{
    const double Back = 1.70158;

    public static float InQuad(float t) { return t * t; }
    public static float OutQuad(float t) { return t * (2 - t); }
    public static float InOutQuad(float t) { return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t); }
    public static float OutCubic(float t) { float u = 1 - t; return 1 - u * u * u; }
    public static float InQuint(float t) { return t * t * t * t * t; }
    public static float OutQuint(float t) { float u = 1 - t; return 1 - u * u * u * u * u; }
    public static float InOutSine(float t) { return (float)(0.5 - 0.5 * Math.Cos(Math.PI * t)); }
    public static float OutCirc(float t) { float u = t - 1; return (float)Math.Sqrt(Math.Max(0, 1 - u * u)); }
    public static float OutExpo(float t) { return t >= 1 ? 1 : (float)(1 - Math.Pow(2, -10 * t)); }

    public static float OutBack(float t)
    {
        double u = t - 1;
        return (float)(1 + u * u * ((Back + 1) * u + Back));
    }

    public static float OutElastic(float t)
    {
        if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
        const double period = 0.3;
        return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4) * (2 * Math.PI) / period) + 1);
    }
}
