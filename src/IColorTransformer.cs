using UnityEngine;

/// <summary>
/// Maps one colour to another (e.g. LightnessLevelsColorTransformer before palette matching).
/// </summary>
public interface IColorTransformer {
    Color32 Transform(Color32 input);
}
