/*
 * Serializable struct bundling a prefab, connector sprites, and default and active configure
 * textures.
 */
using System;
using Common.Game;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public struct SpriteSettings {
    public GameObject prefab;
    public ModelTypeSprite[] connectorTextures;
    public Texture2D configureTextureDefault;
    public Texture2D configureTextureActive;
}
