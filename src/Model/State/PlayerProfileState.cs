/*
 * Holds one player profile: its name, the sub-states for campaign progress, difficulty, settings,
 * seed bank and hints, and flags for tutorials, the handbook, the ending cinematic and one-off
 * hints. The two-argument constructor builds a new profile. The parameterless one leaves fields at
 * their initial values, and Deserialize then reattaches the seed bank and meta-progress sub-states
 * to this profile.
 */
using System;
using BitCode.Profiles;
using Data;
using Framework;
using RenmeVia;
using RenmeVia.PlatformHandlers;
using RenmeVia.Profiles.Capabilities;
using RenmeVia.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Model.State
{
    [Serializable]
    public class PlayerProfileState
    {
        public string profileName;
        [NonSerialized] public CampaignData CampaignData;
        public MetaProgressState metaProgressState;
        public DifficultyState difficultyState;
        public SettingsState settingsState;
        public SeedbankState seedbankState;
        public HintState hintState;

        // Metaprogress
        public bool hasSeenStartingHandbook;
        
        // Tutorials
        public bool hasPlayedTutorial;
        
        public bool hasPlayedClimateTutorial;

        public bool hasPlayedAnimalTutorialIntro;

        public bool hasPlayedAnimalTutorialGoal;
        
        public bool hasUnlockedHandbook;
        public bool hasPlayedEndingCinematic;
        public bool hasShowedRestartHint;
        /// <summary>
        /// The parameterless constructor leaves this at 15, while a new profile from the
        /// two-argument constructor gets 3.
        /// </summary>
        public int hasShowedTapToMoveHint = 15;

        public string languageRegion;

        public PlayerProfileState()
        {
            
        }

        public PlayerProfileState(CampaignData campaignData, string profileName)
        {
            this.CampaignData = campaignData;
            this.profileName = profileName;
            // Meta progress gets this profile as its owner; its constructor unlocks the starting
            // missions and creates a record for each campaign mission.
            this.metaProgressState = new MetaProgressState(campaignData, this);
            
            this.difficultyState = new DifficultyState();
            this.settingsState = new SettingsState(this);
            this.seedbankState = new SeedbankState(this);
            this.hintState = new HintState();
            this.hasSeenStartingHandbook = false;
            ResetTutorials();
            this.hasUnlockedHandbook = false;
            this.hasPlayedEndingCinematic = false;
            this.hasShowedRestartHint = false;
            // Stores the second element of the locale tuple that LanguageHelpers returns for
            // English.
            this.languageRegion = LanguageHelpers.GetLocaleFromLanguage(AvailableLanguages.English).Item2;
            this.hasShowedTapToMoveHint = 3;
            
        }

        public void ResetTutorials()
        {
            this.hasPlayedTutorial = false;
            this.hasPlayedClimateTutorial = false;
            this.hasPlayedAnimalTutorialIntro = false;
            this.hasPlayedAnimalTutorialGoal = false;
        }

        public void ResetHints()
        {
            hintState = new HintState();
        }

        /// <summary>
        /// hintState is created when it is null, so this works on profiles loaded without hint
        /// data.
        /// </summary>
        public bool HasShownHintFor(Type buildingType)
        {
            if (hintState == null)
            {
                hintState = new HintState();
            }
            
            return hintState.HasHintBeenDisplayedFor(buildingType);
        }

        public void MarkAsHintDisplayed(Type buildingType)
        {
            if (hintState == null)
            {
                hintState = new HintState();                
            }

            if (!hintState.buildingsHintsHaveBeenDisplayedFor.Contains(buildingType))
            {
                hintState.buildingsHintsHaveBeenDisplayedFor.Add(buildingType);
            }
        }

        /// <summary>
        /// Seed bank first, then meta progress; the null-conditional calls skip any sub-state that
        /// is missing from the loaded data.
        /// </summary>
        public void Deserialize()
        {
            this.seedbankState?.Deserialize(this);
            this.metaProgressState?.Deserialize(this);
        }

        /// <summary>
        /// Only the seed bank has a step to run before saving.
        /// </summary>
        public void Serialize()
        {
            this.seedbankState?.Serialize();
        }
    }
}
