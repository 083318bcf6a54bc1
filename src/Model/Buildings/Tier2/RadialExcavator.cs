/*
 * Digs out a ring of terrain around a radial excavator. Tiles inside Range but outside an inner
 * circle of radius Range / 4 + 1 that can be excavated are changed to their excavated type, and
 * every changed coordinate is locked. After placement, fluid sources next to the changed tiles are
 * refreshed.
 */
using System.Collections.Generic;
using Data;
using Lib;
using Model.Commands;
using UnityEngine;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class RadialExcavator : Building
	{
		public RadialExcavator(int x, int z, BuildingData buildingData) : base(x, z, buildingData) { }

		public override bool AllowedOnTile(Tile tile)
		{
			return tile != null && tile.type.IsBuildableLand();
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			List<Delta> deltas = new List<Delta>();

			CoordsToLock = new List<Vector2Int>();
			List<Tile> tilesInOuterCircle = GetTilesInCircle(Range);
			// With Range 12, for example, the inner circle has radius 4, so only tiles between the
			// two circles are dug and the area around the building stays as it is.
			List<Tile> tilesInInnerCircle = GetTilesInCircle(Range / 4 + 1);
			
			foreach (Tile t in tilesInOuterCircle)
			{
				if (!tilesInInnerCircle.Contains(t))
				{
					if (t == null || !t.type.CanBeExcavated())
					{
						continue;
					}

					Type t2 = TileRules.GetExcavatedType(t.type);

					deltas.Add(new Delta(t, t2));	
				}
			}

			deltas.AddRange(ChangeToBuildingType());
			
			foreach (Delta delta in deltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return deltas;
		}

		public override void RunPostCommandPlacementLogic(Commands.Command c)
		{
			FluidSourceRefresher fluidSourceRefresher = new FluidSourceRefresher();
			// The refresh runs over the command's own deltas, so fluids next to newly dug tiles
			// can react. This override does not call the base placement logic.
			fluidSourceRefresher.RefreshAnyAdjacentFluidSources(c.deltas);
		}
	}
}
