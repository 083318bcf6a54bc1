/*
 * Unlock condition met once a climate parameter's player-facing value crosses valueRequired: at or
 * above it when greaterThan is set, at or below it otherwise. Progress is all-or-nothing, 0 or 1,
 * with no partial fraction. The icon, display name and unit all come from the ClimateParameter
 * asset.
 */
using System;
using Controller;
using Cysharp.Text;
using Framework;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
	[Serializable]
	public class ClimateReachedUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		private int valueRequired;

		[SerializeField]
		private ClimateParameter climateParameter;

		/// <summary>
		/// Picks the comparison direction. Both bounds are inclusive, so a value equal to
		/// valueRequired counts as met either way.
		/// </summary>
		[SerializeField]
		private bool greaterThan;

		public override float GetProgress()
		{
			if (greaterThan)
			{
				return (GameController.Instance.GameState.climateState.GetPlayerFacingValue(climateParameter) >= valueRequired) ? 1 : 0;
			}
			return (GameController.Instance.GameState.climateState.GetPlayerFacingValue(climateParameter) <= valueRequired) ? 1 : 0;
		}

		public override Sprite GetIconForCondition()
		{
			return climateParameter.icon;
		}

		public override float GetProgress(Model.State.GameState gameState)
		{
			if (greaterThan)
			{
				return (gameState.climateState.GetPlayerFacingValue(climateParameter) >= valueRequired) ? 1 : 0;
			}
			return (gameState.climateState.GetPlayerFacingValue(climateParameter) <= valueRequired) ? 1 : 0;
		}

		public override string GetUnlockHoverText()
		{
			string stringKey = base.GetUnlockHoverText();
			string stringOrDefault = MonoSingleton<StringsController>.Instance.GetStringOrDefault(stringKey);
			int progressRequired = GetProgressRequired();
			string arg = "<color=green>" + progressRequired + "</color>";
			string arg2 = MonoSingleton<StringsController>.Instance.GetStringOrDefault(climateParameter.displayNameKey);
			// Three format arguments: the parameter's localized name, the highlighted threshold,
			// and the parameter's unit string.
			return string.Format(stringOrDefault, arg2, arg, climateParameter.unit);
		}

		public override int GetProgressRemaining()
		{
			return valueRequired;
		}

		public override int GetProgressRequired()
		{
			return valueRequired;
		}

		public override bool AppendPercentage()
		{
			return false;
		}
	}
}
