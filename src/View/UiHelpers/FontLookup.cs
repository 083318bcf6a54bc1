/*
 * Swaps a TextMeshPro text's font for the one StringsController supplies for the current language,
 * keeping the same weight. Awake first records the weight from the name of the font asset the text
 * starts with, then asks for the font of that type and applies language-specific alignment and
 * spacing. The recording step is guarded so only its first call counts, which must happen before
 * the font is replaced. ReplaceWithUpdateRTLTextMesh lets callers swap the text for an
 * RTLTextMeshPro carrying the same properties.
 */
using Controller;
using RTLTMPro;
using RenmeVia.PlatformHandlers;
using RenmeVia.Utils;
using TMPro;
using UnityEngine;
using Utils;

namespace View.UiHelpers
{
    public class FontLookup : MonoBehaviour
    {
        public TextMeshProUGUI text { get; private set; }

        [SerializeField] private bool replaceArabic = true;

        [SerializeField] private TextAlignmentOptions arabicTextAlingment = TextAlignmentOptions.Right;

        [SerializeField] private bool centerAlignArabicText;

        public FontTypes BaseFontType => baseFontType;

        public bool ReplaceArabic => replaceArabic;

        private FontTypes baseFontType;
        /// <summary>
        /// This guards InitBaseFontType so a later call does not read the name of a font already
        /// replaced by InitFont.
        /// </summary>
        private bool hasCachedStartingFont;
        private TextAlignmentOptions defaultTextAlignment;

        private void Awake()
        {
            InitBaseFontType();
            InitFont();
        }
        
        public TextMeshProUGUI ReplaceWithUpdateRTLTextMesh()
        {
            if (!replaceArabic)
            {
                return text;
            }
            if (text != null && text is RTLTextMeshPro)
            {
                return text;
            }

            RefreshFontReference();
            
            // Properties are read before the old component goes. DestroyImmediate removes it
            // within this call so the new text component can be added to the same object.
            var textMeshProperties = TextMeshHelpers.GetTextMeshProperties(text);
            DestroyImmediate(text);
            
            text = gameObject.AddComponent<RTLTextMeshPro>();
            TextMeshHelpers.SetTextMeshProProperties(text, textMeshProperties);

            return text;
        }

        public void UpdateAlignment()
        {
            RefreshFontReference();
            
            text.alignment = MonoSingleton<StringsController>.Instance.IsArabic
                ? arabicTextAlingment
                : defaultTextAlignment;

            // For Arabic and Thai the character spacing is set to zero; other languages keep the
            // text's current spacing.
            if (MonoSingleton<StringsController>.Instance.IsArabic ||
                MonoSingleton<StringsController>.Instance.CurrentLanguage == AvailableLanguages.Thai)
            {
                text.characterSpacing = 0;
            }
        }

        public void InitBaseFontType()
        {
            if (hasCachedStartingFont)
            {
                return;
            }
            
            RefreshFontReference();
            
            baseFontType = GetFontTypeFromName(text.font.name);
            hasCachedStartingFont = true;

            defaultTextAlignment = text.alignment;
            // When centerAlignArabicText is set, Center overrides the serialized Arabic alignment.
            arabicTextAlingment = centerAlignArabicText ? TextAlignmentOptions.Center : arabicTextAlingment;
        }

        private void RefreshFontReference()
        {
            if (text == null)
            {
                text = GetComponent<TextMeshProUGUI>();
            }
        }

        private void InitFont()
        {
            if (text == null)
            {
                text = GetComponent<TextMeshProUGUI>();
            }

            var fontSettings = MonoSingleton<StringsController>.Instance.GetFontForType(baseFontType);
            if (fontSettings != null)
            {
                text.font = fontSettings;
                UpdateAlignment();
            }
            else
            {
                Debug.LogError($"[{nameof(FontLookup)}] Unable to get font for base type {baseFontType}");
            }
        }

        /// <summary>
        /// Checks run in order and the first substring match wins, so a font named "Georgia Bold"
        /// maps to Bold, not Handbook. A name that matches none logs an error and falls back to
        /// Medium.
        /// </summary>
        private FontTypes GetFontTypeFromName(string fontName)
        {
            fontName = fontName.ToLower();

            if (fontName.Contains("bold"))
            {
                return FontTypes.Bold;
            }

            if (fontName.Contains("medium"))
            {
                return FontTypes.Medium;
            }

            if (fontName.Contains("light"))
            {
                return FontTypes.Light;
            }

            if (fontName.Contains("georgia"))
            {
                return FontTypes.Handbook;
            }


            Debug.LogError($"[{nameof(FontLookup)}]: {transform.name} Unable to get font for base type from font {fontName}. Setting font type to default.");
            return FontTypes.Medium;
        }
    }
}
