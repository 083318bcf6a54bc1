/*
 * Models a turbine that supplies Power to every tile in a filled circle of radius Range. It
 * refuses placement where Power already comes from another turbine in range. The placement checks
 * reset and set a stored reason, which GetCantPlaceReason returns. Connectivity questions are
 * passed to ConnectivityHelper for the Power resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
	[Serializable]
	public class TidalTurbine : Building, IHasHasConnectivityLimit, IHasCantPlaceReason
	{
		private CantPlaceReason _cantPlaceReason = CantPlaceReason.None;
		public static Type[] TidalTypes = {Type.DirtyOcean, Type.Ocean, Type.Concrete, Type.ConcreteCleanWater, Type.TidalTurbine, Type.UnderseaDredger};
		
		public TidalTurbine(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
		}

		/// <summary>
		/// Accepting every type means each tile in the circle gets a Power delta, whatever its
		/// type.
		/// </summary>
		protected override bool AffectsType(Type tileType)
		{
			return true;
		}

		public override bool AllowedOnTile(Tile tile)
		{
			_cantPlaceReason = CantPlaceReason.None;
			return base.AllowedOnTile(tile);
		}

		/// <summary>
		/// Blocks placement only when the tile already has Power and a TidalTurbine is among the
		/// buildings in range, reporting LimitReached; a tile without Power passes.
		/// </summary>
		public override bool TileHasRequiredResources(Tile tile)
		{
			_cantPlaceReason = CantPlaceReason.None;
			
			bool hasResourcesToPlace = tile.HasResource(Resource.Power);
			bool hasTidalTurbineInRange = false;
			
			if (hasResourcesToPlace)
			{
				foreach (Building b in tile.BuildingsInRange)
				{
					if (b.Type == Type.TidalTurbine)
					{
						hasTidalTurbineInRange = true;
						break;
					}
				}
			}
			
			_cantPlaceReason = hasResourcesToPlace && hasTidalTurbineInRange ? CantPlaceReason.LimitReached : CantPlaceReason.None;
			
			return !(hasResourcesToPlace && hasTidalTurbineInRange);
		}

		/// <summary>
		/// Circle tiles keep their type and gain Power. The building's own type deltas are then
		/// appended, and the whole list is sorted by distance to the building.
		/// </summary>
		public override List<Delta> GenerateDeltasForBuilding()
		{
			HashSet<Delta> deltas = new HashSet<Delta>();
			Tile origin = MapController.Instance.MapState.GetTile(x, z);
			
			foreach (Vector2Int coord in CartesianUtils.GetFilledCircle(Range, new Vector2Int(origin.x, origin.z)))
			{
				Tile tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
				if (tile != null && AffectsType(tile.type))
					deltas.Add(new Delta(tile, tile.type, new List<Resource>() {Resource.Power}, null, -99, null, null, true));
			}
			
			var changeDeltas = ChangeToBuildingType();
			var deltaList = deltas.ToList();
			deltaList.AddRange(changeDeltas);
			return SortDeltasByDistanceToBuilding(deltaList);
		}
		
		/// <summary>
		/// Placement at the root tile is always accepted.
		/// </summary>
		public override bool PlacementCheckAtRootTile()
		{
			return true;
		}

		public bool CanBeConnectedTo()
		{
			return ConnectivityHelper.CanBeConnectedTo(this, Resource.Power);
		}
		
		public int GetCurrentConnectionCount()
		{
			return ConnectivityHelper.GetCurrentConnectionCount(this, Resource.Power);
		}

		public CantPlaceReason GetCantPlaceReason()
		{
			return _cantPlaceReason;
		}
	}
}
