/*
 * Recycling beacon that stands on its own and shares the coordinate registry and static check of
 * RecyclingBeacon. Placement is refused where a beacon is already registered. Its coordinates are
 * added before the command runs and removed when it is taken away. It converts its footprint and
 * uses the same fixed type list for both the recycling lookup and the recycling value.
 */
using System.Collections.Generic;
using Config;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	public class StandaloneRecyclingBeacon : Building, IShowAllPossibleTiles, IHasRecyclingValue, IHasRecyclingList
	{
		private HashSet<Building> _buildingsInRange;
		
		public StandaloneRecyclingBeacon(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }

		public override bool AllowedOnTile(Tile tile)
		{
			// Unbroken concrete is accepted only at height 0 or above with zero or less
			// radioactivity, so concrete at height -1 fails. Any other terrain falls back to the
			// base rule.
			var terrainCheck = tile.type.IsConcrete() && !tile.type.IsRubble()
				? tile.height >= 0 // On land only down to height 0
				         && tile.radioactivity <= 0	// Not on top of feature
				: base.AllowedOnTile(tile);
			
			// Checks this beacon's own x and z, not the tile's.
			var allowed = !RecyclingBeacon.HasRecyclingBeaconAtCoords(x, z);
			return terrainCheck && allowed;
		}
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			return ChangeToBuildingType();
		}
		
		public override void RunPreCommandPlacementLogic(Command c)
		{
			MapController.Instance.MapState.RecyclingBeaconCoords.Add(new Vector2Int(x, z));
		}
		
		public List<Tile> ShowAllPossibleTiles()
		{
			// Get recycleable buildings
			RecyclingHelper.GetRecyclingDeltasInCircle(Range, RootTile, out _buildingsInRange, new[] {
				Type.MonorailPylon,
				Type.RecyclingBeacon,
				Type.Heliocage,
				Type.RadiationCleanser,
				Type.StandaloneRecyclingBeacon
			});
			
			return GetTilesInCircle(Range);
		}
		
		public int GetRecyclingValue()
		{
			return RecyclingHelper.GetRecyclingResourceValueForTiles(ShowAllPossibleTiles(), new []{this}, new []{Type.MonorailPylon, Type.RecyclingBeacon, Type.Heliocage, Type.RadiationCleanser, Type.StandaloneRecyclingBeacon});
		}

		public override void RunWhenRemovedPlacementLogic()
		{
			// Deleting the entry frees these coordinates for a new beacon.
			if (RecyclingBeacon.HasRecyclingBeaconAtCoords(x, z))
			{
				MapController.Instance.MapState.RecyclingBeaconCoords.Remove(new Vector2Int(x, z));
			}
		}

		public HashSet<Building> GetRecycledBuildingsList()
		{
			return _buildingsInRange;
		}
	}
}
