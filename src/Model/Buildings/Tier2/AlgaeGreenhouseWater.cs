/*
 * Turns tiles within a climate-adjusted radius into kelp. This class keeps its own circle helper,
 * which filters tiles by AffectsType and by the allowed height band. Generation stores the
 * evaluated climate, collects the kelp and footprint deltas, and locks all their coordinates.
 * RunPreCommandPlacementLogic later unlocks the ideal coordinates when the climate is Ideal, so it
 * depends on generation having run first.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;

namespace Model.Buildings.Tier2
{
    [System.Serializable]
    public class AlgaeGreenhouseWater : Building, IHasClimateEffectivenessRange
    {
        private List<Vector2Int> _idealCoords;
        private ClimateEffectivenessRange _climateRange;
        public List<Vector2Int> IdealCoords => _idealCoords;
        public ClimateEffectivenessRange ClimateRange => _climateRange;

        public AlgaeGreenhouseWater(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
            _idealCoords = new List<Vector2Int>();
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            _climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
            
            var deltas = new List<Delta>();
            // The climate deltas are copied into a fresh list before the footprint deltas are
            // added.
            deltas.AddRange(CalcDeltasForClimateRange(_climateRange));
            deltas.AddRange(ChangeToBuildingType());
            
            CoordsToLock = new List<Vector2Int>();
            foreach (var d in deltas)
            {
                CoordsToLock.Add(new Vector2Int(d.x, d.z));
            }
            
            return deltas;
        }

        public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
        {
            // The adjusted radius replaces Range for the kelp circle.
            var climateModifier = ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range);
                
            return CalcCircleTileDeltas(climateModifier, Type.Kelp);
            
        }
        
        /// <summary>
        /// Keeps only non-null tiles that pass AffectsType and whose height lies in AllowedHeights,
        /// inclusive at both ends. With Min -3 and Max -1, tiles at -4 or 0 are skipped and -3
        /// through -1 are kept. The optional resource lists go straight into each Delta, and the
        /// result is sorted by distance to the building.
        /// </summary>
        protected List<Delta> CalcCircleTileDeltas(int radius, Type resultType, List<Resource> resourcesToAdd = null, List<Resource> resourcesToRemove = null)
        {
            var resourceDeltas = new List<Delta>();
            var tilesInRadius = GetTilesInCircle(radius);
            foreach (var tile in tilesInRadius)
            {
                if (tile == null || !AffectsType(tile.type))
                {
                    continue;
                }
                if (tile.height < AllowedHeights.Min || tile.height > AllowedHeights.Max)
                {
                    continue;
                }
                resourceDeltas.Add(
                    new Delta(tile, resultType, resourcesToAdd, resourcesToRemove)
                );
            }
            
            return SortDeltasByDistanceToBuilding(resourceDeltas);
        }

        public override void RunPreCommandPlacementLogic(Command c)
        {
            // Only the Ideal climate range removes coordinates from the lock list built during
            // generation.
            if (_climateRange == ClimateEffectivenessRange.Ideal)
            {
                _idealCoords = ClimateEffectivenessHelper.GetIdealCoords(this);
                
                // Lock any non ideal tiles
                foreach (var ideal in _idealCoords)
                {
                    if (CoordsToLock.Contains(ideal))
                    {
                        CoordsToLock.Remove(ideal);
                    }
                }
            }
        }
    }
}
