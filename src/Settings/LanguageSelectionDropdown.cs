/*
 * Lists the languages of a LanguageSettingsObject in a dropdown and maps each locale to an option
 * index. Save turns the selected option into a locale region, stores that region in the player
 * profile, switches the strings controller's language and rebuilds the labels in the new language.
 * Load selects the option for the stored region.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Utils;
using RenmeVia.Utils;
using Settings.Languages;
using Controller;
namespace Settings {
    public class LanguageSelectionDropdown: MonoBehaviour {
        [SerializeField]
        private TMP_Dropdown settingsDropdown;
        [SerializeField]
        private LanguageSettingsObject languageSettingsPresets;
        private Dictionary<string, int> localToIndex = new();

        private bool dontLocalizeLanguageInDropdown = false;
        public void Init() {
            var labels = new List<string>();
            int index = 0;
            foreach (var setting in languageSettingsPresets.languages) {
                var locale = setting.availableLanguages
                    .GetLocaleFromLanguage().Item2;
                // Each locale is recorded once, at the count of distinct locales seen so far. When
                // all locales are distinct, that count equals the option position. Rebuilding from
                // Save keeps the existing entries.
                if (!localToIndex.ContainsKey(locale)) {
                    localToIndex.Add(locale, index);
                    index++;
                }

                var languageNameKey =
                    "Ui.Languages." + setting
                        .availableLanguages
                        .GetLanguageNameKeyFromLanguage();
                // Two lookups are made. The language name key gives a string, and that string is
                // looked up again as a key to get the label shown.
                var localeCodeKey =
                    MonoSingleton<StringsController>.Instance.GetStringOrDefault(languageNameKey);
                labels.Add(
                    MonoSingleton<StringsController>.Instance.GetStringOrDefault(localeCodeKey)); // localize
            }
            settingsDropdown.ClearOptions();
            settingsDropdown.AddOptions(labels);
        }

        public void ToggleEnglishLanguageLabels() {
            dontLocalizeLanguageInDropdown =
                !dontLocalizeLanguageInDropdown;
        }

        public void Save() {
            var language = languageSettingsPresets.languages[settingsDropdown.value]
                .availableLanguages;
            var region = language.GetLocaleFromLanguage().Item2;
            Global.CampaignStateManager.Instance.PlayerProfileState
                .languageRegion =
                region;
            MonoSingleton<StringsController>.Instance.UpdateLanguageAndRefresh(language);
            Init();
        }

        public void Load() {
            // A region absent from the map makes the dictionary indexer throw, so Init must have
            // run first. Assigning value directly, rather than without notify, fires the
            // dropdown's change listeners.
            var index =
                localToIndex[Global.CampaignStateManager.Instance
                    .PlayerProfileState.languageRegion];
            settingsDropdown.value = index;
        }
    }
}
