/*
 * Observatory restricted to buildable land that retypes its footprint tiles when placed.
 */
using System.Collections.Generic;
using Controller.Map;
using Lib;
using Model.Commands;

namespace Model.Buildings.Tier3
{
    [System.Serializable]

    public class AnimalObservatory : Building
    {
        public AnimalObservatory(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        /// <summary>
        /// Replaces the base rules: allowed types, heights, radioactivity and pipe checks are all
        /// skipped.
        /// </summary>
        public override bool AllowedOnTile(Tile tile)
        {
            return tile != null && tile.type.IsBuildableLand();
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            // Starts from an empty list and adds one retyping delta per existing footprint tile.
            var deltas = new List<Delta>();

            deltas.AddRange(ChangeToBuildingType());

            return deltas;
        }
    }
}
