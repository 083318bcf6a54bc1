/*
 * Spreads beach terrain along coastlines near the building. The placement check needs the site,
 * and the whole footprint of a toxin scrubber standing there, to be within eight tiles of ocean.
 * GenerateDeltasForBuilding first rates the current climate, which can widen or narrow both the
 * radius and the shore distance. It then turns affected low tiles into beach or beach vegetation
 * and locks every changed coordinate. RunPreCommandPlacementLogic depends on the climate and lock
 * list from that earlier call, and unlocks the ideal-climate coordinates.
 */
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using Model.State;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class Littarium : Building, IHasClimateEffectivenessRange
	{
		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;
		
		private int _beachDistanceFromOcean;
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;
		
		public Littarium(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
			// This is the shore distance before any climate change. Placement allows two extra
			// tiles, so a site 7 or 8 tiles from ocean can be built on even though the beach only
			// reaches 6.
			_beachDistanceFromOcean = 6;
			_idealCoords = new List<Vector2Int>();
		}

		public override bool AllowedOnTile(Tile tile)
		{
			if (!base.AllowedOnTile(tile) ||
			    !tile.distanceHelper.IsTileInRangeOfOcean(_beachDistanceFromOcean + 2))
			{
				return false;
			}

			bool validSpot = true;
			
			// A toxin scrubber tile means the Littarium replaces that building, so every tile of
			// the scrubber's footprint, counted from its origin, must pass the same base and
			// ocean-range checks as the clicked tile.
			if (tile.type == Type.ToxinScrubber)
			{
				Building building = MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(tile);

				for (int i = 0; i < building.Footprint.x; i++)
				{
					for (int j = 0; j < building.Footprint.y; j++)
					{
						Tile checkTile = MonoSingleton<MapController>.Instance.MapState.GetTile(building.x + i,
							building.z + j);
						
						if ((!base.AllowedOnTile(checkTile)) ||
						    (!checkTile.distanceHelper.IsTileInRangeOfOcean(_beachDistanceFromOcean + 2)))
						{
							validSpot = false;
							break;
						}
					}

					if (!validSpot)
					{
						break;
					}
				}
			}						  
			
			return validSpot;

		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			// The rated climate is stored so RunPreCommandPlacementLogic can later see whether the
			// placement was Ideal.
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);

			List<Delta> deltas = CalcDeltasForClimateRange(_climateRange);

			List<Delta> allDeltas = new List<Delta>();
			allDeltas.AddRange(deltas);

			List<Delta> buildingDeltas = ChangeToBuildingType();
			allDeltas.AddRange(buildingDeltas);
			
			CoordsToLock = new List<Vector2Int>();
			foreach (Delta delta in allDeltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			
			return allDeltas;
		}

		public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
		{
			// The radius and the shore distance are each adjusted by the same climate rating, so a
			// poor climate can shrink the affected circle and the reachable coastline together.
			return CalcCircleTileDeltas(ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range),
				ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, _beachDistanceFromOcean));
		}

		private List<Delta> CalcCircleTileDeltas(int range, int dist)
		{
			List<Delta> deltas = new List<Delta>();
			List<Tile> tilesInCircle = GetTilesInCircle(range);

			foreach (Tile t in tilesInCircle)
			{
				if (t == null)
				{
					continue;
				}

				// A tile changes only if its type is affected, it is at or below sea level and it
				// lies within the adjusted shore distance. Raised land is never turned to beach.
				if (AffectsType(t.type) && t.height <= 0 && t.distanceHelper.IsTileInRangeOfOcean(dist))
				{
					// Tiles next to the ocean (distance 0 or 1) become bare beach. A tile at
					// distance 3, for example, becomes beach vegetation instead.
					if (t.distanceHelper.distanceToOcean <= 1)
					{
						deltas.Add(new Delta(t, Type.Beach));
					}
					else
					{
						deltas.Add(new Delta(t, Type.BeachVegetation));
					}
				}
			}

			return SortDeltasByDistanceToBuilding(deltas);
		}
		
		public override void RunPreCommandPlacementLogic(Commands.Command c)
		{
			// Only an Ideal rating releases tiles. Each coordinate from GetIdealCoords is taken
			// out of the lock list built by GenerateDeltasForBuilding, which therefore has to run
			// first.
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
