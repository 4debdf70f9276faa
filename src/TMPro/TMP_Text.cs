using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace TMPro
{
    /// <summary>
    /// Processing is zero, so a default-initialised value reads as Processing.
    /// </summary>
    public enum Compute_DistanceTransform_EventTypes
    {
        Processing = 0x00,
        Completed = 0x01
    }

    public enum MaskingOffsetMode { Percentage, Pixel }

    /// <summary>
    /// MaskOff is zero, so an unset masking type means no mask.
    /// </summary>
    public enum MaskingTypes
    {
        MaskOff = 0x0,
        MaskHard = 0x1,
        MaskSoft = 0x2
    }
    
    public enum TagUnits { Pixels, FontUnits, Percentage }
    /// <summary>
    /// Overflow is the first member, so an unset field defaults to plain overflow.
    /// </summary>
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page }
    public enum TextRenderFlags { Render, DontRender, GetPreferredSizes }
    public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect }

    /// <summary>
    /// Character is zero, so a zeroed element counts as a character, not a sprite.
    /// </summary>
    public enum TMP_CharacterType { Character = 0x0, Sprite = 0x1 }

    /// <summary>
    /// Information about the Link.
    /// </summary>
    public struct TMP_LinkInfo
    {
        /// <summary>
        /// Hashcode of the ID for this link.
        /// </summary>
        public int hashCode;

        /// <summary>
        /// The index of the first character of the link in the text string.
        /// </summary>
        public int firstCharacterIndex;

        /// <summary>
        /// The index of the last character of the link in the text string.
        /// </summary>
        public int lastCharacterIndex;

        /// <summary>
        /// The number of characters that make up the text for this link.
        /// </summary>
        public int characterCount;

    }


    public struct TMP_PageInfo
    {
        /// <summary>
        /// The index of the first character on this page.
        /// </summary>
        public int firstCharacterIndex;

        /// <summary>
        /// The index of the last character on this page.
        /// </summary>
        public int lastCharacterIndex;

        public float ascender;

        public float baseLine;

        public float descender;
    }

    /// <summary>
    /// Structure containing the information about the Sprite used as either prefix or suffix to the text container.
    /// </summary>
    public struct TMP_SpriteInfo
    {
        public int spriteIndex;

        public int characterIndex;

        public int vertexIndex;
    }

    /// <summary>
    /// Mutable struct. Changes made to a copy, such as a List element or a property's return value,
    /// do not reach the original.
    /// </summary>
    public struct TMP_Vertex
    {
        public Vector3 position;

        public Vector2 uv;

        public Vector2 uv2;

        /// <summary>
        /// Color32 holds each channel as a byte from 0 to 255, not a float from 0 to 1.
        /// </summary>
        public Color32 color;

        public Vector3 normal;

        public Vector4 tangent;
    }

    /// <summary>
    /// Structure containing attributes of formatting tags like <b> and <a name="tagAttributes">.
    /// </summary>
    public struct TagAttribute
    {
        /// <summary>
        /// The index of the first character of the tag.
        /// </summary>
        public int startIndex;

        /// <summary>
        /// The length of the tag.
        /// </summary>
        public int length;

        /// <summary>
        /// Hashcode of the tag.
        /// </summary>
        public int hashCode;
    }
}
