/*
 * Places a seeder over an existing cone filter building and dries out the land vegetation around
 * every tile it covers. When the tile is a cone filter, AllowedOnTile requires that building to
 * exist and every tile of its footprint to pass the base check. PlacementCheckAtRootTile requires
 * the root tile to be a cone filter and the seeder's whole footprint to lie on that same filter.
 * GenerateDeltasForBuilding combines the circles of radius Range around each footprint tile into
 * one set before appending the building's own deltas, locking and sorting.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Buildings.Climate {
    public class UberCloudSeeder : Building {

        public UberCloudSeeder(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }

        protected override bool AffectsType(Type tileType) {
            return true;
        }

        public override bool AllowedOnTile(Tile tile) {
            if (tile.type == Type.ConeFilter) {
                
                var conefilter = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(tile);

                if (conefilter == null) return false;
                
                // The loops start at the cone filter's own origin, not at the placement tile, so
                // every tile the filter occupies is checked.
                for(int x=0; x < conefilter.Footprint.x; ++x){
                    for(int z=0; z < conefilter.Footprint.y; ++z){
                        var coneTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(conefilter.x+x, conefilter.z+z);
                        if(!base.AllowedOnTile(coneTile)){
                            return false;
                        }
                    }
                }
            }

            // Tiles that are not cone filters reach this base check directly; cone filter tiles
            // reach it only after their whole filter passed.
            return base.AllowedOnTile(tile);
        }
        public override bool PlacementCheckAtRootTile() {
            if (RootTile.type == Type.ConeFilter) {
                
                var conefilter = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(RootTile);

                if (conefilter == null) return false;
                
                // Every tile of the seeder's footprint, counted from its own x and z, must belong
                // to that same filter object; a tile of another building, or of none, fails.
                for(int x=0; x < Footprint.x; ++x){
                    for(int z=0; z < Footprint.y; ++z){
                        var coneTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(this.x+x, this.z+z);
                        if(MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetBuildingAt(coneTile) != conefilter){
                            return false;
                        }
                    }
                }
                return true;
            }
            // Any root tile other than a cone filter rejects placement.
            return false;
        }
        
        public override List<Delta> GenerateDeltasForBuilding() {
            var        deltas         = new HashSet<Delta>();

            for(int x=0; x < Footprint.x; ++x){
                for(int z=0; z < Footprint.y; ++z){
                    Tile coneTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(this.x+x, this.z+z);
                    // Circles around neighbouring footprint tiles overlap, and their deltas are
                    // all gathered into the one set.
                    var coords         = CartesianUtils.GetFilledCircle(Range, new Vector2Int(coneTile.x, coneTile.z));
            
                    foreach (var coord in coords) {
                        var affectedTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(coord.x, coord.y);
                        // Only land vegetation that is not a building is affected, and it becomes
                        // dry riverbed.
                        if (affectedTile != null && affectedTile.type.IsLandVegetation() && !affectedTile.type.IsBuilding()) {
                            deltas.Add(new Delta(t:                    affectedTile, 
                                                 newType:                    Type.DryRiverbed));
                        }
                    }
                }
            }
        
            List<Delta> deltaList = deltas.ToList();
            deltaList.AddRange(ChangeToBuildingType());
            LockCoords(deltaList);
            return SortDeltasByDistanceToBuilding(deltaList);
        }
    }
}
