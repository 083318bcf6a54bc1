/*
 * Its only effect is to reclaim its own footprint as the building type, with those deltas sorted
 * by distance to the building.
 */
using System.Collections.Generic;
using Model.Commands;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class Dessicator : Building
	{
		public Dessicator(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			var deltas = new List<Commands.Delta>();
			deltas.AddRange(ChangeToBuildingType());
			return SortDeltasByDistanceToBuilding(deltas);
		}
	}
}
