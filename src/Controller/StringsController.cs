/*
 * Loads localized strings and fonts for the selected language and applies them to text.
 * Per-language text tables come from a settings asset, and the active font setting is the first
 * one listing the language. Switching language reloads the table, sets the current and default
 * thread cultures, refreshes every registered StringLookup and raises LanguageChanged. Lookups
 * fall back to the id itself and fonts to a fallback set, with errors logged. Helpers build
 * coloured type names and hover text, handling Arabic shaping, Thai adjustment and line breaks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ArabicSupport;
using Data;
using JetBrains.Annotations;
using Settings.FontSettings;
using Settings.Languages;
using RenmeVia.PlatformHandlers;
using RenmeVia.Utils;
using TMPro;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;
using View.UiHelpers;

namespace Controller
{
    public class StringsController : MonoSingleton<StringsController>
    {
        [SerializeField]
        private LanguageSettingsObject languages;

        [SerializeField]
        private FontSettings fonts;

        public TextAsset DefaultLanguageTSV;

        /// <summary>
        /// Holds the first table per language from the settings asset; languages without an entry
        /// use DefaultLanguageTSV.
        /// </summary>
        private Dictionary<AvailableLanguages, TextAsset> languageCodeStringTable = new();
        private LanguageTSVReader stringTable;

        /// <summary>
        /// Lookups refreshed on each language change. As a List, a lookup added twice is refreshed
        /// twice and needs two removals.
        /// </summary>
        private List<StringLookup> inGameStrings = new();

        /// <summary>
        /// Locale names passed to CultureInfo; a language missing here falls back to the default
        /// language's code.
        /// </summary>
        private Dictionary<AvailableLanguages, string> availableLanguagesLocaleCodes = new()
        {
            {AvailableLanguages.English, "en"}, {AvailableLanguages.French, "fr"}, {AvailableLanguages.Italian, "it"},
            {AvailableLanguages.German, "de"}, {AvailableLanguages.Spanish_ES, "es"}, {AvailableLanguages.Spanish_MX, "es-419"},
            {AvailableLanguages.Russian, "ru"}, {AvailableLanguages.Polish, "pl"}, {AvailableLanguages.Portuguese_PT, "pt-PT"},
            {AvailableLanguages.Portuguese_BR, "pt-BR" }, {AvailableLanguages.Japanese, "ja" }, {AvailableLanguages.Korean, "ko"},
            {AvailableLanguages.Chinese_Traditional, "zh-Hant"},{AvailableLanguages.Chinese_Simplified, "zh-Hans" },
            {AvailableLanguages.Turkish, "tr"},
            { AvailableLanguages.Arabic, "ar"},
            { AvailableLanguages.Thai, "th"}, {AvailableLanguages.Swedish, "sv"}
        };
        
        /// <summary>
        /// Never assigned in this class, so it keeps the enum's zero value.
        /// </summary>
        private AvailableLanguages defaultLanguage;

        private AvailableLanguages currentLanguage;

        public bool IsArabic => currentLanguage == AvailableLanguages.Arabic;

        public bool IsKorean => currentLanguage == AvailableLanguages.Korean;
        
        public bool IsTurkish => currentLanguage == AvailableLanguages.Turkish;

        public AvailableLanguages CurrentLanguage => currentLanguage;

        public event System.Action<AvailableLanguages> LanguageChanged;

        private FontLanguageSetting activeFontSetting;

        /// <summary>
        /// Here currentLanguage and defaultLanguage both still hold the enum's zero value, so fonts
        /// and table are set up for that language. InitLocalization must come first so SetLanguage
        /// can find its table.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            InitLocalization();
            SetUpFontForLanguage(currentLanguage);
            SetLanguage(defaultLanguage);
        }

        private void ActiveSceneChanged(Scene arg0, Scene arg1)
        {
           fonts.UnloadFonts(currentLanguage);
        }

        private void OnDestroy()
        {
            // Detaches ActiveSceneChanged, whose parameters match SceneManager.activeSceneChanged.
            SceneManager.activeSceneChanged -= ActiveSceneChanged;
        }

        #region Localization

        private void InitLocalization()
        {
            languageCodeStringTable.Clear();
            foreach (var language in languages.languages)
            {
                // Duplicate entries for a language are ignored, so the first one wins.
                if (!languageCodeStringTable.TryGetValue(language.availableLanguages, out var _))
                {
                    languageCodeStringTable.Add(language.availableLanguages, language.stringTable);
                }
            }
        }

        public void RefreshFonts()
        {
            // Forcing re-runs font setup, table load, string refresh and LanguageChanged even when
            // the language is unchanged.
            UpdateLanguageAndRefresh(currentLanguage, false, true);
        }

        private void SetUpFontForLanguage(AvailableLanguages targetLanguage)
        {
            // The first matching setting wins. If none lists the language, activeFontSetting keeps
            // its previous value, and GetFontForType needs it to have been set at least once.
            foreach (var fontLanguageSetting in fonts.fontLanguages)
            {
                if (fontLanguageSetting.languages.Contains(targetLanguage))
                {
                    activeFontSetting = fontLanguageSetting;
                    activeFontSetting.LoadFonts();
                    break;
                }
            }
            fonts.UnloadFonts(targetLanguage);
        }

        public void ForceUnloadFonts()
        {
            StartCoroutine(UnloadFontsDelayed());
        }

        private IEnumerator UnloadFontsDelayed()
        {
            // Each null yield resumes a frame later. The language is read when the unload runs,
            // not when it was requested.
            for (int i = 0; i < 5; i++)
            {
                yield return null;
            }

            fonts.UnloadFonts(currentLanguage);
        }

        public void UpdateLanguageAndRefresh(AvailableLanguages language, bool withNotify = true, bool force = false)
        {
            // Repeat calls for the current language do nothing unless forced.
            if (!force && (currentLanguage == language))
            {
                return;
            }

            SetUpFontForLanguage(language);
            SetLanguage(language);

            RefreshStrings();
            // Raised for every call that gets past the guard.
            LanguageChanged?.Invoke(language);
        }

        private void SetLanguage(AvailableLanguages language)
        {
            currentLanguage = language;

            stringTable = new LanguageTSVReader(GetStringTable(currentLanguage).text);
            CultureInfo culture = null;
            try
            {
                string localeCode = availableLanguagesLocaleCodes.GetDefault(currentLanguage);
                // Spanish_MX maps to "es-419". A language absent from the map uses the default
                // language's code, with "en-US" given to GetDefault as the last resort.
                if (string.IsNullOrEmpty(localeCode))
                    localeCode = availableLanguagesLocaleCodes.GetDefault(defaultLanguage, "en-US");
                
                culture = CultureInfo.GetCultureInfo(localeCode);
            }
            catch (Exception e)
            {
                // GetCultureInfo throws for names the runtime does not know; the error is logged
                // and en-US is used below.
                Debug.LogError(e);
            }
            if (culture == null)
                culture = CultureInfo.GetCultureInfo("en-US");

            if (culture != null)
            {
                Debug.Log($"Culture set to: {culture.Name}");
                // Changes number and date formatting for the current thread and the default
                // culture for other threads.
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
        }

        public TMP_FontAsset GetFontForType(FontTypes fontType)
        {
            // Lookup order: the active language's font, then the fallback font with an error log,
            // then null.
            if (activeFontSetting.fontTypes.TryGetValue(fontType, out var font) && font != null)
            {
                return font;
            }
            if (fonts.fallbackFont.TryGetValue(fontType, out var fallback) && fallback != null)
            {
                Debug.LogError($"{nameof(StringsController)} A fallback font was loaded for {currentLanguage} " +
                    $"Check the FontSettings asset is set up correctly.");
                return fallback;
            }

            Debug.LogError($"{nameof(StringsController)} was unable to find any fonts for {currentLanguage}. " +
                $"No font was returned. Check the FontSettings asset");

            return null;
        }

        public void AddStringLookup(StringLookup stringLookup)
        {
            inGameStrings.Add(stringLookup);
        }

        public void RemoveStringLookup(StringLookup stringLookup)
        {
            if (stringLookup == null)
            {
                return;
            }

            // Removes only the first occurrence.
            inGameStrings.Remove(stringLookup);
        }

        private void RefreshStrings()
        {
            foreach (var stringLookup in inGameStrings)
            {
                // Null entries are skipped rather than removed.
                if (stringLookup == null)
                {
                    continue;
                }
                stringLookup.Refresh();
            }
        }
        #endregion

        #region Text
        public TextAsset GetStringTable(AvailableLanguages language)
        {
            return languageCodeStringTable.TryGetValue(language, out var stringTable) ? stringTable : DefaultLanguageTSV;
        }

        public TextMeshProUGUI SetUpFont(TextMeshProUGUI textMeshPro, bool replaceRTL = true)
        {
            // The FontLookup is added and its base type initialised only once per object; later
            // calls reuse the stored base type.
            var fontLookup = textMeshPro.gameObject.GetComponent<FontLookup>();
            if (fontLookup == null)
            {
                fontLookup = textMeshPro.gameObject.AddComponent<FontLookup>();
                fontLookup.InitBaseFontType();
            }
            textMeshPro.font = GetFontForType(fontLookup.BaseFontType);
            fontLookup.UpdateAlignment();

            if (IsArabic & replaceRTL)
            {
                fontLookup.ReplaceWithUpdateRTLTextMesh();
            }

            // Returns the FontLookup's text rather than the argument, so callers should keep the
            // returned reference.
            return fontLookup.text;
        }

        /// <summary>
        /// Applies the medium font to a dropdown's caption and item text
        /// </summary>
        /// <param name="dropDown"></param>
        public void SetUpDropDownFont(TMP_Dropdown dropDown)
        {
            var font = GetFontForType(FontTypes.Medium);
            dropDown.itemText.font = font;
            dropDown.captionText.font = font;
        }

        public bool ContainsKey(string id)
        {
            return stringTable.ContainsId(id);
        }
        [NotNull]
        public string GetStringOrDefault(string id, bool fixArabic = false, bool returnKeyIfNotFound = true)
        {
            // A missing id returns the id itself, or an empty string, so the result is never null.
            if (!stringTable.TryGetTranslation(id, out var value))
            {
                return returnKeyIfNotFound ? id : "";
            }

            // Tables store line breaks as a backslash followed by n, so stored Line1\nLine2
            // becomes two lines.
            var fixedString = value.Replace("\\n", "\n");
            // Arabic shaping is opt-in per call, whereas the Thai adjustment always applies for
            // Thai.
            if (fixArabic && currentLanguage == AvailableLanguages.Arabic)
            {
                fixedString = ArabicFixer.Fix(fixedString);
            }

            if (currentLanguage == AvailableLanguages.Thai)
            {
                fixedString = ThaiFontAdjuster.Adjust(fixedString);
            }

            fixedString = fixedString.Replace('\u00A0', ' ');  //  Ensure non-breaking space replaced with normal space since unity can't measure them for some reason :(

            return fixedString;
        }

        public string GetColoredTypeString(Model.Type type)
        {
            var typeColors = MonoSingleton<ColorHandler>.Instance.GetColorsForType(type);
            if (typeColors != null)
            {
                var name = GetStringOrDefault($"Type.{type}.Name");
                // Uses the foreground colour. A RecyclingSilo type gives <color=#hex>name</color>,
                // with the name taken from Type.RecyclingSilo.Name.
                var typeColor = "#" + typeColors.Value.fGColor.ToHex();
                return $"<color={typeColor}>{name}</color>";
            }

            Debug.LogError($"No color configured for type {type}");
            // Returns null here, unlike GetStringOrDefault, so callers must handle it.
            return null;
        }

        public string GetTypeHoverString(string key, Model.Type type, GameplayTile tile)
        {
            var str = GetStringOrDefault(key);
            if (tile && tile.Building && type == Model.Type.RecyclingSilo)
            {
                // The cast expects the building behind a RecyclingSilo type to be that class; any
                // other class throws InvalidCastException.
                var recyclingSilo = (Model.Buildings.Tier3.RecyclingSilo)(tile.Building.UnderlyingBuilding);
                str = $"{str} " + string.Format(GetStringOrDefault("Building.RecyclingSilo.StoredResourcesTooltip"), recyclingSilo.storedResources);
            }
            // If tile is iso-state: make it visually clear in hover tool tip, since state ideal is so important!
            if (tile && tile.UnderlyingTile.isIdeal)
            {
                // Languages with alternative noun-adjective order get the green Ideal label after
                // the text; all others get it before.
                if (currentLanguage.IsAlternativeNounAdjectiveOrder())
                {
                    str = $"{str} <color=green>{GetStringOrDefault("Climate.EffectivenessRange.Ideal.Name")}</color>";
                }
                else
                {
                    str = $"<color=green>{GetStringOrDefault("Climate.EffectivenessRange.Ideal.Name")}</color> {str}";
                }
            }
            return str;
        }
        #endregion
    }
}
