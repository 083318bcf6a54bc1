/*
 * Models a climate building that freezes the land and water around it and lowers temperature by
 * the number of tiles frozen. AllowedOnTile decides placement and stores the reason that
 * GetCantPlaceReason later returns. GenerateDeltasForBuilding walks the filled circle of radius
 * Range around the building, turning plants into snow, wasteland and ash into dirty snow, and open
 * water into ice. Each frozen tile adds to _coldTiles, which CalcClimateImpact reads, so the
 * impact is zero until deltas have been generated and after that reflects the latest run.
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
    public class FlashFreezer : Building, IClimateBuilding, IHasCantPlaceReason {
        /// <summary>
        /// Tiles frozen in the last delta generation, reset at its start and read by
        /// CalcClimateImpact.
        /// </summary>
        private        int _coldTiles;
        private        CantPlaceReason _cantPlaceReason;
        public FlashFreezer(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }
        
        /// <summary>
        /// Tier 1 pays the full data cost and each higher tier a third less; a cost of 60 at tier 2
        /// gives 120/3 = 40.
        /// </summary>
        protected override int GetOriginalCost() {
            return (4 - MonoSingleton<Controller.GameController>.Instance.GameState.progressionState.ProgressionTier) * BuildingData.cost / 3;
        }

        protected override bool AffectsType(Type tileType) {
            return true;
        }

        public override bool AllowedOnTile(Tile tile) {
            _cantPlaceReason = CantPlaceReason.None;
            
            // Another flash freezer in range blocks placement on every kind of tile and is the
            // only reason stored.
            var typeHasBeenUsedNearby = tile.GetBuildingOfTypeInRange(Type.FlashFreezer) != null;
            _cantPlaceReason = typeHasBeenUsedNearby ? CantPlaceReason.AlreadyUsedNearby : CantPlaceReason.None;
            
            // Non-rubble concrete skips the base check and needs a height of zero or more and no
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
            _coldTiles = 0;

            foreach (var coord in coords) {
                var affectedTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(coord.x, coord.y);
                if (affectedTile != null) {
                    Delta newDelta = null;
                
                    // All land vegetation becomes snow, sunflowers included, since this branch has
                    // no sunflower exclusion.
                    if (affectedTile.type.IsLandVegetation()) {
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    Type.Snow);
                        _coldTiles++;
                    } else if (affectedTile.type == Type.Wasteland || affectedTile.type == Type.Ash) {
                        // Wasteland and ash freeze into dirty snow rather than plain snow.
                        newDelta = new Delta(t:                    affectedTile,
                                             newType:                    Type.DirtySnow);
                        _coldTiles++;
                    } else if (affectedTile.type == Type.Ocean || affectedTile.type == Type.DirtyOcean
                            || affectedTile.type == Type.River || affectedTile.type == Type.Kelp) {
                        // Water turns to ice raised to at least ground level: an ocean tile at
                        // height -2 becomes ice at height 0, while one at height 1 stays at 1.
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    Type.Ice,
                                             newHeight:             Mathf.Max(0, affectedTile.height));
                        _coldTiles++;
                    } else if (affectedTile.type == Type.Rock || affectedTile.type == Type.OceanRock || affectedTile.type.IsConcrete()) {
                        // Rock and concrete keep their type and are not counted as frozen.
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    affectedTile.type);
                    }

                    if (newDelta != null) {
                        deltas.Add(newDelta);
                    }
                }
            }
            
            // Own deltas are appended after the circle deltas, then the list is locked and sorted
            // by distance.
            List<Delta> deltaList = deltas.ToList();
            deltaList.AddRange(ChangeToBuildingType());
            LockCoords(deltaList);
            return SortDeltasByDistanceToBuilding(deltaList);
        }
        
        public override ClimateImpact ClimateImpact => CalcClimateImpact();
        
        /// <summary>
        /// Each frozen tile lowers temperature by 1.25, so 8 frozen tiles give -10.
        /// </summary>
        public ClimateImpact CalcClimateImpact() {
            return new ClimateImpact {
                                         climateImpacts = new List<ClimateImpact.ClimatePair> {
                                                                                                  new ClimateImpact.ClimatePair {
                                                                                                                                    climateParameter = ClimateParameter.Temperature,
                                                                                                                                    f                = _coldTiles * -1.25f
                                                                                                                                }
                                                                                              }
                                     };
        }

        public CantPlaceReason GetCantPlaceReason() {
            return _cantPlaceReason;
        }
    }
}
