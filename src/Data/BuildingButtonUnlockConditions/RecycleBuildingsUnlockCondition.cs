/*
 * Unlock condition met by recycling a number of buildings of the configured type, counted
 * internally in tiles. StartTracking seeds buildingUnlocksAuxState with amount times
 * buildingFootprintSize tiles for this type. Progress and the remaining count then read that
 * counter back as it falls.
 */
using System;
using Controller;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
	[Serializable]
	public class RecycleBuildingsUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		private int amount;

		/// <summary>
		/// Tiles per building; converts between the building count shown to the player and the tile
		/// count that is tracked.
		/// </summary>
		[SerializeField]
		private int buildingFootprintSize;

		public override float GetProgress()
		{
			// Fraction of the tile target recycled so far.
			return 1 - (float)GameController.Instance.GameState.buildingUnlocksAuxState.recyclingCountLeft / (amount * buildingFootprintSize);
		}

		public override Sprite GetIconForCondition()
		{
			return ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(Model.Type.Skyscraper);
		}

		public override float GetProgress(GameState gameState)
		{
			// E.g. amount 3 and footprint 4 give a 12-tile target; 3 tiles left gives 1 - 3/12 =
			// 0.75.
			return 1 - (float)gameState.buildingUnlocksAuxState.recyclingCountLeft / (amount * buildingFootprintSize);
		}

		public override string GetUnlockHoverText()
		{
			string stringKey = base.GetUnlockHoverText();
			string stringOrDefault = MonoSingleton<StringsController>.Instance.GetStringOrDefault(stringKey);
			string arg = "<color=green>" + GetProgressRemaining() + "</color>";
			return string.Format(stringOrDefault, arg, MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Type.{type}.Name"));
		}

		public override int GetProgressRemaining()
		{
			// Integer division turns tiles back into whole buildings, so 5 tiles left with
			// footprint 4 reports 1.
			return GameController.Instance.GameState.buildingUnlocksAuxState.recyclingCountLeft / buildingFootprintSize;
		}

		public override int GetProgressRequired()
		{
			return amount;
		}

		public override void StartTracking() 
		{
			GameController.Instance.GameState.buildingUnlocksAuxState.StartTracking(BuildingUnlocksAuxState.Tracked.TypeRecycled, amount * buildingFootprintSize, type);
		}

		public override void StopTracking()
		{
			GameController.Instance.GameState.buildingUnlocksAuxState.StopTracking(BuildingUnlocksAuxState.Tracked.TypeRecycled, Model.Type.None);
		}
	}
}
