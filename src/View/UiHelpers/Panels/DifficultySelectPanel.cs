/*
 * Lets the player pick a difficulty preset and confirm it. Start builds one button per preset. A
 * press highlights the pressed button, plays that preset's sound, shows its details and enables
 * confirm. Confirm saves the choice to the player profile, copies the preset's settings into the
 * campaign difficulty state, updates GameController and either starts the tutorial or goes
 * straight to the default interaction mode. Details text overflows through two linked text
 * components, with font, size, margin and wrapping adjusted for Arabic and Korean whenever the
 * language changes.
 */
using System.Collections.Generic;
using ArabicSupport;
using Controller;
using Data;
using Framework;
using Global;
using Model.State;
using SoundManager;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers;

namespace View.UiHelpers.Panels
{
    public class DifficultySelectPanel : MonoSingleton<DifficultySelectPanel>
    {
        [SerializeField] private StringLookup titleText;
        [SerializeField] private StringLookup approachText;
        [SerializeField] private StringLookup detailsTitleText;
        [SerializeField] private StringLookup detailsText;
        [SerializeField] private TextMeshProUGUI detailsTextLinkedOne;
        [SerializeField] private TextMeshProUGUI detailsTextLinkedTwo;
        [SerializeField] private StringLookup settingsCanBeChangedText;
        [SerializeField] private StringLookup confirmButtonText;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Transform difficultyButtonsParent;
        [SerializeField] private DifficultySelectButton difficultySelectButtonPrefab;
        /// <summary>
        /// The list order defines the index saved as presetIndex, the order of the buttons and
        /// which entry of buttonSelectionSounds each preset plays.
        /// </summary>
        [SerializeField] private List<Settings.Difficulty.DifficultySettingsObject> presets;

        [SerializeField] private Color disabledButtonColour;

        [SerializeField]
        private GameObject difficultyDetailsHolder;

        private Vector4 defaultMargin = new Vector4(0, 0, 0, 0);

        /// <summary>
        /// Offsets applied to the first linked details component when the language is Korean.
        /// </summary>
        private Vector4 koreanMargin = new Vector4(0, -45, -90, 0);
        
        private float defaultTextDescriptionSize = 32f;
        
        private float koreanTextSize = 26f;

        /// <summary>
        /// Matched to presets by index; a preset with no sound at its index plays nothing.
        /// </summary>
        [SerializeField] SoundManager.EffectSoundBank[] buttonSelectionSounds;
        
        
        Settings.Difficulty.DifficultySettingsObject _chosenDifficulty;

        /// <summary>
        /// Stays false until a difficulty button is pressed; Update uses it to grey out and disable
        /// the confirm button.
        /// </summary>
        bool _canPressConfirmButton;

        List<DifficultySelectButton> _difficultyButtons;

        private RectTransform _rectTransform;

        private RectTransform _safeArea;
        private CanvasScaler _canvasScaler;

        StringsController stringsController;

        /// <summary>
        /// The language event is subscribed only if a StringsController instance exists at Awake.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            stringsController = MonoSingleton<StringsController>.Instance;
            if (stringsController != null)
            {
                stringsController.LanguageChanged += OnLanguageChanged;
            }
        }

        void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            _canvasScaler = GetComponentInParent<CanvasScaler>();
            _safeArea = (RectTransform) _rectTransform.parent;
            
            titleText.UpdateKeyAndRefresh("Ui.MenuContent.DifficultySelect.Title");
            approachText.UpdateKeyAndRefresh("Ui.MenuContent.DifficultySelect.Approach");
            settingsCanBeChangedText.UpdateKeyAndRefresh("Ui.MenuContent.DifficultySelect.SettingsCanBeChanged");
            confirmButtonText.UpdateKeyAndRefresh("Ui.Basics.Confirm");
            detailsTitleText.UpdateKeyAndRefresh("Ui.MenuContent.DifficultySelect.DetailsTitle");

            // The details text starts empty and its holder hidden until a preset is chosen.
            detailsText.UpdateKeyAndRefresh("");
            difficultyDetailsHolder.SetActive(false);


            // Existing children are cleared so that only the buttons built here, one per preset
            // and in preset order, remain.
            difficultyButtonsParent.DestroyChildren();
            _difficultyButtons = new List<DifficultySelectButton>();
            foreach (Settings.Difficulty.DifficultySettingsObject preset in presets)
            {
                DifficultySelectButton button = Instantiate(difficultySelectButtonPrefab, difficultyButtonsParent);
                button.Init(preset);
                _difficultyButtons.Add(button);
            }  
            
