/*
 * Finds the edge of a region grown breadth-first from an origin tile for a limited number of
 * steps. The region spreads over neighbours of valid type and, unless ignoreHeightDifference is
 * set, equal height. BorderTiles returns region tiles with at least one blocked neighbour, plus
 * the frontier left unexpanded when the steps run out. OutsideBorderTiles then replaces those with
 * the unvisited tiles just outside them. All working state is static and rebuilt by SetupFields at
 * the start of each public call, so calls must not overlap; every result is also drawn as debug
 * outlines.
 */
using System.Collections.Generic;
using Controller.Map;
using UnityEngine;
using Utils;

namespace Model.Helpers
{
    public static class TileFillBorderHelper
    {
        private static Dictionary<Tile, int> _flooded;
        private static HashSet<Tile> _floodFillResult;
        private static List<Tile> _checkedTiles;
        private static HashSet<Tile> _borderTiles;
        
        /// <summary>
        /// Two-list layering: currentQueue holds the tiles expanded in this step, and nextQueue
        /// collects their neighbours for the next step.
        /// </summary>
        private static List<Tile> currentQueue;
        private static List<Tile> nextQueue;
        
        public static HashSet<Tile> BorderTiles(Tile origin, List<Type> validTypes, int range, bool ignoreHeightDifference, out List<Tile> checkedTiles, bool invertedValidity = false)
        {
            SetupFields(origin);

            // Runs range - 1 steps: range 3 expands the origin and then its neighbours. Range 1 or
            // less runs no step, so the origin stays in nextQueue and becomes the only border
            // tile.
            for (int i = range; i > 1; i--)
            {
                RangeIteration(validTypes, ignoreHeightDifference, invertedValidity);
            }

            // Frontier tiles that were queued but never expanded count as borders, because the
            // fill stopped at them.
            AddRemainingBorders();

            // The out list is the static list itself. The next call assigns a new list, so a
            // previously returned list is left as it was.
            checkedTiles = _checkedTiles;
            
            DebugDrawBorders();
            
            return _borderTiles;
        }

        public static HashSet<Tile> OutsideBorderTiles(Tile origin, List<Type> validTypes, int range, bool ignoreHeightDifference, out List<Tile> checkedTiles, bool invertedValidity = false)
        {
            SetupFields(origin);

            for (int i = range; i > 1; i--)
            {
                RangeIteration(validTypes, ignoreHeightDifference, invertedValidity);
            }

            AddRemainingBorders();

            SetOutsideBorderTiles();

            checkedTiles = _checkedTiles;
            
            DebugDrawBorders();
            
            return _borderTiles;
        }

        private static void SetupFields(Tile origin)
        {
            _floodFillResult = new HashSet<Tile>();
            _checkedTiles = new List<Tile>();
            _borderTiles = new HashSet<Tile>();
            
            currentQueue = new List<Tile>();
            nextQueue = new List<Tile>() {origin};
        }

        private static void RangeIteration(List<Type> validTypes, bool ignoreHeightDifference, bool invertedValidity)
        {
            currentQueue = nextQueue;
            nextQueue = new List<Tile>();

            for (int j = 0; j < currentQueue.Count; j++)
            {
                FloodToBorders(currentQueue[j], validTypes, ignoreHeightDifference, invertedValidity);
            }
        }

        private static void AddRemainingBorders()
        {
            // Skips tiles already expanded, which AddToNextQueue can queue again when a later tile
            // reaches back to them.
            for (int i = 0; i < nextQueue.Count; i++)
            {
                if (!_checkedTiles.Contains(nextQueue[i]))
                {
                    AddTileAsBorderTile(nextQueue[i]);
                }
            }
        }
        
        /// <summary>
        /// Each neighbour that is missing, of invalid type or at another height (unless ignored)
        /// marks t as a border; the set keeps t only once. Every passing neighbour is queued for
        /// the next step. The return after west is simply the passing branch, matching the else of
        /// the other three directions.
        /// </summary>
        private static void FloodToBorders(Tile t, List<Type> validTypes, bool ignoreHeightDifference, bool invertedValidity)
        {
            // Checked tiles are skipped, so a tile queued from several directions is expanded only
            // once.
            if (!_checkedTiles.Contains(t))
            {
                _checkedTiles.Add(t);
                _floodFillResult.Add(t);
                
                Tile north = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z + 1);
                if (north != null && IsOfValidType(validTypes, north, invertedValidity) && (north.height == t.height || ignoreHeightDifference))
                {
                    AddToNextQueue(north);
                }
                else
                {
                    AddTileAsBorderTile(t);
                }
                
                Tile south = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z - 1);
                if (south != null && IsOfValidType(validTypes, south, invertedValidity) && (south.height == t.height || ignoreHeightDifference))
                {
                    AddToNextQueue(south);
                }
                else
                {
                    AddTileAsBorderTile(t);
                }
                
