/*
 * A bundle of TextMeshPro text settings: content, font, colour, alignment, size, style, overflow,
 * wrapping, four spacing values, margin and auto-size. Being a struct, it is copied whole on
 * assignment.
 */
using TMPro;
using UnityEngine;

namespace View.UiHelpers
{
    public struct TextMeshProperties
    {
        public string currentText;
        public TMP_FontAsset font;
        public Color color;
        public TextAlignmentOptions alignment;
        public float size;
        public FontStyles fontStyle;
        public TextOverflowModes overflow;
        public bool wrapping;
        public float characterSpacing;
        public float wordSpacing;
        public float lineSpacing;
        public float paragraphSpacing;
        public Vector4 margin;
        public bool autoSize;
    }
}
