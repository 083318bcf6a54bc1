/*
 * Pylon variant that may only stand on buildable land within two orthogonal steps of an airship
 * tile. Its max-range and resource-range highlights are both the full circle of radius Range with
 * null tiles dropped.
 */
using System.Collections.Generic;
using Data;
using Model.Buildings.Tier2;
using Model.Buildings.Interfaces;
using Model.Helpers;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	/// <summary>
	/// Monorails with the recycler station attachment.
	/// Using Inheritance as it needs a lot of the same functions as the original MonorailPylon.
	/// </summary>
	[System.Serializable]
	public class MonorailRecyclerStation : MonorailPylon
	{
		public MonorailRecyclerStation(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }
		
		public override bool AllowedOnTile(Tile tile)
		{
			if (tile == null)
				return false;

			if (!tile.type.IsBuildableLand())
				return false;

			foreach (var neighbour in tile.Get4Neighbours())
			{
				if (neighbour.type == Type.Airship)
					return true;
				
				// Checking the neighbours of neighbours also accepts an airship two steps away,
				// straight or around a corner. For example, an airship at (x+1, z+1) qualifies
				// through (x+1, z).
				foreach (var neighbour2 in neighbour.Get4Neighbours())
				{
					if (neighbour2.type == Type.Airship)
						return true;
				}
			}

			return false;
		}

		public override HashSet<Tile> GetMaxRangeTiles()
		{
			return GetResourceRangeTiles();
		}
		
		public override HashSet<Tile> GetResourceRangeTiles()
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
	}
}
