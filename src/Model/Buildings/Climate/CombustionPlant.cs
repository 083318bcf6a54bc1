/*
 * Models a climate building that burns the vegetation around it and raises temperature by the
 * carbon it burned. AllowedOnTile decides placement and stores the reason that GetCantPlaceReason
 * later returns. GenerateDeltasForBuilding walks the filled circle of radius Range around the
 * building, turning plants and dry brush to ash and forest to dead forest. It tallies each burned
 * tile as high or low carbon in fields that CalcClimateImpact reads. The tallies restart from zero
 * on each run, so the impact follows the latest delta generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Buildings.Climate {
    public class CombustionPlant : Building, IClimateBuilding, IHasCantPlaceReason {
        /// <summary>
        /// High- and low-carbon tallies, reset to zero at the start of each
        /// GenerateDeltasForBuilding run.
        /// </summary>
        private        int _highCarbon;
        private        int _lowCarbon;
        private        CantPlaceReason _cantPlaceReason;
        public CombustionPlant(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }
        
        /// <summary>
        /// Tier 1 pays the full data cost, tier 2 two thirds and tier 3 one third; a cost of 50 at
        /// tier 2 gives 100/3 = 33 after integer division.
        /// </summary>
        protected override int GetOriginalCost() {
            return (4 - MonoSingleton<Controller.GameController>.Instance.GameState.progressionState.ProgressionTier) * BuildingData.cost / 3;
        }

        protected override bool AffectsType(Type tileType) {
            return true;
        }

        public override bool AllowedOnTile(Tile tile) {
            _cantPlaceReason = CantPlaceReason.None;
            
            // Another combustion plant in range blocks placement on every kind of tile and is the
            // only reason this method records.
            bool typeHasBeenUsedNearby = tile.GetBuildingOfTypeInRange(Type.CombustionPlant) != null;
            _cantPlaceReason = typeHasBeenUsedNearby ? CantPlaceReason.AlreadyUsedNearby : CantPlaceReason.None;
            
            // Non-rubble concrete replaces the base check with a height of at least zero and no
            // radioactivity.
            if (tile.type.IsConcrete() && !tile.type.IsRubble()) {
                return tile.height >= 0 && tile.radioactivity <= 0
                        && !typeHasBeenUsedNearby;
            }
            return base.AllowedOnTile(tile)
                    && !typeHasBeenUsedNearby;
        }

        public override List<Delta> GenerateDeltasForBuilding() {
            var        deltas         = new HashSet<Delta>();
            var        tile           = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(x, z);
            var        coords         = CartesianUtils.GetFilledCircle(Range, new Vector2Int(tile.x, tile.z));
            _highCarbon = 0;
            _lowCarbon = 0;

            foreach (var coord in coords) {
                var affectedTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(coord.x, coord.y);
                if (affectedTile != null) {
                    Delta newDelta = null;
                
                    // Sunflower tiles fall through to the later branches and, unless they are rock
                    // or concrete, get no delta.
                    if ((affectedTile.type.IsLandVegetation() && affectedTile.type != Type.Sunflower) 
                            || affectedTile.type == Type.DryBrush) {
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    Type.Ash);
                        // Among the tiles turned to ash, only tropical forest, forest ground and
                        // boreal forest count as high carbon; every other one counts low.
                        if (affectedTile.type == Type.TropicalForest 
                                || affectedTile.type == Type.ForestGround 
                                || affectedTile.type == Type.BorealForest)
                            _highCarbon++;
                        else
                            _lowCarbon++;
                    } else if (affectedTile.type == Type.Forest) {
                        // Forest that reaches this branch turns to dead forest rather than ash and
                        // counts as high carbon.
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    Type.DeadForest);
                        _highCarbon++;
                    } else if (affectedTile.type == Type.Rock || affectedTile.type == Type.OceanRock || affectedTile.type.IsConcrete()) {
                        // Rock and concrete get a delta that keeps their type and adds nothing to
                        // either tally.
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    affectedTile.type);
                    }

                    if (newDelta != null) {
                        deltas.Add(newDelta);
                    }
                }
            }
            
            // The building's own deltas are appended after the circle deltas, before locking and
            // sorting.
            List<Delta> deltaList = deltas.ToList();
            deltaList.AddRange(ChangeToBuildingType());
            LockCoords(deltaList);
            return SortDeltasByDistanceToBuilding(deltaList);
        }
        
        public override ClimateImpact ClimateImpact => CalcClimateImpact();
        
        /// <summary>
        /// Temperature rises 1.25 per low-carbon tile and 2 per high-carbon tile: 4 low and 3 high
        /// give 5 + 6 = 11.
        /// </summary>
        public ClimateImpact CalcClimateImpact() {
            return new ClimateImpact {
                                         climateImpacts = new List<ClimateImpact.ClimatePair> {
                                                                                                  new ClimateImpact.ClimatePair {
                                                                                                                                    climateParameter = ClimateParameter.Temperature,
                                                                                                                                    f                = _lowCarbon * 1.25f + _highCarbon * 2
                                                                                                                                }
                                                                                              }
                                     };
        }

        public CantPlaceReason GetCantPlaceReason() {
            return _cantPlaceReason;
        }
    }
}
