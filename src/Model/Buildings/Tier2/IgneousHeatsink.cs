/*
 * Turns every lava and lava-source tile within the building's range into rock, then adds the
 * building's own type change. Every tile that gets a delta is also recorded in CoordsToLock.
 */
using System.Collections.Generic;
using Data;
using Model.Commands;
using UnityEngine;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class IgneousHeatsink : Building
	{
		public IgneousHeatsink(int x, int z, BuildingData buildingData) : base(x, z, buildingData) { }

		public override bool AllowedOnTile(Tile tile)
		{
			return tile != null && tile.type.IsBuildableLand();
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			// The circle deltas come first and the building deltas after, so CoordsToLock lists
			// the converted rock tiles before the footprint.
			List<Delta> deltas = CalcCircleTileDeltas();

			deltas.AddRange(ChangeToBuildingType());

			CoordsToLock = new List<Vector2Int>();
			
			foreach (Delta delta in deltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return deltas;
		}
        
		protected List<Delta> CalcCircleTileDeltas()
		{
			List<Delta> deltas = new List<Delta>();
			List<Tile> tilesInCircle = GetTilesInCircle(Range);

			foreach (Tile t in tilesInCircle)
			{
				if (t == null)
				{
					continue;
				}

				// Only these two lava types change. Every other tile in the circle, including
				// ocean and land, gets no delta and is not locked.
				if (t.type == Type.Lava || t.type == Type.LavaSource)
				{
					deltas.Add(new Delta(t, Type.Rock));
				}
			}

			return deltas;
		}
	}
}
