/*
 * Turns lake floor and ocean rock tiles into lake-floor vegetation, and the radius of that effect
 * grows with the number of tropical forest tiles within Range. The building can only be placed
 * where a tropical forest tile lies within Range of the candidate tile. GenerateDeltasForBuilding
 * stores the current climate range and rebuilds CoordsToLock. RunPreCommandPlacementLogic reads
 * both, so it has to run after generation. When the climate is Ideal, the ideal coordinates are
 * taken back out of the lock list.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;
using Controller.Map;

namespace Model.Buildings.Tier1
{
    [System.Serializable]
    public class LakeVegetationator : Building, IShowMaxRange, IHasClimateEffectivenessRange
    {
        private List<Vector2Int> _idealCoords;
        private ClimateEffectivenessRange _climateRange;
        public List<Vector2Int> IdealCoords => _idealCoords;
        public ClimateEffectivenessRange ClimateRange => _climateRange;
        
        public LakeVegetationator(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }
        
        /// <summary>
        /// The forest requirement is added on top of the base placement checks. It is measured from
        /// the candidate tile, not from the building's stored x and z.
        /// </summary>
        public override bool AllowedOnTile(Tile tile)
        {
            return base.AllowedOnTile(tile) && HasForestInRange(tile);
        }

        public override bool TileHasRequiredResources(Tile tile)
        {
            return HasForestInRange(tile);
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            _climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);

            // The effect radius depends on how much forest surrounds the building, not directly on
            // Range.
            var deltaRange = GetDeltaRangeFromForest();
            var validTiles = GetTilesOfTypeInCircle(Type.LakeFloor, deltaRange);
            
            // Both tile types use the same radius. Each tile has a single type, so the two lists
            // cannot share a tile.
            validTiles.AddRange(GetTilesOfTypeInCircle(Type.OceanRock, deltaRange));
            
            var deltas = new List<Delta>();

            foreach (var tile in validTiles)
            {
                deltas.Add(new Delta(tile, Type.LakeFloorVegetation));
            }
            
            deltas.AddRange(ChangeToBuildingType());
            
            // The lock list is built after the footprint deltas are appended, so the footprint
            // coordinates are locked too.
            CoordsToLock = new List<Vector2Int>();
            foreach (var d in deltas)
            {
                CoordsToLock.Add(new Vector2Int(d.x, d.z));
            }

            return deltas;
        }

        /// <summary>
        /// Delegates to full generation, which evaluates the climate on its own and resets
        /// CoordsToLock as a side effect.
        /// </summary>
        public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
        {
            return GenerateDeltasForBuilding();
        }
        /// <summary>
        /// Previews the full Range whatever the forest count, dropping null entries from the
        /// circle.
        /// </summary>
        public virtual HashSet<Tile> GetMaxRangeTiles()
        {
            var hashset = new HashSet<Tile>();

            var tilesInRadius = GetTilesInCircle(Range);

            foreach (var tile in tilesInRadius)
            {
                if (tile == null) continue;
                hashset.Add(tile);
            }
            return hashset;
        }

        /// <summary>
        /// Scales Range linearly by the forest count over 30, capped at Range. With Range 6 and 10
        /// forest tiles, RoundToInt(10 / 30 * 6) = 2. With 30 or more forest tiles, the full 6 is
        /// used.
        /// </summary>
        private int GetDeltaRangeFromForest()
        {
            var forestTiles = GetForestTiles();

            var deltaRange = Mathf.Min(
                Mathf.RoundToInt((forestTiles.Count / 30f) * Range),
                Range);

            // Any forest at all guarantees a radius of at least 1. For example, one forest tile
            // with Range 6 gives RoundToInt(0.2) = 0, which is raised to 1. With no forest the
            // radius stays 0.
            if (forestTiles.Count > 0)
            {
                deltaRange = Mathf.Max(deltaRange, 1);
            }

            return deltaRange;
        }

        /// <summary>
        /// Walks the filled circle around the given tile through MapState and returns on the first
        /// tropical forest tile found. Null tiles are skipped.
        /// </summary>
        private bool HasForestInRange(Tile t)
        {
            var mapState = MapController.Instance.MapState;
            var circleCoords = Utils.CartesianUtils.GetFilledCircle(Range, new Vector2Int(t.x, t.z));

            foreach (var coord in circleCoords)
            {
                var tile = mapState.GetTile(coord.x, coord.y);
                if (tile != null && tile.type == Type.TropicalForest)
                {
                    return true;
                }
            }

            return false;
        }
        
        public List<Tile> GetForestTiles() => GetTilesOfTypeInCircle(Type.TropicalForest, Range);

        /// <summary>
        /// Filters the circle from GetTilesInCircle by exact type and keeps the circle's order.
        /// </summary>
        private List<Tile> GetTilesOfTypeInCircle(Type type, int radius)
        {
            var filledCircle = GetTilesInCircle(radius);
            var ofType = new List<Tile>();
            foreach (var t in filledCircle)
            {
                if (t.type == type)
                {
                    ofType.Add(t);
                }
            }
            
            return ofType;
        }

        public override void RunPreCommandPlacementLogic(Command c)
        {
            // Only the Ideal climate range touches CoordsToLock. Any other range leaves the locks
            // from generation unchanged.
            if (_climateRange == ClimateEffectivenessRange.Ideal)
            {
                _idealCoords = ClimateEffectivenessHelper.GetIdealCoords(this);
                
                // Lock any non ideal tiles
                foreach (var ideal in _idealCoords)
                {
                    // List.Remove deletes only the first match, so a coordinate that appears twice
                    // in the lock list stays locked once.
                    if (CoordsToLock.Contains(ideal))
                    {
                        CoordsToLock.Remove(ideal);
                    }
                }
            }
        }
    }
}
