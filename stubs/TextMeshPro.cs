// Stand-in for TextMeshPro (TMPro), Unity's text package: text components that hold their text
// and settings, and a font that knows which characters it holds. Nothing is rendered.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        // Every character this font can draw.
        public string characters = "";

        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            return characters.IndexOf(character) >= 0;
        }
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
        public bool enableWordWrapping = true;
        public bool richText = true;
        public TMP_FontAsset font;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}
