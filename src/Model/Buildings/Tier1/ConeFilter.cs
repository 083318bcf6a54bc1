/*
 * Cleans and restores tiles inside a quarter-circle wedge in front of the building, its direction
 * set by a rotation of 0 to 3. CalcDeltas builds the tile changes for that wedge.
 * GenerateDeltasForBuilding uses them, adds the building's own tile changes and locks every
 * changed coordinate. AffectingOcean uses the same changes to ask whether any of them clean water.
 * ShowAllPossibleTiles returns the same wedge unfiltered, and the rotation methods only change the
 * field that the angle helpers read.
 */
using System;
using System.Collections.Generic;
using Controller.Map;
using Model.Buildings.Interfaces;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
    [Serializable]
    public class ConeFilter : Building, IShowAllPossibleTiles, IRotatable
    {
        public ConeFilter(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        public override List<Commands.Delta> GenerateDeltasForBuilding()
        {
            // The wedge changes come first, already sorted by distance, and the building's own
            // changes follow them.
            var deltas = CalcDeltas();
            deltas.AddRange(ChangeToBuildingType());

            // Rebuilt on each call, so the locked set matches only the latest deltas, footprint
            // included.
            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltas)
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));

            return deltas;
        }

        public bool AffectingOcean()
        {
            var deltas = CalcDeltas();
            foreach (var delta in deltas)
            {
                // Only two kinds of change count: dirty ocean becoming ocean, or concrete with a
                // negative concreteHeight becoming clean water. Rubble and soil changes alone
                // return false.
                if (delta.oldType == Type.DirtyOcean && delta.newType == Type.Ocean)
                    return true;

                var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(delta.x, delta.z);
                if (delta.oldType == Type.Concrete && delta.newType == Type.ConcreteCleanWater &&
                    tile.HasConcreteHeight() && tile.concreteHeight < 0)
                    return true;
            }

            return false;
        }

        private List<Commands.Delta> CalcDeltas()
        {
            var deltas = new List<Commands.Delta>();
            foreach (var tile in GetTilesInCircleSector(Range, GetStartAngle(), GetEndAngle()))
            {
                // Null entries from the wedge lookup and types the building does not affect are
                // skipped.
                if (tile == null || !AffectsType(tile.type))
                    continue;

                // The branches are tried in order and a tile matches at most one. A concrete or
                // rubble tile whose concreteHeight is missing, zero or positive gets no change.
                if (tile.type == Type.DirtyOcean)
                    deltas.Add(new Commands.Delta(tile, Type.Ocean));
                else if (tile.type == Type.Concrete && tile.HasConcreteHeight() && tile.concreteHeight < 0)
                    deltas.Add(new Commands.Delta(tile, Type.ConcreteCleanWater));
                else if (tile.type == Type.Rubble && tile.HasConcreteHeight() && tile.concreteHeight < 0)
                    deltas.Add(new Commands.Delta(tile, Type.RubbleCleanWater));
                else if (tile.type == Type.Wasteland || tile.type == Type.Ash)
                    deltas.Add(new Commands.Delta(tile, Type.Soil));
            }

            return SortDeltasByDistanceToBuilding(deltas);
        }

        public List<Tile> ShowAllPossibleTiles()
        {
            return GetTilesInCircleSector(Range, GetStartAngle(), GetEndAngle());
        }

        private float GetStartAngle()
        {
            // With rotation 0 the wedge runs from 3π/4 to 5π/4. Each rotation step subtracts π/2
            // from both ends, so rotation 1 gives π/4 to 3π/4, and the end stays π/2 past the
            // start.
            return (Mathf.PI * 3 / 4) - (rotation * Mathf.PI / 2);
        }
    
        private float GetEndAngle()
        {
            return
                (Mathf.PI * 5 / 4) - (rotation * Mathf.PI / 2);
        }

        public void Rotate(bool backwards = false)
        {
            if (backwards)
            {
                // Steps wrap around: 0 backwards goes to 3, and 3 forwards goes to 0.
                rotation--;
                if (rotation < 0)
                    rotation = 3;
            }
            else
            {
                rotation++;
                if (rotation > 3)
                    rotation = 0;
            }
        }
      
        public void SetRotation(int newRotation)
        {
            // Out-of-range values are clamped rather than wrapped: 5 becomes 3 and -1 becomes 0.
            rotation = Mathf.Clamp(newRotation, 0, 3);
        }

        public int GetRotation()
        {
            return rotation;
        }
    }
}
