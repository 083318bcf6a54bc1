/*
 * Unlock condition met when total tier-2 progress, as summed by GetTotalTier2Progress, reaches
 * amountRequired. Progress is that total over the target. The required count and hover text
 * present the target as a whole percentage, and AppendPercentage returns true to match.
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
	public class Tier2ProgressReachedUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		private float amountRequired;

		public override float GetProgress()
		{
			// E.g. a total of 0.25 against a target of 0.5 gives 0.5; a total past the target
			// exceeds 1, since nothing clamps it.
			return GameController.Instance.GameState.progressionState.GetTotalTier2Progress() / amountRequired;
		}

		public override Sprite GetIconForCondition()
		{
			return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.biodiversitySprite;
		}

		public override float GetProgress(GameState gameState)
		{
			return gameState.progressionState.GetTotalTier2Progress() / amountRequired;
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
			// Converts the fraction to a rounded percent, e.g. 0.5 becomes 50.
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
