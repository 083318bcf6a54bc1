/*
 * Spreads river or lava outward from an origin tile over the four-neighbour grid, moving only onto
 * tiles that are level with or lower than the current one. A depth-first recursion spends one unit
 * of range per step and gains _extraDistanceProvidedByHeight back on each step down. Results
 * collect in static fields that FloodFillRiverbedTiles resets at the start of each call, so calls
 * must not overlap. tileIntervals groups the reached coordinates by step count from the origin.
 */
using System.Collections.Generic;
using Controller.Map;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Helpers
{
    //Helper for Flood Command
    public static class RiverFillHelper
    {
        /// <summary>
        /// Holds the largest remaining range with which each tile was entered, so a tile is only
        /// entered again when a later path arrives with more range.
        /// </summary>
        private static Dictionary<Tile, int> _flooded;
        private static HashSet<Delta> _floodFillResult;
        /// <summary>
        /// A tile re-entered with more range is recorded again under its new step count, so one
        /// coordinate can appear in several lists.
        /// </summary>
        private static Dictionary<int, List<Vector2Int>> tileIntervals;
        private static int _extraDistanceProvidedByHeight;

        public static HashSet<Delta> FloodFillRiverbedTiles(Tile origin, Type toFillWith, int range, int extraDistanceProvidedByHeight, out Dictionary<int, List<Vector2Int>> tileIntervalsOut)
        {
            _floodFillResult = new HashSet<Delta>();
            _flooded = new Dictionary<Tile, int>();
            _extraDistanceProvidedByHeight = extraDistanceProvidedByHeight;
            tileIntervals = new Dictionary<int, List<Vector2Int>>();
                FloodRecursive(origin, range, 0, toFillWith);
                tileIntervalsOut = tileIntervals;
            return _floodFillResult;
        }

        private static void FloodRecursive(Tile t, int distance, int distToPump, Type toFillWith)
        {
            // For example, a range of 3 on flat ground gives the origin 3, its neighbours 2 and
            // the next ring 1. The ring after that gets 0 and stops, so tiles up to two steps away
            // are reached.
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

            // The range is recorded before recursing, so that neighbours cannot loop back here
            // with equal or less range.
            _flooded[t] = distance;
            
            //Check if the fill method is valid for this type
            bool isValid = CanSpread(toFillWith, t);
            
            // A tile that fails CanSpread, the origin included, is left out of the results, but
            // its neighbours are still tried.
            if(isValid)
            {
                //Fill Dry Riverbed
                if (t.type == Type.DryRiverbed)
                {
                    _floodFillResult.Add(new Delta(t, toFillWith));
                }
                else
                {
                    // Valid tiles of other types go into the result with their own type, so they
                    // keep their type.
                    _floodFillResult.Add(new Delta(t, t.type));
                }

                //If the dictionary doesn't have a list with that value yet, create it
                if (!tileIntervals.ContainsKey(distToPump))
                {
                    tileIntervals.Add(distToPump, new List<Vector2Int>());
                }

                tileIntervals[distToPump].Add(new Vector2Int(t.x, t.z));
            }

            //Recursively go through each neighbor (only if it is not higher!):
            //UP
            var d = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z + 1);
            if (d != null && CanSpread(toFillWith, d) && d.height <= t.height)
            {
                // Stepping down refunds range. For example, with a distance of 4 and an extra of
                // 2, a lower neighbour gets 5 while a level neighbour gets 3.
                var nextDist = d.height < t.height ? distance - 1 + _extraDistanceProvidedByHeight : distance - 1;
                FloodRecursive(d, nextDist, distToPump + 1, toFillWith);
            }

            //DOWN
            var l = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z - 1);
            if (l != null && CanSpread(toFillWith, l) && l.height <= t.height)
            {
                var nextDist = l.height < t.height ? distance - 1 + _extraDistanceProvidedByHeight : distance - 1;
                FloodRecursive(l, nextDist, distToPump + 1, toFillWith);
            }

            //RIGHT
            var u = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x + 1, t.z);
            if (u != null && CanSpread(toFillWith, u) && u.height <= t.height)
            {
                var nextDist = u.height < t.height ? distance - 1 + _extraDistanceProvidedByHeight : distance - 1;
                FloodRecursive(u, nextDist, distToPump + 1, toFillWith);
            }

            //LEFT
            var o = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x - 1, t.z);
            if (o != null && CanSpread(toFillWith, o) && o.height <= t.height)
            {
                var nextDist = o.height < t.height ? distance - 1 + _extraDistanceProvidedByHeight : distance - 1;
                FloodRecursive(o, nextDist, distToPump + 1, toFillWith);
            }
        }

        private static bool CanSpread(Type toFillWith, Tile tile)
        {
            if (toFillWith == Type.River)
            {
                return tile.type.CanSpreadRiver();
            }

            if (toFillWith == Type.Lava)
            {
                return tile.type.CanSpreadLava();
            }

            // Any fill type other than river or lava spreads nowhere, so the result is empty.
            return false;
        }
    }
}
