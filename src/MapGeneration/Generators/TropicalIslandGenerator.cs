/*
 * Shapes an island from Perlin noise minus distance from the map centre, so land gathers in the
 * middle and ocean toward the edges. It then adds cliff circles, smoothed coastlines, and rivers
 * from the four edge midpoints to the highest-scoring tile. After that come rock clusters, outer
 * islets, low dips near the centre and a shallow coastal shelf. Finally the grid is turned by a
 * random multiple of 90 degrees. All steps edit one MapGenData in place and share its random
 * generator, so reordering them changes both the terrain and the random values later steps
 * receive.
 */
using Config;
using Model;
using Model.State;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace MapGeneration.Generators
{
    public class TropicalIslandGenerator : IGenerator
    {
        public MapState GenerateMap(GameState gameState)
        {
            MapGenData mapGenData = new(GameConstants.MapSize);

            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState, false);

            int offset = mapGenData.random.Range(1000, 100000);

            Vector2Int center = new Vector2Int(GameConstants.MapSize / 2, GameConstants.MapSize / 2);
            // The corner-to-centre distance, raised by 5% so that even a corner tile's normalised
            // distance stays below 1. On a 64-tile map this is about 45.3 × 1.05 ≈ 47.5.
            float maxDist = UnityEngine.Vector2.Distance(UnityEngine.Vector2.zero, center) * 1.05f;
            Vector2Int height2Point = Vector2Int.zero;
            float height2PointValue = 0;
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    float perlinValue = Mathf.PerlinNoise(x * 0.07f + offset, z * 0.07f + offset);
                    float distFromMidPoint = UnityEngine.Vector2.Distance(new Vector2(x, z), center) / maxDist;
                    // A central tile with noise 0.5 scores 0.5 and becomes height-1 land. A corner
                    // tile with the same noise scores about 0.5 − 0.95 = −0.45 and becomes height
                    // −3 ocean. Tiles scoring from −0.1 to 0.3 keep what they had.
                    float value = perlinValue - distFromMidPoint;

                    // The ocean and land branches below overwrite this Rock, so it survives only
                    // where the score stays between −0.1 and 0.3.
                    if (perlinValue > 0.95f)
                    {
                        mapGenData.tiles[x, z].type = Type.Rock;
                    }

                    if (value < -0.1f)
                    {
                        mapGenData.tiles[x, z].height = -2;
                        mapGenData.tiles[x, z].type = Type.DirtyOcean;
                        if (value < -0.35f)
                        {
                            mapGenData.tiles[x, z].height = -3;
                        }
                    }

                    if (value > 0.3f)
                    {
                        mapGenData.tiles[x, z].height = 1;
                        mapGenData.tiles[x, z].type = Type.Wasteland;
                    }

                    // Records the highest-scoring tile as the river end. The running best starts
                    // at 0, so if no score is positive the point stays at (0,0).
                    if (value > height2PointValue)
                    {
                        height2PointValue = value;
                        height2Point = new Vector2Int(x, z);
                    }
                }
            }

            // One cliff circle is placed in each quadrant around the centre.
            CliffCreator.CreateCliffCircleAt(mapGenData, new Vector2Int(mapGenData.random.Range(18, 22), mapGenData.random.Range(18, 22)), 2, 1, false, Type.Wasteland);
            CliffCreator.CreateCliffCircleAt(mapGenData, new Vector2Int(mapGenData.random.Range(18, 22), mapGenData.random.Range(32, 40)), 2, 1, false, Type.Wasteland);
            CliffCreator.CreateCliffCircleAt(mapGenData, new Vector2Int(mapGenData.random.Range(32, 40), mapGenData.random.Range(32, 40)), 2, 1, false, Type.Wasteland);
            CliffCreator.CreateCliffCircleAt(mapGenData, new Vector2Int(mapGenData.random.Range(32, 40), mapGenData.random.Range(18, 22)), 2, 1, false, Type.Wasteland);

            for (int i = 0; i < 10; i++)
            {
                OceanEdgeSmoother.SmoothOceanEdge(mapGenData);
            }

            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    // Ocean is marked as an obstacle and kept below zero. Any Wasteland tile left
                    // below zero is lifted back to height 1.
                    if (mapGenData.tiles[x, z].type == Type.DirtyOcean)
                    {
                        mapGenData.obstacles[x, z].isObstacle = true;
                        if (mapGenData.tiles[x, z].height >= 0)
                            mapGenData.tiles[x, z].height = -1;
                    }

                    if (mapGenData.tiles[x, z].type == Type.Wasteland && mapGenData.tiles[x, z].height < 0)
                    {
                        mapGenData.tiles[x, z].height = 1;
                    }
                }
            }

            // All four rivers share this end tile near the highest-scoring point. If a start
            // search returns null, a warning is logged and that river is skipped.
            Tile endTile = mapGenData.GetNonObstacleNear(mapGenData.tiles[height2Point.x, height2Point.y]);
            Tile startTile = mapGenData.GetNonObstacleNear(mapGenData.tiles[mapGenData.Size / 2, mapGenData.Size - 2], endTile, 3, 1000);

            if (startTile != null)
                RiverCreator.CreateRiver(mapGenData, startTile, endTile);
            else
                Debug.LogWarning("Top river generation was null");
            
            startTile = mapGenData.GetNonObstacleNear(mapGenData.tiles[mapGenData.Size / 2, 1], endTile, 3, 1000);

            if (startTile != null)
                RiverCreator.CreateRiver(mapGenData, startTile, endTile);
            else
                Debug.LogWarning("Bot river generation was null");
            
            startTile = mapGenData.GetNonObstacleNear(mapGenData.tiles[1, mapGenData.Size / 2], endTile, 3, 1000);
            
            if (startTile != null)
                RiverCreator.CreateRiver(mapGenData, startTile, endTile);
            else
                Debug.LogWarning("Left river generation was null");
            
            startTile = mapGenData.GetNonObstacleNear(mapGenData.tiles[mapGenData.Size - 2, mapGenData.Size / 2], endTile, 3, 1000);
            
            if (startTile != null)
                RiverCreator.CreateRiver(mapGenData, startTile, endTile);
            else
                Debug.LogWarning("Right river generation was null");

            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(16, 20), mapGenData.random.Range(16, 20)), 1);
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(16, 20), mapGenData.random.Range(42, 44)), 1);
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(42, 44), mapGenData.random.Range(42, 44)), 1);
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(16, 20), mapGenData.random.Range(42, 44)), 1);
            //Put secondary island rock, hopefully
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(16, 32), mapGenData.random.Range(32, 48)), 1);
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(32, 48), mapGenData.random.Range(16, 32)), 1);
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(16, 32), mapGenData.random.Range(32, 48)), 1);
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(mapGenData.random.Range(32, 48), mapGenData.random.Range(16, 32)), 1);

            //Center rock
            RockCreator.CreateRockCluster(mapGenData, new Vector2Int(32, 32), 1);
            // Adds 3 to 5 islets on ocean tiles at radius about 7/15 of the map. Draws that land
            // on non-ocean do not count; the loop stops once enough hit ocean or after 100 draws.
            int ii = mapGenData.random.Next(3, 6);
            int attempt = 100;

            while (ii > 0)
            {
                // On a 64-tile map, (64×7)/15 = 29 with integer division. That keeps the point
                // inside the map, which the unchecked tile read below relies on.
                Vector2Int ranPos = CartesianUtils.GetRandomPointOnCircle((mapGenData.Size * 7) / 15, new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2), mapGenData.random);
                if (mapGenData.tiles[ranPos.x, ranPos.y].type == Type.DirtyOcean)
                {
                    var cluster = CartesianUtils.GetClusterAt(ranPos, 1.4f, 2, 4, mapGenData.random);
                    foreach (Vector2Int item in cluster)
                    {
                        // Only tiles at least one step from the border are set, so the outermost
                        // rows and columns keep their type.
                        if (item.x > 0 && item.x < mapGenData.Size - 1 && item.y > 0 && item.y < mapGenData.Size - 1)
                        {
                            mapGenData.SetTile(item.x, item.y, Type.Wasteland);
                        }
                    }
                    ii--;
                }
                // The check follows the decrement, so starting from 100 the loop ends after at
                // most 101 draws.
                attempt--;
                if (attempt < 0)
                    break;
            }

            // The loop breaks once IIII reaches 3, so exactly three clusters are made.
            int IIII = 0;
            for (int i = 0; i < 100; i++)
            {
                var cluster = CartesianUtils.GetClusterAt(CartesianUtils.GetRandomPointOnCircle(mapGenData.random.Range(3, 15), center, mapGenData.random), 1.3f, 1, 2, mapGenData.random);
                foreach (Vector2Int point in cluster)
                {
                    if (!mapGenData.IsWithinBounds(point))
                        continue;

                    // Lowering only height-1 Wasteland to 0 makes shallow dips roughly 3 to 15
                    // tiles from the centre.
                    if (mapGenData[point.x, point.y].height == 1 && mapGenData[point.x, point.y].type == Type.Wasteland)
                    {
                        mapGenData[point.x, point.y].height = 0;
                    }
                }
                IIII++;
                if (IIII >= 3)
                    break;
            }

            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    //If there's land next to this spot
                    if (mapGenData.tiles[x, z].type == Type.DirtyOcean)
                    {
                        // A single non-ocean tile among the neighbours sets this ocean tile to −1,
                        // forming a shallow band along every coast.
                        Tile[] arr = GetNeighbours(mapGenData.tiles[x, z], mapGenData);
                        foreach (Tile item in arr)
                        {
                            if (item.type != Type.DirtyOcean)
                            {
                                mapGenData.tiles[x, z].height = -1;
                                break;
                            }
                        }
                    }
                }
            }

            var randomRotation = mapGenData.random.Value();
            // Picks one of four orientations with about equal chance: one turn either way, two
            // turns, or none when the value is 0.75 or more.
            if (randomRotation < 0.25f)
            {
                mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles);
            }
            else if (randomRotation < 0.50f)
            {
                mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles, false);
            }
            else if (randomRotation < 0.75f)
            {
                mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles);
                mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles);
            }

            // Unlike the caldera generator, no buildings or lake tiles are attached to the result.
            return new MapState(mapGenData.tiles, mapGenData.seed);
        }

        /// <summary>
        /// Returns the in-bounds tiles among the eight around the given one that pass the Tile
        /// truth test. When all pass, that is 8 inside the map, 5 on an edge and 3 at a corner.
        /// </summary>
        private Tile[] GetNeighbours(Tile tile, MapGenData mapGenData)
        {
            int x = tile.x;
            int z = tile.z;
            List<Tile> tiles = new List<Tile>();

            for (int ox = -1; ox <= 1; ox++)
            {
                for (int oz = -1; oz <= 1; oz++)
                {
                    if (ox == 0 && oz == 0)
                        continue;

                    if (x + ox < 0 || x + ox >= mapGenData.Size || z + oz < 0 || z + oz >= mapGenData.Size)
                        continue;

                    if (mapGenData.IsWithinBounds(x + ox, z + oz))
                    {
                        Tile t = mapGenData.tiles[x + ox, z + oz];
                        if (t)
                        {
                            tiles.Add(t);
                        }
                    }
                }
            }

            return tiles.ToArray();
        }
    }
}
