/*
 * Turns tiles around the nursery into bamboo and appends the building-type deltas, but can only be
 * placed over an existing skyscraper shell. GenerateDeltasForBuilding records the current climate
 * rating, gathers both sets of deltas, and locks the coordinate of every delta it returns.
 */
using System.Collections.Generic;
using Data;
using Model.Buildings.Interfaces;
using UnityEngine;
using Model.Commands;
using Model.Helpers;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	
	public class BambooNursery : Building, IHasClimateEffectivenessRange
	{
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;

		public BambooNursery(int x, int z, BuildingData buildingData) : base(x, z, buildingData) { }

		/// <summary>
		/// Accepts only a SkyscraperShell tile. Even then, every tile of the shell building found
		/// there must pass the base placement rule. Any other tile type yields false.
		/// </summary>
		public override bool AllowedOnTile(Tile tile)
		{
			var allowed = false;
			if (tile.type == Type.SkyscraperShell) {
				allowed = true;
				var building =
					Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(tile);
				for (var buildX = 0; buildX < building.Footprint.x; buildX++) {
					for (var buildZ = 0; buildZ < building.Footprint.y; buildZ++) {
						var checkTile =
							Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(
								building.x + buildX, building.z + buildZ);
						if (!base.AllowedOnTile(checkTile)) {
							allowed = false;
							break;
						}
					}

					// Leaves the outer loop as soon as one footprint tile fails.
					if (!allowed) break;
				}
			}

			return allowed;
		}

		public override List<Commands.Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
			var deltas = new List<Commands.Delta>();
			deltas.AddRange(CalcDeltasForClimateRange(_climateRange));
			deltas.AddRange(ChangeToBuildingType());
			CoordsToLock = new List<Vector2Int>();
			foreach (var delta in deltas) {
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return deltas;
		}

		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;

		public List<Commands.Delta> CalcDeltasForClimateRange(
			ClimateEffectivenessRange climateRange)
		{
			// Uses the unmodified Range, so the climate rating passed in does not change the
			// bamboo radius.
			return CalcCircleTileDeltas(Range, Type.Bamboo);
		}
	}
}
