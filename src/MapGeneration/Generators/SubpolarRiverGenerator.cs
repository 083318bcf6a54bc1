/*
 * Builds a subpolar river map. An imperfect inner disc keeps its base height, the surrounding ring
 * is set to 1 and everything outside to 2, and then one frozen and several open rivers branch from
 * the inner centre to the map edges. Edges are encoded as vectors in which a component equal to 1
 * marks the axis to randomise; turning the fixed 0 into size - 1 gives the opposite edge. Rock
 * clusters follow river quarter-points and fixed anchors, noise turns Wasteland into Ash with a
 * distance-based threshold, and tree rings fill both discs.
 */
using System.Collections.Generic;
using Framework;
using Utils;
using Model;
using Model.State;
using UnityEngine;
using static Config.GameConstants;
using static MapGeneration.ObstacleCreator;
using static Utils.CartesianUtils;
using Random = System.Random;

namespace MapGeneration.Generators
{
    public class SubpolarRiverGenerator : IGenerator
    {
        public MapState GenerateMap(GameState gameState)
        {
            var mapGenData = new MapGenData(MapSize);
            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, false, gameState);
            int size = mapGenData.Size;

            // The inner disc centre jitters around the middle while the outer circle stays exactly
            // centred, so the two shapes are slightly offset from each other.
            var whiteCenter = new Vector2Int(size / 2 + mapGenData.random.Range(-2, 2), size / 2 + mapGenData.random.Range(-2, 2));
            var whiteRadius = mapGenData.random.Range(24, 26);
            var whiteTilePoints =
                GetFilledImperfectCircle(whiteRadius, whiteCenter, 0.25f, 2, mapGenData.random);

            var blackTilePoints =
                GetFilledCircle(mapGenData.random.Range(35, 38), new Vector2Int(size / 2, size / 2));

            // White snow
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    var containsWhite = whiteTilePoints.Contains(new Vector2Int(x, z));
                    var containsBlack = blackTilePoints.Contains(new Vector2Int(x, z));
                    // Tiles outside both shapes get height 2, tiles only in the outer circle get
                    // height 1, and tiles inside the inner disc keep their height. The
                    // non-short-circuit & gives the same result as && here.
                    if (!containsWhite && !containsBlack)
                    {
                        mapGenData.SetTileHeight(x, z, 2);
                    }

