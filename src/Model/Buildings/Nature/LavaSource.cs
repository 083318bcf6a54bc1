/*
 * Floods lava outward from the building's tile through RiverFillHelper, locks every coordinate the
 * flood reaches, and then adds the footprint deltas. The flood fill also returns the tile interval
 * map through its out parameter. That map is stored in tileIntervals and handed out by
 * TileIntervals. The field is not set in the constructor, so TileIntervals returns null until
 * GenerateDeltasForBuilding has run at least once.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;

namespace Model.Buildings.Nature
{
    public class LavaSource : Building, IFluidSource
    {
        // Which tiles are we going to update now, and which will we update in the future
        private Dictionary<int, List<Vector2Int>> tileIntervals;
        
        /// <summary>
        /// Passed to the flood fill as its extra-distance argument, alongside Range.
        /// </summary>
        private readonly int _extraDistanceProvidedByHeight = 10;
        
        // The range gets restricted on the temp quarry level
        public override int Range
        {
            get
            {
                // Uses the plain base Range when there is no GameController instance or the
                // mission is not TemperateQuarry. On TemperateQuarry a base Range of 8 becomes 4.
                // A base Range of 5 gives 2.5, which Mathf.RoundToInt rounds to the even value 2.
                if (!GameController.Instance || GameController.Instance.Mission != Mission.TemperateQuarry)
                {
                    return base.Range;
                }

                return Mathf.RoundToInt(base.Range * .5f);
            }
        }
        public LavaSource(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            var riverTiles = RiverFillHelper.FloodFillRiverbedTiles(
                MapController.Instance.MapState.GetTile(x, z), 
                Type.Lava, 
                Range,
                _extraDistanceProvidedByHeight,
                out tileIntervals);
            var deltas = new List<Delta>();
            deltas.AddRange(riverTiles);
            // The lock list is rebuilt from the flood deltas only, before the footprint deltas are
            // appended, so the building's own tiles are not added to it here.
            CoordsToLock = new List<Vector2Int>();
            foreach (var d in deltas)
            {
                CoordsToLock.Add(new Vector2Int(d.x, d.z));
            }
            deltas.AddRange(ChangeToBuildingType());

            return deltas;
        }
        
        public Dictionary<int, List<Vector2Int>> TileIntervals()
        {
            return tileIntervals;
        }

    }
}
