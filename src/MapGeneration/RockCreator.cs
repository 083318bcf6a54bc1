/*
 * Places rock clusters on wasteland and offers two small helpers for picking map positions. A
 * cluster turns only in-bounds wasteland tiles into rock; the helpers pick a random point around
 * an origin and scale fractions to map coordinates.
 */
using UnityEngine;
using Utils;

namespace MapGeneration
{
    public static class RockCreator
    {
        public static void CreateRockCluster(this MapGenData mapGenData, Vector2Int p, int radius = 1, int minRadius = 0)
        {
            var rockTiles = CartesianUtils.GetClusterAt(p, 2, minRadius, radius, mapGenData.random);
            foreach (var pos in rockTiles)
            {
                if (!mapGenData.IsWithinBounds(pos.x, pos.y))
                {
                    continue;
                }

                if (mapGenData.tiles[pos.x, pos.y].type == Model.Type.Wasteland)
                {
                    // Only wasteland becomes rock; tiles of any other type are left as they are.
                    mapGenData.tiles[pos.x, pos.y].type = Model.Type.Rock;
                }
            }
        }

        public static void CreateRockCluster(this MapGenData mapGenData, Model.Tile tile, int radius = 1, int minRadius = 0)
        {
            // A null or off-map tile is ignored rather than passed on.
            if (tile == null || !mapGenData.IsWithinBounds(tile.x, tile.z))
            {
                return;
            }
            var origin = new Vector2Int(tile.x, tile.z);
            mapGenData.CreateRockCluster(origin, radius, minRadius);
        }

        public static Vector2Int GetRandomPointWithin(this MapGenData mapGenData, Vector2Int origin, int r)
        {
            var rand = mapGenData.random.Range(1, r);
            // The point can fall outside the map, so callers need their own bounds check.
            var point = CartesianUtils.GetRandomPointOnCircle(rand, origin, mapGenData.random);
            return point;
        }

        public static Vector2Int GetPointAsFunctionOfMapSize(this MapGenData mapGenData, float xPerc, float zPerc)
        {
            // xPerc and zPerc are fractions of Size; e.g. 0.25 and 0.5 on a size-64 map give (16,
            // 32).
            return new Vector2Int(Mathf.RoundToInt(mapGenData.Size * xPerc), Mathf.RoundToInt(mapGenData.Size * zPerc));
        }
    }
}
