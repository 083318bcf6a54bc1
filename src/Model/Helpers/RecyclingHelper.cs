/*
 * Builds lists of Delta tile changes that turn buildings back into ground, and works out how many
 * resources recycling them yields. The three circle scanners gather the tiles within a radius and
 * look up the building on each tile. They skip buildings already handled, then apply their own
 * eligibility rule before AddRecyclingDeltasForBuilding writes one delta per footprint tile.
 * GetRecycledTypeFromBuildingTile picks the replacement type by checking special cases in a fixed
 * order before falling back to the building data. The value methods count each building once
 * through a HashSet and sum GetResourcesForBuilding, and FinishRecycling also strips the counted
 * buildings from every tile's BuildingsInRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Global;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Buildings.Tier2;
using Model.Buildings.Tier3;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Helpers
{
    //This just makes recycling easier to deal with
    public static class RecyclingHelper
    {
        //Returns a list of recycled tiles from a given circle
        public static List<Delta> GetRecyclingDeltasInCircle(int radius, Tile center, out HashSet<Building> recycledBuildings, params Type[] forceTypes)
        {
            List<Delta> result = new List<Delta>();
            recycledBuildings = new HashSet<Building>();
            
            // A radius of 1 or less, including zero or negative, skips the circle lookup and scans
            // only the center tile.
            var tileList = radius <= 1 ? new List<Tile> { center } : GetTilesInCircle(radius, center);

            foreach (var tile in tileList)
            {
                var building = MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(tile);

                if (building == null) continue;

                // A multi-tile building is met once per covered tile, but
                // AddRecyclingDeltasForBuilding already emits its whole footprint, so the set
                // stops a second batch of deltas for the same building.
                if (recycledBuildings.Contains(building)) continue;
                
                // Eligibility is judged by the scanned tile's type, and forceTypes lets a caller
                // include types that IsRecyclable rejects.
                if (tile.type.IsRecyclable() || forceTypes.Contains(tile.type))
                {
                    AddRecyclingDeltasForBuilding(ref result, tile);
                    recycledBuildings.Add(building);
                }
            }

            return result;
        }

        //Returns a list of recycled tiles from a given circle
        public static List<Delta> GetSiloRecyclingDeltasInCircle(int radius, Tile center, out HashSet<Building> recycledBuildings)
        {
            List<Delta> result = new List<Delta>();
            recycledBuildings = new HashSet<Building>();
            
            var tileList = GetTilesInCircle(radius, center);

            foreach (var tile in tileList)
            {
                var building = MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(tile);

                if (building == null) continue;

                if (recycledBuildings.Contains(building)) continue;

                // Silos are kept out of the general rule so that the player settings below alone
                // decide whether they and monorail infrastructure are taken. Both settings are
                // read again for every tile that holds a building.
                var recycleIfRecyclable = tile.type.IsRecyclable() && tile.type != Type.RecyclingSilo;
                var recycleIfRecyclingSilo = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloChaining") && tile.type == Type.RecyclingSilo;
                var recycleIfMonorailInfra = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloMonorailRecycling") && (tile.type == Type.MonorailPylon || tile.type == Type.RecyclingBeacon);
                
                if (recycleIfRecyclable || recycleIfRecyclingSilo || recycleIfMonorailInfra)
                {
                    AddRecyclingDeltasForBuilding(ref result, tile);
                    recycledBuildings.Add(building);
                }
            }

            return result;
        }
        
        //Returns a list of recycled tiles from a given circle
        public static List<Delta> GetLoadingPortRecyclingDeltasInCircle(int radius, Tile center, out HashSet<Building> recycledBuildings)
        {
            List<Delta> result = new List<Delta>();
            recycledBuildings = new HashSet<Building>();
            
            var tileList = GetTilesInCircle(radius, center);

            foreach (var tile in tileList)
            {
                var building = MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(tile);
                
                if (building == null) continue;

                if (recycledBuildings.Contains(building)) continue;
                
                // Pound locks lower than the center tile are left standing, while those at the
                // same height or higher are treated like any other tile.
                if(tile.type == Type.PoundLock && tile.height < center.height) continue;
                
                // Unlike the silo scanner, this one takes monorail pylons and standalone recycling
                // beacons without consulting any setting.
                var validType = tile.type.IsRecyclable() || tile.type == Type.MonorailPylon ||
                                tile.type == Type.StandaloneRecyclingBeacon;

                if (validType)
                {
                    AddRecyclingDeltasForBuilding(ref result, tile);
                    recycledBuildings.Add(building);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs no eligibility or duplicate checks, and the tile must hold a building because
        /// AddRecyclingDeltasForBuilding reads its footprint without a null check.
        /// </summary>
        public static List<Delta> RecycleBuildingAtTile(Tile tile)
        {
            List<Delta> result = new List<Delta>();
            AddRecyclingDeltasForBuilding(ref result,tile);
            return result;
        }

        //Adds recycling deltas for a whole building, using its type
        private static void AddRecyclingDeltasForBuilding(ref List<Delta> list, Tile buildingTile)
        {
            //Create type to recycle TO
            var buildingType = buildingTile.type;

            // Callers pass only tiles whose building they have already found to be non-null.
            var building = MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(buildingTile);

            // The replacement type comes from the given tile alone and is applied to the whole
            // footprint. For example, a 2x2 building at (4,6) yields deltas at (4,6), (4,7), (5,6)
            // and (5,7), all of the same type.
            var typeToSet = GetRecycledTypeFromBuildingTile(buildingTile);

            //We NEED this for multi-tile buildings
            for (int x = 0; x < building.Footprint.x; x++)
            {
                for (int z = 0; z < building.Footprint.y; z++)
                {
                    var delta = new Delta(MonoSingleton<MapController>.Instance.MapState.GetTile(building.x + x, building.z + z), typeToSet);

                    if (buildingType == Type.PoundLock)
                    {
                        // Pound lock ground is raised one level above the building's own height.
                        delta.newHeight = building.Height + 1;
                    }
                    
                    list.Add(delta);
                    
                    //Can't use the same method for this because monorails; FFS
                    if (buildingType == Type.RecyclingSilo)
                    {
                        // This continue skips only the lock handling; the delta for this footprint
                        // tile was already added.
                        if (building.CoordsToLock == null) continue;
                        
                        // The CoordsToLock scan sits inside the footprint loop, so for a
                        // multi-tile silo it repeats once per footprint tile.
                        foreach (var lockCoord in building.CoordsToLock)
                        {
                            //set it to unlocked and immediately lock it again in the next call
                            if (MonoSingleton<MapSyncController>.Instance.IsTileLocked(lockCoord))
                            {
                                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(lockCoord);
                            }
                        }
                    }
                }
            }

            //Special case: Water Pump Engine
            if (buildingType == Type.WaterPump)
            {
                // Only the four direct neighbours of the given tile are checked, not the
                // neighbours of the whole footprint.
                foreach (var tile in buildingTile.Get4Neighbours())
                {
                    if (tile.type == Type.WaterPumpEngine)
                    {
                        list.Add(new Delta(tile, Type.Greenery));
                    }
                }
            }
        }

        //Gets the type returned after a building gets recycled (if different from Greenery)
        private static Type GetRecycledTypeFromBuildingTile(Tile tile)
        {
            // The checks below run against an object made from the tile's type by the factory, not
            // against the building found on the map.
            var building = BuildingFactory.CreateBuilding(tile.type);

            //Some buildings return more special types
            if (building.BuildingData.usePrevTypeWhenRecycled)
            {
                // If oldType is None, the tile falls through to the remaining special cases.
                if (tile.oldType != Type.None)
                {
                    return tile.oldType;
                }
            }

            if (building is AirRecyclerStation airRecyclerStation)
            {
                return airRecyclerStation.GetTypeWhenRecycled();
            }
            
            //Arboretum special case
            if (building is Arboretum)
            {
                // Without a GameController the Arboretum falls through to the lake check and then
                // to the building data.
                if (MonoSingleton<GameController>.Instance)
                {
                    if (MonoSingleton<GameController>.Instance.Region != Region.Polar)
                    {
                        return Type.ForestGround;
                    }

                    return Type.BorealForest;
                }
            }
            
            //Lake Harvester Special Case
            if (MonoSingleton<MapController>.Instance && MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake != null && MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake.Contains(new Vector2Int(tile.x, tile.z)))
            {
                Type oldtype = tile.oldType;
                if (oldtype.IsBuilding()) return Type.LakeFloor;
                return oldtype;
            }

            //Liquidapture special case
            if (building is GeothermalPlant)
            {
                var region = MonoSingleton<GameController>.Instance;

                // As with the Arboretum, a missing GameController lets this case fall through to
                // the default below.
                if(region)
                {
                    switch(region.Mission)
                    {
                        case Mission.ContinentalOutskirt:
                            return Type.Rock;
                        default:
                            return Type.Lava;
                    }
                }
            }

            // This is the default for every building that matched no special case above.
            return building.BuildingData.typeToCreateWhenRecycled;
        }

        //Gets amount of resources generated by recycling a given building
        public static int GetResourcesForBuilding(Building building)
        {
            var resources = 0;
            
            // Half the cost is rounded to the nearest multiple of 5. For example, a cost of 37
            // gives 18.5 / 5 = 3.7, which rounds to 4 and yields 20.
            resources += 5 * Mathf.RoundToInt(((float)building.Cost / 2) / 5f);

            if (building.Type == Type.UnderseaDredger)
            {
                // The type overrides below replace the halved value rather than adding to it; only
                // the silo case adds on top.
                resources = building.Cost;
            }

            if (building.Type == Type.Heliocage || building.Type == Type.RadiationCleanser)
            {
                resources = building.Cost * 4;
            }
            if(building.Type == Type.RecyclingSilo)
            {
                if(building is RecyclingSilo recyclingSilo)
                {
                    // A silo also returns whatever it has stored, on top of half its cost.
                    resources += recyclingSilo.storedResources;
                }
            }
            if (building.Type == Type.Skyscraper)
            {
                // Skyscrapers ignore their own cost and return 100 scaled by the cost multiplier
                // percentage, rounded to a multiple of 5. For example, a multiplier of 123 gives
                // 24.6, which rounds to 25 and yields 125.
                resources = 5*Mathf.RoundToInt(100f*(MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.buildingCostMultiplier/100f) / 5f);
            }

            return resources;
        } 

        //Collects the buildings recycled by the given command and their resource value
        public static Tuple<int, HashSet<Building>> FinishRecycling(Command c, params Building[] toIgnore)
        {
            var buildings = new HashSet<Building>();

            var resources = 0;

            foreach (var d in c.deltas)
            {
                Tile t = MonoSingleton<GameController>.Instance.GameState.mapState.GetTile(d.x, d.z);
                Building b = MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(t);

                if (b == null) continue;

                // Ignored buildings add no value, are not returned and keep their BuildingsInRange
                // entries.
                if (toIgnore.Contains(b)) continue;
                
                if (buildings.Contains(b)) continue;
                
                buildings.Add(b);

                resources += GetResourcesForBuilding(b);
            }

            // After the sum, every tile of the size-by-size map is visited so that recycled
            // buildings no longer count as in range of anything.
            for (int x = 0; x < MonoSingleton<MapController>.Instance.MapState.size; x++)
            {
                for (int z = 0; z < MonoSingleton<MapController>.Instance.MapState.size; z++)
                {
                    Tile t = MonoSingleton<MapController>.Instance.MapState.GetTile(x, z);
                    
                    // Tiles with an empty range set are passed over before the inner loop over
                    // buildings.
                    if(t.BuildingsInRange.Count == 0) continue;
                    
                    foreach (var building in buildings)
                    {
                        if (t.BuildingsInRange.Contains(building))
                        {
                            t.BuildingsInRange.Remove(building);
                        }
                    }
                }
            }
            
            // Item1 holds the resource total and Item2 holds the distinct buildings that were
            // counted.
            return new Tuple<int, HashSet<Building>>(resources, buildings);
        }
        
        /// <summary>
        /// Uses the same counting as the first loop of FinishRecycling but leaves BuildingsInRange
        /// untouched.
        /// </summary>
        public static int GetRecyclingResourceValueForDeltas(List<Delta> deltas, params Building[] toIgnore)
        {
            var buildings = new HashSet<Building>();

            var resources = 0;

            foreach (var d in deltas)
            {
                Tile t = MonoSingleton<GameController>.Instance.GameState.mapState.GetTile(d.x, d.z);
                Building b =
                    MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(t);
                
                if (b == null) continue;
                
                if (toIgnore.Contains(b)) continue;
                
                if (buildings.Contains(b)) continue;
                
                buildings.Add(b);
                resources += GetResourcesForBuilding(b);
            }

            return resources;
        }
        
        public static int GetRecyclingResourceValueForTiles(List<Tile> tiles, Building[] toIgnore,params Type[] forceTypes)
        {
            var buildings = new HashSet<Building>();

            var resources = 0;

            foreach (var tile in tiles)
            {
                Building b =
                    MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(tile);
                
                if (b == null) continue;
                if (toIgnore.Contains(b)) continue;
                
                if (buildings.Contains(b)) continue;
                
                // Here eligibility uses the building's Type, whereas GetRecyclingDeltasInCircle
                // tests the tile's type.
                if (b.Type.IsRecyclable() || forceTypes.Contains(b.Type))
                {
                    buildings.Add(b);
                    resources += GetResourcesForBuilding(b);
                }
            }

            return resources;
        }

        //Returns a list with all tiles in the given circle
        private static List<Tile> GetTilesInCircle(int radius, Tile t)
        {
            // A set drops repeated tiles, and coordinates off the map give a null tile that is
            // skipped. The returned order follows the set, not the order of the circle's
            // coordinates.
            var result = new HashSet<Tile>();

            var coords = CartesianUtils.GetFilledCircle(radius, new Vector2Int(t.x, t.z));

            foreach (var c in coords)
            {
                Tile tile = MonoSingleton<MapController>.Instance.MapState.GetTile(c.x, c.y);
                
                if(tile == null) continue;
                
                result.Add(tile);
            }

            return result.ToList();
        }
    }
}
