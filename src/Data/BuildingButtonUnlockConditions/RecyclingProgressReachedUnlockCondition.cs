/*
 * Unlock condition met when tier-3 recycling progress reaches amountRequired, a fraction. Progress
 * divides the current value by that target. The required count and hover text show the target as a
 * whole percentage, matching AppendPercentage returning true.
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
	public class RecyclingProgressReachedUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		private float amountRequired;

		public override float GetProgress()
		{
			// E.g. progress 0.2 against a target of 0.4 gives 0.5; values past the target exceed
			// 1, since nothing clamps them.
			return GameController.Instance.GameState.progressionState.Tier3RecyclingProgress / amountRequired;
		}

		public override Sprite GetIconForCondition()
		{
			return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.tier3RecyclingSprite;
		}

		public override float GetProgress(GameState gameState)
		{
			return gameState.progressionState.Tier3RecyclingProgress / amountRequired;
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
			// Converts the fraction to a rounded percent, e.g. 0.35 becomes 35.
			return Mathf.RoundToInt(amountRequired * 100f);
		}

		public override int GetProgressRequired()
		{
			return Mathf.RoundToInt(amountRequired * 100f);
		}

		public override bool AppendPercentage()
		{
			return true;
		}
	}
}
