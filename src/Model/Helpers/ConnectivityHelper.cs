using System.Collections.Generic;
using System.Linq;
using Controller.Map;
using Model.Buildings;
using Model.Buildings.Interfaces;
using UnityEngine;
using Utils;

namespace Model.Helpers
{
    //Helper for building connectivity calculation operations
    //Must be used ONLY for resource-supplying buildings
    public static class ConnectivityHelper
    {
        //Returns whether another building can still be connected to the specified resource provider building
        public static bool CanBeConnectedTo(Building building, Resource resource)
        {
            // Connection is allowed only while the live count is strictly below the limit, so a
            // limit of 3 admits a third connection when 2 are already connected.
            return building.ConnectedBuildingLimit > GetCurrentConnectionCount(building, resource);
        }

        //Returns a count of buildings currently connected to the specified resource provider building
        public static int GetCurrentConnectionCount(Building building, Resource resource)
        {
            // A set, so a multi-tile consumer whose tiles all fall in range is counted once.
            var result = new HashSet<Building>();
            var mapState = MonoSingleton<MapController>.Instance.MapState;

            //Get all building tiles
            
            var buildingTiles = new HashSet<Vector2Int>();

            // Collect the provider's own footprint so its tiles are not treated as consumers
            // below.
            for (int x = 0; x < building.Footprint.x; x++)
            {
                for (int z = 0; z < building.Footprint.y; z++)
                {
                    Vector2Int buildingTile = new Vector2Int(building.x + x, building.z + z);
                    buildingTiles.Add(buildingTile);
                }
            }

            //Check every tile resource-provider building covers
            foreach (var scannedTile in building.coordsInRange)
            {
                //Ignore building's own tiles
                if(buildingTiles.Contains(scannedTile)) continue;
                
                var tileObject = mapState.GetTile(scannedTile.x, scannedTile.y);
                //Make sure this is a building tile
                if (!tileObject.type.IsBuilding()) continue;
                
                //Make sure this building has the current building in range
                if(!tileObject.BuildingsInRange.Contains(building)) continue;
                
                // Several tiles of one building resolve to the same building here, which is why
                // the result set removes duplicates.
                var buildingAtScanned = mapState.GetBuildingAt(tileObject);
                
                if(buildingAtScanned == null) continue;
                if(!buildingAtScanned.RequiresResource(resource)) continue;
                
                if(!buildingAtScanned.buildingsProvidingResource.ContainsKey(resource)) continue;
                
                // Only buildings that currently take this resource from this exact provider count
                // toward its limit.
                if(buildingAtScanned.buildingsProvidingResource[resource] != building) continue;
                
                result.Add(buildingAtScanned);
            }

            return result.Count;
        }
        
        //Returns a building that is closest to [building, that provides the [resource], or null if there isn't any
        public static Building CalculateResourceProviderForBuilding(Building building, Resource resource)
        {
            return ConnectBuildingToResourceProvider(building, resource);
        }
        
        /// <summary>
        /// Gathers every provider whose supply reaches any tile of the footprint and picks the
        /// nearest one.
        /// </summary>
        private static Building ConnectBuildingToResourceProvider(Building building, Resource resource)
        {
            var seenProviders = new List<Building>();
            
            for (int x = 0; x < building.Footprint.x; x++)
            {
                for (int z = 0; z < building.Footprint.y; z++)
                {
                    var footprintTile = MonoSingleton<MapController>.Instance.MapState.GetTile(building.x + x, building.z + z);

                    if (footprintTile == null) continue;

                    if (!footprintTile.HasResource(resource)) continue;
                    
                    foreach (var providerBuilding in footprintTile.GetBuildingsProvidingResource(resource))
                    {
                        if (providerBuilding == building) continue; //Skip over itself

                        // A provider reached through several footprint tiles is listed once.
                        if (seenProviders.Contains(providerBuilding))
                        {
                            continue;
                        }

                        // Providers with a connectivity limit are taken only while they still have
                        // a free slot; providers without one are always taken.
                        if (providerBuilding is IHasHasConnectivityLimit providerBuildingWithLimit)
                        {
                            if (providerBuildingWithLimit.CanBeConnectedTo())
                            {
                                seenProviders.Add(providerBuilding);
                            }
                        }
                        else
                        {
                            seenProviders.Add(providerBuilding);
                        }
                    }
                }
            }

            if (seenProviders.Count == 0)
            {
                return null;
            }

            if (seenProviders.Count == 1)
            {
                return seenProviders[0];
            }

            // Distance is measured between the origin tiles (x, z) of the two buildings, not their
            // centres. Ties keep list order because OrderBy is stable, so the first provider found
            // wins.
            return seenProviders.OrderBy(p =>
                Vector3.Distance(new Vector3(building.x, 0, building.z), new Vector3(p.x, 0, p.z))).ToList()[0];
        }
    }
}
