/*
 * Raises rock out of low ground in a seeded random cluster around the building. Placement checks
 * type, height range and zero radioactivity, with concrete capped at height -1. The cluster turns
 * tiles into ocean rock at height -1. In the City region it instead turns only tiles at height -1
 * or below into rock at height 0. Footprint changes are added and every changed coordinate is
 * locked.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Model.Buildings.Tier1
{
    [Serializable]
    public class Mineralizer : Building, IShowContextualMonorailHighlight
    {
        public Mineralizer(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        public override bool AllowedOnTile(Tile tile)
        {
            if (tile == null) return false;

            // Concrete must sit no higher than -1, whatever AllowedHeights.Max is.
            if (tile.type.IsConcrete())
                return AllowedOnTilePvt(tile, AllowedHeights.Min, -1);

            return AllowedOnTilePvt(tile, AllowedHeights.Min, AllowedHeights.Max);
        }

        private bool AllowedOnTilePvt(Tile tile, int allowedMin, int allowedMax) {
            // Any positive radioactivity refuses the tile.
            return tile != null && AllowedTypes.Contains(tile.type) && tile.height >=allowedMin && tile.height <= allowedMax && !(tile.radioactivity > 0);
        }
        
        public override List<Delta> GenerateDeltasForBuilding()
        {
            var currentTile = MonoSingleton<MapController>.Instance.MapState.GetTile(x, z);
            var deltas = new List<Delta>();
            // Offsets are relative to (0, 0) and shifted by (x, z) below. The random source is
            // seeded from the building tile, so it starts from the same state each time for the
            // same site.
            var cluster = CartesianUtils.GetClusterAt(new Vector2Int(0, 0), 1.25f, 1, Range,
                new Random(GetSeedForTile(currentTile)));
            
            foreach (var coords in cluster)
            {
                var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(x + coords.x, z + coords.y);
                // The building's own tile is left to the footprint changes.
                if (tile == null || tile == currentTile || !AffectsType(tile.type)) continue;

                if (tile.height < AllowedHeights.Min) continue;

                if (MonoSingleton<GameController>.Instance.Region == Region.City)
                {
                    // In the City only tiles at height -1 or lower are raised, each to rock at
                    // height 0.
                    if (tile.height > -1) continue;
                    deltas.Add(new Delta(tile, Type.Rock, newHeight: 0));
                } else 
                    deltas.Add(new Delta(tile, Type.OceanRock, newHeight: -1));
            }

            var bldgChangeDeltas = ChangeToBuildingType();
            deltas.AddRange(bldgChangeDeltas);

            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltas)
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
            
            return deltas;
        }

        private int GetSeedForTile(Tile tile)
        {
            // 23 × 31 is 713, so the tile at (10, 5) gives the seed (713 + 10) × 31 + 5 = 22418.
            return (unchecked(23 * 31) + tile.x) * 31 + tile.z;
        }
        
        public bool UseMaxRangeTiles() => true;
    }
}
