/*
 * Yields only the deltas returned by ChangeToBuildingType, in a new list, so this building adds no
 * changes of its own to the tiles around it.
 */
using System.Collections.Generic;
using Data;
using Model.Commands;

namespace Model.Buildings.City {
    [System.Serializable]
    public class RadioactiveDepot : Building {
        
        public RadioactiveDepot(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }
        
        public override List<Delta> GenerateDeltasForBuilding() {
            var deltaList = new List<Delta>();
            deltaList.AddRange(ChangeToBuildingType());
            return deltaList;
        }
    }
}
