// Stand-in for TMPro (TextMeshPro): TMP_Text and TextMeshProUGUI keep their text and style; preferred sizes are estimated.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex Tags = new Regex("<[^>]*>");

        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }

        /// <summary>Width of the longest line without rich-text tags, at half the font size per character.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines())
                    longest = Mathf.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight => string.IsNullOrEmpty(text) ? 0f : Lines().Length * fontSize * 1.2f;

        private string[] Lines() => Tags.Replace(text ?? "", "").Split('\n');
    }

    public class TextMeshProUGUI : TMP_Text { }
}
