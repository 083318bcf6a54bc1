/*
 * Unlock condition met after earning amountRequired money, counted down in
 * buildingUnlocksAuxState. StartTracking hands amountRequired to that state as the amount still to
 * earn, and StopTracking ends the count. Progress and the remaining amount both read
 * moneyCountLeft, so they track that countdown between the two calls. Progress is one minus the
 * fraction still left.
 */
using System;
using Controller;
using Cysharp.Text;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
    [Serializable]
    public class MoneyEarnedCondition : BuildingButtonUnlockCondition
    {
        [SerializeField]
        private int amountRequired;

        public override float GetProgress()
        {
            // E.g. 1000 required with 250 left gives 1 - 0.25 = 0.75.
            return 1f - (float)GameController.Instance.GameState.buildingUnlocksAuxState.moneyCountLeft / (float)amountRequired;
        }

        public override Sprite GetIconForCondition()
        {
            return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetIconForResource(Resource.Currency).sprite;
        }

        public override float GetProgress(GameState gameState)
        {
            return 1f - (float)gameState.buildingUnlocksAuxState.moneyCountLeft / (float)amountRequired;
        }

        public override string GetUnlockHoverText()
        {
            string stringKey = base.GetUnlockHoverText();
            string stringOrDefault = MonoSingleton<StringsController>.Instance.GetStringOrDefault(stringKey);
            int progressRemaining = GetProgressRemaining();
            string arg = ZString.Concat("<color=green>", progressRemaining, "</color>");
            return string.Format(stringOrDefault, arg);
        }

        public override int GetProgressRemaining()
        {
			// Returns the aux-state counter directly, with no clamping in this method.
			return GameController.Instance.GameState.buildingUnlocksAuxState.moneyCountLeft;
        }

        public override int GetProgressRequired()
        {
            return amountRequired;
        }

        public override void StartTracking()
        {
			// Type.None because money earned is not tied to any building type.
			GameController.Instance.GameState.buildingUnlocksAuxState.StartTracking(BuildingUnlocksAuxState.Tracked.MoneyEarned, amountRequired, Model.Type.None);
		}

        public override void StopTracking()
        {
			GameController.Instance.GameState.buildingUnlocksAuxState.StopTracking(BuildingUnlocksAuxState.Tracked.MoneyEarned, Model.Type.None);
		}
    }
}
