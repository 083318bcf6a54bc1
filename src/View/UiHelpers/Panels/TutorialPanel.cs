/*
 * A single tutorial message panel whose title and body come from a tutorial key. ShowWithKey
 * remembers the key, picks which buttons to show, fills the texts, shows the panel and plays an
 * opening sound. It subscribes to language changes so that RefreshText rebuilds the texts from the
 * remembered key in the new language. The OK and skip handlers advance or end every tutorial
 * controller that reports itself in progress, and more than one can be affected by a single press.
 */
using Controller;
using Data;
using DG.Tweening;
using Framework;
using Model;
using SoundManager;
using UnityEngine;
using UnityEngine.UI;
using RenmeVia.PlatformHandlers;
using Utils;
using Utils.UiAnimation;

namespace View.UiHelpers.Panels
{
    public class TutorialPanel : MonoSingleton<TutorialPanel>
    {
        [SerializeField] public UiTweener panel;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button okButton;
        
        [SerializeField] private TMPro.TextMeshProUGUI panelTitle;
        [SerializeField] private TMPro.TextMeshProUGUI panelText;
        [SerializeField] private TMPro.TextMeshProUGUI okayButtonText;
        
        private StringLookup panelTitleStringLookup;
        private StringLookup panelTextStringLookup;
        private StringLookup okayButtonStringlookup;

        /// <summary>
        /// Null until ShowWithKey is first called; RefreshText builds all its lookup keys from it.
        /// </summary>
        private string mostRecentKey;

        public bool IsShown { get { return !panel.IsHidden; } }
        
        public override void Awake()
        {
            base.Awake();
            
            // Cache for performance
            panelTitleStringLookup = panelTitle.GetComponent<StringLookup>();
            // GetComponent returns null if the text object has no StringLookup, so each text needs
            // one in the scene.
            panelTextStringLookup = panelText.GetComponent<StringLookup>();
            okayButtonStringlookup = okayButtonText.GetComponent<StringLookup>();
            
            // Removed again in OnDestroy so the controller keeps no handler for a destroyed panel.
            StringsController.Instance.LanguageChanged += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            // Unsubscribes only when the strings controller can still be obtained.
            if (StringsController.TryGetInstance(out var instance))
                instance.LanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            RefreshText();
        }

        public void ShowWithKey(string key, bool showCloseButton, bool showOkButton)
        {
            // Cache this, so we can update the panel if the player changes language
            mostRecentKey = key;

            closeButton.gameObject.SetActive(showCloseButton);
            okButton.gameObject.SetActive(showOkButton);
             
            RefreshText();
            
            panel.Show();
            
            ScriptableObjectSingleton<AudioHolder>.Instance.tutorialPanelOpen.Play();
        }

        private void RefreshText()
        {
            okayButtonStringlookup.UpdateKeyAndRefresh("Ui.Basics.Ok");
            // A key such as "Build" produces "Ui.TutorialMessages.Build" for the body and
            // "Ui.TutorialMessages.BuildTitle" for the title.
            panelTextStringLookup.UpdateKeyAndRefresh("Ui.TutorialMessages." + mostRecentKey);
            panelTitleStringLookup.UpdateKeyAndRefresh("Ui.TutorialMessages." + mostRecentKey + "Title");
            
            // The tutorial counter text is localized as well, so it is refreshed along with the
            // panel when a controller exists.
            if (TutorialController.TryGetInstance(out var instance))
            {
                instance.RefreshCounterString();
            }
        }

        // Used for OK button
        public void HideAndIncrement()
        {
            panel.Hide();

            // These checks are independent, so every tutorial in progress advances one step.
            if (TutorialController.Instance.TutorialInProgress)
            {
                TutorialController.Instance.IncrementStep();
            }

            if (TutorialControllerClimate.ClimateTutorialInProgress)
            {
                TutorialControllerClimate.Instance.IncrementStep();
            }

            if (TutorialControllerAnimals.AnimalTutorialInProgress)
            {
                TutorialControllerAnimals.Instance.IncrementStep();
            }
        }

        // Used for close X button
        public void Hide()
        {
            panel.Hide();
        }

        public void SkipTutorial()
        {
            if (TutorialController.Instance.TutorialInProgress)
            {
                // The main tutorial's end is called with true; the other two take no argument.
                TutorialController.Instance.TriggerEndOfTutorial(true);
            }
            
            if (TutorialControllerClimate.ClimateTutorialInProgress)
            {
                TutorialControllerClimate.Instance.TriggerEndOfTutorial();
            }
            
            if (TutorialControllerAnimals.AnimalTutorialInProgress)
            {
                TutorialControllerAnimals.Instance.TriggerEndOfTutorial();
            }
        }
    }
}
