/*
 * Models a climate building that lowers humidity by drying out water and vegetation around it.
 * AllowedOnTile decides placement and stores the reason that GetCantPlaceReason later returns.
 * GenerateDeltasForBuilding walks the filled circle of radius Range around the building, turning
 * river and wetland tiles into dry riverbed and plants into dry brush. It counts each kind in
 * fields that CalcClimateImpact reads. Both counts are reset at the start of each run, so the
 * impact follows the latest delta generation and is zero before the first.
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
    public class Dehumidifier : Building, IClimateBuilding, IHasCantPlaceReason {
        /// <summary>
        /// Counts from the most recent GenerateDeltasForBuilding run, reset to zero there and read
        /// only by CalcClimateImpact.
        /// </summary>
        private        int _wetTiles;
        private        int _greenTiles;
        
        private        CantPlaceReason _cantPlaceReason;
        public Dehumidifier(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }
        
        protected override int GetOriginalCost() {
            // Cost shrinks by a third per tier: a data cost of 120 at tier 3 gives 1*120/3 = 40.
            return (4 - MonoSingleton<Controller.GameController>.Instance.GameState.progressionState.ProgressionTier) * BuildingData.cost / 3;
        }

        protected override bool AffectsType(Type tileType) {
            return true;
        }

        public override bool AllowedOnTile(Tile tile) {
            _cantPlaceReason = CantPlaceReason.None;
            
            // A dehumidifier already in range blocks placement on every kind of tile and is the
            // only reason recorded here.
            var typeHasBeenUsedNearby = tile.GetBuildingOfTypeInRange(Type.Dehumidifier) != null;
            _cantPlaceReason = typeHasBeenUsedNearby ? CantPlaceReason.AlreadyUsedNearby : CantPlaceReason.None;
            
            // Non-rubble concrete bypasses the base check and needs a height of zero or more and
            // no radioactivity instead.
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
            _wetTiles = 0;
            _greenTiles = 0;
            
            foreach (var coord in coords) {
                var affectedTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(coord.x, coord.y);
                if (affectedTile != null) {
                    Delta newDelta = null;
                
                    // This check comes first, so a river or wetland tile that is not a building
                    // always counts as wet and never as green.
                    if (affectedTile.type.ContainsRiverOrWetlands() && !affectedTile.type.IsBuilding()) {
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    Type.DryRiverbed);
                        _wetTiles++;
                    } else if (affectedTile.type.IsLandVegetation() && affectedTile.type != Type.Sunflower) {
                        // Land vegetation other than sunflowers turns to dry brush and counts as
                        // green.
                        newDelta = new Delta(t:                    affectedTile,
                                             newType:                    Type.DryBrush);
                        _greenTiles++;
                    } else if (affectedTile.type == Type.Rock || affectedTile.type == Type.OceanRock || affectedTile.type.IsConcrete()) {
                        // Rock and concrete keep their type and add to neither count.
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
        /// Both counts lower humidity: 2 wet and 4 green tiles give -3 + -3 = -6.
        /// </summary>
        public ClimateImpact CalcClimateImpact() {
            return new ClimateImpact {
                                         climateImpacts = new List<ClimateImpact.ClimatePair> {
                                                                                                  new ClimateImpact.ClimatePair {
                                                                                                                                    climateParameter = ClimateParameter.Humidity,
                                                                                                                                    f                = _wetTiles * -1.5f + _greenTiles * -0.75f
                                                                                                                                }
                                                                                              }
                                     };
        }

        public CantPlaceReason GetCantPlaceReason() {
            return _cantPlaceReason;
        }
    }
}
