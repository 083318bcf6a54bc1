/*
 * Floods river tiles from the pump's tile through RiverFillHelper, locks every reached coordinate,
 * and keeps both the flood deltas and the interval map in fields. Placement needs an allowed type
 * plus a 4-neighbour that is buildable land at the same height and cannot spread river. Rotation
 * is only read and set directly through the base rotation field. The interval map starts empty and
 * is replaced by the flood fill's out value on each generation.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
    [System.Serializable]
    public class WaterPump : Building, IRotatable, IFluidSource
    {
        [SerializeField] public int spoutRotation;

        private Dictionary<int, List<Vector2Int>> tileIntervals;

        private int _extraDistanceProvidedByWaterfall = 10;

        private HashSet<Delta> riverTiles;

        // The range gets restricted on the temp quarry level
        public override int Range
        {
            get
            {
                // Uses the plain base Range without a GameController or outside TemperateQuarry.
                // On TemperateQuarry a base Range of 10 becomes 7. A base Range of 5 gives 3.5,
                // which Mathf.RoundToInt rounds to the even value 4.
                if (!GameController.Instance || GameController.Instance.Mission != Mission.TemperateQuarry)
                {
                    return base.Range;
                }

                return Mathf.RoundToInt(base.Range * .7f);
            }
        }

        public WaterPump(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
            tileIntervals = new Dictionary<int, List<Vector2Int>>();
        }

        public override bool AllowedOnTile(Tile tile)
        {
            if (tile == null)
            {
                return false;
            }

            if (!AllowedTypes.Contains(tile.type))
            {
                return false;
            }

            var hasAccessibleLand = false;
            foreach (var neighbour in tile.Get4Neighbours())
            {
                // A neighbour only counts if it is buildable land, cannot spread river, and is at
                // exactly the pump tile's height. One such neighbour is enough.
                if (!TypeExtensions.CanSpreadRiver(neighbour.type) && (neighbour.type.IsBuildableLand() && neighbour.height == tile.height))
                {
                    hasAccessibleLand = true;
                    break;
                }
            }

            return hasAccessibleLand;
        }
 
        public override List<Delta> GenerateDeltasForBuilding()
        {
            // The flood deltas are also kept in riverTiles, and the out parameter overwrites
            // tileIntervals.
            riverTiles = RiverFillHelper.FloodFillRiverbedTiles(
                MapController.Instance.MapState.GetTile(x, z), 
                Type.River, 
                Range,
                _extraDistanceProvidedByWaterfall,
                out tileIntervals);
            var deltas = new List<Delta>();
            deltas.AddRange(riverTiles);
            CoordsToLock = new List<Vector2Int>();
            foreach (var d in deltas)
            {
                // Only flood coordinates are locked; the footprint deltas are appended afterwards.
                CoordsToLock.Add(new Vector2Int(d.x, d.z));
            }
            deltas.AddRange(ChangeToBuildingType());

            return deltas;
        }

        public void Rotate(bool backwards = false)
        {
            // do nothing
        }

        /// <summary>
        /// Writes the inherited rotation field directly, with no range check.
        /// </summary>
        public void SetRotation(int newRotation) => rotation = newRotation;
        
        public int GetRotation() => rotation;

        public Dictionary<int, List<Vector2Int>> TileIntervals()
        {
            return tileIntervals;
        }
    }
}
