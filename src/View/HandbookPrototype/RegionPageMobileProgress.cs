/*
 * Shows a region's progress page with three counts and fill bars, each out of the mission's total:
 * biomes completed, animals ideally happy, and climate goals completed. SetupStringLookups binds
 * the three texts. Initialize sets the texture and page number, refreshes progress, and then locks
 * or unlocks the page. Every language change refreshes progress again, so the formatting follows
 * the new language. UpdateProgress reads the mission's completion data from the campaign's meta
 * progress and returns early when the manager, a lookup or a fill image is missing.
 */
using System;
using System.Collections.Generic;
using Framework;
using Global;
using Model;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace View.HandbookPrototype
{
    public class RegionPageMobileProgress : HandbookPage
    {
        public Region regionType = default;

        public Mission missionType = default;

        public Texture pageTexture = default;

        public TextMeshProUGUI biomes = default;
        public TextMeshProUGUI animals = default;
        public TextMeshProUGUI climate = default;

        public Image biomesFill = default;
        public Image animalFill = default;
        public Image climateFill = default;

        public GameObject progress = default;
        public GameObject filligree = default;
        public Texture[] lockedImages = default;
        public RawImage pageImage = default;
        public bool forceAppearLocked = false;

        private bool _isUnlocked = false;
        public bool IsUnlockedInGame => _isUnlocked || IsUnlocked() || HandbookHandler.AllUnlocked;

        private RawImage _pageImage;
        private TextMeshProUGUI _pageNumberText;

        /// <summary>
        /// In these languages, the animals count gets a leading newline, which puts it on its own
        /// line.
        /// </summary>
        List<AvailableLanguages> animalProgressLineBreak = new List<AvailableLanguages>()
        {
            AvailableLanguages.German, AvailableLanguages.Japanese, AvailableLanguages.Korean, AvailableLanguages.Swedish,
            AvailableLanguages.French, AvailableLanguages.Chinese_Simplified, AvailableLanguages.Chinese_Traditional
        };
        
        /// <summary>
        /// The same for the climate count, over a smaller set of languages.
        /// </summary>
        List<AvailableLanguages> climateProgressLineBreak = new List<AvailableLanguages>()
        {
            AvailableLanguages.Korean, AvailableLanguages.Chinese_Simplified, AvailableLanguages.Chinese_Traditional
        };

        StringLookup biomesStringLookup;
        StringLookup animalsStringLookup;
        StringLookup climateStringLookup;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            base.OnLanguageChanged(newLanguage);
            
            // Rebuilds the texts, so both the localized label and the line-break choice follow the
            // new language.
            UpdateProgress();
        }
        
        private void UpdateProgress()
        {
            var campaignStateManager = MonoSingleton<CampaignStateManager>.Instance;
            // Outside a campaign there is no data, so the texts and fills keep whatever they
            // already had.
            if (!campaignStateManager)
            {
                return;
            }

            // Skips when SetupStringLookups hasn't run yet, such as after an early language
            // change, or when a fill image is unassigned.
            if (biomesStringLookup == null || biomesFill == null || animalsStringLookup == null || animalFill == null || climateStringLookup == null || climateFill == null)
            {
                return;
            }
            
            // The texts show raw counts while fillAmount comes from the data's own progress
            // methods; for example, 3 of 5 biomes shows "3/5".
            var completionData = campaignStateManager.PlayerProfileState.metaProgressState.GetMissionCompletionData(missionType, true);
            biomesStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Biomes", $"{completionData.biomesCompleted.Count}/{completionData.biomesAll.Count}");
            biomesFill.fillAmount = completionData.GetBiomesProgress();

            String formattedAnimalProgress =
                AddLineBreakForProgress(animalProgressLineBreak, $"{completionData.animalsIdealHappy.Count}/{completionData.animalsAll.Count}");
            animalsStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Animals", formattedAnimalProgress);
            animalFill.fillAmount = completionData.GetAnimalsProgress();

            String formattedClimateProgress =
                AddLineBreakForProgress(climateProgressLineBreak, $"{completionData.climateCompleted.Count}/{completionData.climateAll.Count}");
            climateStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Climate", formattedClimateProgress);
            climateFill.fillAmount = completionData.GetClimateProgress();
        }

        protected override void SetupStringLookups()
        {
            biomesStringLookup = GetOrCreateStringLookup(biomes);
            animalsStringLookup = GetOrCreateStringLookup(animals);
            climateStringLookup = GetOrCreateStringLookup(climate);
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _pageImage = GetComponent<RawImage>();
            _pageNumberText = transform.Find("PageNumber").GetComponent<TextMeshProUGUI>();

            _pageImage.texture = pageTexture;
            _pageNumberText.text = $"1.{pageNumber:D2}";
            // Progress is filled before the lock decision, so even a locked page holds current
            // numbers, hidden along with the progress object.
            UpdateProgress();
            if (IsUnlockedInGame)
            {
                Unlock();
            }
            else
            {
                Lock();
            }

            if (forceAppearLocked && !Application.isPlaying)
            {
                Lock();
            }
        }
        
        private string AddLineBreakForProgress(List<AvailableLanguages> languageExceptions, string formattedArgument)
        {
            var progressString = formattedArgument;
            // Checks the live language. With French current, for example, the animal list matches
            // but the climate list doesn't, so only the animal count gets the newline.
            if (languageExceptions.Contains(_stringsController.CurrentLanguage))
            {
                progressString = "\n" + progressString;
            }

            return progressString;
        }

        protected override string GetPageName()
        {
            return $"{pageNumber} {regionType} page {GetLRStr}";
        }
        private bool IsUnlocked()
        {
            if (!MonoSingleton<CampaignStateManager>.Instance)
            {
                // Without a campaign manager, every mission counts as unlocked.
                return true;
            }

            return MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedMissions
                .Contains(missionType);
        }

        private void Lock()
        {
            _isUnlocked = false;
            progress.gameObject.SetActive(false);
            filligree.gameObject.SetActive(false);
            // Hiding progress and filligree leaves only placeholder art, seeded by pageNumber so
            // it stays the same for each page; lockedImages must not be empty.
            pageImage.texture = lockedImages[new System.Random(pageNumber).Next(0, lockedImages.Length - 1)];
        }
        private void Unlock()
        {
            _isUnlocked = true;
            progress.gameObject.SetActive(true);
            filligree.gameObject.SetActive(true);
            pageImage.texture = pageTexture;
        }

        public override string GetIndexEntry()
        {
            // Tab, page number, tab, then the localized mission name.
            return $"\t{pageNumber}\t{MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Mission.{missionType}.Name")}";
        }

        public void Init()
        {
            Initialize(true);
        }
    }
}
