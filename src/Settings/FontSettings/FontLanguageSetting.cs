/*
 * Groups languages with a map from font type to a Resources path. LoadFonts turns the paths into
 * TMP font assets. The fontTypes map is rebuilt on every load, and only fonts that loaded are
 * added, so a missing asset leaves its type absent rather than null.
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
    public class FontLanguageSetting
    {
        public List<AvailableLanguages> languages;
        public SerializableDictionary<FontTypes, string> fontTypePaths;
        public SerializableDictionary<FontTypes, TMP_FontAsset> fontTypes = new SerializableDictionary<FontTypes, TMP_FontAsset>();

        public void LoadFonts()
        {
            // A fresh map drops references to fonts from an earlier load without unloading them.
            fontTypes = new SerializableDictionary<FontTypes, TMP_FontAsset>();

            foreach (var fontTypesKey in fontTypePaths.Keys)
            {
                if (fontTypePaths.TryGetValue(fontTypesKey, out var path))
                {
                    var font = Resources.Load<TMP_FontAsset>(path);

                    // Resources.Load returns null when nothing is found at the path, so the type
                    // is logged and left out.
                    if (font == null)
                    {
                        Debug.LogError($"{nameof(FontLanguageSetting)} Unable" +
                                       $" to load font at path {path}" +
                                       $" for type {fontTypesKey}");
                        continue;
                    }
                    
                    fontTypes.Add(fontTypesKey, font);
                }
            }
        }
    }
}
