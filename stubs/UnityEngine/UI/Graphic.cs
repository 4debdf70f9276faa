// Stand-in for the game engine (UnityEngine.UI): drawable widgets as plain state (no canvas rendering). The engine is a host and is not rebuilt.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { }

    // Geometry is never built here: the vertex types only carry the overridable members' signatures.
    public struct UIVertex { }

    public class VertexHelper
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Clear empties the helper's vertex and
        /// index lists.
        /// </summary>
        public void Clear() { }
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        // Set off (in a prefab or in code) for art that lies over the screen without taking touches (a vignette, a progress ring, a tip's message).
        [SerializeField] bool m_RaycastTarget = true;
        CanvasRenderer _canvasRenderer;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        static Material s_defaultMaterial;
        Material defaultMaterial
        {
            get { return s_defaultMaterial ?? (s_defaultMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (_canvasRenderer == null)
                {
                    _canvasRenderer = GetComponent<CanvasRenderer>();
                    if (_canvasRenderer == null) _canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return _canvasRenderer;
            }
        }

        // Fades end at once: no renderer animates them, the end state is what callers read.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var c = canvasRenderer.GetColor();
            canvasRenderer.SetColor(new Color(targetColor.r, targetColor.g, targetColor.b, useAlpha ? targetColor.a : c.a));
        }

        /// <summary>
        /// The screen point and camera are ignored, so there is no hit test against the rect.
        /// Unity's version also consults the raycast filters up the hierarchy, such as masks and
        /// canvas groups.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return m_RaycastTarget && isActiveAndEnabled; }
        public virtual void Rebuild(CanvasUpdate update) { }
        protected virtual void UpdateMaterial() { }
        protected virtual void UpdateGeometry() { }
        protected virtual void OnFillVBO(List<UIVertex> vbo) { }
        protected virtual void OnPopulateMesh(Mesh m) { }
        /// <summary>
        /// Only clears here. Unity's Graphic fills the helper with a quad of four vertices and two
        /// triangles spanning its rect.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Sprite overrideSprite { get { return _overrideSprite != null ? _overrideSprite : sprite; } set { _overrideSprite = value; } }
        Sprite _overrideSprite;
        public Type type { get; set; }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
        float _fillAmount = 1f;

        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

        // Sizes the rect to the sprite's pixel size.
        public void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null || rectTransform == null) return;
            rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture { get { return texture; } }

        // Sizes the rect to the texture's pixel size.
        public void SetNativeSize()
        {
            if (texture == null || rectTransform == null) return;
            rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }

        // Estimated from the character count at an average glyph width of half the font size.
        public float preferredWidth
        {
            get
            {
                var widest = 0;
                foreach (var line in m_Text.Split('\n')) widest = Mathf.Max(widest, line.Length);
                return widest * fontSize * 0.5f;
            }
        }

        public float preferredHeight
        {
            get
            {
                // Like the width, this is an estimate rather than Unity's glyph and line-spacing
                // measurement. Each line is fontSize tall, and a wrapped line holds width /
                // (fontSize / 2) characters. For example, with width 100 and fontSize 20, 10
                // characters fit per line, so a 25-character line takes 3 lines and gives a height
                // of 60.
                var width = rectTransform != null ? rectTransform.rect.width : 0f;
                var wrap = width > 0f && horizontalOverflow == HorizontalWrapMode.Wrap;
                var perLine = wrap ? Mathf.Max(1, (int)(width / (fontSize * 0.5f))) : 1;
                var lines = 0;
                foreach (var line in m_Text.Split('\n')) lines += !wrap || line.Length == 0 ? 1 : (line.Length + perLine - 1) / perLine;
                return lines * fontSize;
            }
        }
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperCenter = 1, MiddleLeft = 3, MiddleCenter = 4 }
    public enum HorizontalWrapMode { Wrap, Overflow }

    public class CanvasRenderer : Component
    {
        Color _color = Color.white;
        public void SetColor(Color color) { _color = color; }
        public Color GetColor() { return _color; }
        public void SetAlpha(float alpha) { _color.a = alpha; }
    }
}
