// Stand-in for Unity's UI Text: holds the text and its settings; preferred sizes are measured by the stand-in TextGenerator.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        static readonly Regex RichTextTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        static readonly TextGenerator Layout = new TextGenerator();

        string m_Text = "";
        Font m_Font;
        int m_FontSize = 14;
        TextAnchor m_Alignment;
        HorizontalWrapMode m_HorizontalOverflow;
        bool m_BestFit;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }

        // unwrapped width; height wrapped at the current width (as Unity's layout asks)
        public float preferredWidth { get { return Layout.GetPreferredWidth(Shown(), GetGenerationSettings(Vector2.zero)); } }
        public float preferredHeight
        {
            get { return m_Text.Length == 0 ? 0f : Layout.GetPreferredHeight(Shown(), GetGenerationSettings(new Vector2(rectTransform.rect.width, 0f))); }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Unity fills these from the component and its canvas, best fit included, but this
            // stub fixes line spacing, rich text and scale factor and leaves best fit out.
            return new TextGenerationSettings
            {
                font = m_Font,
                fontSize = m_FontSize,
                color = color,
                lineSpacing = 1f,
                richText = true,
                scaleFactor = 1f,
                textAnchor = m_Alignment,
                horizontalOverflow = m_HorizontalOverflow,
                generationExtents = extents,
            };
        }

        // the characters shown: rich-text tags take no room
        string Shown() { return RichTextTag.Replace(m_Text, ""); }
    }
}
