/*
 * Plants deciduous forest in a circle of the unmodified Range, appends the building-type deltas
 * and locks every delta's coordinate. The climate rating is recorded, but it changes neither the
 * radius nor the result.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using UnityEngine;
using Model.Commands;
using Model.Helpers;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class DeciduousConservatory : Building, IHasClimateEffectivenessRange
	{
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;

		public DeciduousConservatory(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
		{
		}

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
			var deltas = CalcDeltasForClimateRange(_climateRange);
			deltas.AddRange(ChangeToBuildingType());
			CoordsToLock = new List<Vector2Int>();
			foreach (var delta in deltas) {
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return deltas;
		}

		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;

		public List<Commands.Delta> CalcDeltasForClimateRange(
			ClimateEffectivenessRange climateRange)
		{
			var deltas = new List<Commands.Delta>();
			var tiles = GetTilesInCircle(Range);
			foreach (var tile in tiles) {
				// Tiles below height 0 are skipped. Concrete types become DeciduousForestConcrete,
				// and Greenery or Soil become DeciduousForest. Other types are left alone, and the
				// list is returned unsorted.
				if (tile.height < 0) continue;
				if (tile.type.IsConcrete()) {
					deltas.Add(new Commands.Delta(tile, Type.DeciduousForestConcrete));
				}

				if (tile.type == Type.Greenery || tile.type == Type.Soil) {
					deltas.Add(new Commands.Delta(tile, Type.DeciduousForest));
				}
			}

			return deltas;
		}
	}
}
