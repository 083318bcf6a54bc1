/*
 * Collects the connected tiles around an origin that match typesToFind and sit at the same height
 * as the tile they are reached from, out to a step range. It uses a depth-first recursion over the
 * four neighbours. Static fields are reset by TileFillTiles on each call and read back at the end.
 * checkedTiles lists every tile visited, including tiles reached with no range left, so it can
 * reach one step beyond the result.
 */
using System.Collections.Generic;
using Controller.Map;
using UnityEngine;
using Utils;

namespace Model.Helpers
{
    //Helper for Fill Command
    public static class TileFillHelper
    {
        private static Dictionary<Tile, int> _flooded;
        private static HashSet<Tile> _floodFillResult;
        private static List<Tile> _checkedTiles;

        public static HashSet<Tile> TileFillTiles(Tile origin, List<Type> typesToFind, int range, out List<Tile> checkedTiles)
        {
            _floodFillResult = new HashSet<Tile>();
            _flooded = new Dictionary<Tile, int>();
            _checkedTiles = new List<Tile>();;
            FloodRecursive(origin, range, typesToFind);
            checkedTiles = _checkedTiles;
            return _floodFillResult;
        }

        private static void FloodRecursive(Tile t, int distance, List<Type> typesToFind)
        {
            // List.Contains scans the whole list, so each visit costs time linear in the number of
            // tiles already checked.
            if (!_checkedTiles.Contains(t))
            {
                _checkedTiles.Add(t);
            }
            
            // For example, with a range of 2 the origin and its matching neighbours are filled.
            // Tiles two steps out are reached with 0 and land only in checkedTiles.
            if (distance <= 0)
            {
                return;
            }

            if (_flooded.ContainsKey(t))
            {
                if (_flooded[t] >= distance)
                {
                    return;
                }
            }

            _flooded[t] = distance;
            
            // The origin is added whatever its type, because only neighbours are checked against
            // typesToFind.
            _floodFillResult.Add(t);

            //Recursively go through each neighbor (only if it is also of the same height!):
            //UP
            var d = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z + 1);
            // Requiring equal height keeps the fill from crossing any height step.
            if (d != null && typesToFind.Contains(d.type) && d.height == t.height)
            {
                FloodRecursive(d, distance - 1, typesToFind);
            }

            //DOWN
            var l = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z - 1);
            if (l != null && typesToFind.Contains(l.type) && l.height == t.height)
            {
                FloodRecursive(l, distance - 1, typesToFind);
            }

            //RIGHT
            var u = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x + 1, t.z);
            if (u != null && typesToFind.Contains(u.type) && u.height == t.height)
            {
                FloodRecursive(u, distance - 1, typesToFind);
            }

            //LEFT
            var o = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x - 1, t.z);
            if (o != null && typesToFind.Contains(o.type) && o.height == t.height)
            {
                FloodRecursive(o, distance - 1, typesToFind);
            }
        }
    }
}
