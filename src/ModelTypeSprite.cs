using System;
using UnityEngine;

/// <summary>
/// The connector sprite textures for one segment type, set in the inspector (SpriteSettings).
/// </summary>
[Serializable]
public struct ModelTypeSprite {
    public ModelSegmentType type;
    public Texture2D textureDefault;
    public Texture2D textureActive;
}
