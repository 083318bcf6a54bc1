/*
 * Adds the humidity resource to every tile in the filled circle of radius Range around it, since
 * AffectsType accepts every type. It then appends its own deltas, locks the coordinates and sorts
 * them by distance. It changes no climate value itself: CalcClimateImpact returns an empty impact.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Buildings.Climate {
    public class HumidityPylon : Building, IClimateBuilding {
        public HumidityPylon(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }

        protected override bool AffectsType(Type tileType) {
            return true;
        }

        public override bool TileHasRequiredResources(Tile tile) {
            // A tile that already holds humidity fails this check, so a second pylon cannot go
            // where humidity has already been spread.
            return base.TileHasRequiredResources(tile) && !tile.HasResource(Resource.Humidity);
        }

        public override ClimateImpact ClimateImpact => CalcClimateImpact();
        
        /// <summary>
        /// No climate pairs are set, so this building contributes no direct climate change.
        /// </summary>
        public ClimateImpact CalcClimateImpact() {
            return new ClimateImpact();
        }
        
        public override List<Delta> GenerateDeltasForBuilding() {
            var        deltas         = new HashSet<Delta>();
            var        tile           = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(x, z);
            var        coords         = CartesianUtils.GetFilledCircle(Range, new Vector2Int(tile.x, tile.z));

            foreach (var coord in coords) {
                var affectedTile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(coord.x, coord.y);
                // AffectsType is true for every type, so only tiles outside the map are skipped;
                // each delta keeps the tile's type and adds humidity.
                if (affectedTile != null && AffectsType(affectedTile.type)) {
                    deltas.Add(new Delta(t:                    affectedTile, 
                                         newType:                    affectedTile.type,
                                         resourcesToAdd:          new List<Resource> {Resource.Humidity}));
                }
            }
            
            List<Delta> deltaList = deltas.ToList();
            deltaList.AddRange(ChangeToBuildingType());
            LockCoords(deltaList);
            return SortDeltasByDistanceToBuilding(deltaList);
        }
    }
}
