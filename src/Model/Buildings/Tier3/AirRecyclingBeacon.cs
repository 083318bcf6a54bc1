/*
 * Beacon that fits on any tile and turns each footprint tile into its own building type.
 */
using System.Collections.Generic;
using Controller.Map;
using Lib;
using Model.Commands;

namespace Model.Buildings.Tier3
{
    [System.Serializable]
    public class AirRecyclingBeacon : Building
    {
        public AirRecyclingBeacon(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        /// <summary>
        /// Returns true even for null tiles, skipping every base check.
        /// </summary>
        public override bool AllowedOnTile(Tile tile)
        {
            return true;
        }

        /// <summary>
        /// One delta per existing footprint tile, each retyping that tile.
        /// </summary>
        public override List<Delta> GenerateDeltasForBuilding()
        {
            return ChangeToBuildingType();
        }
    }
}
