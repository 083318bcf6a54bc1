/*
 * Cools lava into rock within Range, keeping only lava tiles whose height lies inside
 * AllowedHeights, and locks each changed coordinate. Only these rock deltas are returned, with no
 * footprint deltas from ChangeToBuildingType. Placement is allowed on lava itself, or on buildable
 * land that has a 4-neighbour lava tile at the same height.
 */
using System.Collections.Generic;
using Model.Commands;

namespace Model.Buildings.Tier2
{
    public class UberCloudSeederLava : Building
    {
        public UberCloudSeederLava(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            var deltas = new List<Delta>();
            deltas.AddRange(CalcCircleTileDeltas(Range, Type.Rock));
            CoordsToLock = new List<UnityEngine.Vector2Int>();
            foreach (var d in deltas)
            {
                CoordsToLock.Add(new UnityEngine.Vector2Int(d.x, d.z));
            }

            return deltas;

        }
        
        /// <summary>
        /// Selects tiles by type Lava only, then by the inclusive height band. The optional
        /// resource lists pass straight into each Delta, and the result is sorted by distance to
        /// the building.
        /// </summary>
        protected List<Delta> CalcCircleTileDeltas(int radius, Type resultType, List<Resource> resourcesToAdd = null, List<Resource> resourcesToRemove = null)
        {
            var forestChangeDeltas = new List<Delta>();
            var tilesInRadius = GetTilesInCircle(radius);
            foreach (var tile in tilesInRadius)
            {
                if (tile == null || tile.type != Type.Lava)
                {
                    continue;
                }
                if (tile.height < AllowedHeights.Min || tile.height > AllowedHeights.Max)
                {
                    continue;
                }
                forestChangeDeltas.Add(
                    new Delta(tile, resultType, resourcesToAdd, resourcesToRemove)
                );
            }
            
            return SortDeltasByDistanceToBuilding(forestChangeDeltas);
        }
        
        public override bool AllowedOnTile(Tile tile)
        {
            if (tile.type == Type.Lava)
            {
                return true;
            }

            if (tile.type.IsBuildableLand())
            {
                foreach (var neighbour in tile.Get4Neighbours())
                {
                    // The neighbour lava must be at exactly the same height; lava one level above
                    // or below does not qualify.
                    if (neighbour.type == Type.Lava && neighbour.height == tile.height)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every type passes, so the lava check in CalcCircleTileDeltas does the selecting.
        /// </summary>
        protected override bool AffectsType(Type tileType)
        {
            return true;
        }
    }
}
