// Stand-in for Unity's TextMeshPro package (TMPro): TMP_Text, TextMeshProUGUI, TMP_FontAsset and the text enums; text state and a size estimate, no glyphs are built.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }

    /// <summary>Text with its style. Glyphs are not drawn: the mesh stays empty and captures list texts instead.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex Tag = new Regex("<[^<>]*>");
        /// <summary>Rough advance of an average glyph, in font sizes.</summary>
        const float GlyphWidth = 0.55f, LineHeight = 1.2f;

        string textValue = "";

        public virtual string text { get { return textValue; } set { textValue = value ?? ""; SetVerticesDirty(); } }
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        /// <summary>Extra space between characters in hundredths of an em.</summary>
        public float characterSpacing { get; set; }
        /// <summary>Extra space between lines in hundredths of an em.</summary>
        public float lineSpacing { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;

        /// <summary>The text as shown: rich-text tags stripped, upper-cased for FontStyles.UpperCase.</summary>
        public string GetParsedText() { return Parse(text); }

        string Parse(string s)
        {
            string plain = Tag.Replace(s ?? "", "");
            return (fontStyle & FontStyles.UpperCase) != 0 ? plain.ToUpperInvariant() : plain;
        }

        public float preferredWidth { get { return GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x; } }
        public float preferredHeight { get { return GetPreferredValues(text, rectTransform.rect.width, float.PositiveInfinity).y; } }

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
