/*
 * Raises groups of tiles to a cliff height in the shared MapGenData grid, then tidies the raised
 * areas with a cellular-automaton pass. CreateCliffAt shapes a random cluster and can skip
 * obstacles, rubble or ocean tiles. The two CreateCliffCircleAt overloads shape a filled irregular
 * circle. All three write heights straight into mapGenData.tiles and append a centre tile to
 * mapGenData.cliffCentres. SmoothCliffs runs over the same tiles array and decides only from tile
 * heights, so it treats every tile already at the chosen height as cliff, however it got there.
 */
using JetBrains.Annotations;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace MapGeneration
{
    public static class CliffCreator
    {
        /// <summary>
        /// Creates a cluster of cliffs at the given position.
        /// </summary>
        /// <param name="turnCliffIntoObstacle"> Shouldn't be used in combination with shouldRespectObstacles</param>
        /// <param name="leaveRubbleTile"> Rubble tiles keep their type and height</param>
        /// <param name="resetRiver"> Water tiles keep their height, so the river keeps its course through the cliff</param>
        /// <returns> The points of the cluster </returns>
        [MustUseReturnValue]
        public static Vector2Int[] CreateCliffAt(this MapGenData mapGenData, Tile tile, int radius, int height = 1,
            bool shouldRespectObstacles = false, bool turnCliffIntoObstacle = false, bool leaveRubbleTile = false,
            bool resetRiver = false)
        {
            // The cluster is built around the tile's x and z; z becomes the vector's y, which is
            // how the grid is indexed throughout this file.
            var pointsFromOrigin = new Vector2Int(tile.x, tile.z);
            // The shape comes from mapGenData.random, so it follows the map seed and how many
            // draws were made from it earlier.
            var points = CartesianUtils.GetClusterAt(pointsFromOrigin, 1.05f, 1, radius, mapGenData.random);

            var avgPoint = Vector2.zero;

            // Each point passes three skip checks in order; a skipped point keeps its height and
            // obstacle flag and is not added to avgPoint.
            foreach (var point in points)
            {
                if (!mapGenData.IsWithinBounds(point.x, point.y))
                {
                    continue;
                }

                // obstacles is indexed only after the bounds check above, since cluster points can
                // fall off the map near the edges.
                if (shouldRespectObstacles && mapGenData.obstacles[point.x, point.y].isObstacle)
                {
                    continue;
                }

                var cliffTile = mapGenData.tiles[point.x, point.y];
                // With leaveRubbleTile, rubble keeps its type and height; with resetRiver, any
                // ocean-type tile is left alone, so a cliff drawn across a river leaves a gap
                // along the water.
                if ((leaveRubbleTile && cliffTile.type.IsRubble()) || (resetRiver && cliffTile.type.IsOcean()))
                {
                    continue;
                }

                // Only the height changes; the tile type stays as it was.
                cliffTile.height = height;
                if (turnCliffIntoObstacle)
                {
                    // This method only sets obstacle flags, never clears them.
                    mapGenData.obstacles[point.x, point.y].isObstacle = true;
                }

                avgPoint += point;
            }

            // The summed positions are divided by points.Length and each axis is rounded; for two
            // changed points (10,10) and (12,14), the sum (22,24) gives centre (11,12).
            var avgPointInt =
                new Vector2Int(Mathf.RoundToInt(avgPoint.x / points.Length),
                    Mathf.RoundToInt(avgPoint.y / points.Length));

            // The rounded centre can land off the map, in which case no centre is recorded.
            if (mapGenData.IsWithinBounds(avgPointInt.x, avgPointInt.y))
            {
                mapGenData.cliffCentres.Add(mapGenData.tiles[avgPointInt.x, avgPointInt.y]);
            }

            // The returned array is the whole cluster, including points that were out of bounds or
            // skipped, so callers that index the grid with it need their own bounds check.
            return points;
        }

        public static void CreateCliffCircleAt(this MapGenData mapGenData, Tile tile, int radius, int height = 1)
        {
            var avgPoint = Vector2.zero;
            // Every in-bounds point of the irregular circle gets the new height, with no obstacle,
            // rubble or ocean checks and no type change; the fourth argument comes from the
            // height, e.g. 2 for height 1.
            var points = CartesianUtils.GetFilledImperfectCircle(radius, new Vector2Int(tile.x, tile.z), .65f,
                3 - height, mapGenData.random);
            foreach (var point in points)
            {
                if (!mapGenData.IsWithinBounds(point.x, point.y))
                {
                    continue;
                }

                mapGenData.tiles[point.x, point.y].height = height;
                avgPoint += point;
            }

            var avgPointInt =
                new Vector2Int(Mathf.RoundToInt(avgPoint.x / points.Length),
                    Mathf.RoundToInt(avgPoint.y / points.Length));

            if (mapGenData.IsWithinBounds(avgPointInt.x, avgPointInt.y))
            {
                mapGenData.cliffCentres.Add(mapGenData.tiles[avgPointInt.x, avgPointInt.y]);
            }
        }

        /// <summary>
        /// Same circle and centre logic as the Tile overload, with two options: clearObstacles
        /// unmarks every in-bounds point, and a type other than Type.None is written onto each of
        /// them.
        /// </summary>
        public static void CreateCliffCircleAt(this MapGenData mapGenData, Vector2Int vector2Int, int radius,
            int height = 1, bool clearObstacles = false, Type type = Type.None)
        {
            var avgPoint = Vector2.zero;
            var points = CartesianUtils.GetFilledImperfectCircle(radius, vector2Int, .65f,
                3 - height, mapGenData.random);
            foreach (var point in points)
            {
                if (!mapGenData.IsWithinBounds(point.x, point.y))
                {
                    continue;
                }

                mapGenData.tiles[point.x, point.y].height = height;
                if (clearObstacles)
                {
                    mapGenData.obstacles[point.x, point.y].isObstacle = false;
                }

                if (type != Type.None)
                {
                    mapGenData.tiles[point.x, point.y].type = type;
                }

                avgPoint += point;
            }

            var avgPointInt =
                new Vector2Int(Mathf.RoundToInt(avgPoint.x / points.Length),
                    Mathf.RoundToInt(avgPoint.y / points.Length));

            if (mapGenData.IsWithinBounds(avgPointInt.x, avgPointInt.y))
            {
                mapGenData.cliffCentres.Add(mapGenData.tiles[avgPointInt.x, avgPointInt.y]);
            }
        }

        /// <summary>
        /// Five rounds are run, and each reads the heights left by the round before, so the cliff
        /// outline smooths a little further each round.
        /// </summary>
        public static void SmoothCliffs(this MapGenData mapGenData, int height, Type forcedType = Type.None)
        {
            for (var i = 0; i < 5; i++)
            {
                // The private overload changes the array in place and returns that same array, so
                // this assignment leaves mapGenData.tiles on the same grid.
                mapGenData.tiles = SmoothCliffs(mapGenData.tiles, height, forcedType);
            }
        }

        private static Tile[,] SmoothCliffs(Tile[,] tiles, int heightToSmooth, Type forcedType = Type.None)
        {
            // oldMapAsBools records which tiles sit exactly at heightToSmooth before the round,
            // and newMapAsBools collects the decisions, so every count in this round reads the
            // unmodified state.
            var oldMapAsBools = new bool[tiles.GetLength(0), tiles.GetLength(1)];
            var newMapAsBools = new bool[tiles.GetLength(0), tiles.GetLength(1)];

            for (var x = 0; x < oldMapAsBools.GetLength(0); x++)
            {
                for (var z = 0; z < oldMapAsBools.GetLength(1); z++)
                {
                    // Tiles higher than heightToSmooth count as not live, just like lower ones.
                    oldMapAsBools[x, z] = tiles[x, z].height == heightToSmooth;
                    newMapAsBools[x, z] = oldMapAsBools[x, z];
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

                            var neighbour = new Vector2Int(x + i, z + j);
                            // Off-grid neighbours don't count, so edge cells have 5 candidates and
                            // corners only 3, which means a corner always ends up not live.
                            if (neighbour.x < 0 || neighbour.x >= oldMapAsBools.GetLength(0) ||
                                neighbour.y < 0 || neighbour.y >= oldMapAsBools.GetLength(1))
                                continue;
                            if (oldMapAsBools[neighbour.x, neighbour.y])
                            {
                                surroundingLiveCells++;
                            }
                        }
                    }

                    // More than 4 of the 8 neighbours live makes the tile live, fewer than 4 makes
                    // it not live, and exactly 4 keeps its state; e.g. a raised tile with 3 raised
                    // neighbours is dropped.
                    if (surroundingLiveCells > 4)
                    {
                        newMapAsBools[x, z] = true;
                    }
                    else if (surroundingLiveCells < 4)
                    {
                        newMapAsBools[x, z] = false;
                    }
                }
            }

            for (var x = 0; x < oldMapAsBools.GetLength(0); x++)
            {
                for (var z = 0; z < oldMapAsBools.GetLength(1); z++)
                {
                    // A live but lower tile is raised and takes forcedType if one is given; a tile
                    // that is not live but sits exactly at the height drops by one; tiles above
                    // heightToSmooth are never changed.
                    if (newMapAsBools[x, z] && tiles[x, z].height < heightToSmooth)
                    {
                        tiles[x, z].height = heightToSmooth;
                        if (forcedType != Type.None)
                        {
                            tiles[x, z].type = forcedType;
                        }
                    }
                    else if (!newMapAsBools[x, z] && tiles[x, z].height == heightToSmooth)
                    {
                        // Lowering is by exactly one level, e.g. height 2 becomes 1.
                        tiles[x, z].height = heightToSmooth - 1;
                    }
                }
            }

            return tiles;
        }
    }
}
