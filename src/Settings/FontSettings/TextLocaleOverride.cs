/*
 * Per-language text layout overrides: a default text size, plus groups of override values for font
 * size, region goal label widths, line spacing, character spacing and title size. Each group has
 * its own enable flag.
 */
using RenmeVia.PlatformHandlers;
using UnityEngine;

namespace Settings.FontSettings
{
    [CreateAssetMenu(fileName = "TextSizeLocalOverride",menuName = "Terra Nil/Settings/LocalFontSettings")]
    public class TextLocaleOverride : ScriptableObject
    {
        public AvailableLanguages language;
        public float defaultTextSize;

        public bool enableFontSizeOverride;
        public float overrideFontSize;
        
        public bool enableRegionGoalLabelWidthOverride;
        public float biomeTextWidth;
        public float animalTextWidth;
        public float climateTextWidth;
        
        public bool enableFontLineSpacingOverride;
        public float overrideLineSpacing;
        
        public bool enableCharSpacingOverride;
        public float overrideCharSpacing;
        
        public bool enableTitleSizeOverride;
        public float overrideTitleSize;
    }
}
