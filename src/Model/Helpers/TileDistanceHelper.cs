/*
 * Keeps, for one tile, the Manhattan distance to the nearest water, ocean and cliff source. A
 * source tile's UpdateTileDistancesAroundTile pushes its distance into the helper of every
 * in-bounds tile within a shared radius-7 offset circle. The setters only ever lower a value
 * through Mathf.Min, and only ResetDistance raises the values again. A tile with no source within
 * the circle keeps its sentinel: Int32.MaxValue from the constructor, or 999 after a reset. The
 * three distances are serialized, while the tile reference and the circle are not.
 */
using Controller.Map;
using System;
using UnityEngine;
using Utils;

namespace Model.Helpers
{
    [Serializable]
    public class TileDistanceHelper
    {
        public int distanceToWater;
        public int distanceToOcean;
        public int distanceToCliff;
        
        [NonSerialized]
        private Tile _tile;
        
        [NonSerialized]
        private static Vector2Int[] _rad7Circle;

        public TileDistanceHelper(Tile parentTile)
        {
            _tile = parentTile;
            
            if(_rad7Circle == null) //If the circle wasn't created yet (call this only once ever)
            {
                // The circle is built by the first helper constructed, and later instances reuse
                // it.
                _rad7Circle = CartesianUtils.GetFilledCircle(7f, new Vector2Int(0,0));
            }
            
            distanceToWater = Int32.MaxValue;
            distanceToOcean = Int32.MaxValue;
            distanceToCliff = Int32.MaxValue;
        }

        public bool IsTileInRangeOfWater(int dist)
        {
            return distanceToWater <= dist;
        }
        
        public bool IsTileInRangeOfOcean(int dist)
        {
            return distanceToOcean <= dist;
        }
        
        public bool IsTileInRangeOfCliff(int dist)
        {
            return distanceToCliff <= dist;
        }

        public void ResetDistance()
        {
            distanceToWater = 999;
            distanceToOcean = 999;
            distanceToCliff = 999;
        }

        public void UpdateTileDistancesAroundTile(Tile tile, Model.State.MapState mapState)
        {
            if (tile.type.ContainsRiver()) //If this is a water tile, add 0 to the closest water distance fields arround it
            {
                foreach (var coords in _rad7Circle)
                {
                    var x = coords.x + tile.x;
                    var z = coords.y + tile.z;
                
                    var t = mapState.GetTile(x, z);
                    // This instance's own distanceToWater is set to 0 on every pass through the
                    // loop, whichever tile t is.
                    distanceToWater = 0;

                    if (t != null) //Test if the tile is in bounds
                    {
                        // The recorded value is |dx| + |dz|, not the circle's radius, so for
                        // example an offset of (3,4) records 7.
                        t.distanceHelper.SetDistanceToNearestWater(Mathf.Abs(t.x - tile.x) + Mathf.Abs(t.z - tile.z));
                    }
                }
            }
        
            if (tile.type.IsSalty()) //If this is an ocean tile, add 0 to the closest ocean distance fields arround it
            {
                foreach (var coords in _rad7Circle)
                {
                    var x = coords.x + tile.x;
                    var z = coords.y + tile.z;
                
                    var t = mapState.GetTile(x, z);
                    distanceToOcean = 0;

                    if (t != null)
                    {
                        t.distanceHelper.SetDistanceToNearestOcean(Mathf.Abs(t.x - tile.x) + Mathf.Abs(t.z - tile.z));
                    }
                }
            }

            // Any tile with a neighbour at a different height counts as a cliff source.
            if (tile.HasNeighbourOfDifferentHeight()) 
            {
                foreach (var coords in _rad7Circle)
                {
                    var x = coords.x + tile.x;
                    var z = coords.y + tile.z;
                
                    var t = mapState.GetTile(x, z);
                    distanceToCliff = 0;

                    if (t != null) //Test if the tile is in bounds
                    {
                        t.distanceHelper.SetDistanceToNearestCliff(Mathf.Abs(t.x - tile.x) + Mathf.Abs(t.z - tile.z));
                    }
                }
            }
        }
        
        private void SetDistanceToNearestWater(int newDist)
        {
            // Mathf.Min keeps the nearest source when several circles overlap this tile.
            distanceToWater = Mathf.Min(distanceToWater, newDist);
        }

        private void SetDistanceToNearestOcean(int newDist)
        {
            distanceToOcean = Mathf.Min(distanceToOcean, newDist);
        }

        private void SetDistanceToNearestCliff(int newDist)
        {
            distanceToCliff = Mathf.Min(distanceToCliff, newDist);
        }
    }
}
