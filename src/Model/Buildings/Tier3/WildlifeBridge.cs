/*
 * Crossing that is either a bridge over water or a ramp onto higher land. AllowedOnTile counts
 * buildable-land neighbours level with a water tile and neighbours one higher than a
 * buildable-land tile. GenerateDeltasForBuilding repeats the level-neighbour count to choose
 * between the building type and WildlifeBridgeRamp.
 */
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Commands;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class WildlifeBridge : Building
	{
		public WildlifeBridge(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }

		public static bool IsAllowedTypeForBridge(Type type)
		{
			switch (type)
			{
				case Type.Ocean:
				case Type.River:
					return true;
				default:
					return false;
			}
		}

		public static bool IsAllowedTypeForRamp(Type type)
		{
			return type.IsBuildableLand();
		}

		public override bool AllowedOnTile(Tile tile)
		{
			if (!base.AllowedOnTile(tile))
			{
				return false;
			}

			var rampCount = 0;
			var bridgeCount = 0;
			foreach (var neighbour in tile.Get4Neighbours())
			{
				if (neighbour.type.IsBuildableLand())
				{
					// The bridge test uses this tile's type, so only River or Ocean tiles can
					// count level neighbours.
					if (IsAllowedTypeForBridge(tile.type)
					    && neighbour.height == tile.height)
					{
						bridgeCount++;
					}
					
					if (IsAllowedTypeForRamp(tile.type)
					    && neighbour.height == tile.height + 1)
					{
						rampCount++;
					}
				}
			}

			// For example, a river tile at height 0 with level land on both sides passes as a
			// bridge, and a land tile at height 1 with one neighbour at height 2 passes as a ramp.
			if (bridgeCount >= 2)
			{
				return true;
			}
			
			// A ramp needs one to three higher neighbours, so a tile raised on all four sides is
			// refused.
			if (rampCount >= 1
			    && rampCount < 4)
			{
				return true;
			}

			return false;
		}
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			var tile = MapController.Instance.MapState.GetTile(x, z);
			var bridgeCount = 0;
			foreach (var neighbour in tile.Get4Neighbours())
			{
				if (neighbour.type.IsBuildableLand()
				    && IsAllowedTypeForBridge(tile.type)
				    && neighbour.height == tile.height)
				{
					bridgeCount++;
				}
			}

			// Uses the same two-neighbour threshold as AllowedOnTile, so a tile that passed as a
			// bridge is built as one and anything else becomes a ramp.
			if (bridgeCount >= 2)
			{
				return ChangeToBuildingType();
			}

			return ChangeToBuildingType(Type.WildlifeBridgeRamp);
		}
	}
}
