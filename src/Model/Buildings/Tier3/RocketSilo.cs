/*
 * Allows the silo only within a square at the map's center and not on a building tile. It can only
 * be placed once GameController holds an air recycler. Placement converts the footprint to the
 * building type.
 */
using System.Collections.Generic;
using Config;
using Controller;
using Data;
using Model.Commands;
using Utils;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class RocketSilo : Building
	{
		public RocketSilo(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }
		
		public override bool AllowedOnTile(Tile tile)
		{
			var mapSizeHalved = GameConstants.MapSize / 2;
			var sizeHalved = Footprint.x / 2;
			// Integer halves are used. For example, MapSize 64 and footprint width 3 give 32 and
			// 1, so x and z must lie from 31 to 33.
			return (tile.x >= mapSizeHalved - sizeHalved && tile.x <= mapSizeHalved + sizeHalved) &&
			       (tile.z >= mapSizeHalved - sizeHalved && tile.z <= mapSizeHalved + sizeHalved) &&
			       !tile.type.IsBuilding();
		}

		public override bool PlacementCheckAtRootTile()
		{
			if (MonoSingleton<GameController>.Instance.airRecycler == null)
			{
				return false;
			}

			return base.PlacementCheckAtRootTile();
		}
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			return ChangeToBuildingType();
		}
	}
}
