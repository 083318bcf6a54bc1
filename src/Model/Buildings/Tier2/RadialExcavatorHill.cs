/*
 * Raises the ground within a radial excavator hill's range. Tiles at sea level go up to height 1,
 * and a building standing there is lifted with its whole footprint. Ocean tiles below sea level
 * are lifted to height 0 as their land-raise type. The returned list holds only these terrain
 * deltas, sorted by distance from the building, and every one of their coordinates is locked.
 */
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Commands;
using UnityEngine;
using Tile = Model.Tile;
using Utils;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class RadialExcavatorHill : Building
	{
		public RadialExcavatorHill(int x, int z, BuildingData buildingData) : base(x, z, buildingData) { }

		public override bool AllowedOnTile(Tile tile)
		{
			return tile.type.IsBuildableLand();
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			List<Delta> deltas = new List<Delta>();
			
			deltas.AddRange(CalcDeltas());
			
			CoordsToLock = new List<Vector2Int>();
			foreach (Delta delta in deltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return deltas;
		}

		private List<Delta> CalcDeltas()
		{
			List<Delta> deltas = new List<Delta>();
			List<Tile> tilesInCircle = GetTilesInCircle(Range);

			foreach (Tile t in tilesInCircle)
			{
				// shouldn't happen, but it interferes with tests I'm running
				if (t == null) continue;

				// Only tiles at exactly height 0 rise by one. Tiles that are already raised and
				// land below sea level are left alone.
				if (t.height == 0)
				{
					if (t.type.IsBuilding())
					{
						deltas.AddRange(AddBuildingDeltas(t, 1));
					}
					else
					{
						deltas.Add(new Delta(t, t.type, newHeight: 1));
					}
				}
				else if (t.height < 0 && t.type.IsOcean())
				{
					// Ocean is raised only to sea level, so it takes two placements to bring an
					// ocean tile up to height 1.
					deltas.Add(new Delta(t, TileRules.GetLandRaiseType(t.type), newHeight: 0));
				}
			}

			return SortDeltasByDistanceToBuilding(deltas);
		}
		
		/// <summary>
		/// Every tile of the building's footprint, counted from its origin x and z, gets the new
		/// height with its type unchanged, so the building is not split across two heights. A 2×2
		/// building, for example, yields four deltas.
		/// </summary>
		private List<Delta> AddBuildingDeltas(Tile src, int newHeight)
		{
			List<Delta> deltas = new List<Delta>();
			Building building = MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(src);

			for (int i = 0; i < building.Footprint.x; i++)
			{
				for (int j = 0; j < building.Footprint.y; j++)
				{
					Tile b = MonoSingleton<MapController>.Instance.MapState.GetTile(building.x + i, building.z + j);
				
					deltas.Add(new Delta(b, b.type, newHeight: newHeight));
				}
			}

			return deltas;
		}
	}
}
