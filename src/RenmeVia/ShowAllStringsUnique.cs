/*
 * Fills a text label with every distinct character found in the current language's string table.
 * The label is rebuilt when a button is clicked and whenever the StringsController reports a
 * language change. Both hooks are removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Data;
using Settings.Languages;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RenmeVia;

public class ShowAllStringsUnique : MonoBehaviour
{
    [SerializeField]
    private LanguageSettingsObject languageSettings;
    [SerializeField]
    private StringLookup stringLookup;

    [SerializeField]
    private Button refreshButton;

    StringsController stringsController;

    private void Awake()
    {
        if (refreshButton != null)
        {
            refreshButton.onClick.AddListener(RefreshText);
        }

        // The controller is stored only when found, so OnDestroy unsubscribes only if this
        // subscription actually happened.
        if (StringsController.TryGetInstance(out stringsController))
        {
            stringsController.LanguageChanged += OnLanguageChanged;
        }
    }


    private void OnDestroy()
    {
        if (refreshButton != null)
        {
            refreshButton.onClick.RemoveListener(RefreshText);
        }

        if (stringsController != null)
        {
            stringsController.LanguageChanged -= OnLanguageChanged;
        }
    }

    private void OnLanguageChanged(AvailableLanguages newlanguage) => RefreshText();

    private void RefreshText()
    {
        if (stringLookup != null)
        {
            stringLookup.text.text = GetAllUniqueCharacters();
        }
    }

    private string GetAllUniqueCharacters()
    {
        foreach (var language in languageSettings.languages)
        {
            // Only the entry for the current language is parsed; if no entry matches, the label is
            // set to an empty string.
            if (StringsController.Instance.CurrentLanguage == language.availableLanguages)
            {
                // The language's TSV string table is parsed, and only the translated values are
                // joined, not the keys.
                LanguageTSVReader languageTSVReader = new LanguageTSVReader(language.stringTable.text);
                string allTranslations = string.Empty;

                foreach (KeyValuePair<string, string> kvPair in languageTSVReader.Translations)
                {
                    allTranslations += kvPair.Value;
                }

                // The HashSet drops repeats, e.g. the values "aba" and "bc" join to "ababc",
                // leaving a, b and c; the output order follows HashSet enumeration.
                return new HashSet<char>(allTranslations).Aggregate(string.Empty, (current, character) => current + character);
            }
        }

        return string.Empty;
    }
    
}
