/*
 * Its only deltas reclaim its own footprint as the building type. UseMaxRangeTiles reports that
 * its monorail highlight should not use the maximum-range tiles.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using UnityEngine;
using Model.Commands;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class CoralLab : Building, IShowContextualMonorailHighlight
	{
		public CoralLab(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
		{
			
		}

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			var deltas = new List<Commands.Delta>();
			deltas.AddRange(ChangeToBuildingType());
			return deltas;
		}
			
		public bool UseMaxRangeTiles()
		{
			return false;
		}
	}
}
