/*
 * Reshapes the coastline in one pass, turning each tile into wasteland or dirty ocean by how many
 * of its eight neighbours are wasteland, with off-map neighbours counting against land. Tiles
 * change in place in row order, so later tiles count types already rewritten earlier in the pass,
 * and every map border tile ends up as ocean.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MapGeneration
{
    public static class OceanEdgeSmoother
    {
        private static readonly int NEIGHBOR_THRESHOLD = 4;
        
        public static void SmoothOceanEdge(this MapGenData mapGenData)
        {
            for (var x = 0; x < mapGenData.Size; x++)
            {
                for (var y = 0; y < mapGenData.Size; y++)
                {
                    var wallCount = GetSurroundingWallCount(mapGenData, x, y);
                    
                    // More than 4 wasteland neighbours makes land, fewer than 4 makes ocean, and
                    // exactly 4 keeps the tile; any other type, such as rock, is overwritten as
                    // well unless the count is exactly 4.
                    if (wallCount > NEIGHBOR_THRESHOLD)
                    {
                        mapGenData.tiles[x, y].type = Model.Type.Wasteland;
                    }
                    else if (wallCount < NEIGHBOR_THRESHOLD)
                    {
                        mapGenData.tiles[x, y].type = Model.Type.DirtyOcean;
                    }
                }
            }
        }

        [Pure]
        private static int GetSurroundingWallCount(MapGenData mapGenData, int gridX, int gridY)
        {
            var wallCount = 0;
            for (var neighbourX = gridX - 1; neighbourX <= gridX + 1; neighbourX++)
            {
                for (var neighbourY = gridY - 1; neighbourY <= gridY + 1; neighbourY++)
                {
                    if (IsInMapRange(mapGenData, neighbourX, neighbourY))
                    {
                        if (neighbourX != gridX || neighbourY != gridY)
                        {
                            if (mapGenData.tiles[neighbourX, neighbourY].type == Model.Type.Wasteland)
                            {
                                wallCount++;
                            }
                        }
                    }
                    else
                    {
                        // Each off-map neighbour subtracts one, so an edge tile scores at most 5 -
                        // 3 = 2 and a corner at most 3 - 5 = -2, both below the threshold.
                        wallCount--;
                    }
                }
            }

            return wallCount;
        }

        [Pure]
        private static bool IsInMapRange(MapGenData mapGenData, int x, int y)
        {
            return x >= 0 && x < mapGenData.Size && y >= 0 && y < mapGenData.Size;
        }
    }
}
