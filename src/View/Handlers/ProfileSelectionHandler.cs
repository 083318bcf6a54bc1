/*
 * Drives the profile screen's language picker and decides, on each load of the menu, whether that
 * screen is shown or skipped. Awake builds the language lists from the settings asset. Start
 * either shows the panel (first time this session) or reloads the profile named in
 * LoadedProfileName and hides it. The left and right buttons step a wrapping index over those
 * lists, and each step applies the language at once to the active profile and the string tables.
 * UpdateAllProfileLanguages later copies the chosen locale into every stored profile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Data;
using Model;
using View;
using View.Audio;
using CoroutineUtils = Framework.CoroutineUtils;
using TMPro;
using Model.State;
using Global;
using View.UiHelpers;
using View.UiHelpers.Panels;
using Controller;
using RenmeVia.Utils;
using RenmeVia.PlatformHandlers;
using View.Handlers;
using Material = UnityEngine.Material;
using Settings.Languages;
using SoundManager;
using Menus;

namespace View.Handlers
{
    public class ProfileSelectionHandler : MonoSingleton<ProfileSelectionHandler>
    {
        [SerializeField]
        private ProfileSelectSaveSlot[] saveSlots;
        [SerializeField]
        private Button undoLanguageChangeButton;
        [SerializeField]
        private Button rightButton;
        [SerializeField]
        private Button leftButton;
        [SerializeField]
        private TextMeshProUGUI languageText;
        [SerializeField]
        private LanguageSettingsObject languageSettings;

        /// <summary>
        /// Maps each distinct locale string to a counter that only advances when a locale is first
        /// seen, so GetSavedIntForFirstProfile can turn a saved languageRegion back into an index.
        /// </summary>
        private Dictionary<string, int> localToIndex = new Dictionary<string, int>();
        /// <summary>
        /// One display name per settings entry, in settings order, so an index here selects the
        /// same entry in languageSettings.languages.
        /// </summary>
        private List<string> languageNames = new List<string>();
        /// <summary>
        /// Locale string that is written to profiles; holds this default until SetupIndex or
        /// UpdateLanguage replaces it.
        /// </summary>
        private string languageLocalToSave = "US";

        /// <summary>
        /// Static, so it survives reloading the menu scene; Start passes it to
        /// LoadAndAssignPlayerProfile on every visit after the first.
        /// </summary>
        public static string LoadedProfileName;
        /// <summary>
        /// Static as well: once Show has run, later Starts in the same session take the
        /// reload-and-hide branch instead.
        /// </summary>
        private static bool _hasProfileBeenSelectedOnce = false;
        private bool _isProfileSwitchingEnabled = false;
        public bool IsProfileSwitchingEnabled => _isProfileSwitchingEnabled;

        private int currentLanguageIndex;
        private string currentLanguage;

        public string LanguageLocalToSave => languageLocalToSave;

        public override void Awake()
        {
            base.Awake();
            // assign button clicks
            if (rightButton != null)
            {
                rightButton.onClick.AddListener(OnRightButtonPressed);
            }
            if (leftButton != null)
            {
                leftButton.onClick.AddListener(OnLeftButtonPressed);
            }
            // Built in Awake so the lists exist before Start calls Show, which reads them via
            // SetupIndex.
            SetUpLanguages();
        }
        // Start is called before the first frame update
        void Start()
        {
            _isProfileSwitchingEnabled = true;
            // Show sets the static flag, so this branch is taken only once per session.
            if (!_hasProfileBeenSelectedOnce)
            {//First time a profile has been selected
                Show();
            }
            else //not the first time
            {
                CampaignStateManager.Instance.LoadAndAssignPlayerProfile(LoadedProfileName);
                Hide(); //This is to hide the save slots after if the player went back to main menu and look for a save
            }
            CampaignStateManager campaignState = CampaignStateManager.Instance;
            // Every slot is populated on both branches, including when the panel has just been
            // hidden.
            foreach (var saveSlot in saveSlots)
            {
                saveSlot.Populate();
            }
            undoLanguageChangeButton.gameObject.SetActive(false);
        }
        public void Show()
        {
            _hasProfileBeenSelectedOnce = true;
            SetupIndex();
            UpdateLanguage();
            gameObject.SetActive(true);
        }
        /// <summary>
        /// Refreshes the main menu and settings before deactivating, so they reflect the profile
        /// Start has just loaded.
        /// </summary>
        public void Hide()
        {
            MainMenuHandler.Instance.RefreshButtons();
            SettingsHandler.Instance.InitSettings();
            gameObject.SetActive(false);
        }

        private void OnRightButtonPressed()
        {
            UpdateIndex(1);
            UpdateLanguage();
        }
        private void OnLeftButtonPressed()
        {
            UpdateIndex(-1);
            UpdateLanguage();
        }
        private void UpdateIndex(int next)
        {
            // Wraps in both directions: with 5 languages, index 4 + 1 gives 5 % 5 = 0, and index 0
            // - 1 gives -1 (C# keeps the sign), which the check below turns into 4.
            currentLanguageIndex = (currentLanguageIndex + next) % languageNames.Count;
            if (currentLanguageIndex < 0) {
                currentLanguageIndex = languageNames.Count - 1;
            }
            currentLanguage = languageNames[currentLanguageIndex];
            languageText.text = currentLanguage;
        }

        private void SetupIndex()
        {
            // Starts from the language of the first saved profile with a known locale, or index 0
            // when none match.
            currentLanguageIndex = GetSavedIntForFirstProfile();
            currentLanguage = languageNames[currentLanguageIndex];
            languageText.text = currentLanguage;

            AvailableLanguages setlanguage = languageSettings.languages[currentLanguageIndex].availableLanguages;
            languageLocalToSave = setlanguage.GetLocaleFromLanguage().Item2;
        }

        private int GetSavedIntForFirstProfile()
        {
            foreach (var saveSlot in saveSlots)
            {
                // Slots are looked up by their position among siblings, e.g. the first child loads
                // profile "0".
                string savenumber = saveSlot.transform.GetSiblingIndex().ToString();
                PlayerProfileState state = CampaignStateManager.Instance.LoadProfileByName(savenumber);
                if (state != null)
                {
                    //got a state we should check if the localisation exist, if it does we select the first found
                    if (localToIndex.TryGetValue(state.languageRegion, out int value))
                    {
                        // The first slot, in array order, whose locale is known wins; slots with
                        // no saved state are skipped.
                        return value;
                    }
                }
            }
            return 0;
        }
        private void UpdateLanguage()
        {
            AvailableLanguages setlanguage = languageSettings.languages[currentLanguageIndex].availableLanguages;
            languageLocalToSave = setlanguage.GetLocaleFromLanguage().Item2;
            // Writes the locale straight into the currently loaded profile state, then reloads
            // strings for the chosen language.
            CampaignStateManager.Instance.PlayerProfileState.languageRegion = languageLocalToSave;
            StringsController.Instance.UpdateLanguageAndRefresh(setlanguage, true, false);
        }

        public void UpdateAllProfileLanguages()
        {
            foreach (ProfileSelectSaveSlot saveSlot in saveSlots)
            {
                // Here the slot's GameObject name, not its sibling index, is used as the profile
                // name.
                string profileName = saveSlot.transform.name;
                PlayerProfileState state = CampaignStateManager.Instance.LoadProfileByName(profileName);
                if (state != null)
                {
                    state.languageRegion = languageLocalToSave;
                    // Each existing profile is saved on its own; empty slots are left untouched.
                    CampaignStateManager.Instance.SaveSingleProfile(state);
                }
            }
        }

        private void SetUpLanguages()
        {
            languageNames.Clear(); 
            int globalIndex = 0;
            foreach (var language in this.languageSettings.languages) 
            {
                string langString = language.availableLanguages.GetLocaleFromLanguage().Item2;
                // A repeated locale keeps its first index and does not advance the counter, though
                // its name is still added below.
                if (!localToIndex.ContainsKey(langString))
                {
                    localToIndex.Add(langString, globalIndex);
                    globalIndex++;
                }
                string languageNameKey = $"Ui.Languages.{language.availableLanguages.GetLanguageNameKeyFromLanguage()}";
                string languageRegionString =  StringsController.Instance.GetStringOrDefault(languageNameKey);
                if (language.availableLanguages == AvailableLanguages.Arabic) 
                {
                    // Only Arabic names go through ArabicFixer before being added to the list.
                    languageRegionString = ArabicSupport.ArabicFixer.Fix(languageRegionString);
                }
                languageNames.Add(StringsController.Instance.GetStringOrDefault($"{languageRegionString}"));
            }
        }
    }
}
