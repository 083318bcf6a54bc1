/*
 * Shows a handbook summary spread for two missions, a top half and a bottom half. Each half has a
 * region heading plus biome, animal and climate progress, shown as a completed/total count and a
 * fill bar. SetupStringLookups creates the localized text lookups that Initialize later updates,
 * so it has to run first. Initialize reads progress from the campaign's mission completion data
 * when a CampaignStateManager exists, shows or hides each half by its own unlock state, then
 * refreshes the mission buttons under the page.
 */
using Controller;
using Global;
using Model.State;
using Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Model;

namespace View.HandbookPrototype
{
    public class SummaryPage : HandbookPage
    {
        public Region regionTop;
        public Mission missionTop;

        public GameObject topGO;
        public TextMeshProUGUI topHeading;
        public TextMeshProUGUI topBiomes;
        public TextMeshProUGUI topAnimals;
        public TextMeshProUGUI topClimate;
        public Image topBiomesFill;
        public Image topAnimalFill;
        public Image topClimateFill;

        public Region regionBot;
        public Mission missionBot;
        
        public GameObject botGO;
        public TextMeshProUGUI botHeading;
        public TextMeshProUGUI botBiomes;
        public TextMeshProUGUI botAnimals;
        public TextMeshProUGUI botClimate;
        public Image botBiomesFill;
        public Image botAnimalFill;
        public Image botClimateFill;

        /// <summary>
        /// Lookups created in SetupStringLookups; they stay null until that method has run.
        /// </summary>
        StringLookup topHeadingStringLookup;
        StringLookup botHeadingStringLookup;
        
        StringLookup topBiomesStringLookup;
        StringLookup topAnimalsStringLookup;
        StringLookup topClimateStringLookup;
        
        StringLookup botBiomesStringLookup;
        StringLookup botAnimalsStringLookup;
        StringLookup botClimateStringLookup;

        bool _isTopUnlocked;
        bool _isBotUnlocked;
        /// <summary>
        /// A half counts as unlocked if a previous UnlockTop or UnlockBot cached it, or if its own
        /// check passes.
        /// </summary>
        public bool IsTopUnlockedInGame => _isTopUnlocked || IsTopUnlocked();
        public bool IsBotUnlockedInGame => _isBotUnlocked || IsBotUnlocked();

        /// <summary>
        /// Edit-mode only: when the application is not playing, these force a half to look locked.
        /// </summary>
        public bool forceAppearLockedTop;
        public bool forceAppearLockedBot;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void SetupStringLookups()
        {
            topHeadingStringLookup = GetOrCreateStringLookup(topHeading);
            botHeadingStringLookup = GetOrCreateStringLookup(botHeading);
            
            topBiomesStringLookup = GetOrCreateStringLookup(topBiomes);
            topAnimalsStringLookup = GetOrCreateStringLookup(topAnimals);
            topClimateStringLookup = GetOrCreateStringLookup(topClimate);
            
            botBiomesStringLookup = GetOrCreateStringLookup(botBiomes);
            botAnimalsStringLookup = GetOrCreateStringLookup(botAnimals);
            botClimateStringLookup = GetOrCreateStringLookup(botClimate);
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);

            // Headings are keyed by region, e.g. Region.<regionTop>.Name.
            topHeadingStringLookup.UpdateKeyAndRefresh($"Region.{regionTop}.Name");
            botHeadingStringLookup.UpdateKeyAndRefresh($"Region.{regionBot}.Name");
            
