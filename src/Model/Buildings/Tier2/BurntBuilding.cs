/*
 * Represents a burnt building with a square footprint. Its only deltas reclaim its own tiles with
 * the fire change set to zero, sorted by distance to the building.
 */
using System.Collections.Generic;
using UnityEngine;
using Model.Commands;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class BurntBuilding : Building
	{
		[SerializeField] private Vector2Int footprint;
		
		public override Vector2Int Footprint => footprint;

		/// <summary>
		/// A footprint argument of 3 gives a 3 by 3 footprint.
		/// </summary>
		public BurntBuilding(int x, int z, Data.BuildingData buildingData, int footprint) : base(x, z, buildingData)
		{
			this.footprint = new Vector2Int(footprint, footprint);
		}

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			var deltas = ChangeToBuildingType();
			foreach (var delta in deltas)
			{
				delta.fireDelta = 0;
			}

			return SortDeltasByDistanceToBuilding(deltas);
		}
	}
}
