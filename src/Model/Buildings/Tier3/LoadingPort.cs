/*
 * Places the port only where a water route reaches it from the registered station. The port stays
 * listed in MapState.LoadingPorts from pre-command logic until removal. ShowAllPossibleTiles
 * returns the tiles in radius and fills _buildingsInRange as a side effect.
 * GetRecycledBuildingsList therefore reflects the last call to ShowAllPossibleTiles, or to
 * GetRecyclingValue, which calls it again.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using Lib.Pathfinding;
using Lib.Recyclers;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	/// <summary>
	/// The LoadingPort building is responsible for recycling buildings in its radius when it's built.
	/// It can only be placed where a path over water leads to it from the WaterRecyclerStation.
	/// </summary>
	[System.Serializable]
	public class LoadingPort : Building, IShowAllPossibleTiles, IHasRecyclingValue, IHasRecyclingList
	{
		/// <summary>
		/// Null until ShowAllPossibleTiles runs, and overwritten each time it does.
		/// </summary>
		private HashSet<Building> _buildingsInRange;
		
		public LoadingPort(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			return ChangeToBuildingType();
		}

		public override void RunPreCommandPlacementLogic(Command c)
		{
			MapController.Instance.MapState.LoadingPorts.Add(this);
		}

		public override bool PlacementCheckAcrossAllTiles(Tile tile)
		{
			var waterRecyclerStation = GameController.Instance.GameState.WaterRecyclerStation;
			// With no station registered, placement always fails.
			if (waterRecyclerStation != null)
			{
				var waterStationTile = MapController.Instance.GetGameplayTile(waterRecyclerStation.x, waterRecyclerStation.z);
				var thisTile = MapController.Instance.GetGameplayTile(x, z);
				// Pathfinds over WaterRecycler.PathableTypes from the station's tile to this root
				// tile. Placement passes only if the returned route includes this tile.
				var rtm = Pathfinder.Pathfind(waterStationTile, thisTile, true, false, false, false, WaterRecycler.PathableTypes);
				if (rtm.Contains(thisTile))
				{
					return true;
				}
			}

			return false;
		}

		public List<Tile> ShowAllPossibleTiles()
		{
			var rootTile = RootTile;
			var affectedTiles = new List<Tile>();
			foreach (var tile in GetTilesInCircle(Range))
			{
				// Pound locks lower than the port are left out of the highlight. For example, a
				// lock at height 1 is skipped when the port stands at height 2.
				if (tile.type == Type.PoundLock && tile.height < rootTile.height)
				{
					continue;
				}

				affectedTiles.Add(tile);
			}

			// Get recyclable buildings
			RecyclingHelper.GetLoadingPortRecyclingDeltasInCircle(Range, rootTile, out _buildingsInRange);

			return affectedTiles;
		}

		public override void RunWhenRemovedPlacementLogic()
		{
			base.RunWhenRemovedPlacementLogic();
			// Guarded so that removing a port that was never registered does nothing to the list.
			if (MapController.Instance.MapState.LoadingPorts.Contains(this))
			{
				MapController.Instance.MapState.LoadingPorts.Remove(this);
			}
		}

		public int GetRecyclingValue()
		{
			// Calls ShowAllPossibleTiles again, which also refreshes _buildingsInRange, then
			// values those tiles with this port and an empty type list.
			return RecyclingHelper.GetRecyclingResourceValueForTiles(ShowAllPossibleTiles(), new []{this}, Array.Empty<Type>());
		}

		public HashSet<Building> GetRecycledBuildingsList()
		{
			return _buildingsInRange;
		}
	}
}
