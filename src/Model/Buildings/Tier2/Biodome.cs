/*
 * Converts affected land around the dome into tundra and appends the building-type deltas.
 * GenerateDeltasForBuilding stores the climate rating and locks every delta's coordinate.
 * RunPreCommandPlacementLogic relies on both as last set there, and it unlocks the ideal
 * coordinates when the rating is Ideal.
 */
using System.Collections.Generic;
using Controller.Map;
using Model.Buildings.Interfaces;
using UnityEngine;
using Model.Commands;
using Model.Helpers;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class Biodome : Building, IHasClimateEffectivenessRange
	{
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;

		public Biodome(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
		{
			_idealCoords = new List<Vector2Int>();
		}

		/// <summary>
		/// Placement never depends on what resources the tile holds.
		/// </summary>
		public override bool TileHasRequiredResources(Tile tile)
		{
			return true;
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

		public List<Commands.Delta> CalcDeltasForClimateRange(
			ClimateEffectivenessRange climateRange)
		{
			var modifiedRange = ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range);
			return CalcCircleTiles(modifiedRange);
		}

		private List<Commands.Delta> CalcCircleTiles(int range)
		{
			var tiles = new List<Commands.Delta>();
			var tilesInCircle = GetTilesInCircle(range);

			foreach (var tile in tilesInCircle) {
				// Skips off-map entries and any tile below height 0, so only affected tiles at
				// height 0 or above turn to tundra.
				if (tile != null && AffectsType(tile.type) && tile.height >= 0) {
					tiles.Add(new Commands.Delta(tile, Type.Tundra));
				}
			}

			return tiles;
		}

		public override void RunPreCommandPlacementLogic(Commands.Command c)
		{
			// Only an Ideal rating frees coordinates. For any other rating, every delta stays
			// locked.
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
