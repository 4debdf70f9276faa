/*
 * Remaps a colour's CIE Lab lightness from an input range to an output range through a power
 * curve, keeping its hue and alpha.
 */
using ColorMine.ColorSpaces;
using UnityEngine;

public class LightnessLevelsColorTransformer : IColorTransformer {

    public float InputLow;
    public float InputHigh = 100;

    public float OutputLow;
    public float OutputHigh = 100;

    public float Bias;

    float _prevBias = float.MinValue;
    float _prevExponent;

    /// <summary>
    /// Cached as 2 to the power Bias and recomputed only when Bias changes, so Bias 1 gives 2 and
    /// Bias 0 gives 1, a straight mapping.
    /// </summary>
    public float Exponent {
        get {
            if (_prevBias != Bias) {
                _prevBias = Bias;
                _prevExponent = Mathf.Pow(2f, Bias);
            }
            return _prevExponent;
        }
    }

    public Color32 Transform(Color32 input) {
        var inputLab = new Rgb { R = input.r, G = input.g, B = input.b }.To<Lab>();
        // Lightness is clamped to 0..1 by the input range, raised to the exponent and spread over
        // the output range: with both ranges 0..100 and Bias 1, L 50 becomes 0.5, then 0.25, then
        // 25.
        inputLab.L = Mathf.Lerp(OutputLow, OutputHigh, Mathf.Pow(Mathf.InverseLerp(InputLow, InputHigh, (float)inputLab.L), Exponent));
        var transformed = inputLab.To<Rgb>();
        return new Color32((byte)Mathf.RoundToInt((float)transformed.R), (byte)Mathf.RoundToInt((float)transformed.G), (byte)Mathf.RoundToInt((float)transformed.B), input.a);
    }
}
