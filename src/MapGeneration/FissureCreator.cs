/*
 * Places a fissure building on the map and, on some calls, a burnt building nearby. The fissure is
 * always appended to the buildings list. Its footprint tiles become fissure tiles at the origin
 * tile's height and are marked as obstacles. The burnt building is added only if a random spot
 * near the fissure passes range, buildable-land and flat-ground checks, and any failed check ends
 * the call without adding it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Model;
using Model.Buildings;
using Model.State;
using UnityEngine;
using Utils;

namespace MapGeneration
{
    public static class FissureCreator
    {
        public static void CreateFissureAt(this MapGenData mapGenData, ref List<MapState.BuildingInstantiationData> buildings, int x, int z,
            bool createBurntBuildings = true)
        {
            buildings.Add(new MapState.BuildingInstantiationData(Type.Fissure, x, z));

            // Every footprint tile takes the origin tile's height, which flattens the fissure
            // area.
            var height = mapGenData.tiles[x, z].height;
            // The created building is used here only to read its Footprint size.
            var fissureBuilding = BuildingFactory.CreateBuilding(Type.Fissure, x, z, 0);
            for (var i = 0; i < fissureBuilding.Footprint.x; i++)
            {
                for (var j = 0; j < fissureBuilding.Footprint.y; j++)
                {
                    mapGenData.SetTile(x + i, z + j, Type.Fissure, height);
                    // Like SetTile, cells that run off the map are skipped.
                    if (x + i < mapGenData.obstacles.GetLength(0) && z + j < mapGenData.obstacles.GetLength(1))
                    {
                        mapGenData.obstacles[x + i, z + j].isObstacle = true;
                    }
                }
            }

            // The burnt-building step is skipped when createBurntBuildings is false or the random
            // check fails.
            if (!createBurntBuildings || !(mapGenData.random.Next() > .4f))
            {
                return;
            }

            // The spot lies on a circle around the fissure whose radius Next(3, 8) draws from 3 to
            // 7.
            var pos = CartesianUtils.GetRandomPointOnCircle(mapGenData.random.Next(3, 8), new Vector2Int(x, z), mapGenData.random);
            // Spots closer than 3 to the low edges, or at 62 and beyond, are dropped.
            if (pos.x < 3 || pos.x >= 62 || pos.y < 3 || pos.y >= 62)
            {
                return;
            }

            if (!mapGenData.tiles[pos.x, pos.y].type.IsBuildableLand())
            {
                return;
            }

            var burntBuilding = BuildingFactory.CreateBuilding(Type.BurntBuilding, pos.x, pos.y, 2);
            var buildingHeight = mapGenData.tiles[pos.x, pos.y].height;
            // Every footprint tile must be buildable land at the spot's height; the first tile
            // that fails ends the method with nothing added.
            for (var i = 0; i < burntBuilding.Footprint.x; i++)
            {
                for (var j = 0; j < burntBuilding.Footprint.y; j++)
                {
                    var tile = mapGenData.tiles[pos.x + i, pos.y + j];
                    if (!tile.type.IsBuildableLand())
                    {
                        return;
                    }

                    if (tile.height != buildingHeight)
                    {
                        return;
                    }
                }
            }

            buildings.Add(new MapState.BuildingInstantiationData(Type.BurntBuilding, pos.x, pos.y, 2));
        }
    }
}
