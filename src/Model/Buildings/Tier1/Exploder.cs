/*
 * Clears a circle of tiles of radius Range in one blast and then removes itself from the map. In
 * the City region it only accepts and digs tiles at height 0, turning excavatable ones into dirty
 * ocean. Elsewhere each excavatable tile takes its excavated type. No changes are added for its
 * own footprint.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
    [Serializable]
    public class Exploder : Building
    {
        public Exploder(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        public override bool AllowedOnTile(Tile tile)
        {
            if (MonoSingleton<GameController>.Instance.Region == Region.City)
            {
                // In the City region, concrete tiles and any tile not at height 0 are refused.
                return tile != null && tile.type.IsBuildableLand() && !tile.type.IsConcrete() && tile.height == 0;
            }
            
            return tile != null && tile.type.IsBuildableLand();
        }

        public override List<Commands.Delta> GenerateDeltasForBuilding()
        {
            var deltas = new List<Commands.Delta>();
            CoordsToLock = new List<Vector2Int>();
            foreach (var tile in GetTilesInCircle(Range))
            {
                if (MonoSingleton<GameController>.Instance.Region == Region.City)
                {
                    // City tiles that are not at height 0 are left alone.
                    if (tile != null && tile.type.CanBeExcavated() && tile.height == 0)
                    {
                        deltas.Add(new Commands.Delta(tile, Type.DirtyOcean,
                                  null, null, -2, null, null, true, -99));
                    }
                }
                else
                {
                    if (tile != null && tile.type.CanBeExcavated())
                    {
                        var newType = TileRules.GetExcavatedType(tile.type);
                        deltas.Add(new Commands.Delta(tile, newType));
                    }
                }
            }

            // Only the changed coordinates are locked.
            foreach (var delta in deltas)
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
            
            return deltas;
        }

        public override void RunPostCommandPlacementLogic(Commands.Command c)
        {
            // Fluid sources next to the changed tiles are refreshed before the building removes
            // itself, leaving only the terrain changes.
            new Lib.FluidSourceRefresher().RefreshAnyAdjacentFluidSources(c.deltas);
            MonoSingleton<MapController>.Instance.MapState.RemoveBuilding(this);
        }
    }
}
