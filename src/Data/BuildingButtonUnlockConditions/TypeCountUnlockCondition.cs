/*
 * Unlock condition met when the map holds countRequired tiles of the configured type, counted per
 * tile rather than per building. Progress is tile count over countRequired, taken from the live
 * map controller or from a given GameState. The hover text can switch to a create wording.
 */
using System;
using Controller;
using Controller.Map;
using Cysharp.Text;
using Model;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
	[Serializable]
	public class TypeCountUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		public bool useWordCreate;

		[SerializeField]
		public int countRequired;

		private int TileCount => MonoSingleton<MapController>.Instance.MapState.CountOfType(type);

		public override float GetProgress()
		{
			return (float)TileCount / (float)countRequired;
		}

		public override float GetProgress(Model.State.GameState gameState)
		{
			return (float)gameState.mapState.CountOfType(type) / (float)countRequired;
		}

		public override string GetUnlockHoverText()
		{
			string stringKey = base.GetUnlockHoverText();
			// useWordCreate swaps the class-derived key for a fixed one; the format arguments stay
			// the same.
			if (useWordCreate)
			{
				stringKey = "Ui.UnlockCondition.TypeCountUnlockConditionCreate";
			}
			string stringOrDefault = MonoSingleton<StringsController>.Instance.GetStringOrDefault(stringKey);
			int progressRemaining = GetProgressRemaining();
			string arg = ZString.Concat("<color=green>", progressRemaining, "</color>");
			return string.Format(stringOrDefault, arg, MonoSingleton<StringsController>.Instance.GetStringOrDefault("Type." + type.ToString() + ".Name"));
		}

		public override int GetProgressRemaining()
		{
			// Clamped at zero, e.g. 10 required with 12 tiles gives 0.
			return Mathf.Max(0, countRequired - TileCount);
		}

		public override int GetProgressRequired()
		{
			return countRequired;
		}
	}
}
