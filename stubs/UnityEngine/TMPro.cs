// Stand-in for TextMesh Pro (TMPro): text components that keep their settings and measure text plainly.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center }

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing, enableWordWrapping = true, richText = true;
        public TextAlignmentOptions alignment;
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;

        // width: the longest line's visible characters (rich tags left out) × fontSize × 0.5; height: fontSize per line
        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = (richText ? Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, fontSize * lines.Length);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
