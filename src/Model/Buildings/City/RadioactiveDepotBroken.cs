/*
 * Produces a delta for every tile in the circle of radius Range, each keeping that tile's current
 * type, and then the building's own ChangeToBuildingType deltas, each marked with a radioactivity
 * delta.
 */
using System.Collections.Generic;
using Data;
using Model.Commands;

namespace Model.Buildings.City {
    [System.Serializable]
    public class RadioactiveDepotBroken : Building {
        public RadioactiveDepotBroken(int x, int z, BuildingData buildingData) : base(x, z, buildingData) {
        }
        public override List<Delta> GenerateDeltasForBuilding() {
            var deltaList = new List<Delta>();
            foreach (var tile in GetTilesInCircle(Range)) {
                // Each surrounding tile gets a delta with its own current type, so its type stays
                // as it is.
                deltaList.Add(new Delta(tile, tile.type));
            }

            var deltas = ChangeToBuildingType();
            foreach (var delta in deltas) {
                // Only the building's own deltas get a radioactivity delta of 1; the circle deltas
                // above are not given one.
                delta.radioactivityDelta = 1;
            }
            deltaList.AddRange(deltas);
            return deltaList;
        }
    }
}
