/*
 * Building allowed on any buildable-land tile, whose placement only converts its footprint to its
 * building type.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Lib.Recyclers;
using Model.Commands;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class SeedbankUplink : Building
	{
		public SeedbankUplink(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }
		
		public override bool AllowedOnTile(Tile tile)
		{
			// Expects a non-null tile, and the tile type alone decides.
			return tile.type.IsBuildableLand();
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			return ChangeToBuildingType();
		}
	}
}
