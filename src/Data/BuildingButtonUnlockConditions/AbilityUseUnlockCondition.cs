/*
 * Unlock condition that counts how many times one ability has been used and compares that count to
 * countRequired. Both GetProgress overloads read the count from buildingUnlocksAuxState, one from
 * the live GameController state and one from a passed-in GameState. The hover text and remaining
 * count use the live state.
 */
using System;
using Controller;
using Cysharp.Text;
using Model;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
	[Serializable]
	public class AbilityUseUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		public int countRequired;

		[SerializeField]
		public Power abilityType;

		/// <summary>
		/// Read fresh on every access, so each call reflects the uses recorded up to that moment.
		/// </summary>
		private int AbilityCount => GameController.Instance.GameState.buildingUnlocksAuxState.GetAbilityUseCount(abilityType);

		public override float GetProgress()
		{
			return (float)AbilityCount / (float)countRequired;
		}

		public override float GetProgress(Model.State.GameState gameState)
		{
			return (float)gameState.buildingUnlocksAuxState.GetAbilityUseCount(abilityType) / (float)countRequired;
		}

		public override string GetUnlockHoverText()
		{
			string stringKey = base.GetUnlockHoverText();
			string stringOrDefault = MonoSingleton<StringsController>.Instance.GetStringOrDefault(stringKey);
			int progressRemaining = GetProgressRemaining();
			string arg = ZString.Concat("<color=green>", progressRemaining, "</color>");
			// The displayed name is looked up from the base class's type field, not from
			// abilityType.
			string arg2 = MonoSingleton<StringsController>.Instance.GetStringOrDefault(ZString.Concat("Type.", type.ToString(), ".Name"));
			return string.Format(stringOrDefault, arg2, arg);
		}

		public override int GetProgressRemaining()
		{
			// Clamped at zero so overshoot shows 0 rather than a negative number; e.g. 5 required
			// with 7 uses gives 0.
			return Mathf.Max(0, countRequired - AbilityCount);
		}

		public override int GetProgressRequired()
		{
			return countRequired;
		}
	}
}
