/*
 * Unlock condition met when tier-1 progress reaches amountRequired, a fraction. Progress is
 * current tier-1 progress over that target. The required count and hover text present the target
 * as a whole percentage, and AppendPercentage returns true to match.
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
	public class Tier1ProgressReachedUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		private float amountRequired;

		public override float GetProgress()
		{
			// E.g. progress 0.3 against a target of 0.6 gives 0.5; values past the target exceed
			// 1, since nothing clamps them.
			return GameController.Instance.GameState.progressionState.Tier1Progress / amountRequired;
		}

		public override Sprite GetIconForCondition()
		{
			return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(Model.Type.Greenery);
		}

		public override float GetProgress(GameState gameState)
		{
			return gameState.progressionState.Tier1Progress / amountRequired;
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
			// Converts the fraction to a rounded percent, e.g. 0.6 becomes 60.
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
