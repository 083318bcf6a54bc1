/*
 * Spreads the Power resource over every tile within Range without changing tile types. Placement
 * is refused on tiles that already carry Power, with the reason set to BadConnectivity. Connection
 * queries go to ConnectivityHelper with Power. The reason is a single field that each
 * AllowedOnTile or TileHasRequiredResources call overwrites, so GetCantPlaceReason reflects only
 * the most recent check.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Buildings.Interfaces;
using Controller.Map;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
    [System.Serializable]
    public class Turbine : Building, IHasHasConnectivityLimit, IHasCantPlaceReason
    {
        private CantPlaceReason _cantPlaceReason;

        public Turbine(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

        /// <summary>
        /// Every type qualifies, so generation skips only null tiles.
        /// </summary>
        protected override bool AffectsType(Type tileType)
        {
            return true;
        }

        public override bool AllowedOnTile(Tile tile)
        {
            // reset reason
            _cantPlaceReason = CantPlaceReason.None;
            return base.AllowedOnTile(tile);
        }

        public override bool TileHasRequiredResources(Tile tile)
        {
            // reset reason
            _cantPlaceReason = CantPlaceReason.None;

            // The check is inverted: placement passes only when the tile lacks Power. A tile
            // already inside another power area fails with BadConnectivity.
            var hasRequired = tile.HasResource(Resource.Power);
            _cantPlaceReason = hasRequired ? CantPlaceReason.BadConnectivity : CantPlaceReason.None;
            return !hasRequired;
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            // The deltas are collected in a HashSet and converted to a list before the footprint
            // deltas are appended.
            var aoeTiles = new HashSet<Delta>();
            var mapState = MapController.Instance.MapState;
            var originTile = mapState.GetTile(x, z);
            // The origin tile must exist; its coordinates become the circle's centre.
            var circleCoords = Utils.CartesianUtils.GetFilledCircle(Range, new Vector2Int(originTile.x, originTile.z));

            foreach (var coord in circleCoords)
            {
                var tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
                if (tile == null || !AffectsType(tile.type))
                {
                    continue;
                }
                aoeTiles.Add(new Delta(tile, tile.type, new List<Resource> {Resource.Power}));
            }
            var deltas = aoeTiles.ToList();
            deltas.AddRange(ChangeToBuildingType());
            // Here the footprint deltas are sorted by distance together with the power deltas.
            return SortDeltasByDistanceToBuilding(deltas);
        }

        public bool CanBeConnectedTo()
        {
            return ConnectivityHelper.CanBeConnectedTo(this, Resource.Power);
        }

        public int GetCurrentConnectionCount()
        {
            return ConnectivityHelper.GetCurrentConnectionCount(this, Resource.Power);
        }

        /// <summary>
        /// Adds nothing beyond the base placement logic.
        /// </summary>
        public override void RunPostCommandPlacementLogic(Command c)
        {
            base.RunPostCommandPlacementLogic(c);
        }

        public CantPlaceReason GetCantPlaceReason()
        {
            return _cantPlaceReason;
        }
    }
}
