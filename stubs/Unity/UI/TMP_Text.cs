// Stand-in for Unity's TextMeshPro package (TMPro): TMP_Text, TextMeshProUGUI and the text enums; text state and a size estimate, no glyphs are built.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Truncate = 3 }

    /// <summary>A font asset; the stand-in draws no glyphs, so it carries only its name.</summary>
    public class TMP_FontAsset : Object
    {
    }

    /// <summary>Text with its style. Glyphs are not drawn: the mesh stays empty and captures list texts instead.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex Tag = new Regex("<[^<>]*>");
        /// <summary>Rough advance of an average glyph, in font sizes.</summary>
        const float GlyphWidth = 0.55f, LineHeight = 1.2f;

        string textValue = "";

        public virtual string text { get { return textValue; } set { textValue = value ?? ""; SetVerticesDirty(); } }
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public FontStyles fontStyle { get; set; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public TMP_FontAsset font { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;

        /// <summary>The text as shown: rich-text tags stripped.</summary>
        public string GetParsedText() { return Parse(text); }

        string Parse(string s)
        {
            return Tag.Replace(s ?? "", "");
        }

        /// <summary>Estimated size of the text: each visible character is 0.55 of the font size wide (plus spacing),
        /// each line 1.2 high; with wrapping, lines longer than width break into more lines.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float advance = fontSize * (GlyphWidth + characterSpacing / 100f);
            bool wrap = textWrappingMode == TextWrappingModes.Normal && width > 0f && !float.IsInfinity(width);
            float widest = 0f;
            int lines = 0;
            foreach (string line in Parse(text).Split('\n'))
            {
                float w = line.Length * advance;
                int count = wrap && w > width ? Mathf.CeilToInt(w / width) : 1;
                lines += count;
                widest = Mathf.Max(widest, wrap ? Mathf.Min(w, width) : w);
            }
            float h = lines * fontSize * LineHeight + (lines - 1) * lineSpacing / 100f * fontSize;
            return new Vector2(widest, h);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
