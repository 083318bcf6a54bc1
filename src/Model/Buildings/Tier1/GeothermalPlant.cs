/*
 * Places a plant on or beside lava that adds Power and Heat to each tile in a filled circle around
 * its middle. Placement needs lava on the tile or a lava neighbour at the same height, and a tile
 * without Power. Snowy tiles in the circle change to the type beneath them. The circle's changes
 * are merged with the footprint changes, all of them locked, then sorted by distance. Connection
 * queries go to ConnectivityHelper for Power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Model.Buildings.Tier1
{
    public class GeothermalPlant : Building, IHasHasConnectivityLimit
    {
        public GeothermalPlant(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        protected override bool AffectsType(Type tileType)
        {
            // Every tile type is affected, so the circle skips only missing tiles.
            return true;
        }

        public override bool AllowedOnTile(Tile tile)
        {
            // Lava is accepted before the buildable-land test. A lava neighbour must share the
            // tile's height.
            if (tile.type == Type.Lava) return true;
            if (!tile.type.IsBuildableLand()) return false;
            foreach (var n in tile.Get4Neighbours())
                if (n.type == Type.Lava && n.height == tile.height)
                    return true;

            return false;
        }

        public override bool TileHasRequiredResources(Tile tile)
        {
            // A tile that already has Power is refused.
            return !tile.HasResource(Resource.Power);
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            // A set, so equal deltas are kept once.
            var deltas = new HashSet<Delta>();
            // Calculate Deltas for circular plant area of effect
            var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(x+1, z+1); // Because plant footprint is 2x2
            var filledCircle = CartesianUtils.GetFilledCircle(Range, new Vector2Int(tile.x, tile.z));
            foreach (var coords in filledCircle)
            {
                var t = MonoSingleton<MapController>.Instance.MapState.GetTile(coords.x, coords.y);
                if (t == null || !AffectsType(t.type)) continue;

                // Snowy tiles change to the type beneath them and all others keep their type; both
                // get Power and Heat.
                if (t.type.IsSnowy())
                {
                    deltas.Add(new Delta(t: t,
                        newType: TileRules.GetTypeBeneathAtTile(t),
                        resourcesToAdd: new List<Resource> {Resource.Power, Resource.Heat}));
                }
                else
                {
                    deltas.Add(new Delta(t:t, 
                        newType:t.type, 
                        resourcesToAdd:new List<Resource> {Resource.Power, Resource.Heat}));
                }
            }

            var deltaList = deltas.ToList();
            deltaList.AddRange(ChangeToBuildingType());

            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltaList)
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));

            // This sort also covers the footprint changes, so they are ordered by distance with
            // the rest rather than appended last.
            return SortDeltasByDistanceToBuilding(deltaList);
        }

        public bool CanBeConnectedTo()
        {
            return ConnectivityHelper.CanBeConnectedTo(this, Resource.Power);
        }

        public int GetCurrentConnectionCount()
        {
            return ConnectivityHelper.GetCurrentConnectionCount(this, Resource.Power);
        }
    }
}
