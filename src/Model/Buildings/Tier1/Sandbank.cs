/*
 * Turns each on-map tile under the building's footprint into Beach and locks its coordinate,
 * skipping any tiles that fall off the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
	[Serializable]
	public class Sandbank : Building
	{
		public Sandbank(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
		}
		public override List<Delta> GenerateDeltasForBuilding()
		{
			HashSet<Delta> deltas = new HashSet<Delta>();

			CoordsToLock = new List<Vector2Int>();
			
			for (int i = 0; i < Footprint.x; i++)
			{
				for (int j = 0; j < Footprint.y; j++)
				{
					Tile tile = MapController.Instance.MapState.GetTile(x + i, z + j);
					if (tile != null)
					{
						CoordsToLock.Add(new Vector2Int(x + i, z + j));
						// The deltas pass through a HashSet before becoming a list, so deltas that
						// compare equal are kept only once.
						deltas.Add(new Delta(tile, Type.Beach, null, null, 0, null, null, true, -98, -1, -1, -1, false, false));
					}
				}
			}
			
			return deltas.ToList();
		}
	}
}
