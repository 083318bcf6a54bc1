/*
 * Spreads fynbos over a hexagon centred on the hive and appends the building-type deltas. The
 * climate rating stored by GenerateDeltasForBuilding scales the radius through the helper, and the
 * coordinate of every returned delta is locked.
 */
using System.Collections.Generic;
using Utils;
using Model.Buildings.Interfaces;
using UnityEngine;
using Model.Helpers;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class Beehive : Building, IHighlightTrees, IHasClimateEffectivenessRange
	{
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;
		public Beehive(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
		{
			_idealCoords = new List<Vector2Int>();
		}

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
			var modifiedRange = ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range);
			// The hexagon is one ring wider than the modified range, so a modified range of 3
			// fills a hexagon of radius 4.
			return CalcHexDeltas(modifiedRange + 1);
		}

		private List<Commands.Delta> CalcHexDeltas(int range)
		{
			var tiles = new List<Commands.Delta>();
			// Off-map coordinates yield null tiles, which are skipped. Of the rest, only types
			// accepted by AffectsType become Fynbos.
			var coords = CartesianUtils.GetFilledHexagon(new Vector2Int(x, z), range);
			foreach (var coord in coords)
			{
				var tile = Utils.MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(coord.x, coord.y);
				if (tile == null) continue;
				if (AffectsType(tile.type))
				{
					tiles.Add(new Commands.Delta(tile, Type.Fynbos));
				}
			}

			return tiles;
		}
	}
}
