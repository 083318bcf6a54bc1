/*
 * A building whose square footprint is sized by a constructor argument and kept in a serialized
 * field, so the size is saved with the object; its deltas are only those from
 * ChangeToBuildingType.
 */
using System.Collections.Generic;
using Data;
using Model.Commands;
using UnityEngine;

namespace Model.Buildings.City {
    [System.Serializable]
    public class Rubble : Building {
        [SerializeField]
        private Vector2Int footprint;

        public override Vector2Int Footprint => footprint;

        public Rubble(int x, int z, BuildingData buildingData, int footprint) : base(x, z, buildingData) {
            // Both sides come from the one argument, so a footprint argument of 3 gives a 3 by 3
            // square.
            this.footprint = new Vector2Int(footprint, footprint);
        }
        
        public override List<Delta> GenerateDeltasForBuilding() {
            var deltaList = new List<Delta>();
            deltaList.AddRange(ChangeToBuildingType());
            return deltaList;
        }
    }
}
