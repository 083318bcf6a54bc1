/*
 * Turns greenery near cliffs into rocky scrubland and can only be placed on top of an existing
 * toxin scrubber or cone filter. AllowedOnTile and PlacementCheckAtRootTile gate placement on
 * those buildings and on cliff proximity. GenerateDeltasForBuilding stores the climate rating,
 * builds the scrubland and building-type deltas, and locks their coordinates.
 * RunPreCommandPlacementLogic then unlocks the ideal coordinates when the rating is Ideal.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using UnityEngine;
using Model.Commands;
using Model.Helpers;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	
	public class Chaparralum : Building, IHasClimateEffectivenessRange
	{
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;
		/// <summary>
		/// A tile counts as near a cliff when it is within this many tiles of one. The constructor
		/// sets it to 6.
		/// </summary>
		private int _scrublandDistanceFromCliff;

		public Chaparralum(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
		{
			_scrublandDistanceFromCliff = 6;
			_idealCoords = new List<Vector2Int>();
		}

		public override bool TileHasRequiredResources(Tile tile)
		{
			return true;
		}

		private bool InRangeOfCliff(Tile tile)
		{
			return tile.distanceHelper.IsTileInRangeOfCliff(_scrublandDistanceFromCliff);
		}
		
		public override bool AllowedOnTile(Tile tile)
		{
			// A tile that fails the base rule and is near a cliff is refused here. Every other
			// tile falls through to the building check below.
			if (!base.AllowedOnTile(tile) && InRangeOfCliff(tile)) {
				return false;
			}

			// Only a scrubber or cone filter tile can pass. Every tile of that building's
			// footprint must pass the base rule and lie within cliff range, otherwise the result
			// is false.
			if (tile.type == Type.ToxinScrubber || tile.type == Type.ConeFilter) {
				var building = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(tile);
				if (building == null) {
					return false;
				}
				for (var buildX = 0; buildX < building.Footprint.x; buildX++) {
					for (var buildZ = 0; buildZ < building.Footprint.y; buildZ++) {
						var buildingTile =
							Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
								building.x+buildX, building.z+buildZ);
						if (!base.AllowedOnTile(buildingTile) || !InRangeOfCliff(buildingTile)) {
							return false;
						}
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// The root tile must sit on a scrubber or cone filter. Each tile of this building's own
		/// footprint must be on the map and belong to that same building, so the new footprint lies
		/// wholly over one existing building.
		/// </summary>
		public override bool PlacementCheckAtRootTile()
		{
			if (RootTile.type == Type.ToxinScrubber || RootTile.type == Type.ConeFilter) {
				var building = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(RootTile);
				if (building == null) {
					return false;
				}
				for (var j = 0; j < Footprint.x; j++) {
					for (var k = 0; k < Footprint.y; k++) {
						var checkTile = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(x+j, z+k);
						if (checkTile == null || Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(checkTile) != building)
						{
							return false;
						}
					}
				}
				return true;
			} 
				
			return false;
		}

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
			var deltas = CalcDeltasForClimateRange(_climateRange);
			var newDeltas = new List<Commands.Delta>();
			newDeltas.AddRange(deltas);
			newDeltas.AddRange(ChangeToBuildingType());

			CoordsToLock = new List<Vector2Int>();
			foreach (var delta in newDeltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}
			return newDeltas;
		}

		public List<Commands.Delta> CalcDeltasForClimateRange(
			ClimateEffectivenessRange climateRange)
		{
			var modifiedRange = ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range);
			return CalcCircleTileDeltas(modifiedRange);
		}

		private List<Commands.Delta> CalcCircleTileDeltas(int radius)
		{
			var affectedTiles = new List<Commands.Delta>();
			var circleTiles = GetTilesInCircle(radius);

			foreach (var tile in circleTiles)
			{
				if (tile == null) continue;

				// A tile changes only if it is Greenery, is accepted by AffectsType and is within
				// cliff range. The result is sorted by distance to the building.
				if (AffectsType(tile.type) && InRangeOfCliff(tile) && tile.type == Type.Greenery)
				{
					affectedTiles.Add(new Commands.Delta(tile, Type.RockyScrubland));
				}
			}

			return SortDeltasByDistanceToBuilding(affectedTiles);
		}
		
		public override void RunPreCommandPlacementLogic(Commands.Command c)
		{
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
