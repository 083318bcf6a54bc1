/*
 * Unlock condition met when tier-3 animal happiness progress reaches percentageRequired. Progress
 * is current happiness progress over that fraction. The required count and hover text present the
 * target as a whole percentage, and AppendPercentage returns true to match.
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
	public class Tier3AnimalsPresentPercentUnlockCondition : BuildingButtonUnlockCondition
	{
		/// <summary>
		/// Range limits inspector input to 0 to 1. A value of 0 makes the float division yield
		/// infinity or NaN.
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		private float percentageRequired;

		public override float GetProgress()
		{
			// E.g. happiness 0.4 against a target of 0.8 gives 0.5.
			return GameController.Instance.GameState.progressionState.Tier3AnimalHappinessProgress / percentageRequired;
		}

		public override Sprite GetIconForCondition()
		{
			return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.tier3AnimalsSprite;
		}

		public override float GetProgress(GameState gameState)
		{
			return gameState.progressionState.Tier3AnimalHappinessProgress / percentageRequired;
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
			// Converts the fraction to a rounded percent, e.g. 0.8 becomes 80.
			return Mathf.RoundToInt(percentageRequired * 100f);
		}

		public override int GetProgressRequired()
		{
			return Mathf.RoundToInt(percentageRequired * 100f);
		}

		public override bool AppendPercentage()
		{
			return true;
		}
	}
}
