/*
 * Carves a terraced quarry: the whole map starts at height 3, and three shrinking filled circles
 * around a jittered centre lower it to 2, 1 and 0, with each rim randomly bumped up by one. A dry
 * riverbed ellipse fills the centre, and twelve rivers run from it to the four edges, some with
 * rock clusters beside them. Rock clusters, fissures and a Wasteland patch are then placed at
 * fixed fractions of the map size. All randomness comes from mapGenData.random in call order, and
 * buildings collects whatever the fissure calls add.
 */
using System.Collections.Generic;
using Framework;
using Utils;
using Model;
using Model.State;
using UnityEngine;
using static MapGeneration.ObstacleCreator;
using Random = System.Random;
using static Config.GameConstants;
using static MapGeneration.RockCreator;
using static Utils.CartesianUtils;

namespace MapGeneration.Generators
{
    public class QuarryGenerator : IGenerator
    {
        public MapState GenerateMap(GameState gameState)
        {
            var mapGenData = new MapGenData(MapSize);
            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState);
            var buildings = new List<MapState.BuildingInstantiationData>();

            // Set up big plateau at correct height
            foreach (var tile in mapGenData.tiles)
            {
                tile.height = 3;
            }

            // The centre jitters by about 5 tiles around the middle; for Size 64 each coordinate
            // is drawn from a range starting at 27.
            var center = new Vector2Int(mapGenData.random.Range(mapGenData.Size / 2 - 5, mapGenData.Size / 2 + 5),
                mapGenData.random.Range(mapGenData.Size / 2 - 5, mapGenData.Size / 2 + 5));

            // Circle 2
            var radius = mapGenData.random.Range(Mathf.RoundToInt(mapGenData.Size * (1f / 2f)), Mathf.RoundToInt(mapGenData.Size * (11f / 20f)));
            // The largest circle comes first so each smaller one overwrites its middle and leaves
            // rings. For Size 64 the radius ranges start near 32, 24 and 16, and heights step 3,
            // 2, 1, 0 inward.
            CreateCircleAtHeight(center, radius, 2, ref mapGenData);

            // Circle 3
            radius = mapGenData.random.Range(Mathf.RoundToInt(mapGenData.Size * (3f / 8f)), Mathf.RoundToInt(mapGenData.Size * (17f / 40f)));
            CreateCircleAtHeight(center, radius, 1, ref mapGenData);

            // Circle 4
            radius = mapGenData.random.Range(Mathf.RoundToInt(mapGenData.Size * (1f / 4f)), Mathf.RoundToInt(mapGenData.Size * (3f / 10f)));
            CreateCircleAtHeight(center, radius, 0, ref mapGenData);

            // Center dry riverbed
            var xRadius = mapGenData.random.Range(Mathf.RoundToInt(mapGenData.Size * .07f), Mathf.RoundToInt(mapGenData.Size * .09f));
            var zRadius = mapGenData.random.Range(Mathf.RoundToInt(mapGenData.Size * .07f), Mathf.RoundToInt(mapGenData.Size * .09f));

            // The ellipse radii run from about 7 to 9 percent of Size, and the riverbed is set
            // flat at height 0.
            var dryRiverbedPoints = GetFilledEllipse(xRadius, zRadius, center);
            foreach (var point in dryRiverbedPoints)
            {
                mapGenData.SetTile(point.x, point.y, Type.DryRiverbed, 0);
            }
            
            // Create rivers
            for(int i=0; i<3; i++)
            {
                // Three rivers per edge make twelve in all. Each loop fixes one coordinate at 0 or
                // Size and spans the other across the full axis; the loop index only decides
                // whether a rock cluster is added.
                CreateRiverFromEdge(0, mapGenData.Size, 0, 0, center, ref mapGenData, i);
            }
            for(int i=0; i<3; i++)
            {
                CreateRiverFromEdge(0, mapGenData.Size, mapGenData.Size, mapGenData.Size, center, ref mapGenData, i);
            }
            for(int i=0; i<3; i++)
            {
                CreateRiverFromEdge(0, 0, 0, mapGenData.Size, center, ref mapGenData, i);
            }
            for(int i=0; i<3; i++)
            {
                CreateRiverFromEdge(mapGenData.Size, mapGenData.Size, 0, mapGenData.Size, center, ref mapGenData, i);
            }

