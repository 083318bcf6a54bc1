/*
 * Asks CalcCircleTileDeltas for Rock deltas over the circle of radius Range, adds its own
 * footprint deltas, and locks the coordinates of every delta it returns. UseMaxRangeTiles
 * returning true opts it into the max-range highlight.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Model.Buildings.Interfaces;
using Model.Buildings.Tier2;
using Model.Commands;
using Model.Helpers;
using Type = Model.Type;

namespace Model.Buildings.Tier1
{
	[System.Serializable]
	public class Calcifier : Building, IShowContextualMonorailHighlight
	{
		public Calcifier(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }

		public override List<Delta> GenerateDeltasForBuilding()
		{
			var deltas = CalcCircleTileDeltas(Range, Type.Rock);
			deltas.AddRange(ChangeToBuildingType());

			// This list is rebuilt on each call, so it only holds coordinates from the latest set
			// of deltas.
			CoordsToLock = new List<UnityEngine.Vector2Int>();
			foreach (var d in deltas)
			{
				CoordsToLock.Add(new UnityEngine.Vector2Int(d.x, d.z));
			}
			
			return deltas;
		}

		public bool UseMaxRangeTiles()
		{
			return true;
		}
	}
}
