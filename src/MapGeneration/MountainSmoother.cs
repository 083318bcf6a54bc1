/*
 * Evens out terrain heights in one pass over mapGenData.tiles by stepping each tile one level
 * toward a clear majority of its neighbours. For each tile it counts the surrounding tiles that
 * are higher and those that are lower, and raises or lowers it by one when more than four agree.
 * Changes are written in place in row order, so tiles checked later see heights already changed
 * earlier in the same pass.
 */
using JetBrains.Annotations;

namespace MapGeneration
{
    public static class MountainSmoother
    {
        /// <summary>
        /// A count must exceed this, so at least 5 of up to 8 neighbours must agree.
        /// </summary>
        private static readonly int NEIGHBOR_THRESHOLD = 4;

        public static void SmoothMountain(this MapGenData mapGenData)
        {
            for (var x = 0; x < mapGenData.Size; x++)
            {
                for (var y = 0; y < mapGenData.Size; y++)
                {
                    var higherNeighborCount =
                        GetSurroundingHeightCount(mapGenData, x, y, mapGenData.tiles[x, y].height, true);
                    var lowerNeighborCount =
                        GetSurroundingHeightCount(mapGenData, x, y, mapGenData.tiles[x, y].height, false);

                    // Both counts cannot pass 4 at once, since 5 + 5 exceeds 8 neighbours, so a
                    // tile moves at most one level per pass; e.g. a tile at height 1 with six
                    // neighbours at 2 becomes 2.
                    if (higherNeighborCount > NEIGHBOR_THRESHOLD)
                    {
                        mapGenData.tiles[x, y].height++;
                    }

                    if (lowerNeighborCount > NEIGHBOR_THRESHOLD)
                    {
                        mapGenData.tiles[x, y].height--;
                    }
                }
            }
        }

        [Pure]
        private static int GetSurroundingHeightCount(MapGenData mapGenData, int gridX, int gridY, int h, bool taller)
        {
            var heightCount = 0;
            for (var neighbourX = gridX - 1; neighbourX <= gridX + 1; neighbourX++)
            {
                for (var neighbourY = gridY - 1; neighbourY <= gridY + 1; neighbourY++)
                {
                    // Off-map cells are skipped rather than counted, so an edge tile needs all 5
                    // of its neighbours to agree, and a corner, with 3, never changes.
                    if (!IsInMapRange(mapGenData, neighbourX, neighbourY))
                    {
                        continue;
                    }

                    if (neighbourX == gridX && neighbourY == gridY)
                    {
                        continue;
                    }

                    if (taller)
                    {
                        if (mapGenData.tiles[neighbourX, neighbourY].height > h)
                        {
                            heightCount++;
                        }
                    }
                    else
                    {
                        if (mapGenData.tiles[neighbourX, neighbourY].height < h)
                        {
                            heightCount++;
                        }
                    }
                }
            }

            return heightCount;
        }

        [Pure]
        private static bool IsInMapRange(MapGenData mapGenData, int x, int y)
        {
            return x >= 0 && x < mapGenData.Size && y >= 0 && y < mapGenData.Size;
        }
    }
}
