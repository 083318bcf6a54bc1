/*
 * Fills every cell of the MapGenData grids and lays out obstacles with Perlin noise, then smooths
 * them with a cellular automaton. The set-up loop creates a wasteland tile and a fresh pathfinding
 * node for each cell and flags the node from its noise sample. When a tutorial is possible and the
 * player has not played it, the quarter where both indices are below half of Size is blocked. Five
 * smoothing passes then reshape the obstacle areas, with an option that turns border cells into
 * open ground.
 */
using Global;
using Model;
using Model.State;
using UnityEngine;
using Type = Model.Type;

namespace MapGeneration
{
    public static class ObstacleCreator
    {
        public static void SetUpMapAndCreateObstacles(this MapGenData mapGenData, bool clearEdges, GameState gameState,
            bool canHaveTutorial = false)
        {
            // zoom sets how far apart neighbouring cells sample the noise, and the random offset
            // from 100 to 9999 picks a different region of the noise for each seed.
            var zoom = 0.15f;
            var seed = mapGenData.random.Next(100, 10000);
            for (var i = 0; i < mapGenData.tiles.GetLength(0); i++)
            {
                for (var j = 0; j < mapGenData.tiles.GetLength(1); j++)
                {
                    var tile = new Tile(Type.Wasteland, i, j);
                    var sample = Mathf.PerlinNoise(seed + i * zoom,
                        seed + j * zoom);
                    mapGenData.obstacles[i, j] = new MapPathfinder.AStarVector2Int();
                    mapGenData.obstacles[i, j].vector2Int = new Vector2Int(i, j);

                    // Samples above 0.56 start as obstacles; the rest start open.
                    if (sample > 0.56f)
                    {
                        mapGenData.obstacles[i, j].isObstacle = true;
                    }
                    else
                    {
                        mapGenData.obstacles[i, j].isObstacle = false;
                    }


                    // When a tutorial can happen and the profile shows it unplayed, the quarter
                    // with both indices below Size / 2 is forced to obstacles; with Size 64 that
                    // is i and j from 0 to 31.
                    if (canHaveTutorial)
                    {
                        if (!CampaignStateManager.Instance.PlayerProfileState.hasPlayedTutorial)
                        {
                            if (i < mapGenData.Size / 2 && j < mapGenData.Size / 2)
                            {
                                mapGenData.obstacles[i, j].isObstacle = true;
                            }
                        }
                    }


                    mapGenData.tiles[i, j] = tile;
                }
            }

            // it's a cellular automata
            for (var i = 0; i < 5; i++)
            {
                // clearEdges passes -2 per off-map neighbour, which clears every border cell: an
                // edge cell scores at most 5 - 6 = -1 and a corner at most 3 - 10 = -7. With 0,
                // corners still always clear, since they have only 3 neighbours.
                mapGenData.obstacles = SmoothObstacles(mapGenData, mapGenData.obstacles, clearEdges ? -2 : 0, gameState,
                    canHaveTutorial);
            }
        }

        /// <summary>
        /// Paints every obstacle cell as ash so the obstacle layout shows on the tile map.
        /// </summary>
        public static void TurnOnObstacleDebug(this MapGenData mapGenData)
        {
            for (int i = 0; i < mapGenData.tiles.GetLength(0); i++)
            {
                for (int j = 0; j < mapGenData.tiles.GetLength(1); j++)
                {
                    if (mapGenData.obstacles[i, j].isObstacle)
                    {
                        mapGenData.tiles[i, j].type = Type.Ash;
                    }
                }
            }
        }

        private static MapPathfinder.AStarVector2Int[,] SmoothObstacles(MapGenData mapGenData,
            MapPathfinder.AStarVector2Int[,] obstacles, int edgeDelta, GameState gameState, bool canHaveTutorial)
        {
            // The new array holds the same node objects as obstacles, so each isObstacle change
            // below is seen by cells counted later in the same pass, and the nodes keep their
            // pathfinding fields.
            var oldMapAsBools = new MapPathfinder.AStarVector2Int[obstacles.GetLength(0), obstacles.GetLength(1)];

            for (var i = 0; i < oldMapAsBools.GetLength(0); i++)
            {
                for (var j = 0; j < oldMapAsBools.GetLength(1); j++)
                {
                    oldMapAsBools[i, j] = obstacles[i, j];
                }
            }

            for (var x = 0; x < oldMapAsBools.GetLength(0); x++)
            {
                for (var z = 0; z < oldMapAsBools.GetLength(1); z++)
                {
                    var surroundingLiveCells = 0;
                    for (var i = -1; i <= 1; i++)
                    {
                        for (var j = -1; j <= 1; j++)
                        {
                            if (i == 0 && j == 0)
                                continue;

                            var iPos = x + i;
                            var jPos = z + j;

                            // Each off-map neighbour adds edgeDelta instead of a count.
                            if (iPos < 0 || iPos >= obstacles.GetLength(0))
                            {
                                surroundingLiveCells += edgeDelta;
                            }
                            else if (jPos < 0 || jPos >= obstacles.GetLength(1))
                            {
                                surroundingLiveCells += edgeDelta;
                            }
                            else if (obstacles[iPos, jPos].isObstacle)
                            {
                                surroundingLiveCells++;
                            }
                        }
                    }

                    // More than 4 obstacle neighbours makes the cell an obstacle, fewer than 4
                    // clears it, and exactly 4 leaves it as it is.
                    if (surroundingLiveCells > 4)
                    {
                        oldMapAsBools[x, z].isObstacle = true;
                    }
                    else if (surroundingLiveCells < 4)
                    {
                        oldMapAsBools[x, z].isObstacle = false;
                    }

                    // The tutorial quarter is forced back to obstacles after every decision, so
                    // smoothing cannot open it.
                    if (canHaveTutorial)
                    {
                        if (!CampaignStateManager.Instance.PlayerProfileState.hasPlayedTutorial)
                        {
                            if (x < mapGenData.Size / 2 && z < mapGenData.Size / 2)
                            {
                                oldMapAsBools[x, z].isObstacle = true;
                            }
                        }
                    }
                }
            }

            return oldMapAsBools;
        }
    }
}
