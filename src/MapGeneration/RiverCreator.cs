/*
 * Carves a river along an A* path through the obstacle grid from one tile to another, turning the
 * tiles along it into dry riverbed or ice. Heights are clamped so they never rise in path order,
 * using one running minimum shared by every tile painted in the call. CleanRivers is a separate
 * pass that drops raised riverbed tiles with no raised riverbed neighbour to height 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Type = Model.Type;

namespace MapGeneration
{
    public static class RiverCreator
    {
        /// <summary>
        /// Creates a river along side the given points
        /// </summary>
        public static List<MapPathfinder.AStarVector2Int> CreateRiver(this MapGenData mapGenData, Model.Tile start, Model.Tile end, int brushSize = 1, bool flatten = false, bool frozen = false)
        {
            if (start == null || end == null)
            {
                // If either end is missing, the path is empty and no tiles change.
                return new List<MapPathfinder.AStarVector2Int>();
            }
            // The search runs on the shared obstacle nodes and avoids obstacle cells; if no path
            // exists, the list is empty and nothing is painted.
            var points = MapPathfinder.PathAroundObstacles(mapGenData.obstacles[start.x, start.z], mapGenData.obstacles[end.x, end.z], mapGenData.obstacles);
            var minHeightSoFar = int.MaxValue;
            foreach (var point in points)
            {
                if (brushSize == 1)
                {
                    CreateRiverTile(mapGenData, point.vector2Int, flatten, frozen, ref minHeightSoFar);
                }
                else
                {
                    // The brush radius is brushSize / 2 in integer division, so sizes 2 and 3 both
                    // paint radius 1.
                    var filledCircle = CartesianUtils.GetFilledCircle(brushSize / 2, point.vector2Int);
                    foreach (var c in filledCircle)
                    {
                        CreateRiverTile(mapGenData, c, flatten, frozen, ref minHeightSoFar);
                    }
                }
            }

            return points;
        }

        private static void CreateRiverTile(MapGenData mapGenData, Vector2Int p, bool flatten, bool frozen, ref int minHeightSoFar)
        {
            if (!mapGenData.IsWithinBounds(p.x, p.y))
            {
                return;
            }

            var tile = mapGenData.tiles[p.x, p.y];
            // Every painted tile is retyped, including tiles painted again by an overlapping
            // brush.
            tile.type = frozen ? Type.Ice : Type.DryRiverbed;

            if (flatten)
            {
                tile.height = 0;
            }

            // minHeightSoFar carries across all tiles of one CreateRiver call, so the first tile
            // sets the level and any later higher tile is cut down; e.g. heights 2, 1, 3 are
            // painted as 2, 1, 1.
            if (tile.height < minHeightSoFar)
            {
                // no going uphill
                minHeightSoFar = tile.height;
            }

            if (tile.height > minHeightSoFar)
            {
                tile.height = minHeightSoFar;
            }
        }


        /// <summary>
        /// For each raised riverbed tile, checks the tiles Get8Neighbours returns for a raised
        /// riverbed and sets the tile to height 0 if there is none; changes happen in place row by
        /// row, so a tile lowered earlier no longer counts for later tiles.
        /// </summary>
        public static Model.Tile[,] CleanRivers(Model.Tile[,] tiles)
        {
            // get edge lengths of 2d array.
            int LenX = tiles.GetUpperBound(0);
            int LenY = tiles.GetUpperBound(1);

            // Iterate through the array, indexing in the same order as lenX and LenY, and test each cell;
            for (int x = tiles.GetLowerBound(0); x <= LenX; x++)
            {
                for (int y = tiles.GetLowerBound(1); y <= LenY; y++)
                {
                    var tile = tiles[x, y];
                    if (tile.height > 0)
                    {
                        // only search rivers
                        if (tile.type != Type.DryRiverbed)
                        {
                            continue;
                        }

                        // look at the 8 neighbours
                        var neighbours = tile.Get8Neighbours(tiles);
                        var count = 0;
                        foreach (var t in neighbours)
                        {
                            {
                                if (t.height > 0)
                                {
                                    if (t.type == Type.DryRiverbed)
                                    {
                                        count++;
                                        // One match is enough, so the scan stops at the first.
                                        break;
                                    }
                                }
                            }
                        }

                        if (count == 0) tile.height = 0;
                    }
                }
            }

            return tiles;
        }
    }
}
