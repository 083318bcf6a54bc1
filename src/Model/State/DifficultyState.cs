/*
 * Holds the player's chosen difficulty settings as plain serializable fields, with the constructor
 * supplying the values a new profile starts from; GameState.SetStartingCurrency reads
 * startingCurrency from here when a mission state is built.
 */
using System;

namespace Model.State
{
    [Serializable]
    public class DifficultyState
    {
        public int presetIndex;
        public int startingCurrency;
        public float buildingCostMultiplier;
        public float animalHappinessGoalMultiplier;
        public float animalNeedsMultiplier;
        public bool enableRecyclingModeOnDefeat;
        public bool enableBuildingUnlocks;
        public bool enableTutorials;
        public bool enableZenMode;
        public bool enableHints;
        public bool enableAbilityBuildingPopups;
        public bool hasSelectedDifficulty;

        public DifficultyState()
        {
            startingCurrency = 1000;
            buildingCostMultiplier = 100f;
            animalHappinessGoalMultiplier = 100f;
            animalNeedsMultiplier = 100f;
            enableRecyclingModeOnDefeat = false;
            enableBuildingUnlocks = true;
            enableTutorials = true;
            enableZenMode = false;
            enableHints = false;
            hasSelectedDifficulty = false;
            enableAbilityBuildingPopups = false;

            // presetIndex starts at -1, which no array index can match, and hasSelectedDifficulty
            // starts false, until other code assigns them.
            presetIndex = -1;
        }
    }
}
