// Stand-in for Unity's font and text-measuring types (Font, CharacterInfo, TextGenerator, TextGenerationSettings, TextMesh enums): no glyphs, a fixed metric (wide characters one em, others 0.55 em).
using System;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public int fontSize { get; set; } = 14;

        // Advance in pixels of character c at the given size (0 = the font's own size).
        internal static int Advance(char c, int size)
        {
            if (c == '\n' || c == '\r') return 0;
            bool wide = c >= 0x1100 && (c <= 0x115F || c >= 0x2E80 && c <= 0xA4CF || c >= 0xAC00 && c <= 0xD7A3 || c >= 0xF900 && c <= 0xFAFF || c >= 0xFE30 && c <= 0xFE4F || c >= 0xFF00 && c <= 0xFF60 || c >= 0xFFE0 && c <= 0xFFE6);
            return wide ? size : (int)Math.Round(size * 0.55f);
        }

        /// <summary>
        /// The body is empty, so nothing is rendered or cached, unlike Unity, which renders the
        /// requested characters into the font texture.
        /// </summary>
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }

        /// <summary>
        /// Always returns true here, with an advance from the fixed metric, whereas Unity returns
        /// false for a character that has not yet been requested into the texture.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            if (size <= 0) size = fontSize;
            info = new CharacterInfo { index = ch, size = size, style = style, advance = Advance(ch, size) };
            return true;
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public class TextGenerator
    {
        const float LineHeight = 1.15f;   // line height in ems

        /// <summary>
        /// settings.richText is ignored, so markup tags add to the width, whereas Unity leaves them
        /// out when richText is set.
        /// </summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float widest = 0f;
            foreach (string line in Lines(str, settings, false)) widest = Math.Max(widest, Width(line, settings));
            return widest;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            int lines = Lines(str, settings, true).Length;
            float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            return lines * Size(settings) * LineHeight * spacing;
        }

        static int Size(TextGenerationSettings s) { return s.fontSize > 0 ? s.fontSize : s.font != null ? s.font.fontSize : 14; }
        static float Width(string line, TextGenerationSettings s) { float w = 0f; foreach (char c in line) w += Font.Advance(c, Size(s)); return w; }

        // Splits at line breaks and, when wrapping inside the extents, at the width of the extents.
        static string[] Lines(string str, TextGenerationSettings s, bool wrap)
        {
            string[] hard = (str ?? "").Replace("\r", "").Split('\n');
            float max = s.generationExtents.x;
            if (!wrap || s.horizontalOverflow != HorizontalWrapMode.Wrap || max <= 0f) return hard;
            var lines = new System.Collections.Generic.List<string>();
            foreach (string line in hard)
            {
                int start = 0;
                float w = 0f;
                for (int i = 0; i < line.Length; i++)
                {
                    float a = Font.Advance(line[i], Size(s));
                    if (w + a > max && i > start) { lines.Add(line.Substring(start, i - start)); start = i; w = 0f; }
                    w += a;
                }
                lines.Add(line.Substring(start));
            }
            return lines.ToArray();
        }
    }
}