            // Without a campaign manager, the progress texts and fills keep their previous values.
            if (CampaignStateManager.Instance)
            {
                var completionData = CampaignStateManager.Instance.PlayerProfileState.metaProgressState
                    .GetMissionCompletionData(missionTop, true);
                // Counts are shown as completed/total, so 3 of 5 biomes gives "3/5", which is
                // passed into the localized progress format. The fill amount comes from the
                // completion data's own progress method.
                topBiomesStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Biomes", $"{completionData.biomesCompleted.Count}/{completionData.biomesAll.Count}");
                topBiomesFill.fillAmount = completionData.GetBiomesProgress();
                // The animal count compares animals in their ideal happy state against all
                // animals.
                topAnimalsStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Animals", $"{completionData.animalsIdealHappy.Count}/{completionData.animalsAll.Count}");
                topAnimalFill.fillAmount = completionData.GetAnimalsProgress();
                topClimateStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Climate", $"{completionData.climateCompleted.Count}/{completionData.climateAll.Count}");
                topClimateFill.fillAmount = completionData.GetClimateProgress();
            }

            // Same steps for the bottom mission.
            if (CampaignStateManager.Instance)
            {
                var completionData = CampaignStateManager.Instance.PlayerProfileState.metaProgressState
                    .GetMissionCompletionData(missionBot, true);
                botBiomesStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Biomes", $"{completionData.biomesCompleted.Count}/{completionData.biomesAll.Count}");
                botBiomesFill.fillAmount = completionData.GetBiomesProgress();
                botAnimalsStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Animals", $"{completionData.animalsIdealHappy.Count}/{completionData.animalsAll.Count}");
                botAnimalFill.fillAmount = completionData.GetAnimalsProgress();
                botClimateStringLookup.UpdateKeyWithFormattedString("Ui.Handbook.Progress.Climate", $"{completionData.climateCompleted.Count}/{completionData.climateAll.Count}");
                botClimateFill.fillAmount = completionData.GetClimateProgress();
            }

            

            // Lock state is decided per half. The forced lock afterwards only applies outside play
            // mode, where it overrides an unlock.
            if (IsTopUnlockedInGame)
            {
                UnlockTop();
            }
            else
            {
                LockTop();
            }
            if (forceAppearLockedTop && !Application.isPlaying)
            {
                LockTop();
            }
            
            if (IsBotUnlockedInGame)
            {
                UnlockBot();
            }
            else
            {
                LockBot();
            }
            if (forceAppearLockedBot && !Application.isPlaying)
            {
                LockBot();
            }
            
            
            // Runs after locking. GetComponentsInChildren without includeInactive skips inactive
            // objects, so buttons under a hidden half are not updated.
            foreach (var missionButton in GetComponentsInChildren<HandbookMissionButton>())
            {
                missionButton.UpdateButton();
            }
        }

        void Init()
        {
            Initialize(true);
        }

        protected override string GetPageName()
        {
            return $"{pageNumber} Summary Page {GetLRStr}";
        }

        public override string GetIndexEntry()
        {
            // Localized summary heading, or an empty string when the lookup yields null.
            return StringsController.Instance.GetStringOrDefault("Ui.Handbook.Headings.Summary") ?? "";
        }

        /// <summary>
        /// The handbook-wide AllUnlocked flag is checked first. After that, a missing campaign
        /// manager means unlocked; otherwise missionTop must be in the unlocked missions.
        /// </summary>
        bool IsTopUnlocked()
        {
            if (HandbookHandler.AllUnlocked) return true;
            return !CampaignStateManager.Instance ||
                   CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedMissions.Contains(
                       missionTop);
        }
        
        bool IsBotUnlocked()
        {
            if (HandbookHandler.AllUnlocked) return true;
            return !CampaignStateManager.Instance ||
                   CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedMissions.Contains(
                       missionBot);
        }

        /// <summary>
        /// Locking or unlocking a half toggles its whole GameObject and updates its cached flag.
        /// </summary>
        void LockTop()
        {
            _isTopUnlocked = false;
            topGO.SetActive(false);
        }

        void UnlockTop()
        {
            _isTopUnlocked = true;
            topGO.SetActive(true);
        }
        
        void LockBot()
        {
            _isBotUnlocked = false;
            botGO.SetActive(false);
        }

        void UnlockBot()
        {
            _isBotUnlocked = true;
            botGO.SetActive(true);
        }
    }
}
