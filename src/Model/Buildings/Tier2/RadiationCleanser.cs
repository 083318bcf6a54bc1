/*
 * Produces a delta with its type unchanged for every tile in range, plus the building's own type
 * change, and locks all of those coordinates.
 */
using System.Collections.Generic;
using Data;
using Model.Commands;
using UnityEngine;
using Tile = Model.Tile;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class RadiationCleanser : Building
	{
		public RadiationCleanser(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }

		public override List<Delta> GenerateDeltasForBuilding()
		{
			List<Delta> deltas = new List<Delta>();
			
			List<Tile> tilesInCircle = GetTilesInCircle(Range);
			
			foreach (Tile t in tilesInCircle)
			{
				// The type stays the same. There is no null check here, so every entry in the
				// circle is used as it is.
				deltas.Add(new Delta(t, t.type));
			}
			
			deltas.AddRange(ChangeToBuildingType());
			
			CoordsToLock = new List<Vector2Int>();
			foreach (Delta delta in deltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}
			
			return deltas;
		}
	}
}
