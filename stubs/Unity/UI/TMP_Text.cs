// Stand-in for Unity's TextMeshPro package (TMPro): TMP_Text, TextMeshProUGUI and the text enums; text state, no glyphs are built.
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

        /// <summary>The text as shown: rich-text tags stripped.</summary>
        public string GetParsedText() { return Parse(text); }

        string Parse(string s)
        {
            return Tag.Replace(s ?? "", "");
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
