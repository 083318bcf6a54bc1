/*
 * Unlock condition met when the progression tier reaches targetTier. Progress is 0 or 1, with 1
 * required and 1 or 0 remaining. The GameState overload reads the given state, while the other
 * members read the live GameController state.
 */
using Controller;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
    public class TierReachedUnlockCondition : BuildingButtonUnlockCondition
    {
        public int targetTier;
        /// <summary>
        /// Inclusive comparison, so being exactly on targetTier counts as reached.
        /// </summary>
        private bool TierReached => GameController.Instance.GameState.progressionState.ProgressionTier >= targetTier;

        public override float GetProgress()
        {
            return TierReached ? 1 : 0;
        }

        public override float GetProgress(GameState gameState)
        {
			// This inverted comparison matches TierReached: a tier equal to the target gives 1.
			return gameState.progressionState.ProgressionTier < targetTier ? 0 : 1;
		}

        public override int GetProgressRemaining()
        {
            if(!TierReached)
            {
                return 1;
            }
            return 0;
        }

        public override int GetProgressRequired()
        {
            return 1;
        }

		public override Sprite GetIconForCondition()
		{
			// Only target tier 2 has an icon; any other target returns null, as the base class
			// does.
			if (targetTier == 2)
			{
				return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.biodiversitySprite;
			}
			return null;
		}
		
		public override string GetUnlockHoverText()
        {
            string stringKey = base.GetUnlockHoverText();
            string stringOrDefault = MonoSingleton<StringsController>.Instance.GetStringOrDefault(stringKey);
            // The hover text shows the target tier number itself, not a remaining count.
            string arg = "<color=green>" + targetTier + "</color>";
            return string.Format(stringOrDefault, arg);
        }
    }
}
