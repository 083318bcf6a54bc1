/*
 * Recycles everything in its radius when placed and keeps the resulting value.
 * GenerateDeltasForBuilding gets silo recycling deltas from RecyclingHelper, records the buildings
 * in range, and locks those coordinates before appending its own footprint.
 * RunPreCommandPlacementLogic then passes the command to FinishRecycling and keeps the returned
 * resource total and processed buildings.
 */
using System;
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class RecyclingSilo : Building, IShowAllPossibleTiles, IHasRecyclingList
	{
		public int storedResources;
		[NonSerialized]
		public HashSet<Building> processedBuildings; // This is just used after executing recycle commands

		private HashSet<Building> _buildingsInRange;

		public RecyclingSilo(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
			storedResources = 0;
			CoordsToLock = null; // its stored resources should be unaffected by any recycling that follows after storing
		}

		/// <summary>
		/// Treats every tile type as affected.
		/// </summary>
		protected override bool AffectsType(Type tileType)
		{
			return true;
		}

		public override bool AllowedOnTile(Tile tile)
		{
			return tile != null && tile.type.IsBuildableLand();
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			var deltas = new List<Delta>(RecyclingHelper.GetSiloRecyclingDeltasInCircle(Range, MapController.Instance.MapState.GetTile(x, z), out _buildingsInRange));

			// The lock list is built before the footprint deltas are added, so the silo's own
			// tiles are not locked.
			CoordsToLock = new List<Vector2Int>();
			foreach (var d in deltas)
			{
				CoordsToLock.Add(new Vector2Int(d.x, d.z));
			}
			deltas.AddRange(ChangeToBuildingType());

			return deltas;
		}
		
		public override void RunPreCommandPlacementLogic(Command c)
		{
			// Item1 is stored as the resource total and Item2 becomes the processed building set.
			var storageResult = RecyclingHelper.FinishRecycling(c, new []{this});
			processedBuildings = new HashSet<Building>(storageResult.Item2);
			storedResources = storageResult.Item1;
		}
		
		public List<Tile> ShowAllPossibleTiles()
		{
			return GetTilesInCircle(Range);
		}

		public HashSet<Building> GetRecycledBuildingsList()
		{
			return _buildingsInRange;
		}
	}
}
