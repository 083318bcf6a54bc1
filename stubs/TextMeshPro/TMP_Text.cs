// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro: keep the string and every style value they are given; text info is read from the string; nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected float m_wordSpacing;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_paragraphSpacing;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected float m_outlineWidth;
        [SerializeField] protected TMP_Text m_linkedTextComponent;

        TMP_TextInfo m_TextInfo;
        int m_TextInfoOwnerId;
        string m_TextInfoSource;
        Color m_TextInfoColor;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public virtual TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public float wordSpacing { get => m_wordSpacing; set => m_wordSpacing = value; }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public float paragraphSpacing { get => m_paragraphSpacing; set => m_paragraphSpacing = value; }
        public virtual Vector4 margin { get => m_margin; set => m_margin = value; }
        public float outlineWidth { get => m_outlineWidth; set => m_outlineWidth = value; }
        public TMP_Text linkedTextComponent { get => m_linkedTextComponent; set => m_linkedTextComponent = value; }

        /// <summary>Nothing is laid out, so no text is ever cut off.</summary>
        public bool isTextTruncated => false;

        /// <summary>Characters, lines and &lt;link&gt; ranges of the current text with rich-text tags removed
        /// (lines are the text's own line breaks: there is no font to wrap with). Rebuilt when the text changes.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_TextInfoOwnerId != GetInstanceID() || m_TextInfoSource != m_text || m_TextInfoColor != color) BuildTextInfo();
                return m_TextInfo;
            }
        }

        /// <summary>Vertex colours live only in textInfo.meshInfo; there is no mesh to push them to.</summary>
        public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        void BuildTextInfo()
        {
            m_TextInfoOwnerId = GetInstanceID();
            m_TextInfoSource = m_text;
            m_TextInfoColor = color;
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var linkText = new StringBuilder();
            string openLinkId = null;
            int openLinkStart = 0;
            int visible = 0;
            string s = m_text ?? string.Empty;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '<')
                {
                    int close = s.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        string tag = s.Substring(i + 1, close - i - 1);
                        if (tag.StartsWith("link", System.StringComparison.OrdinalIgnoreCase) && (tag.Length == 4 || tag[4] == '=' || tag[4] == ' '))
                        {
                            openLinkId = ParseTagValue(tag.Substring(4));
                            openLinkStart = chars.Count;
                            linkText.Clear();
                            i = close;
                            continue;
                        }
                        if (tag.Equals("/link", System.StringComparison.OrdinalIgnoreCase))
                        {
                            if (openLinkId != null)
                                links.Add(new TMP_LinkInfo { m_Id = openLinkId, m_Text = linkText.ToString(), linkTextfirstCharacterIndex = openLinkStart });
                            openLinkId = null;
                            i = close;
                            continue;
                        }
                        // Any tag that starts with a letter, a slash or '#' is dropped, so an
                        // unknown tag such as <foo> vanishes, while TextMeshPro shows tags it does
                        // not recognize as plain text.
                        if (tag.Length > 0 && (char.IsLetter(tag[0]) || tag[0] == '/' || tag[0] == '#'))
                        {
                            i = close;
                            continue;
                        }
                    }
                }
                if (openLinkId != null) linkText.Append(c);
                bool hasQuad = !char.IsWhiteSpace(c);
                chars.Add(new TMP_CharacterInfo { character = c, vertexIndex = hasQuad ? visible * 4 : 0, materialReferenceIndex = 0 });
                if (hasQuad) visible++;
            }

            int lines = 0;
            if (chars.Count > 0)
            {
                lines = 1;
                foreach (var ci in chars) if (ci.character == '\n') lines++;
            }

            var colors = new Color32[visible * 4];
            Color32 c32 = color;
            for (int v = 0; v < colors.Length; v++) colors[v] = c32;

            m_TextInfo = new TMP_TextInfo
            {
                lineCount = lines,
                characterInfo = chars.ToArray(),
                linkInfo = links.ToArray(),
                meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } },
            };
        }

        static string ParseTagValue(string rest)
        {
            rest = rest.Trim();
            if (rest.StartsWith("=")) rest = rest.Substring(1).Trim();
            if (rest.Length >= 2 && (rest[0] == '"' || rest[0] == '\'') && rest[rest.Length - 1] == rest[0])
                rest = rest.Substring(1, rest.Length - 2);
            return rest;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