            // Limestone rocks at each plateau edge
            RockCreator.CreateRockCluster(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, .15f, .85f));
            // Together with the line above, this puts one cluster near each corner at 15 or 85
            // percent of Size.
            RockCreator.CreateRockCluster(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, .15f, .15f));
            RockCreator.CreateRockCluster(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, .85f, .15f));
            RockCreator.CreateRockCluster(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, .85f, .85f));

            // Add some more fissures on teh map
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.666f, 0.666f), r: 7));
            // Places four fissures near the one-third points (radius argument 7) and four near the
            // 10/90 percent corner points (radius argument 5).
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.333f, 0.333f), r: 7));
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.333f, 0.666f), r: 7));
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.666f, 0.333f), r: 7));
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.1f, 0.9f), r: 5));
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.1f, 0.1f), r: 5));
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.9f, 0.1f), r: 5));
            CreateFissure(ref mapGenData, ref buildings, RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.9f, 0.9f), r: 5));

            // The loop body runs once: a Wasteland cluster goes around a point picked near the
            // middle (radius argument 9), with a fissure at that point.
            for (int i = 0; i < 1; i++)
            {
                // Dry ground
                var midPoint = RockCreator.GetRandomPointWithin(mapGenData, RockCreator.GetPointAsFunctionOfMapSize(mapGenData, 0.5f, 0.5f), 9);
                var cluster = GetClusterAt(midPoint, 1.4f, 1, 3, mapGenData.random);
                foreach (var clusterVec in cluster)
                {
                    mapGenData.SetTileType(clusterVec.x, clusterVec.y, Type.Wasteland);
                }

                CreateFissure(ref mapGenData, ref buildings, midPoint);
            }

            return new MapState(mapGenData.tiles, mapGenData.seed)
            {
                buildingsToInstantiateOnLoad = buildings
            };
        }

        /// <summary>
        /// Sets every tile of the filled circle to h, then gives each rim tile a 10% chance of
        /// raising a small cluster to h + 1, so terrace edges are ragged. Clusters that fall inside
        /// a later, smaller circle are overwritten by it.
        /// </summary>
        private void CreateCircleAtHeight(Vector2Int centerPoint, int r, int h, ref MapGenData mapGenData)
        {
            var points = GetFilledCircle(r, centerPoint);

            foreach (var point in points)
            {
                mapGenData.SetTileHeight(point.x, point.y, h);
            }

            var points2 = GetEmptyCircle(r, centerPoint);
            foreach (var point in points2)
            {
                if (mapGenData.random.Value() > .9f)
                {
                    var circle = GetClusterAt(point, 2f, 1, 3, mapGenData.random);
                    foreach (var circlePoint in circle)
                    {
                        mapGenData.SetTileHeight(circlePoint.x, circlePoint.y, h + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Routes a river from near the centre to a random edge point, with both ends moved to
        /// non-obstacle tiles. An empty path ends the call with no rock.
        /// </summary>
        private void CreateRiverFromEdge(int minX, int maxX, int minY, int maxY, Vector2Int center,
            ref MapGenData mapGenData, int idx)
        {
            var randPointOnEdge = new Vector2Int(mapGenData.random.Range(minX, maxX), mapGenData.random.Range(minY, maxY));
            var edgeTile = mapGenData.GetNonObstacleNear(randPointOnEdge);
            var centerTile = mapGenData.GetNonObstacleNear(center);
            var riverPath = RiverCreator.CreateRiver(mapGenData, centerTile, edgeTile);
            if (riverPath.Count == 0) return;

            // The rock anchor is a node drawn from the start of the path list up to about its
            // middle. Only even idx (0 and 2) add a cluster on a random circle point around it, so
            // each edge gets two.
            var rockCenter = riverPath[mapGenData.random.Range(0, riverPath.Count / 2)].vector2Int;

            if (idx % 2 == 0)
            {
                var cluster = GetRandomPointOnCircle(mapGenData.random.Range(4, 7), rockCenter, random: mapGenData.random);
                RockCreator.CreateRockCluster(mapGenData, cluster);
            }
        }

        /// <summary>
        /// A thin wrapper that always passes false as the last CreateFissureAt argument, whereas
        /// the other generators' direct calls pass true.
        /// </summary>
        private void CreateFissure(ref MapGenData mapGenData,
            ref List<MapState.BuildingInstantiationData> buildings, Vector2Int point)
        {
            FissureCreator.CreateFissureAt(mapGenData, ref buildings, point.x, point.y, false);
        }
    }
}