            UpdateLocalizedFonts();
        }

        void OnDestroy()
        {
            // Unsubscribes only when a StringsController instance still exists.
            if (MonoSingleton<StringsController>.TryGetInstance(out var stringsController))
            {
                stringsController.LanguageChanged -= OnLanguageChanged;
            }
        }

        public void PressDifficultyButton(DifficultySelectButton pressedButton)
        {
            if (_difficultyButtons != null && _difficultyButtons.Count > 0)
            {
                foreach (DifficultySelectButton difficultyButton in _difficultyButtons)
                {
                    difficultyButton.ShowSelectionBorder(difficultyButton == pressedButton);
                }
            }

            _chosenDifficulty = pressedButton.difficultySettingsObject;

            // For example, the third preset has index 2 and plays buttonSelectionSounds[2] only
            // when that array has at least three entries.
            int difficultyIndex = presets.IndexOf(_chosenDifficulty);
            if (difficultyIndex >= 0 && difficultyIndex < buttonSelectionSounds.Length)
            {
                SoundManager.EffectSoundBankExtenstions.Play(buttonSelectionSounds[difficultyIndex]);
            }

            _canPressConfirmButton = true;

            difficultyDetailsHolder.SetActive(true);

            UpdateDifficultyDescriptionLocalization();
        }

        /// <summary>
        /// Does nothing before a preset is chosen, so a language change at that point only
        /// refreshes fonts.
        /// </summary>
        void UpdateDifficultyDescriptionLocalization()
        {
            if (detailsText == null || _chosenDifficulty == null)
            {
                return;
            }

            var textComponent = detailsText.GetComponent<TextMeshProUGUI>();
            // The description comes from the preset's ToString, and for Arabic it is passed
            // through ArabicFixer before display.
            string text = _chosenDifficulty.ToString();
            if (stringsController.IsArabic)
            {
                text = ArabicFixer.Fix(text);
            }
            textComponent.text = text;
        }

        /// <summary>
        /// SetUpFont returns the component to keep using, so each one is reassigned before the
        /// overflow chain main → first linked → second linked is wired up.
        /// </summary>
        void UpdateLocalizedFonts()
        {
            var textComponent = detailsText.GetComponent<TextMeshProUGUI>();
            textComponent = stringsController.SetUpFont(textComponent);
            detailsTextLinkedOne = stringsController.SetUpFont(detailsTextLinkedOne);
            detailsTextLinkedTwo = stringsController.SetUpFont(detailsTextLinkedTwo);
            textComponent.linkedTextComponent = detailsTextLinkedOne;
            detailsTextLinkedOne.linkedTextComponent = detailsTextLinkedTwo;
            SetForKorean(textComponent);
        }

        /// <summary>
        /// Korean uses 26-point text, the Korean margin and no word wrapping on the first linked
        /// component; every other language gets 32 points and zero margin.
        /// </summary>
        void SetForKorean(TextMeshProUGUI detailsMain)
        {
            detailsMain.fontSize = stringsController.IsKorean ? koreanTextSize : defaultTextDescriptionSize;
            detailsTextLinkedOne.fontSize = stringsController.IsKorean ? koreanTextSize : defaultTextDescriptionSize;
            detailsTextLinkedOne.margin = stringsController.IsKorean ? koreanMargin : defaultMargin;
            detailsTextLinkedOne.enableWordWrapping = !stringsController.IsKorean;
            detailsTextLinkedTwo.linkedTextComponent = stringsController.IsKorean ? null : detailsTextLinkedTwo;
        }

        void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            UpdateDifficultyDescriptionLocalization();
            UpdateLocalizedFonts();
        }

        /// <summary>
        /// The confirm button's colour and interactable flag are reapplied every frame from
        /// _canPressConfirmButton.
        /// </summary>
        void Update()
        {
            if (!_canPressConfirmButton)
            {
                confirmButton.GetComponent<Image>().color = disabledButtonColour;
                confirmButton.interactable = false;
            }
            else
            {
                confirmButton.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.tabSelectedColor;
                confirmButton.interactable = true;
            }

            float leftSide = -44f;

            // The width offset is forced to -44 every frame, overwriting any other change to
            // sizeDelta.x.
            _rectTransform.sizeDelta = _rectTransform.sizeDelta.WithX(leftSide);
        }

        public void PressConfirmButton()
        {
            // The confirm button is only interactable after a preset has been picked, so IndexOf
            // finds the chosen preset here.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.presetIndex = presets.IndexOf(_chosenDifficulty);
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.hasSelectedDifficulty = true;
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();

            UpdateCampaignStateWithChosenDifficulty(presets.IndexOf(_chosenDifficulty));

            MonoSingleton<GameController>.Instance.UpdateWithDifficultySetting();

            // The tutorial mode is entered only for a profile that has not played the tutorial and
            // has tutorials enabled. Otherwise the default mode is used and
            // TriggerEndOfTutorial(true) runs right after StartTutorial.
            if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedTutorial && MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableTutorials)
            {
                MonoSingleton<GameController>.Instance.ChangeInteractionMode<Lib.InteractionModes.
                    TutorialInteractionMode>(true);
                MonoSingleton<TutorialController>.Instance.StartTutorial();
                MonoSingleton<TutorialPanel>.Instance.Hide();
            }
            else
            {
                MonoSingleton<GameController>.Instance.ChangeInteractionMode<Lib.InteractionModes.
                    DefaultInteractionMode>(true);
                MonoSingleton<TutorialController>.Instance.StartTutorial();
                MonoSingleton<TutorialPanel>.Instance.Hide();
                
                MonoSingleton<TutorialController>.Instance.TriggerEndOfTutorial(true);
            }
        }

        /// <summary>
        /// The dropdown is set to the preset index first. Each field is then read from
        /// SettingsHandler's slider or toggle of the same key. The preset's entries decide only
        /// which fields are copied, and fields whose key the preset lacks keep their old values.
        /// </summary>
        private void UpdateCampaignStateWithChosenDifficulty(int index)
        {
            MonoSingleton<Settings.DifficultyDropdown>.Instance.SetValue(index);

            DifficultyState campaignDifficultyState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState;

            foreach (Settings.SettingsInstance setting in _chosenDifficulty.difficultySettings)
            {
                if (setting.Key.Equals("StartingCurrency"))
                {
                    // The slider value is rounded to the nearest integer for the starting
                    // currency.
                    campaignDifficultyState.startingCurrency =
                        Mathf.RoundToInt(SettingsHandler.Instance.GetSetting<Settings.SliderSetting>("StartingCurrency")
                            .GetValue());
                }

                if (setting.Key.Equals("BuildingCostMultiplier"))
                {
                    campaignDifficultyState.buildingCostMultiplier =
                        SettingsHandler.Instance.GetSetting<Settings.SliderSetting>("BuildingCostMultiplier").GetValue();
                }

                if (setting.Key.Equals("AnimalHappinessGoalMultiplier"))
                {
                    campaignDifficultyState.animalHappinessGoalMultiplier =
                        SettingsHandler.Instance.GetSetting<Settings.SliderSetting>("AnimalHappinessGoalMultiplier")
                            .GetValue();
                }

                if (setting.Key.Equals("AnimalNeedsMultiplier"))
                {
                    campaignDifficultyState.animalNeedsMultiplier =
                        SettingsHandler.Instance.GetSetting<Settings.SliderSetting>("AnimalNeedsMultiplier").GetValue();
                }

                if (setting.Key.Equals("EnableRecyclingModeOnDefeat"))
                {
                    campaignDifficultyState.enableRecyclingModeOnDefeat = SettingsHandler.Instance
                        .GetSetting<Settings.ToggleSetting>("EnableRecyclingModeOnDefeat").GetValue();
                }

                if (setting.Key.Equals("EnableBuildingUnlocks"))
                {
                    campaignDifficultyState.enableBuildingUnlocks = SettingsHandler.Instance
                        .GetSetting<Settings.ToggleSetting>("EnableBuildingUnlocks").GetValue();
                }

                if (setting.Key.Equals("EnableTutorials"))
                {
                    campaignDifficultyState.enableTutorials = SettingsHandler.Instance
                        .GetSetting<Settings.ToggleSetting>("EnableTutorials").GetValue();
                }

                if (setting.Key.Equals("EnableZenMode"))
                {
                    campaignDifficultyState.enableZenMode = SettingsHandler.Instance
                        .GetSetting<Settings.ToggleSetting>("EnableZenMode").GetValue();
                }

                if (setting.Key.Equals("EnableHints"))
                {
                    campaignDifficultyState.enableHints = SettingsHandler.Instance
                        .GetSetting<Settings.ToggleSetting>("EnableHints").GetValue();
                }

                if (setting.Key.Equals("EnableAbilityPopupsAndTooltips"))
                {
                    campaignDifficultyState.enableAbilityBuildingPopups = SettingsHandler.Instance
                        .GetSetting<Settings.ToggleSetting>("EnableAbilityPopupsAndTooltips").GetValue();
                }
            }
        }
    }
}
