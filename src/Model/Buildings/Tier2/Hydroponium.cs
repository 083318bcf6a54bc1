/*
 * Creates wetland, mangroves or river near water, cleanses land beside those tiles into greenery,
 * and appends the building-type deltas. AllowedOnTile and PlacementCheckAtRootTile limit placement
 * to water-adjacent sites, either over an irrigator or on a pipe hub. GenerateDeltasForBuilding
 * stores the climate rating and builds the water deltas, then the cleansing deltas, then the
 * building-type deltas, locking every coordinate. RunPreCommandPlacementLogic relies on that state
 * and unlocks the ideal coordinates for an Ideal rating.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using UnityEngine;
using Utils;
using Model.Commands;
using Model.Helpers;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	
	public class Hydroponium : Building, IHasClimateEffectivenessRange
	{
		/// <summary>
		/// Set to 6. InRangeOfWater adds 2, so a tile within 8 tiles of fresh water or ocean
		/// counts.
		/// </summary>
		private int _wetlandDistanceFromWater;
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;

		public Hydroponium(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
		{
			_wetlandDistanceFromWater = 6;
			_idealCoords = new List<Vector2Int>();
		}

		public override bool TileHasRequiredResources(Tile tile)
		{
			return true;
		}

		private bool InRangeOfWater(Tile tile)
		{
			return tile.distanceHelper.IsTileInRangeOfWater(_wetlandDistanceFromWater+2) ||
			       tile.distanceHelper.IsTileInRangeOfOcean(_wetlandDistanceFromWater+2);
		}

		/// <summary>
		/// Walks the footprint anchored at RootTile, not the tile passed in. It returns false at
		/// the first off-map or out-of-range tile and true at the first PipeHub tile. Because the
		/// scan runs x-major, tiles after that first pipe hub are never examined.
		/// </summary>
		private bool IsOnPipeHub(Tile tile)
		{
			for (var xx = 0; xx < Footprint.x; xx++) {
				for (var zz = 0; zz < Footprint.y; zz++) {
					var checkTile =
						Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
							RootTile.x + xx, RootTile.z + zz);
					if (checkTile == null) return false;
					
					if (!InRangeOfWater(checkTile)) {
						return false;
					}

					if (checkTile.type == Type.PipeHub) {
						return true;
					}
				}
			}

			return false;
		}

		public override bool AllowedOnTile(Tile tile)
		{
			// A tile rejected by the base rule can still pass if IsOnPipeHub succeeds. Every
			// accepted tile must also be within water range.
			if (!base.AllowedOnTile(tile) && !IsOnPipeHub(tile)) {
				return false;
			}

			if (!InRangeOfWater(tile)) {
				return false;
			}

			// On an irrigator, each tile of that irrigator's footprint must pass the base rule and
			// lie within water range. Other tile types that reach this point are accepted.
			if (tile.type == Type.Irrigator) {
				var building = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(tile);
				if (building == null) return false;
				for (var buildX = 0; buildX < building.Footprint.x; buildX++) {
					for (var buildZ = 0; buildZ < building.Footprint.y; buildZ++) {
						var buildingTile =
							Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
								building.x+buildX, building.z+buildZ);
						if (!base.AllowedOnTile(buildingTile) || !InRangeOfWater(buildingTile)) {
							return false;
						}
					}
				}
				
			}
			return true;
		}

		public override bool PlacementCheckAtRootTile()
		{
			// Over an irrigator, every tile of this footprint must be on the map and belong to
			// that same irrigator.
			if (RootTile.type == Type.Irrigator)
			{
				var building = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(RootTile);
				if (building == null) return false;
				for (var xx = 0; xx < Footprint.x; xx++)
				{
					for (var zz = 0; zz < Footprint.y; zz++)
					{
						var checkTile = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(x + xx, z + zz);
						if (checkTile == null || Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(checkTile) != building)
						{
							return false;
						}
					}
				}
				return true;
			}
			
			// On a pipe hub, every footprint tile must be buildable land or another pipe hub. Any
			// other root type is refused.
			if (RootTile.type == Type.PipeHub) {
				var building = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(RootTile);
				if (building == null) {
					return false;
				}

				for (var xx = 0; xx < Footprint.x; xx++) {
					for (var zz = 0; zz < Footprint.y; zz++) {
						var checkTile = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(x + xx, z + zz);
						// An off-map tile here rejects placement.
						if (checkTile == null || (!checkTile.type.IsBuildableLand() && checkTile.type != Type.PipeHub)) {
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

			List<Commands.Delta> scrubberDeltas = new List<Commands.Delta>();

			// Each wetland tile cleanses its four direct neighbours into greenery, once per tile and
			// never a tile that already has a delta.
			var touched = new HashSet<Vector2Int>();
			// HashSet.Add returns false for a coordinate already present, and that is what
			// enforces both rules in the loop below.
			foreach (var delta in deltas) touched.Add(new Vector2Int(delta.x, delta.z));
			foreach (var delta in deltas) {
				var neighbor = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
					delta.x, delta.z+1);
				if (neighbor != null && neighbor.type.WillWaterCleanse() && touched.Add(new Vector2Int(neighbor.x, neighbor.z))) {
					scrubberDeltas.Add(new Commands.Delta(neighbor, Type.Greenery));
				}
				
				neighbor = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
					delta.x, delta.z-1);
				if (neighbor != null && neighbor.type.WillWaterCleanse() && touched.Add(new Vector2Int(neighbor.x, neighbor.z))) {
					scrubberDeltas.Add(new Commands.Delta(neighbor, Type.Greenery));
				}
				
				neighbor = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
					delta.x+1, delta.z);
				if (neighbor != null && neighbor.type.WillWaterCleanse() && touched.Add(new Vector2Int(neighbor.x, neighbor.z))) {
					scrubberDeltas.Add(new Commands.Delta(neighbor, Type.Greenery));
				}
				
				neighbor = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
					delta.x-1, delta.z);
				if (neighbor != null && neighbor.type.WillWaterCleanse() && touched.Add(new Vector2Int(neighbor.x, neighbor.z))) {
					scrubberDeltas.Add(new Commands.Delta(neighbor, Type.Greenery));
				}
			}

			var changedDeltas = new List<Commands.Delta>();
			changedDeltas.AddRange(deltas);
			changedDeltas.AddRange(scrubberDeltas);
			changedDeltas.AddRange(ChangeToBuildingType());
			CoordsToLock = new List<Vector2Int>();
			foreach (var delta in changedDeltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}
			return changedDeltas;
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

				// Only affected tiles at height 0 or below and within water range qualify. A
				// DryRiverbed becomes River. Otherwise, a tile within 3 of the ocean becomes
				// Mangroves unless the mission is TemperateBay, and the rest become Wetland.
				if (AffectsType(tile.type) && tile.height <= 0 && InRangeOfWater(tile))
				{
					if (tile.type == Type.DryRiverbed) {
						affectedTiles.Add(new Commands.Delta(tile, Type.River));
					} else if (tile.distanceHelper.IsTileInRangeOfOcean(3) &&
					           Controller.GameController.Instance?.Mission != Mission.TemperateBay) {
						affectedTiles.Add(new Commands.Delta(tile, Type.Mangroves));
					} else {
						affectedTiles.Add(new Commands.Delta(tile, Type.Wetland));
					}
				}
			}

			return SortDeltasByDistanceToBuilding(affectedTiles);
		}
		
		public override void RunPreCommandPlacementLogic(Commands.Command c)
		{
			// Only an Ideal rating unlocks coordinates. With any other rating, every delta
			// coordinate, including the cleansed neighbours, stays locked.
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
