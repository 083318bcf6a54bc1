/*
 * Beacon that generates no tile deltas of its own and instead lists the buildings it would
 * recycle. It may share a tile with an existing building, but not with a beacon already registered
 * in MapState.RecyclingBeaconCoords. It adds its own coordinates to that set before the command
 * runs. ShowAllPossibleTiles and GetRecyclingValue both pass RecyclingHelper the same fixed list
 * of pylon, beacon, heliocage and cleanser types.
 */
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class RecyclingBeacon : Building, IShowAllPossibleTiles, IHasRecyclingValue, IHasRecyclingList
	{
		private HashSet<Building> _buildingsInRange;
		
		public RecyclingBeacon(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }
		
		public override bool AllowedOnTile(Tile tile)
		{
			var mapController = MapController.Instance;
			
			// The registered-beacon check is only applied when a building already occupies the
			// tile. It uses this beacon's own x and z, not the tile's.
			if (mapController.MapState.GetBuildingAt(tile) != null)
			{
				var allowed = !HasRecyclingBeaconAtCoords(x, z);
				return base.AllowedOnTile(tile) && allowed;
			}
			
			return base.AllowedOnTile(tile);
		}
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			// Returns an empty list, so placing the beacon changes no tiles.
			return new List<Delta>();
		}

		public override void RunPreCommandPlacementLogic(Command c)
		{
			MapController.Instance.MapState.RecyclingBeaconCoords.Add(new Vector2Int(x, z));
		}

		public static bool HasRecyclingBeaconAtCoords(int x, int z)
		{
			return MapController.Instance.MapState.RecyclingBeaconCoords.Contains(new Vector2Int(x, z));
		}

		public HashSet<Tile> GetMaxRangeTiles()
		{
			var rangeTiles = new HashSet<Tile>();

			foreach (var tile in GetTilesInCircle(Range))
			{
				if (tile == null)
					continue;

				rangeTiles.Add(tile);
			}

			return rangeTiles;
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
			// Uses the same type list as ShowAllPossibleTiles, which it calls first.
			return RecyclingHelper.GetRecyclingResourceValueForTiles(ShowAllPossibleTiles(), new []{this}, new []{Type.MonorailPylon, Type.RecyclingBeacon, Type.Heliocage, Type.RadiationCleanser, Type.StandaloneRecyclingBeacon});
		}

		public HashSet<Building> GetRecycledBuildingsList()
		{
			return _buildingsInRange;
		}
	}
}
