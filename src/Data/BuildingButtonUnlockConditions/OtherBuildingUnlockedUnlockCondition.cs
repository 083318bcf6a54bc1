/*
 * Unlock condition met when the configured building type is already in the player profile's
 * unlocked list, giving 0 or 1 progress. If the current mission does not include that building,
 * both progress overloads report it complete. In that case they log an error once per instance.
 */
using Global;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
    public class OtherBuildingUnlockedUnlockCondition : BuildingButtonUnlockCondition
    {
		private bool _missingError;
        /// <summary>
        /// Read from the persistent player profile, not a GameState, so the GameState overload of
        /// GetProgress consults the profile too.
        /// </summary>
        private bool IsOtherBuildingUnlocked => MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedBuildings.Contains(type);

        public override float GetProgress()
        {
            if (!MonoSingleton<CampaignStateManager>.Instance.GameState.MissionData.HasBuilding(type))
			{
				if (!_missingError)
				{
					_missingError = true;
					Debug.LogError($"MissionData is missing {type}, so ignoring building unlock condition");
				}
                return 1f;
			}
			return IsOtherBuildingUnlocked ? 1 : 0;
		}

        public override float GetProgress(GameState gameState)
        {
			if (!gameState.MissionData.HasBuilding(type))
			{
				if (!_missingError)
				{
					_missingError = true;
					Debug.LogError($"MissionData is missing {type}, so ignoring building unlock condition");
				}
				return 1f;
			}
			return IsOtherBuildingUnlocked ? 1 : 0;
		}

        public override int GetProgressRemaining()
        {
            if(!IsOtherBuildingUnlocked)
            {
                return 1;
            }
            return 0;
        }

        public override int GetProgressRequired()
        {
            return 1;
        }
    }
}