                    if (!containsWhite & containsBlack)
                    {
                        mapGenData.SetTileHeight(x, z, 1);
                    }
                }
            }

            // Cliffs look bad otherwise
            CliffCreator.SmoothCliffs(mapGenData, 1, Type.None);

            // Get edges where river will conduct
            var riverEdges = new List<Vector2Int>()
            {
                new(0, 1), // Forced left, left uses the no move axis
                new(1, 0), // Forced left, bottom uses the move axis (not needed rn)
            };

            // One axis is picked for the first river and removed from the list, leaving the other
            // axis for the second set of branches.
            var riverEdge = riverEdges[mapGenData.random.Next(0, riverEdges.Count)];
            riverEdges.Remove(riverEdge);

            // GetEdgeTileOnEdge replaces each component equal to 1 with a random value in [min,
            // max). So (0, 1) becomes a point on x = 0 and (1, 0) a point on z = 0, here between 6
            // and 57 for Size 64.
            var edgeTile = GetEdgeTileOnEdge(mapGenData.random, riverEdge, size / 10, 9 * size / 10);

            var riverTile = mapGenData.GetNonObstacleNear(mapGenData.GetTile(whiteCenter.x, whiteCenter.y));
            var tile2 = mapGenData.GetNonObstacleNear(mapGenData.GetTile(edgeTile.x, edgeTile.y), riverTile);
            // This first river, the only frozen one, runs from near the inner centre to that edge.
            var river1 = RiverCreator.CreateRiver(mapGenData, riverTile, tile2, 2, frozen: true);

            var rockCenters = new List<Vector2Int>();

            var riverList = new List<Vector2Int>();
            // From the center other two rivers
            if (riverEdge.x == 0)
            {
                // Setting the fixed 0 to size - 1 targets the opposite edge: (0, 1) becomes (size
                // - 1, 1), and the remaining 1 is still randomised. This works only because size -
                // 1 is not 1.
                riverEdge.x = size - 1;
            }
            else
            {
                riverEdge.y = size - 1;
            }

            for (int i = 0; i < 2; i++)
            {
                // The two windows along the edge for Size 64 are 12-23 for i = 0 and 42-47 for i =
                // 1, so the branches reach separate stretches of that edge.
                var minCoord = size / 10 * (2 + 5 * i);
                var maxCoord = size / 10 * (4 + 4 * i);
                edgeTile = GetEdgeTileOnEdge(mapGenData.random, riverEdge, minCoord, maxCoord);

                var tile3 = mapGenData.GetNonObstacleNear(mapGenData.GetTile(edgeTile.x, edgeTile.y), riverTile);
                var river2 = RiverCreator.CreateRiver(mapGenData, riverTile, tile3);
                // The point a quarter of the way along each branch becomes a rock centre, and the
                // nodes of both branches are gathered in riverList for the next step.
                rockCenters.Add(river2[river2.Count / 4].vector2Int);

                MakeRiverConnectToEdge(mapGenData, tile3, size);
                riverList.AddRange(river2.SelectList(mr => mr.vector2Int));
            }

            // From 1/3rd of river 1 to edge
            riverEdge = riverEdges[mapGenData.random.Next(0, riverEdges.Count)];
            // Only one axis is left, so this pick always returns it; the draw still advances the
            // generator.
            riverEdges.Remove(riverEdge);

            for (int i = 0; i < 2; i++)
            {
                var minCoord = size / 10 * (2 + 5 * i);
                var maxCoord = size / 10 * (4 + 4 * i);
                edgeTile = GetEdgeTileOnEdge(mapGenData.random, riverEdge, minCoord, maxCoord);
                // These branches start at the quarter and three-quarter points of the combined
                // node list; with 80 nodes that is index 20, then 60.
                var r1Point = riverList[(2 * i + 1) * riverList.Count / 4];
                
                var riverTile1 = mapGenData.GetNonObstacleNear(mapGenData.GetTile(r1Point.x, r1Point.y));
                var tile3 = mapGenData.GetNonObstacleNear(mapGenData.GetTile(edgeTile.x, edgeTile.y), riverTile1);
                var river = RiverCreator.CreateRiver(mapGenData, riverTile1, tile3);
                rockCenters.Add(river[river.Count / 4].vector2Int);

                MakeRiverConnectToEdge(mapGenData, tile3, size);
            }

            // From new rocks rand point at 1/2 or 2/3 of river to edge
            if (riverEdge.x == 0)
            {
                riverEdge.x = size - 1;
            }
            else
            {
                riverEdge.y = size - 1;
            }

            // For Size 64 the last branch ends between 18 and 41 on the edge opposite the second
            // axis, starting from the midpoint of the frozen river.
            var edgeMin = size / 10 * 3;
            var edgeMax = size / 10 * 7;

            edgeTile = GetEdgeTileOnEdge(mapGenData.random, riverEdge, edgeMin, edgeMax);
            var newPoint = river1[river1.Count / 2].vector2Int;
            var riverTile2 = mapGenData.GetNonObstacleNear(mapGenData.GetTile(newPoint.x, newPoint.y));
            var tile4 = mapGenData.GetNonObstacleNear(mapGenData.GetTile(edgeTile.x, edgeTile.y), riverTile2);
            var river5 = RiverCreator.CreateRiver(mapGenData, riverTile2, tile4);

            riverList.AddRange(river5.SelectList(x => x.vector2Int));
            rockCenters.Add(river5[river5.Count / 4].vector2Int);

            MakeRiverConnectToEdge(mapGenData, tile4, size);

            // Create rocks in areas
            foreach (var rockCenter in rockCenters)
            {
                // For Size 64, Next(6, 7) always gives radius 6.
                var cluster = GetRandomPointOnCircle(mapGenData.random.Next(mapGenData.Size / 10, mapGenData.Size / 9), rockCenter,
                    random: mapGenData.random);
                RockCreator.CreateRockCluster(mapGenData, cluster, 2);
            }


            // Other rocks in some corners
            var rockClusters = new[]
            {
                new Vector2Int(size / 6, size / 6), new Vector2Int(5 * (size / 6), 5 * (size / 6)),
                new Vector2Int(size / 6, 5 * (size / 6)), new Vector2Int(5 * (size / 6), size / 6),
                new Vector2Int(Mathf.RoundToInt((size / 2 + -13 * Mathf.Sqrt(3) / 2)), (size / 2 + 13 / 2)),
                new Vector2Int(Mathf.RoundToInt((size / 2 + 13 * Mathf.Sqrt(3) / 2)), (size / 2 + 13 / 2)),
                new Vector2Int(size / 2, size / 2 - 13)
            };

            // The anchors are the four sixth-points plus three points about 13 tiles around the
            // middle. 13 / 2 is integer division giving 6, so for Size 64 the three are (21, 38),
            // (43, 38) and (32, 19).
            foreach (var v in rockClusters)
            {
                var cluster = GetRandomPointOnCircle(mapGenData.random.Next(mapGenData.Size / 20, mapGenData.Size / 10), v, random: mapGenData.random);
                RockCreator.CreateRockCluster(mapGenData, cluster, 2);

                // Trees are added only on maps of at least 64 tiles, with a radius argument from
                // Size/10 to Size/6 - 1 around the cluster point.
                if (mapGenData.Size >= 64)
                {
                    TreeCreator.CreateTreeNear(mapGenData, cluster, mapGenData.random.Next(mapGenData.Size / 10, mapGenData.Size / 6));
                }
            }

            // Fluctuate some non snow
            var noiseSeed = mapGenData.random.Next(1000, 10000);

            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    // Distance is measured from the exact middle, not the jittered inner centre.
                    // Inside whiteRadius the threshold is 0.4; beyond it the threshold is (d - 3)
                    // / 40, for example 0.675 at d = 30 and 1 at d = 43, so Ash thins out toward
                    // the edges.
                    var distance = Mathf.Sqrt(Mathf.Pow(x - size / 2, 2) + Mathf.Pow(z - size / 2, 2));
                    var threshold = distance <= whiteRadius ? 0.4 : (distance - 3) / 40;

                    if (Mathf.PerlinNoise(x * 0.15f + noiseSeed, z * 0.15f + noiseSeed) > threshold &&
                        mapGenData.tiles[x, z].type == Type.Wasteland)
                    {
                        mapGenData.SetTileType(x, z, Type.Ash);
                    }
                }
            }

            // Trees at center
            for (int i = 1; i < whiteRadius; i += 2)
            {
                // Inner trees get i/3 calls per odd radius, from none at 1 to 7 at 23, which is 44
                // calls when whiteRadius is 24.
                for (int j = 0; j < i / 3; j++)
                {
                    TreeCreator.CreateTreeNear(mapGenData, whiteCenter, i);
                }
            }

            // Trees at black center
            var blackCenter = new Vector2Int(size / 2, size / 2);

            // Ring trees get i/10 calls per step from whiteRadius up to 39, which is 21 calls when
            // whiteRadius is 24.
            for (int i = whiteRadius; i < 40; i += 2)
            {
                for (int j = 0; j < i / 10; j++)
                {
                    TreeCreator.CreateTreeNear(mapGenData, blackCenter, i);
                }
            }


            return new MapState(mapGenData.tiles, mapGenData.seed);
        }

        /// <summary>
        /// Carves DryRiverbed in a straight line from the river end to any border it is close to: x
        /// or z at most 3 on the low side, or at least size - 3 on the high side. For example, an
        /// end at (2, 30) turns (2, 30), (1, 30) and (0, 30); heights are not changed.
        /// </summary>
        private void MakeRiverConnectToEdge(MapGenData mapGenData, Tile riverStart, int size)
        {
            // Extend border if close to border 
            if (riverStart.x < 4)
            {
                for (int i = riverStart.x; i >= 0; i--)
                {
                    mapGenData.SetTileType(i, riverStart.z, Type.DryRiverbed);
                }
            }

            if (riverStart.z < 4)
            {
                for (int i = riverStart.z; i >= 0; i--)
                {
                    mapGenData.SetTileType(riverStart.x, i, Type.DryRiverbed);
                }
            }

            if (riverStart.x > size - 4)
            {
                for (int i = riverStart.x; i < size; i++)
                {
                    mapGenData.SetTileType(i, riverStart.z, Type.DryRiverbed);
                }
            }

            if (riverStart.z > size - 4)
            {
                for (int i = riverStart.z; i < size; i++)
                {
                    mapGenData.SetTileType(riverStart.x, i, Type.DryRiverbed);
                }
            }
        }

        /// <summary>
        /// Copies the edge vector and replaces each component equal to 1 with random.Next(min,
        /// max), leaving a 0 or size - 1 component as the fixed coordinate.
        /// </summary>
        private Vector2Int GetEdgeTileOnEdge(Random random, Vector2Int edge, int min, int max)
        {
            var returnEdge = edge;
            if (returnEdge.x == 1) returnEdge.x = random.Next(min, max);
            if (returnEdge.y == 1) returnEdge.y = random.Next(min, max);

            return returnEdge;
        }
    }
}
