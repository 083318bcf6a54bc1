/*
 * Converts its footprint to its building type via ChangeToBuildingType and adds no placement rules
 * of its own.
 */
using System.Collections.Generic;
using Data;
using Model.Buildings.Tier1;
using Model.Commands;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class FallenSatellite : Building
	{
		public FallenSatellite(int x, int z, BuildingData buildingData) : base(x, z, buildingData) { }
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			return ChangeToBuildingType();
		}
	}
}
