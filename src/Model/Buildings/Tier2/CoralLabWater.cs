/*
 * Grows coral across a circle whose radius is modified by the climate rating, then appends the
 * building-type deltas. GenerateDeltasForBuilding stores the rating and locks each returned
 * delta's coordinate. RunPreCommandPlacementLogic relies on both and, for an Ideal rating, unlocks
 * the ideal coordinates supplied by the helper.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Model.Commands;
using Model.Buildings.Interfaces;
using Model.Helpers;
using Type = Model.Type;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class CoralLabWater : Building, IHasClimateEffectivenessRange
	{
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;
		public CoralLabWater(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
		{
			_idealCoords = new List<Vector2Int>();
		}

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
			var deltas = new List<Commands.Delta>();
			deltas.AddRange(CalcDeltasForClimateRange(_climateRange));
			deltas.AddRange(ChangeToBuildingType());
			CoordsToLock = new List<Vector2Int>();
			foreach (var delta in deltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}
			return deltas;
		}

		public List<Commands.Delta> CalcDeltasForClimateRange(
			ClimateEffectivenessRange climateRange)
		{
			var modifiedRange = ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range);
			return CalcCircleTileDeltas(modifiedRange, Type.Coral);
		}

		/// <summary>
		/// The optional resource lists are passed unchanged into every delta. The only call here
		/// leaves them null.
		/// </summary>
		private List<Commands.Delta> CalcCircleTileDeltas(int radius, Type resultType, List<Resource> resourcesToAdd=null, List<Resource> resourcesToRemove=null)
		{
			var affectedTiles = new List<Commands.Delta>();
			var circleTiles = GetTilesInCircle(radius);

			foreach (var tile in circleTiles)
			{
				if (tile == null) continue;

				// The height window reaches one below AllowedHeights.Min. With Min 0 and Max 2,
				// tiles at heights -1 through 2 qualify.
				if (AffectsType(tile.type) && tile.height >= AllowedHeights.Min - 1 && tile.height <= AllowedHeights.Max)
				{
					affectedTiles.Add(new Commands.Delta(tile, resultType, resourcesToAdd, resourcesToRemove));
				}
			}

			// Only the coral deltas are sorted by distance. GenerateDeltasForBuilding appends the
			// building-type deltas after them.
			return SortDeltasByDistanceToBuilding(affectedTiles);
		}

		public override void RunPreCommandPlacementLogic(Commands.Command c)
		{
			// Only an Ideal rating unlocks coordinates. With any other rating, every delta
			// coordinate stays locked.
			if (_climateRange == ClimateEffectivenessRange.Ideal) {
				_idealCoords = ClimateEffectivenessHelper.GetIdealCoords(this);
				foreach (var coord in _idealCoords) {
					if (CoordsToLock.Contains(coord)) {
						CoordsToLock.Remove(coord);
					}
				}
			}
		}

		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;
	}
}
