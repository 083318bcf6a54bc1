using System.Collections.Generic;
using Controller;
using Lib;
using Model.Buildings;
using Model.Commands;
using Controller.Map;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier3
{
    [System.Serializable]

    public class Airship : Building
    {
        public Airship(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        /// <summary>
        /// Accepts buildable land, rock or wetland but never ice, radioactive or pipe tiles; the
        /// height limits are checked only on the missions listed below.
        /// </summary>
        public override bool AllowedOnTile(Tile tile)
        {
            bool isRockTile = tile != null && tile.type != Model.Type.Ice && 
                              (tile.type.IsBuildableLand() || tile.type == Model.Type.Rock || tile.type == Model.Type.Wetland) && 
                              tile.radioactivity <= 0 && tile.isPipe <= 0;
            
            // Without a GameController instance, for example outside a running game, only the
            // basic tile check applies.
            if (GameController.Instance)
            {
                if (GameController.Instance.Mission == Mission.TemperateRiver || 
                    GameController.Instance.Mission == Mission.TemperateHillAndDale)
                {
                    // water distance only on temperateRiver and temperateHillAndDale missions
                    return isRockTile 
                        && tile.distanceHelper.IsTileInRangeOfWater(this.Footprint.x) 
                        && tile.height >= AllowedHeights.Min 
                        && tile.height <= AllowedHeights.Max;
                }
                if (GameController.Instance.Mission == Mission.TemperateBay)
                {
                    // water distance + ocean distance only on temperateBay mission
                    return isRockTile 
                           && (tile.distanceHelper.IsTileInRangeOfWater(this.Footprint.x) 
                               || tile.distanceHelper.IsTileInRangeOfOcean(this.Footprint.x)) 
                           && tile.height >= AllowedHeights.Min 
                           && tile.height <= AllowedHeights.Max;
                }
            }

            return isRockTile;
        }
        
        public override List<Delta> GenerateDeltasForBuilding()
        {
            return ChangeToBuildingType();
        }
        
        /// <summary>
        /// Determines if a tile can have the building on it by checking heights across all tiles that the building's footprint is 
        /// </summary>
        /// <param name="tile">a tile in the building's footprint</param>
        /// <returns>true if the heights of the tile linked to the rootTile (bottom left corner of footprint) are the same, false otherwise</returns>
        public override bool PlacementCheckAcrossAllTiles(Tile tile)
        {
            // Every footprint tile must be at the root tile's height, so the building sits on flat
            // ground.
            var rootTile = MapController.Instance.MapState.GetTile(x, z);
            var checkTileHeight = tile.height == rootTile.height;

            if (GameController.Instance)
            {
                if (GameController.Instance.Mission == Mission.TemperateRiver)
                {
                    // water distance 1 only on temperateRiver mission
                    return tile.distanceHelper.distanceToWater == 1 && checkTileHeight;
                }
                if (GameController.Instance.Mission == Mission.TemperateBay)
                {
                    // water distance 1 + ocean distance 1 only on temperateBay mission
                    return Mathf.Min(tile.distanceHelper.distanceToWater, tile.distanceHelper.distanceToOcean) == 1 && checkTileHeight;
                }
            }

            return checkTileHeight;
        }
    }
}
