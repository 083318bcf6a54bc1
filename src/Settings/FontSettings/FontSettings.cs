/*
 * Asset listing per-language font groups, plus fallback fonts by type. GetFonts fills each group's
 * map from its Resources paths. The unload methods release font assets for groups that are not
 * needed, with any group containing English always kept. Unload clears a group's map after
 * releasing its assets, so the group must be loaded again before it can be used.
 */
using System;
using System.Collections.Generic;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using View.UiHelpers;

namespace Settings.FontSettings
{
    [Serializable]
    [CreateAssetMenu(fileName = "FontSettings", menuName = "Terra Nil/Settings/FontSettings")]
    public class FontSettings : ScriptableObject
    {
        public SerializableDictionary<FontTypes, TMP_FontAsset> fallbackFont = new SerializableDictionary<FontTypes, TMP_FontAsset>();
        
        public List<FontLanguageSetting> fontLanguages;

        string rootPath = "Assets/Fonts/Resources/";
        string assetType = ".asset";

        void GetPaths()
        {
        }

        /// <summary>
        /// Same as FontLanguageSetting.LoadFonts, except that empty paths are logged and skipped
        /// before Resources.Load is tried.
        /// </summary>
        void GetFonts()
        {
            foreach (var fontLanguage in fontLanguages)
            {
                fontLanguage.fontTypes = new SerializableDictionary<FontTypes, TMP_FontAsset>();
                foreach (var fontType in fontLanguage.fontTypePaths.Keys)
                {
                    var pathStub = fontLanguage.fontTypePaths[fontType];
                    if (pathStub == string.Empty)
                    {
                        Debug.LogError($"{nameof(FontSettings)} Was unable to load a {fontType} font.");
                        continue;
                    }

                    var font = Resources.Load<TMP_FontAsset>(pathStub);

                    if (font == null)
                    {
                        Debug.LogError($"{nameof(FontSettings)} Was unable to load a font asset at the path {pathStub}.");
                        continue;
                    }
                            
                    fontLanguage.fontTypes.Add(fontType, font);                    
                }
            }
        }

        void UnloadFontAssets()
        {
            foreach (var fontLanguage in fontLanguages)
            {
                // Releases every group whose language list lacks English.
                if(!fontLanguage.languages.Contains(AvailableLanguages.English))
                    Unload(fontLanguage);
            }
        }

        /// <summary>
        /// Keeps groups that contain the current language or English. With French current, a French
        /// group and an English group stay, while a Japanese-only group is unloaded.
        /// </summary>
        public void UnloadFonts(AvailableLanguages currentLanguage)
        {
            foreach (var fontLanguage in fontLanguages)
            {
                if(!fontLanguage.languages.Contains(currentLanguage) 
                    && !fontLanguage.languages.Contains(AvailableLanguages.English))
                    Unload(fontLanguage);
            }
            
            // Also releases any other asset no longer referenced. The returned AsyncOperation is
            // not awaited here.
            Resources.UnloadUnusedAssets();
        }
        
        /// <summary>
        /// Unloads each non-null font, then empties the map so stale references to unloaded assets
        /// are not kept.
        /// </summary>
        void Unload(FontLanguageSetting fontLanguage)
        {
            foreach (var font in fontLanguage.fontTypes.Values)
            {
                if(font != null)
                    Resources.UnloadAsset(font);
            }            
            
            fontLanguage.fontTypes.Clear();
        }
    }
}
