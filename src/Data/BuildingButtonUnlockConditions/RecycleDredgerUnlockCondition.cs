/*
 * Unlock condition met once buildingUnlocksAuxState records the removal of a fully emptied
 * dredger. Progress is 0 or 1, read from that flag either in the live game state or in a passed-in
 * GameState. The hover text only names the configured type.
 */
using Controller;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
    public class RecycleDredgerUnlockCondition : BuildingButtonUnlockCondition
    {
        public override float GetProgress()
        {
			return GameController.Instance.GameState.buildingUnlocksAuxState.hasRemovedOneFullyEmptyDredger ? 1 : 0;
		}

		public override Sprite GetIconForCondition()
		{
			return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(Type.UnderseaDredger);
		}
		
		public override float GetProgress(GameState gameState)
        {
			return gameState.buildingUnlocksAuxState.hasRemovedOneFullyEmptyDredger ? 1 : 0;
		}

        public override string GetUnlockHoverText()
        {
            string stringKey = base.GetUnlockHoverText();
            // One format argument only: the localized name of the configured type, with no count.
            return string.Format(MonoSingleton<StringsController>.Instance.GetStringOrDefault(stringKey), MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Type.{type}.Name"));
        }

        public override int GetProgressRemaining()
        {
			return 1;
        }

        public override int GetProgressRequired()
		{
            return 1;
        }
    }
}
