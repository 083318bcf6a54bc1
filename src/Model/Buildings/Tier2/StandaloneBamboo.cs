/*
 * Places bamboo only on top of an irrigator. Every tile of the irrigator must pass the base
 * placement rules, and every footprint tile of the bamboo must belong to that same irrigator.
 * Delta generation records the current climate range, converts the circle of Range to bamboo, adds
 * the building-type deltas and locks every affected coordinate.
 */
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using System;
using System.Collections.Generic;
using Utils;
using Type = Model.Type;
using Controller.Map;
using Model.Helpers;
using UnityEngine;
using Model.State;

namespace Model.Buildings.Tier2
{
    [Serializable]
    public class StandaloneBamboo : Building, IHasClimateEffectivenessRange, IHasCantPlaceReason
    {
        private List<Vector2Int> _idealCoords;
        private ClimateEffectivenessRange _climateRange;
        private CantPlaceReason _cantPlaceReason;

        public StandaloneBamboo(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        public override bool AllowedOnTile(Tile tile)
        {
            // A tile that is not an irrigator is rejected with no reason set.
            _cantPlaceReason = CantPlaceReason.None;

            bool result = false;
            //if the tile is a irrigator, then run a check on all the tiles the irrigator covers
            if (tile.type == Type.Irrigator)
            {
                result = true;

                Building irrigator = MapController.Instance.MapState.GetBuildingAt(tile);

                // Checks the irrigator's whole footprint from its own corner coordinates, not just
                // the chosen tile. The break leaves the inner loop, and the check after it leaves
                // the outer loop at the first failing tile.
                for (int x = 0; x < irrigator.Footprint.x; x++)
                {
                    for (int z = 0; z < irrigator.Footprint.y; z++)
                    {
                        Tile aTile = MapController.Instance.MapState.GetTile(irrigator.x + x, irrigator.z + z);

                        if (!base.AllowedOnTile(aTile))
                        {
                            result = false;
                            break;
                        }
                    }

                    if (result == false)
                    {
                        break;
                    }
                }

                // Only records the reason; the returned result comes from the footprint checks
                // above.
                if (tile.height > BuildingData.allowedHeights.Max)
                {
                    _cantPlaceReason = CantPlaceReason.NeedsLowGround;
                }
            }

            return result;
        }

        public override bool PlacementCheckAtRootTile()
        {
            if (RootTile.type == Type.Irrigator)
            {
                var irrigator = MapController.Instance.MapState.GetBuildingAt(RootTile);

                if (irrigator == null)
                {
                    return false;
                }

                // Each tile under the bamboo's own footprint must exist and hold the same building
                // as the root tile. This keeps the bamboo from hanging past the irrigator's edge
                // or spanning two irrigators.
                for (int x = 0; x < Footprint.x; x++)
                {
                    for (int z = 0; z < Footprint.y; z++)
                    {
                        Tile aTile = MapController.Instance.MapState.GetTile(this.x + x, this.z + z);

                        if (aTile == null || MapController.Instance.MapState.GetBuildingAt(aTile) != irrigator)
                        {
                            return false;
                        }
                    }
                }
 
                return true;
            }

            return false;
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            _climateRange = Helpers.ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);

            var deltas = new List<Delta>();

            deltas.AddRange(CalcDeltasForClimateRange(_climateRange));

            deltas.AddRange(ChangeToBuildingType());

            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltas)
            {
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
            }

            return deltas;
        }

        public List<Vector2Int> IdealCoords { get => _idealCoords; }
        public ClimateEffectivenessRange ClimateRange { get => _climateRange; }

        public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
        {
            // Converts the tiles in the circle of Range to Bamboo through the base circle helper.
            List<Delta> deltas = CalcCircleTileDeltas(Range, Type.Bamboo, null, null, false);

            return deltas;
        }

        public CantPlaceReason GetCantPlaceReason()
        {
            return _cantPlaceReason;
        }
    }
}
