/*
 * Fills a circle of the unmodified Range with sunflowers and appends the building-type deltas.
 * GenerateDeltasForBuilding records the climate rating, which CalcDeltasForClimateRange does not
 * use. It locks the coordinate of every returned delta, sunflower and building alike, and no
 * override here unlocks any of them.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using UnityEngine;
using Model.Commands;
using Model.Helpers;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class Heliocage : Building, IHasClimateEffectivenessRange
	{
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;

		public Heliocage(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
			var deltas = CalcDeltasForClimateRange(_climateRange);
			deltas.AddRange(ChangeToBuildingType());
			CoordsToLock = new List<Vector2Int>();
			foreach (var delta in deltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return deltas;
		}
		
		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;

		public List<Commands.Delta> CalcDeltasForClimateRange(
			ClimateEffectivenessRange climateRange)
		{
			return CalcCircleTileDeltas(Range, Type.Sunflower);
		}
	}
}