                Tile east = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x + 1, t.z);
                if (east != null && IsOfValidType(validTypes, east, invertedValidity) && (east.height == t.height || ignoreHeightDifference))
                {
                    AddToNextQueue(east);
                }
                else
                {
                    AddTileAsBorderTile(t);
                }
                
                Tile west = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x - 1, t.z);
                if (west != null && IsOfValidType(validTypes, west, invertedValidity) && (west.height == t.height || ignoreHeightDifference))
                {
                    AddToNextQueue(west);
                    return;
                }
                AddTileAsBorderTile(t);
            }
        }

        /// <summary>
        /// For each border tile, collects its four-way neighbours that were neither expanded nor
        /// already borders, then replaces _borderTiles with them. It relies on the state left by
        /// the last fill, so it only makes sense right after one.
        /// </summary>
        public static void SetOutsideBorderTiles()
        {
            HashSet<Tile> outsideBorderTiles = new HashSet<Tile>();
            
            foreach (var borderTile in _borderTiles)
            {
                Tile north = MonoSingleton<MapController>.Instance.MapState.GetTile(borderTile.x, borderTile.z + 1);
                if (north != null && !_checkedTiles.Contains(north) && !_borderTiles.Contains(north))
                {
                    outsideBorderTiles.Add(north);
                }
                
                Tile south = MonoSingleton<MapController>.Instance.MapState.GetTile(borderTile.x, borderTile.z - 1);
                if (south != null && !_checkedTiles.Contains(south) && !_borderTiles.Contains(south))
                {
                    outsideBorderTiles.Add(south);
                }
                
                Tile east = MonoSingleton<MapController>.Instance.MapState.GetTile(borderTile.x + 1, borderTile.z);
                if (east != null && !_checkedTiles.Contains(east) && !_borderTiles.Contains(east))
                {
                    outsideBorderTiles.Add(east);
                }
                
                Tile west = MonoSingleton<MapController>.Instance.MapState.GetTile(borderTile.x - 1, borderTile.z);
                if (west != null && !_checkedTiles.Contains(west) && !_borderTiles.Contains(west))
                {
                    outsideBorderTiles.Add(west);
                }
            }

            _borderTiles = outsideBorderTiles;
        }
        
        private static void AddTileAsBorderTile(Tile tile)
        {
            if (!_borderTiles.Contains(tile))
            {
                _borderTiles.Add(tile);
            }
        }

        private static void AddToNextQueue(Tile tile)
        {
            if(!nextQueue.Contains(tile))
                nextQueue.Add(tile);
        }

        /// <summary>
        /// With invertedValidity a tile is valid exactly when its type is not in validTypes.
        /// </summary>
        private static bool IsOfValidType(List<Type> validTypes, Tile tile, bool invertedValidity)
        {
            if (validTypes.Contains(tile.type))
            {
                return !invertedValidity;
            }
         
            return invertedValidity;
        }

        /// <summary>
        /// Outlines each result tile as a square at its height in a random colour; Debug.DrawLine
        /// keeps each line for 5 seconds and shows it only in the editor.
        /// </summary>
        private static void DebugDrawBorders()
        {
            foreach (var borderTile in _borderTiles)
            {
                var color = Random.ColorHSV();
                var p1 = new Vector3(borderTile.x, borderTile.height, borderTile.z);
                var p2 = new Vector3(borderTile.x + 1, borderTile.height, borderTile.z);
                var p3 = new Vector3(borderTile.x + 1, borderTile.height, borderTile.z + 1);
                var p4 = new Vector3(borderTile.x, borderTile.height, borderTile.z + 1);
                Debug.DrawLine(p1, p2, color, 5);
                Debug.DrawLine(p2, p3, color, 5);
                Debug.DrawLine(p3, p4, color, 5);
                Debug.DrawLine(p4, p1, color, 5);
            }
        }
    }
}
