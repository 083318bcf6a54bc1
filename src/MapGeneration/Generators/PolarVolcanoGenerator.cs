/*
 * Builds a polar volcano map in one pass over a shared MapGenData. It lays ocean edges and bays
 * along the low-x and low-z sides, a cliff peninsula in the low corner, a stepped volcano cone
 * near the middle, and scattered rocks and fissures, then runs rivers from the bays to the
 * volcano. Every random draw comes from mapGenData.random, so for a given seed the order of the
 * steps fixes the layout. Bay centres pass between steps through _bayCenters, which GenerateBays
 * fills and the river step shuffles. A last pass turns all Wasteland and Ash into DirtySnow,
 * records the old type in typesBeneath, and raises ocean next to land to height -1.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Framework;
using Utils;
using Model;
using Model.State;
using UnityEngine;
using Random = System.Random;
using static Config.GameConstants;
using static MapGeneration.ObstacleCreator;
using static Utils.CartesianUtils;

namespace MapGeneration.Generators
{
    public class PolarVolcanoGenerator : IGenerator
    {
        /// <summary>
        /// GenerateMap resets this list and only GenerateBays fills it, so a map holds exactly six
        /// centres (three per call); the river step later reorders the list in place.
        /// </summary>
        private List<Vector2Int> _bayCenters;

        public MapState GenerateMap(GameState gameState)
        {
            var mapGenData = new MapGenData(MapSize);
            // Indexed as x * Size + z. Only tiles converted to DirtySnow in the final pass get an
            // entry; all others keep the enum default.
            var typesBeneath = new Type[MapSize * MapSize];

            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, false, gameState, false);
            var buildings = new List<MapState.BuildingInstantiationData>();

            // Create edge obstacles
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    // Rows and columns 0-5 are always ocean, and row or column 6 is ocean half the
                    // time. Because of short-circuiting, NextDouble is drawn only when x and z are
                    // both at least 6 and one of them equals 6, so the number of draws is fixed.
                    if (x < 6 || z < 6 || ((x < 7 || z < 7) && mapGenData.random.NextDouble() > 0.5))
                    {
                        mapGenData.obstacles[x, z].isObstacle = true;
                        mapGenData.SetTile(x, z, Type.DirtyOcean, -2);
                    }

                    // The far edges are marked as obstacles without changing their tile.
                    if (x == mapGenData.Size - 1 || z == mapGenData.Size - 1)
                    {
                        mapGenData.obstacles[x, z].isObstacle = true;
                    }
                }
            }

            _bayCenters = new List<Vector2Int>();
            // The left side runs first, then the bottom; swapping the calls changes which random
            // values each bay receives.
            GenerateBays(ref mapGenData, true);
            GenerateBays(ref mapGenData, false);
            GeneratePeninsula(ref mapGenData, ref buildings);

            // Volcano
            var volcanoCenter = new Vector2Int(mapGenData.random.Next(48, 56), mapGenData.random.Next(48, 56));
            mapGenData.obstacles[volcanoCenter.x, volcanoCenter.y].isObstacle = false;
            // Three nested cliff circles take the fourth argument 1, 2 and 3, and each smaller one
            // is shifted 4 more tiles toward +x and +z. With a centre of (50, 52), the inner
            // circle sits at (58, 60) with a radius of 8 to 11.
            CliffCreator.CreateCliffCircleAt(mapGenData, volcanoCenter, mapGenData.random.Next(30, 36), 1, false);

            var volcanoCenter2 = volcanoCenter + new Vector2Int(4, 4);
            CliffCreator.CreateCliffCircleAt(mapGenData, volcanoCenter2, mapGenData.random.Next(16, 24), 2);

            var volcanoCenter3 = volcanoCenter + new Vector2Int(8, 8);
            CliffCreator.CreateCliffCircleAt(mapGenData, volcanoCenter3, mapGenData.random.Next(8, 12), 3);
            RockCreator.CreateRockCluster(mapGenData, volcanoCenter3, 2, 0);

            // The fissure goes at the middle circle's centre, not at the summit where the rock
            // cluster sits.
            FissureCreator.CreateFissureAt(mapGenData, ref buildings, volcanoCenter2.x, volcanoCenter2.y, true);

            // Fluctuate some heights around the volcano + non grass there
            var noiseSeedX = mapGenData.random.Next(1000, 10000);
            var noiseSeedZ = mapGenData.random.Next(1000, 10000);

            for (int x = 32; x < 64; x++)
            {
                for (int z = 32; z < 64; z++)
                {
                    // Within the square 32-63 in x and z, flat ground (height 0) is raised to 1
                    // where the finer noise exceeds 0.55. The height change comes first, so a tile
                    // raised here can pass the ash test in the same iteration.
                    if (Mathf.PerlinNoise(x * 0.25f + noiseSeedX, z * 0.25f + noiseSeedX) > 0.55 &&
                        mapGenData.tiles[x, z].height == 0)
                    {
                        mapGenData.tiles[x, z].height = 1;
                    }

                    // Ash replaces only Wasteland above height 0, using a separate seed and a
                    // coarser noise scale.
                    if (Mathf.PerlinNoise(x * 0.15f + noiseSeedZ, z * 0.15f + noiseSeedZ) > 0.3 &&
                        mapGenData.tiles[x, z].type == Type.Wasteland && mapGenData.tiles[x, z].height > 0)
                    {
                        mapGenData.SetTileType(x, z, Type.Ash);
                    }
                }
            }

            // Smooth cliffs to avoid sharp spikes
            CliffCreator.SmoothCliffs(mapGenData, 3);

            // Levels are smoothed from 3 down to 1, matching the volcano's three cliff circles;
            // only the last call is given a tile type.
            CliffCreator.SmoothCliffs(mapGenData, 2);

            CliffCreator.SmoothCliffs(mapGenData, 1, Type.Wasteland);

            // Seven anchor points scaled by Size; for Size 64 they are (16,16), (48,48), (16,48),
            // (48,16), (32,32), (53,32) and (32,53).
            var offsets = new[]
            {
                new Vector2Int(mapGenData.Size / 4, mapGenData.Size / 4),
                new Vector2Int(3 * (mapGenData.Size / 4), 3 * (mapGenData.Size / 4)),
                new Vector2Int(mapGenData.Size / 4, 3 * (mapGenData.Size / 4)),
                new Vector2Int(3 * (mapGenData.Size / 4), mapGenData.Size / 4),
                new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2),
                new Vector2Int(5 * mapGenData.Size / 6, mapGenData.Size / 2),
                new Vector2Int(mapGenData.Size / 2, 5 * mapGenData.Size / 6)
            };

            foreach (var offset in offsets)
            {
                // For each anchor, a rock cluster goes on a circle of radius Size/20 to Size/10 -
                // 1 (3-5 at Size 64). A fissure then goes on a wider circle of radius Size/10 to
                // Size/5 - 1 (6-11 at 64), moved onto a nearby non-obstacle tile.
                var rockClusterCenter =
                    GetRandomPointOnCircle(mapGenData.random.Next(mapGenData.Size / 20, mapGenData.Size / 10), offset,
                        mapGenData.random);
                RockCreator.CreateRockCluster(mapGenData, rockClusterCenter, 2, 0);

                var rockCenter =
                    GetRandomPointOnCircle(mapGenData.random.Next(mapGenData.Size / 10, mapGenData.Size / 5), offset,
                        mapGenData.random);
                var rockCenterNonObstacle = mapGenData.GetNonObstacleNear(rockCenter);
                // The fissure is skipped when the lookup yields a tile that converts to false.
                if (rockCenterNonObstacle)
                    FissureCreator.CreateFissureAt(mapGenData, ref buildings, rockCenterNonObstacle.x,
                        rockCenterNonObstacle.z, true);
            }

            var riversList = new List<List<MapPathfinder.AStarVector2Int>>();
            // There are only six bay centres, so this counter never runs out and every bay gets
            // the Wasteland patch below.
            var limit = 9;

            // Shuffle reorders _bayCenters itself, which changes the order in which the bays'
            // rivers are carved.
            foreach (var bayCenter in Shuffle(_bayCenters, mapGenData.random))
            {
                // Bays with both coordinates at most 16 get no river. Every other bay gets a river
                // to the volcano centre, with each end moved to a non-obstacle tile.
                if (bayCenter.x > 16 || bayCenter.y > 16)
                {
                    var riverList = RiverCreator.CreateRiver(mapGenData,
                        mapGenData.GetNonObstacleNear(bayCenter), mapGenData.GetNonObstacleNear(volcanoCenter));
                    riversList.Add(riverList);
                }

                if (limit > 0)
                {
                    limit--;
                    // A small Wasteland cluster, plus a 2x2 block running from the bay centre
                    // toward +x and +z, is laid into the bay's water.
                    foreach (var clusterVec in GetClusterAt(bayCenter, 1.4f, 1, 2, mapGenData.random))
                    {
                        mapGenData.SetTile(clusterVec.x, clusterVec.y, Type.Wasteland);
                    }

                    for (int x = 0; x < 2; x++)
                    {
                        for (int y = 0; y < 2; y++)
                        {
                            mapGenData.SetTile(bayCenter.x + x, bayCenter.y + y, Type.Wasteland);
                        }
                    }
                }
            }

            foreach (var riverList in riversList)
            {
                // Half the rivers get mesas. On those, each node has a one-in-four chance of an
                // Ash disc of radius 2 or 3, which only changes in-bounds Wasteland at height 0.
                if (mapGenData.random.NextDouble() > 0.5)
                {
                    foreach (var mesaNode in riverList)
                    {
                        if (mapGenData.random.NextDouble() > 0.75)
                        {
                            foreach (var rockVec2 in GetFilledCircle(mapGenData.random.Next(2, 4),
                                         mesaNode.vector2Int))
                            {
                                if (mapGenData.IsWithinBounds(rockVec2)
                                    && mapGenData.tiles[rockVec2.x, rockVec2.y].type == Type.Wasteland
                                    && mapGenData.tiles[rockVec2.x, rockVec2.y].height == 0)
                                {
                                    mapGenData.SetTileType(rockVec2.x, rockVec2.y, Type.Ash);
                                }
                            }
                        }
                    }
                }
            }

            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    // Wasteland and Ash become DirtySnow here, with their old type kept in
                    // typesBeneath; every Ash step must therefore run before this pass.
                    if (mapGenData.tiles[x, z].type == Type.Wasteland || mapGenData.tiles[x, z].type == Type.Ash)
                    {
                        typesBeneath[x * mapGenData.Size + z] = mapGenData.tiles[x, z].type;
                        mapGenData.SetTileType(x, z, Type.DirtySnow);
                    }

                    // Ocean tiles with any non-ocean tile among their eight neighbours rise from
                    // -2 to -1, giving a shallow shore band. Tiles already turned to DirtySnow
                    // still count as land.
                    if (mapGenData.tiles[x, z].type == Type.DirtyOcean)
                    {
                        var neighbours = GetNeighbours(mapGenData.tiles[x, z], mapGenData);
                        foreach (var neighbour in neighbours)
                        {
                            if (neighbour.type != Type.DirtyOcean)
                            {
                                mapGenData.tiles[x, z].height = -1;
                                break;
                            }
                        }
                    }
                }
            }

            return new MapState(mapGenData.tiles, mapGenData.seed)
            {
                typesBeneath = typesBeneath,
                buildingsToInstantiateOnLoad = buildings
            };
        }

        /// <summary>
        /// Collects the up to eight surrounding tiles (three at a corner, five on an edge),
        /// skipping out-of-range positions and tiles that convert to false.
        /// </summary>
        private Tile[] GetNeighbours(Tile tile, MapGenData mapGenData)
        {
            int x = tile.x;
            int z = tile.z;
            List<Tile> neighbours = new List<Tile>();

            for (int xOffset = -1; xOffset <= 1; xOffset++)
            {
                for (int yOffset = -1; yOffset <= 1; yOffset++)
                {
                    if (xOffset == 0 && yOffset == 0) continue;

                    if (x + xOffset >= 0 && x + xOffset < mapGenData.Size && z + yOffset >= 0 && z + yOffset < mapGenData.Size &&
                        mapGenData.IsWithinBounds(x + xOffset, z + yOffset))
                    {
                        var tileInBounds = mapGenData.tiles[x + xOffset, z + yOffset];
                        if (tileInBounds) neighbours.Add(tileInBounds);
                    }
                }
            }

            return neighbours.ToArray();
        }

        private void GeneratePeninsula(ref MapGenData mapGenData, ref List<MapState.BuildingInstantiationData> buildings)
        {
            // All three points lie near the low corner: pt1 at 3-5 on each axis, with pt2 and pt3
            // mirrored across the diagonal at about (18-19, 12-13) and (12-13, 18-19).
            var pt1 = new Vector2Int(mapGenData.random.Next(3, 6), mapGenData.random.Next(3, 6));
            var pt2 = new Vector2Int(mapGenData.random.Next(18, 20), mapGenData.random.Next(12, 14));
            var pt3 = new Vector2Int(mapGenData.random.Next(12, 14), mapGenData.random.Next(18, 20));

            var line1 = DrawLine(pt2, pt3);
            // line1Middle is the midpoint of pt2-pt3, and line2Middle is the midpoint between it
            // and pt1. The two outer cliff lines start at pt1, and a third, wider line (radius +3)
            // joins the two midpoints.
            var line1Middle = line1[line1.Length / 2];

            var line2 = DrawLine(line1Middle, pt1);
            var line2Middle = line2[line2.Length / 2];

            DrawCliffsAlongLine(ref mapGenData, pt1, pt2);
            DrawCliffsAlongLine(ref mapGenData, pt1, pt3);

            DrawCliffsAlongLine(ref mapGenData, line2Middle, line1Middle, 3);

            FissureCreator.CreateFissureAt(mapGenData, ref buildings, line2Middle.x, line2Middle.y, true);
        }

        private void DrawCliffsAlongLine(ref MapGenData mapGenData, Vector2Int start, Vector2Int end, int radAdd = 0)
        {
            var path = DrawLine(start, end);
            // Steps 1 or 2 points along the line at random, stamping an imperfect Wasteland disc
            // of radius 2-3 plus radAdd at height 1 at each step.
            for (var i = 0; i < path.Length; i += mapGenData.random.Next(1, 3))
            {
                var vector2Int = path[i];
                var cliffCluster =
                    GetFilledImperfectCircle(mapGenData.random.Next(2, 4) + radAdd, vector2Int, 0.65f, 2,
                        mapGenData.random);
                foreach (var cliffRock in cliffCluster)
                {
                    // Tiles with x or y at 0 or 1 are left alone, which keeps the stamps off the
                    // outermost two rows and columns.
                    if (cliffRock.x > 1 && cliffRock.y > 1) mapGenData.SetTile(cliffRock.x, cliffRock.y, Type.Wasteland, 1);
                }
            }
        }

        private void GenerateBays(ref MapGenData mapGenData, bool leftSide)
        {
            // Runs three times (i = 3, 4, 5); i is not used otherwise.
            for (var i = 3; i < 6; i++)
            {
                // Left-side bays hug x = 3-8 and spread along z = 8-63, with the longer radius on
                // z; bottom bays swap the axes. These bounds are fixed numbers and do not scale
                // with Size.
                var midX = leftSide ? mapGenData.random.Next(3, 9) : mapGenData.random.Next(8, 64);
                var midZ = leftSide ? mapGenData.random.Next(8, 64) : mapGenData.random.Next(3, 9);
                var centerPoint = new Vector2Int(midX, midZ);

                var radiusX = leftSide ? mapGenData.random.Next(3, 9) : mapGenData.random.Next(9, 15);
                var radiusZ = leftSide ? mapGenData.random.Next(9, 15) : mapGenData.random.Next(3, 9);

                foreach (var point in GetFilledEllipse(radiusX, radiusZ, centerPoint))
                {
                    // Ellipse points off the map are skipped, but the centre is still recorded
                    // even when the ellipse is clipped.
                    if (!mapGenData.IsWithinBounds(point)) continue;
                    mapGenData.obstacles[point.x, point.y].isObstacle = true;
                    mapGenData.SetTile(point.x, point.y, Type.DirtyOcean, -2);
                }

                _bayCenters.Add(centerPoint);
            }
        }
        
        /// <summary>
        /// A Fisher–Yates style shuffle that walks from the end and swaps each slot with one at or
        /// below it. It changes the list passed in and returns that same list.
        /// </summary>
        private static IList<T> Shuffle <T> (IList<T> list, Random random) {  
            int n = list.Count;  
            while (n > 1) {  
                n--;  
                int k = random.Range(0, n + 1);  
                T value = list[k];  
                list[k] = list[n];  
                list[n] = value;  
            }

            return list;
        }
    }
}
