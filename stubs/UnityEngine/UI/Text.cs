// Stand-in for the Unity engine: Text (UnityEngine.UI), TextGenerator, TextGenerationSettings,
// the text enums and Font's members. Glyphs are measured with one fixed advance per character
// (a share of the font size), so sizes and line breaks are plain arithmetic on the text.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public partial struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;

        public int advance { get; set; }
    }

    public partial class Font
    {
        // Horizontal advance of one character at a font size.
        internal static int Advance(char c, int size)
        {
            return c == '\n' ? 0 : Mathf.CeilToInt(size * 0.55f);
        }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            // Every character is reported as found and measured at once, whether or not
            // RequestCharactersInTexture ran. In Unity, this returns false for a character that is
            // not yet in the font texture.
            info = new CharacterInfo();
            info.index = ch;
            info.size = size;
            info.style = style;
            info.advance = Advance(ch, size);
            return true;
        }
    }

    public partial struct UIVertex
    {
        public Vector3 position;
    }

    public partial struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public bool richText;
        public TextAnchor textAnchor;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public sealed partial class TextGenerator
    {
        static readonly Regex s_Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        readonly List<UIVertex> m_Verts = new List<UIVertex>();

        public TextGenerator()
        {
        }

        public TextGenerator(int initialCapacity)
        {
            m_Verts.Capacity = initialCapacity * 4;
        }

        // Four vertices (a quad) per character, newlines and spaces included.
        public IList<UIVertex> verts
        {
            get { return m_Verts; }
        }

        public int lineCount { get; private set; }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Verts.Clear();
            List<string> lines = Lines(str, settings);
            lineCount = lines.Count;
            float lineHeight = LineHeight(settings);
            Vector2 extents = settings.generationExtents;
            float left = -settings.pivot.x * extents.x;
            float top = (1f - settings.pivot.y) * extents.y;
            int anchor = (int)settings.textAnchor;
            float blockHeight = lines.Count * lineHeight;
            top -= (extents.y - blockHeight) * (anchor / 3) * 0.5f;
            for (int l = 0; l < lines.Count; l++)
            {
                string line = lines[l];
                float x = left + (extents.x - Width(line, settings.fontSize)) * (anchor % 3) * 0.5f;
                float yTop = top - l * lineHeight;
                for (int i = 0; i < line.Length; i++)
                {
                    float advance = Font.Advance(line[i], settings.fontSize);
                    AddQuad(x, yTop - lineHeight, x + advance, yTop);
                    x += advance;
                }
            }
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            float width = 0f;
            foreach (string line in Lines(str, settings))
            {
                width = Mathf.Max(width, Width(line, settings.fontSize));
            }
            return width;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            return Lines(str, settings).Count * LineHeight(settings);
        }

        void AddQuad(float xMin, float yMin, float xMax, float yMax)
        {
            m_Verts.Add(new UIVertex { position = new Vector3(xMin, yMax, 0f) });
            m_Verts.Add(new UIVertex { position = new Vector3(xMax, yMax, 0f) });
            m_Verts.Add(new UIVertex { position = new Vector3(xMax, yMin, 0f) });
            m_Verts.Add(new UIVertex { position = new Vector3(xMin, yMin, 0f) });
        }

        static float LineHeight(TextGenerationSettings settings)
        {
            return settings.fontSize * (settings.lineSpacing == 0f ? 1f : settings.lineSpacing);
        }

        static float Width(string line, int fontSize)
        {
            float width = 0f;
            foreach (char c in line)
            {
                width += Font.Advance(c, fontSize);
            }
            return width;
        }

        // The lines as laid out: rich text tags removed; with wrapping, a line breaks before a
        // word that would pass the width (a word longer than the width is cut).
        static List<string> Lines(string str, TextGenerationSettings settings)
        {
            string text = str ?? "";
            if (settings.richText)
            {
                text = s_Tags.Replace(text, "");
            }
            List<string> lines = new List<string>();
            float maxWidth = settings.generationExtents.x;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && maxWidth > 0f;
            foreach (string paragraph in text.Split('\n'))
            {
                if (!wrap)
                {
                    lines.Add(paragraph);
                    continue;
                }
                StringBuilder line = new StringBuilder();
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Width(candidate, settings.fontSize) > maxWidth)
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                        candidate = word;
                    }
                    while (candidate.Length > 1 && Width(candidate, settings.fontSize) > maxWidth)
                    {
                        int fit = Mathf.Max(1, Mathf.FloorToInt(maxWidth / Font.Advance('x', settings.fontSize)));
                        lines.Add(candidate.Substring(0, fit));
                        candidate = candidate.Substring(fit);
                    }
                    line.Clear();
                    line.Append(candidate);
                }
                lines.Add(line.ToString());
            }
            return lines;
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }

        public int resizeTextMaxSize { get; set; } = 40;

        public float lineSpacing { get; set; } = 1f;

        public bool supportRichText { get; set; } = true;

        public TextAnchor alignment { get; set; }

        public HorizontalWrapMode horizontalOverflow { get; set; }

        // Width of the longest line, unwrapped.
        public virtual float preferredWidth
        {
            // The generator's width is returned as it is. Unity's Text divides it by
            // pixelsPerUnit, so the two agree only where that factor is 1.
            get { return new TextGenerator().GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)); }
        }

        // Height of the lines as wrapped in the current width.
        public virtual float preferredHeight
        {
            get
            {
                Vector2 extents = new Vector2(rectTransform == null ? 0f : rectTransform.rect.width, 0f);
                // Like preferredWidth, this height is not divided by pixelsPerUnit, as it is in
                // Unity's Text.
                return new TextGenerator().GetPreferredHeight(m_Text, GetGenerationSettings(extents));
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            TextGenerationSettings settings = new TextGenerationSettings();
            settings.font = font;
            settings.fontSize = fontSize;
            settings.fontStyle = fontStyle;
            settings.lineSpacing = lineSpacing;
            settings.richText = supportRichText;
            settings.textAnchor = alignment;
            settings.horizontalOverflow = horizontalOverflow;
            settings.generationExtents = extents;
            settings.pivot = rectTransform == null ? new Vector2(0.5f, 0.5f) : rectTransform.pivot;
            return settings;
        }
    }

    public static partial class LayoutUtility
    {
        // The preferred width of the layout components on the object (its Text), 0 without one.
        public static float GetPreferredWidth(RectTransform rect)
        {
            // Only a Text component is consulted, and only its preferred width. In Unity, the
            // highest-priority value over every active ILayoutElement on the object is used, and
            // the result is never less than its min width.
            Text text = rect.GetComponent<Text>();
            return text != null && text.isActiveAndEnabled ? text.preferredWidth : 0f;
        }
    }
}
