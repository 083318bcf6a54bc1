/*
 * Turns tiles within a climate-adjusted radius into lichen. Generation evaluates the climate and
 * stores it, asks ClimateEffectivenessHelper for the adjusted radius, and locks every resulting
 * coordinate, footprint included. RunPreCommandPlacementLogic reads the stored climate and the
 * lock list, so it must follow generation. In the Ideal case it unlocks the ideal coordinates.
 */
using System.Collections.Generic;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;

namespace Model.Buildings.Tier2
{
    [System.Serializable]
    public class AlgaeGreenhouse : Building, IHasClimateEffectivenessRange, IShowContextualMonorailHighlight
    {
        private List<Vector2Int> _idealCoords;
        private ClimateEffectivenessRange _climateRange;
        public List<Vector2Int> IdealCoords => _idealCoords;
        public ClimateEffectivenessRange ClimateRange => _climateRange;

        public AlgaeGreenhouse(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
            _idealCoords = new List<Vector2Int>();
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            _climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
            
            // The returned list is extended in place with the footprint deltas.
            var deltas = CalcDeltasForClimateRange(_climateRange);
            deltas.AddRange(ChangeToBuildingType());
            
            CoordsToLock = new List<Vector2Int>();
            foreach (var d in deltas)
            {
                CoordsToLock.Add(new Vector2Int(d.x, d.z));
            }
            
            return deltas;
        }

        public List<Delta>  CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
        {
            // The helper turns the climate range and base Range into the radius actually used.
            var climateModifier = ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range);
                
            // Uses the inherited circle helper with Lichen as the target type and no resource
            // changes.
            return CalcCircleTileDeltas(climateModifier, Type.Lichen);
        }
        
        public override void RunPreCommandPlacementLogic(Command c)
        {
            // Only the Ideal climate range changes the locks. Any other range keeps every
            // generated coordinate locked.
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

        /// <summary>
        /// Reports false to the monorail highlight interface.
        /// </summary>
        public bool UseMaxRangeTiles()
        {
            return false;
        }
    }
}
