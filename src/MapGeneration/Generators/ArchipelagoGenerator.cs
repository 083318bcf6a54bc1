/*
 * Builds an archipelago map of polluted ocean and wasteland islands. It first samples Perlin noise
 * over the grid to choose each tile's type and height, and groups the land tiles into islands by
 * their distance to a running centre of mass. Large islands then get a raised cluster and rocks,
 * and every island gets a rock at its rounded centre. After that, five rings of small islets are
 * dropped onto mid-depth water around a circle. A final pass makes ocean tiles that touch anything
 * other than ocean shallow.
 */
using System.Collections.Generic;
using System.Linq;
using Config;
using Utils;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace MapGeneration.Generators
{
    public class ArchipelagoGenerator : IGenerator
    {
        /// <summary>
        /// Island is a group of land tiles that other tiles join when they fall within 11 units of
        /// its centre of mass.
        /// </summary>
        [System.Serializable]
        private class Island
        {
            private Vector2 com;
            public HashSet<Vector2Int> coords;

            // ReSharper disable once InconsistentNaming
            private float _acceptableDistanceFromCoM;

            public Island(Vector2Int firstCoords)
            {
                coords = new HashSet<Vector2Int>() {firstCoords};
                com = firstCoords;
                _acceptableDistanceFromCoM = 11f;
            }


            /// <summary>
            /// The threshold is checked against the current centre of mass, so the reach of an
            /// island moves as tiles are added.
            /// </summary>
            public bool AreCoordsPartOfIsland(Vector2Int newCoords)
            {
                var distance = Vector2.Distance(com, newCoords);
                return distance < _acceptableDistanceFromCoM;
            }

            /// <summary>
            /// Adding a tile sums every coord again; for example, an island holding only (10,10)
            /// that gains (20,10), at distance 10 below 11, moves its centre to (15,10).
            /// </summary>
            public void AddCoordsToIsland(Vector2Int newCoords)
            {
                coords.Add(newCoords);
                RecalculateCoM();
            }

            public Vector2Int GetRoundedCoM()
            {
                return new Vector2Int(Mathf.RoundToInt(com.x), Mathf.RoundToInt(com.y));
            }

            public int GetSize()
            {
                return coords.Count;
            }

            /// <summary>
            /// Returns the farthest tile's distance from the unrounded centre, or 0 for a
            /// single-tile island.
            /// </summary>
            public float GetRadius()
            {
                var maxDistance = 0f;
                foreach (var c in coords)
                {
                    var distance = Vector2.Distance(c, com);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                    }
                }

                return maxDistance;
            }

            private void RecalculateCoM()
            {
                var sum = Vector2.zero;
                foreach (var coord in coords)
                {
                    sum += coord;
                }

                com = sum / coords.Count;
            }
        }

        public MapState GenerateMap(GameState gameState)
        {
            MapGenData mapGenData = new MapGenData(Config.GameConstants.MapSize);
            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState, false);

            // This list is passed to the MapState empty because nothing in this method adds to it.
            var buildingsToInstantiate = new List<MapState.BuildingInstantiationData>();

            // Neighbouring tiles sample noise 0.08 apart, so a full noise unit spans about 12.5
            // tiles; the random seed offsets the sample into a different region of the noise
            // field.
            var smoothness = 0.08f;
            var seed = mapGenData.random.Next(100, 10000);

            var islands = new List<Island>();

            // A tile joins the first island in list order whose centre lies within range, even if
            // a later island is closer; otherwise it starts a new island.
            void TryAddToIsland(Vector2Int newCoords)
            {
                var added = false;
                foreach (var island in islands)
                {
                    if (island.AreCoordsPartOfIsland(newCoords))
                    {
                        added = true;
                        island.AddCoordsToIsland(newCoords);
                        break;
                    }
                }

                if (!added)
                {
                    islands.Add(new Island(newCoords));
                }
            }

            // Every tile receives a SetTile call in this pass; for example, noise 0.5 falls in the
            // 0.235 to 0.65 band and gives mid-depth ocean at twice the offset.
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    float noise = Mathf.PerlinNoise(seed + x * smoothness, seed + z * smoothness);
                    if (noise > 0.9f)
                    {
                        mapGenData.SetTile(x, z, Type.Wasteland, height: 1);
                        TryAddToIsland(new Vector2Int(x, z));
                    }
                    else if (noise > 0.7f)
                    {
                        mapGenData.SetTile(x, z, Type.Wasteland, height: 0);
                        TryAddToIsland(new Vector2Int(x, z));
                    }
                    else if (noise > 0.65f)
                    {
                        mapGenData.SetTile(x, z, Type.DirtyOcean, height: GameConstants.DIRTY_OCEAN_HEIGHT_OFFSET);
                    }
                    else if (noise > 0.235f)
                    {
                        mapGenData.SetTile(x, z, Type.DirtyOcean, height: GameConstants.DIRTY_OCEAN_HEIGHT_OFFSET * 2);
                    }
                    else
                    {
                        mapGenData.SetTile(x, z, Type.DirtyOcean, height: GameConstants.DIRTY_OCEAN_HEIGHT_OFFSET * 3);
                    }
                }
            }

            // Islands with 25 tiles or fewer skip the cluster and rocks, but still get a rock at
            // their centre.
            foreach (var island in islands)
            {
                var com = island.GetRoundedCoM();
                if (island.GetSize() > 25)
                {
                    var cluster = CartesianUtils.GetClusterAt(com, 1.4f, 1, 2, mapGenData.random);
                    foreach (var n in cluster)
                    {
                        mapGenData.SetTile(n.x, n.y, Type.Wasteland, height: 1);
                    }

                    // Rocks are spread on a circle at half the island radius; for example, radius
                    // 6 gives distance 3.
                    var rockSpawnCenterDistance = Mathf.RoundToInt(island.GetRadius() / 2f);
                    for (int i = 0; i < mapGenData.random.Range(2, 3); i++)
                    {
                        var rockSpawn =
                            CartesianUtils.GetRandomPointOnCircle(rockSpawnCenterDistance, island.GetRoundedCoM(),
                                mapGenData.random);
                        mapGenData.SetTile(rockSpawn.x, rockSpawn.y, Type.Rock, 0);
                    }
                }

                // SetTileType is given no height, unlike SetTile, and it runs for every island,
                // including one-tile islands.
                mapGenData.SetTileType(com.x, com.y, Type.Rock);
            }


            // Both counters allow five passes, so the loop ends after i reaches 4 either way.
            int remainingExtraIslands = 5;
            const int safetyNumber = 5;

            for (var i = 0; i < safetyNumber; i++)
            {
                // Each ring centre lies 22 units from (32,32), with i*75 as the angle argument;
                // the ring's random rotation then offsets its six milestones, which are spaced 60
                // apart.
                var center = CartesianUtils.GetPointOnCircle(22, new Vector2Int(32, 32), i * 75,
                    mapGenData.random);
                float rotation = mapGenData.random.Range(0, 360);
                const int milestones = 6;
                for (int index = 0; index < milestones; index++)
                {
                    var milestoneCenter = CartesianUtils.GetPointOnCircle(mapGenData.random.Range(7, 11), center,
                        index * (360 / milestones) + rotation, mapGenData.random);
                    var spot = mapGenData.GetTile(
                        milestoneCenter.x + mapGenData.random.Range(-2, 2),
                        milestoneCenter.y + mapGenData.random.Range(-2, 2));

                    // Only mid-depth ocean is turned into land, so islets never overwrite noise
                    // islands, their shallow margins or deep water; the null check skips points
                    // for which GetTile returns null.
                    if (spot != null && spot.type == Type.DirtyOcean && spot.height == GameConstants.DIRTY_OCEAN_HEIGHT_OFFSET * 2)
                    {
                        mapGenData.SetTile(spot.x, spot.z, Type.Wasteland, 1);
                        // With a 25% chance, a random diagonal neighbour of the spot is tested; if
                        // it is also mid-depth ocean, the milestone centre itself is set to low
                        // land.
                        if (mapGenData.random.Value() < 0.25f)
                        {
                            var spot2 = mapGenData.GetTile(spot.x + (mapGenData.random.Value() > 0.5f ? 1 : -1),
                                spot.z + (mapGenData.random.Value() > 0.5f ? 1 : -1));
                            if (spot2 != null && spot2.type == Type.DirtyOcean && spot2.height == GameConstants.DIRTY_OCEAN_HEIGHT_OFFSET * 2)
                            {
                                Debug.Log("Create extra".Magenta().Bold());
                                mapGenData.SetTile(milestoneCenter.x, milestoneCenter.y, Type.Wasteland, 0);
                            }
                        }
                    }
                }

                remainingExtraIslands--;
                if (remainingExtraIslands <= 0) break;
            }

            // This runs after all land is placed, so the islets also get shallow margins. Because
            // it only changes heights and never types, scan order cannot affect which tiles
            // qualify.
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    if (mapGenData.tiles[x, z].type == Type.DirtyOcean)
                    {
                        var neighbours = GetNeighbours(mapGenData.tiles[x, z], mapGenData);
                        foreach (var neighbour in neighbours)
                        {
                            if (neighbour.type != Type.DirtyOcean)
                            {
                                // Make it shallow dirty water
                                mapGenData.tiles[x, z].height = GameConstants.DIRTY_OCEAN_HEIGHT_OFFSET;
                                break;
                            }
                        }
                    }
                }
            }

            // The MapState gets mapGenData.seed, not the local noise seed.
            return new MapState(mapGenData.tiles, mapGenData.seed)
                { buildingsToInstantiateOnLoad = buildingsToInstantiate };
        }

        /// <summary>
        /// Collects up to eight surrounding tiles, which is fewer at the edges; a corner tile
        /// yields three. Neighbours whose Tile bool conversion is false are left out.
        /// </summary>
        private Tile[] GetNeighbours(Tile tile, MapGenData mapGenData)
        {
            int x = tile.x;
            int z = tile.z;

            var foundNeighbours = new List<Tile>();
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dz = -1; dz <= 1; dz++)
                {
                    if (!(dx == 0 && dz == 0))
                    {
                        if (x + dx >= 0 && x + dx < mapGenData.Size && z + dz >= 0 && z + dz < mapGenData.Size)
                        {
                            var nx = x + dx;
                            var nz = z + dz;
                            if (mapGenData.IsWithinBounds(nx, nz))
                            {
                                Tile neighbour = mapGenData.tiles[nx, nz];
                                if (neighbour)
                                {
                                    foundNeighbours.Add(neighbour);
                                }
                            }
                        }
                    }
                }
            }

            return foundNeighbours.ToArray();
        }
    }
}
