/*
 * Grows mangroves around a salinator over a radius that the current climate rating can enlarge or
 * shrink. GenerateDeltasForBuilding rates the climate and stores it, builds the mangrove and
 * building deltas and locks every changed coordinate. RunPreCommandPlacementLogic relies on that
 * stored rating and lock list, and on an Ideal rating removes the ideal coordinates from the lock
 * list.
 */
using System.Collections.Generic;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class Salinator : Building, IHasClimateEffectivenessRange
	{
		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;
		
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;
		
		public Salinator(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
			_idealCoords = new List<Vector2Int>();
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);

			List<Delta> deltas = CalcDeltasForClimateRange(_climateRange);

			List<Delta> allDeltas = new List<Delta>();
			allDeltas.AddRange(deltas);

			allDeltas.AddRange(ChangeToBuildingType());
			
			CoordsToLock = new List<Vector2Int>();
			foreach (Delta delta in allDeltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return allDeltas;
		}

		public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
		{
			// Only the radius is adjusted by climate. The target type is always Mangroves, and
			// deciding which tiles change is left to the inherited circle helper.
			return CalcCircleTileDeltas(ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range),
					Type.Mangroves);
		}

		public override void RunPreCommandPlacementLogic(Commands.Command c)
		{
			// For any rating other than Ideal, the lock list from GenerateDeltasForBuilding is
			// left as it is and _idealCoords keeps its earlier value.
			if (_climateRange == ClimateEffectivenessRange.Ideal)
			{
				_idealCoords = ClimateEffectivenessHelper.GetIdealCoords(this);

				foreach (Vector2Int coord in _idealCoords)
				{
					if (CoordsToLock.Contains(coord))
					{
						CoordsToLock.Remove(coord);
					}
				}
			}
		}
	}
}
