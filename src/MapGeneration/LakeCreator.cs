/*
 * Turns a random cluster of tiles around a given tile into dry riverbed, records the rounded
 * centre of the in-bounds points in mapGenData.lakeCentres and returns all cluster points.
 */
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace MapGeneration
{
    public static class LakeCreator
    {
        [MustUseReturnValue]
        public static Vector2Int[] CreateLakeAt(this MapGenData mapGenData, Model.Tile tile, int radius)
        {
            var pointsFromOrigin = new Vector2Int(tile.x, tile.z);
            var points = CartesianUtils.GetClusterAt(pointsFromOrigin, 1.05f, 1, radius, mapGenData.random);

            var avgPoint = Vector2.zero;
            var inBoundsCount = 0;

            foreach (var point in points)
            {
                if (!mapGenData.IsWithinBounds(point.x, point.y))
                {
                    continue;
                }

                // Only the type changes; heights are left as they were.
                mapGenData.tiles[point.x, point.y].type = Model.Type.DryRiverbed;
                avgPoint += point;
                inBoundsCount++;
            }

            // Only points within bounds count in the divisor.
            var avgPointInt =
                new Vector2Int(Mathf.RoundToInt(avgPoint.x / inBoundsCount),
                    Mathf.RoundToInt(avgPoint.y / inBoundsCount));

            // With no point in bounds the division above gives NaN, so inBoundsCount is checked
            // first; e.g. in-bounds points (4,6) and (6,9) give centre (5,8).
            if (inBoundsCount > 0 && mapGenData.IsWithinBounds(avgPointInt.x, avgPointInt.y))
            {
                mapGenData.lakeCentres.Add(mapGenData.tiles[avgPointInt.x, avgPointInt.y]);
            }

            // The returned points include those outside the map.
            return points;
        }
    }
}
