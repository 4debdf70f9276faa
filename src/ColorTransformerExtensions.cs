/*
 * Lets any Color32 transformer take a float Color and return one, converting implicitly both ways.
 */
using UnityEngine;

public static class ColorTransformerExtensions {

    public static Color Transform(this IColorTransformer transformer, Color input) {
        return transformer.Transform((Color32)input);
    }
}
