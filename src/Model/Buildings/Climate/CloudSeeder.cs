/*
 * Models a climate building that raises humidity in proportion to the water found around it.
 * AllowedOnTile decides placement and records a reason that GetCantPlaceReason later returns.
 * GenerateDeltasForBuilding scans the filled circle of radius Range around the building's tile and
 * emits same-type deltas for water and rock tiles. It counts wet tiles into _wetTiles, then
 * appends the building's own deltas, locks the coordinates and sorts the list by distance.
 * CalcClimateImpact reads _wetTiles, so it reports zero until deltas have been generated and after
 * that reflects the latest run.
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
    public class CloudSeeder : Building, IClimateBuilding, IHasCantPlaceReason {
        
        /// <summary>
        /// Set by each AllowedOnTile call, which only ever stores None or AlreadyUsedNearby, so
        /// height or radioactivity failures still leave None.
        /// </summary>
        private        CantPlaceReason _cantPlaceReason;
        /// <summary>
        /// Reset to zero at the start of each GenerateDeltasForBuilding run; it is the only input
        /// to the humidity impact.
        /// </summary>
        private        int             _wetTiles;
        public CloudSeeder(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }
        
        /// <summary>
        /// Cost falls as the progression tier rises: with a data cost of 90, tier 1 gives 3*90/3 =
        /// 90, tier 2 gives 60 and tier 3 gives 30; multiplying before dividing leaves integer
        /// truncation to the last step.
        /// </summary>
        protected override int GetOriginalCost() {
            return (4 - MonoSingleton<Controller.GameController>.Instance.GameState.progressionState.ProgressionTier) * BuildingData.cost / 3;
        }

        protected override bool AffectsType(Type tileType) {
            return true;
        }

        public override bool AllowedOnTile(Tile tile) {
            _cantPlaceReason = CantPlaceReason.None;
            
            // Another cloud seeder in range blocks placement on every kind of tile, not only on
            // concrete.
            bool typeHasBeenUsedNearby = tile.GetBuildingOfTypeInRange(Type.CloudSeeder) != null;
            _cantPlaceReason = typeHasBeenUsedNearby ? CantPlaceReason.AlreadyUsedNearby : CantPlaceReason.None;
            
            // Non-rubble concrete skips the base check and instead needs a height of zero or more
            // and no radioactivity.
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
            
            foreach (var coord in coords) {
                var affectedTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(coord.x, coord.y);
                if (affectedTile != null) {
                    Delta newDelta = null;

                    // Concrete water tiles count as wet only at height -1 or below, while other
                    // water tiles always count; both keep their type.
                    if (affectedTile.type.HasWater() && !affectedTile.type.IsBuilding()) {
                        if (affectedTile.type.IsConcrete()) {
                            newDelta = new Delta(t:                    affectedTile, 
                                                 newType:                    affectedTile.type);
                            if (affectedTile.height <= -1)
                                _wetTiles++;
                        } else {
                            newDelta = new Delta(t:                    affectedTile, 
                                                 newType:                    affectedTile.type);
                            _wetTiles++;
                        }
                    }
                
                    // Rock tiles are added with their type unchanged but do not add to the wet
                    // count.
                    if (affectedTile.type == Type.Rock || affectedTile.type == Type.OceanRock) {
                        newDelta = new Delta(t:                    affectedTile, 
                                             newType:                    affectedTile.type);
                    }

                    if (newDelta != null) {
                        deltas.Add(newDelta);
                    }
                }
            }
            
            // The building's own deltas go after the surrounding ones, and the whole list is
            // locked before it is sorted by distance.
            List<Delta> deltaList = deltas.ToList();
            deltaList.AddRange(ChangeToBuildingType());
            LockCoords(deltaList);
            return SortDeltasByDistanceToBuilding(deltaList);
        }

        public override ClimateImpact ClimateImpact => CalcClimateImpact();
        
        /// <summary>
        /// Humidity rises by half a point per wet tile, so 6 wet tiles give 3.
        /// </summary>
        public ClimateImpact CalcClimateImpact() {
            return new ClimateImpact {
                                         climateImpacts = new List<ClimateImpact.ClimatePair> {
                                                                                                  new ClimateImpact.ClimatePair {
                                                                                                                                    climateParameter = ClimateParameter.Humidity,
                                                                                                                                    f                = _wetTiles * 0.5f
                                                                                                                                }
                                                                                              }
                                     };
        }

        public CantPlaceReason GetCantPlaceReason() {
            return _cantPlaceReason;
        }
    }
}
