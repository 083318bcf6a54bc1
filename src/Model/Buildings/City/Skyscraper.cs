/*
 * Yields only the deltas returned by ChangeToBuildingType, in a new list, so placing it changes no
 * tile beyond what that shared helper returns.
 */
using System.Collections.Generic;
using Data;
using Model.Commands;

namespace Model.Buildings.City {
    [System.Serializable]
    public class Skyscraper : Building {
        public Skyscraper(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }
        

        public override List<Delta> GenerateDeltasForBuilding() {
            var deltaList = new List<Delta>();
            deltaList.AddRange(ChangeToBuildingType());
            return deltaList;
        }
    }
}
