/*
 * Flood-fills outward from an origin tile over four-way neighbours that count as connected: equal
 * height, or a water link where ocean or ice meets a height-0 tile or other ocean or ice. Reach is
 * bounded only by membership in tilesInRange. The result and every tile touched, including
 * rejected out-of-range ones, live in static fields that each TileFillTiles call replaces, so
 * calls must not overlap.
 */
using System.Collections.Generic;
using Controller.Map;
using Utils;

namespace Model.Helpers
{
    public static class AnimalTileFillHelper
    {
        /// <summary>
        /// Distance each tile was flooded with; a revisit carrying an equal or smaller distance
        /// stops there.
        /// </summary>
        private static Dictionary<Tile, int> _flooded;
        private static HashSet<Tile> _floodFillResult;
        private static List<Tile> _checkedTiles;

        /// <summary>
        /// checkedTiles receives a superset of the result, since it also holds neighbours that were
        /// reached but rejected for lying outside tilesInRange.
        /// </summary>
        public static HashSet<Tile> TileFillTiles(Tile origin, int range, int heightTarget, List<Tile> tilesInRange, out List<Tile> checkedTiles)
        {
            _floodFillResult = new HashSet<Tile>();
            _flooded = new Dictionary<Tile, int>();
            _checkedTiles = new List<Tile>();

            FloodRecursive(origin, range * 2, heightTarget, tilesInRange);

            checkedTiles = _checkedTiles;
            
            return _floodFillResult;
        }

        private static void FloodRecursive(Tile t, int distance, int heightTarget, List<Tile> tilesInRange)
        {
            // Recorded before the range check, so rejected tiles still appear in checkedTiles.
            if (!_checkedTiles.Contains(t))
            {
                _checkedTiles.Add(t);
            }
            
            if (!tilesInRange.Contains(t))
            {
                return;
            }
            
            // distance is handed on unchanged to every neighbour, so any tile already flooded
            // stops the recursion here; this is what keeps neighbours from recursing into each
            // other endlessly.
            if (_flooded.ContainsKey(t) && _flooded[t] >= distance)
            {
                return;
            }
            
            _flooded[t] = distance;
            _floodFillResult.Add(t);
            
            // The neighbour is connected if heights match, if this tile is at height 0 and the
            // neighbour's gameplay tile is ocean or ice, if this tile is ocean or ice and the
            // neighbour is at height 0, or if both are ocean or ice. The same test repeats for
            // south, east and west.
            Tile north = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z + 1);
            if (north != null && 
                (north.height == t.height ||
                 (t.height == 0 && MonoSingleton<MapController>.Instance.GetGameplayTile(north.x, north.z).type.IsOceanOrIce()) ||
                 (t.type.IsOceanOrIce() && north.height == 0) || 
                 (t.type.IsOceanOrIce() && north.type.IsOceanOrIce()) 
                )
               )
            {
                FloodRecursive(north, distance, t.height, tilesInRange);
            }
            
            Tile south = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z - 1);
            if (south != null &&
                (south.height == t.height || 
                 (t.height == 0 && MonoSingleton<MapController>.Instance.GetGameplayTile(south.x, south.z).type.IsOceanOrIce()) ||
                 (t.type.IsOceanOrIce() && south.height == 0) || 
                 (t.type.IsOceanOrIce() && south.type.IsOceanOrIce()) 
                )
               )
            {
                FloodRecursive(south, distance, t.height, tilesInRange);
            }
            
            Tile east = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x + 1, t.z);
            if (east != null &&
                (east.height == t.height ||
                 (t.height == 0 && MonoSingleton<MapController>.Instance.GetGameplayTile(east.x, east.z).type.IsOceanOrIce()) ||
                 (t.type.IsOceanOrIce() && east.height == 0) || 
                 (t.type.IsOceanOrIce() && east.type.IsOceanOrIce()) 
                )
               )
            {
                FloodRecursive(east, distance, t.height, tilesInRange);
            }
            
            Tile west = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x - 1, t.z);
            if (west != null &&
                (west.height == t.height ||
                 (t.height == 0 && MonoSingleton<MapController>.Instance.GetGameplayTile(west.x, west.z).type.IsOceanOrIce()) ||
                 (t.type.IsOceanOrIce() && west.height == 0) || 
                 (t.type.IsOceanOrIce() && west.type.IsOceanOrIce()) 
                )
               )
            {
                FloodRecursive(west, distance, t.height, tilesInRange);
            }
        }
    }
}
