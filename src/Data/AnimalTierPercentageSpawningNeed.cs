/*
 * Treats a spawning need as met once the campaign has passed the required progression tier, or is
 * on that tier with enough progress. Tiers 1, 2 and 3 each compare a different progress value
 * against requiredPercentage, and an equal tier outside those three gives false.
 */
using System;
using Model.State;
using UnityEngine;

namespace Data
{
    [Serializable]
    public class AnimalTierPercentageSpawningNeed : AnimalInvisibleSpawningNeed
    {
        [SerializeField] private int requiredTier;

        [SerializeField] private float requiredPercentage;

        public override bool IsNeedMet(GameState gameState)
        {
            if (gameState.progressionState.ProgressionTier > requiredTier)
            {
                return true;
            }

            if (gameState.progressionState.ProgressionTier == requiredTier)
            {
                switch (gameState.progressionState.ProgressionTier)
                {
                    case 1: // Tier 1
                        return gameState.progressionState.Tier1Progress >= requiredPercentage;
                    case 2: // We used to have tier 2 needs, but now we only have tier 3.
                        return gameState.progressionState.GetTotalTier2Progress() >= requiredPercentage;
                    case 3: // Tier 3
                        return gameState.progressionState.Tier3AnimalHappinessProgress >= requiredPercentage;
                }
            }

            return false;
        }
    }
}
