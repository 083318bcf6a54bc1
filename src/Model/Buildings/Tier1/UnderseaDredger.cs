/*
 * A monorail pylon subtype with its own placement and area rules. Placement needs an allowed type,
 * a height within AllowedHeights, and zero or negative radioactivity. A tile below the minimum
 * height also records TooDeep as the reason. Generation marks land without concrete height, and
 * ocean and dirty ocean within Range, without changing their types. The height captured after
 * placement is the baseline for GetRemainingDredgeCount, which subtracts how far the tile at x+1,
 * z+1 has dropped from a fixed maximum of 3.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Buildings.Interfaces;
using Controller.Map;
using Model.Buildings.Tier2;
using Model.Commands;
using UnityEngine;
using System;
using Utils;

namespace Model.Buildings.Tier1
{
    [System.Serializable]
    public class UnderseaDredger : MonorailPylon, IHasCantPlaceReason
    {
        private CantPlaceReason _cantPlaceReason;

        [SerializeField] private int startingHeight;
        
        public UnderseaDredger(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }
        
        public override bool AllowedOnTile(Tile tile)
        {
            // The reason is reset on every call. TooDeep is set for a too-low tile, but the full
            // check below still decides the result.
            _cantPlaceReason = CantPlaceReason.None;

            if (tile == null)
            {
                return false;
            }
            
            // For example, with a minimum of -2 a tile at height -3 records TooDeep, and the check
            // below returns false.
            if (tile.height < AllowedHeights.Min)
            {
                _cantPlaceReason = CantPlaceReason.TooDeep;
            }
            else
            {
                _cantPlaceReason = CantPlaceReason.None;

            }
            // A tile above the maximum height or of a disallowed type returns false with the
            // reason left as None.
            if (AllowedTypes.Contains(tile.type) && tile.height >= AllowedHeights.Min && 
                tile.height <= AllowedHeights.Max && tile.radioactivity <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike AffectsTile, this accepts buildable land even when it has a concrete height.
        /// </summary>
        protected override bool AffectsType(Type tileType)
        {
            return (tileType.IsBuildableLand() || tileType == Type.Ocean || 
                    tileType == Type.DirtyOcean);
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            // Base pylon generation runs first; only the list built below is returned.
            base.GenerateDeltasForBuilding();
            var deltas = new List<Delta>();
            var tilesInRadius = GetTilesInCircle(Range);
            
            foreach (var tile in tilesInRadius)
            {
                if (AffectsTile(tile))
                {
                    // The type is kept, so the delta marks the tile without changing its terrain.
                    deltas.Add(new Delta(tile, tile.type));
                }
            }
            
            deltas.AddRange(ChangeToBuildingType());

            return deltas;
        }

        /// <summary>
        /// The maximum range preview is the same full circle as the resource range.
        /// </summary>
        public override HashSet<Tile> GetMaxRangeTiles()
        {
            return GetResourceRangeTiles();
        }

        public override HashSet<Tile> GetResourceRangeTiles()
        {
            var hashset = new HashSet<Tile>();

            var tilesInRadius = GetTilesInCircle(Range);

            foreach (var tile in tilesInRadius)
            {
                if (tile == null) continue;
                hashset.Add(tile);
            }
            return hashset;
        }
        public override void RunPostCommandPlacementLogic(Command c)
        {
            base.RunPostCommandPlacementLogic(c);
            // Records the height right after placement as the baseline for the dredge count.
            startingHeight = Height;
        }

        private bool AffectsTile(Tile tile)
        {
            return ((tile.type.IsBuildableLand() && !tile.HasConcreteHeight()) || tile.type == Type.Ocean || tile.type == Type.DirtyOcean);

        }
        
        /// <summary>
        /// For example, with a starting height of 0 and the tile now at -2, the result is 3 - (0 -
        /// -2) = 1. The result goes negative if the tile drops more than three levels.
        /// </summary>
        public int GetRemainingDredgeCount()
        {
            var newHeight = MapController.Instance.MapState.GetTile(x + 1, z + 1).height;
            return GetMaxDredgeCount() - (startingHeight - newHeight);
        }
        public int GetMaxDredgeCount()
        {
           return 3;
        }

        public CantPlaceReason GetCantPlaceReason()
        {
            return _cantPlaceReason;
        }
    }
}
