// Stand-in for the TextMeshPro plug-in: text components holding text, font, size and colour (no text rendering).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A font asset; plain, it holds no glyphs.</summary>
    public class TextMeshProFont : ScriptableObject
    {
    }

    /// <summary>3D text on a mesh in the scene.</summary>
    public class TextMeshPro : MonoBehaviour
    {
        public TextMeshProFont font;
        public float fontSize = 36f;
        public Color color = Color.white;
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : MaskableGraphic
    {
        public string text = string.Empty;
    }
}
