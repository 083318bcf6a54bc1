/*
 * Cleans up tiles within Range. Dirty ocean becomes ocean, and concrete or rubble with a negative
 * concrete height gets clean water. Wasteland or ash becomes soil. CalcDeltas produces these
 * changes sorted by distance and serves two callers. Generation also appends the footprint and
 * locks every coordinate. AffectingOcean only asks whether any water would be cleaned.
 */
using System.Collections.Generic;
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
    [System.Serializable]
    public class ToxinScrubber : Building, IShowAllPossibleTiles
    {
        public ToxinScrubber(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            var deltas = CalcDeltas();
            deltas.AddRange(ChangeToBuildingType());
            CoordsToLock = new List<Vector2Int>();
            foreach (var d in deltas)
            {
                CoordsToLock.Add(new Vector2Int(d.x, d.z));
            }

            return deltas;
        }

        /// <summary>
        /// Recomputes the deltas without touching CoordsToLock. It returns true on the first dirty
        /// ocean to ocean delta, or the first sunken concrete to clean water delta. Rubble and soil
        /// conversions alone return false.
        /// </summary>
        public bool AffectingOcean()
        {
            var deltas = CalcDeltas();
            foreach (var d in deltas)
            {
                if (d.oldType == Model.Type.DirtyOcean && d.newType == Model.Type.Ocean)
                {
                    return true;
                }

                // The tile is looked up again because the concrete-height test needs the tile
                // itself, while the delta is read only for its coordinates and types.
                var tile = MapController.Instance.MapState.GetTile(d.x, d.z);
                if (d.oldType == Model.Type.Concrete && d.newType == Model.Type.ConcreteCleanWater &&
                    tile.HasConcreteHeight() && tile.concreteHeight < 0)
                {
                    return true;
                }
            }

            return false;
        }
        private List<Delta> CalcDeltas()
        {
            var resourceDeltas = new List<Delta>();
            var tilesInRadius = GetTilesInCircle(Range);
            foreach (var tile in tilesInRadius)
            {
                // The base AffectsType filter runs first. A tile that passes it but matches none
                // of the branches below produces no delta.
                if (tile == null || !AffectsType(tile.type))
                {
                    continue;
                }

                // Dirty Ocean becomes normal ocean
                if (tile.type == Type.DirtyOcean)
                {
                    resourceDeltas.Add(new Delta(tile, Type.Ocean));
                }
                else if (tile.type == Type.Concrete && tile.HasConcreteHeight() && tile.concreteHeight < 0)
                {
                    resourceDeltas.Add(new Delta(tile, Type.ConcreteCleanWater));
                }
                else if (tile.type == Type.Rubble && tile.HasConcreteHeight() && tile.concreteHeight < 0)
                {
                    resourceDeltas.Add(new Delta(tile, Type.RubbleCleanWater));
                }
                else if (tile.type == Type.Wasteland || tile.type == Type.Ash)
                {
                    resourceDeltas.Add(new Delta(tile, Type.Soil));
                }
            }

            return SortDeltasByDistanceToBuilding(resourceDeltas);
        }

        /// <summary>
        /// The preview covers the whole circle, including tiles no branch would change.
        /// </summary>
        public List<Tile> ShowAllPossibleTiles() => GetTilesInCircle(Range);
    }
}
