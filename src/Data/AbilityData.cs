/*
 * Holds an ability's power type, icon and base cost, and turns that base cost into the price shown
 * on ability buttons using the current difficulty settings.
 */
using System;
using Framework;
using Global;
using Model;
using OneLine;
using Sirenix.OdinInspector;
using UnityEngine;
using Utils;

namespace Data
{
    [CreateAssetMenu(fileName = "New Ability Data", menuName = "Terra Nil/New Ability Data")]
    [Serializable]
    public class AbilityData : SerializedScriptableObject
    {
        public Power abilityType;

        [SerializeField] int cost;
        public Sprite icon;

        // For ability buttons
        public int Cost => GetCost();

        int GetCost()
        {
            // Zen mode makes every ability free; otherwise cost is scaled by
            // buildingCostMultiplier as a percent and snapped to a multiple of 5, e.g. cost 30 at
            // 150 gives 45/5=9, so 45, and cost 12 at 100 gives 2.4, rounded to 2, so 10.
            return MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState
                       .enableZenMode == true
                ? 0
                : 5 * Mathf.RoundToInt(cost *
                                       (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState
                                            .buildingCostMultiplier / 100f) / 5f); // integer cost, rounded to 5.
        }
    }
}
