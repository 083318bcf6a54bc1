/*
 * Turns affected tiles into greenery over an area made of three overlapping square blocks, laid
 * out by a rotation of 0 to 5. GetArea rebuilds the block corners from the current rotation and
 * merges their coordinates. Both GenerateDeltasForBuilding and ShowAllPossibleTiles read GetArea,
 * so the preview and the result cover the same coordinates. GenerateDeltasForBuilding must run
 * before RunPreCommandPlacementLogic, which picks locked coordinates at random as ideal
 * coordinates and records them in the climate map data.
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
using Random = UnityEngine.Random;

namespace Model.Buildings.Tier1
{
    [Serializable]
    public class Irrigator : Building, IShowAllPossibleTiles, IRotatable, IHasClimateEffectivenessRange
    {
        /// <summary>
        /// Coordinates picked in the last pre-placement step, read through IdealCoords.
        /// </summary>
        private List<Vector2Int> _idealCoords;
        /// <summary>
        /// Climate range from the last delta generation, read through ClimateRange.
        /// </summary>
        private ClimateEffectivenessRange _climateRange;
        /// <summary>
        /// Bottom-left corners of the blocks, rebuilt from the rotation on every GetArea call.
        /// </summary>
        private List<Vector2Int> _squareBottomLefts = new List<Vector2Int>();
        
        public Irrigator(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
            _idealCoords = new List<Vector2Int>();
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            // Stored only; the tiles chosen below do not depend on it.
            _climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
            var deltas = new List<Delta>();
            foreach (var coords in GetArea())
            {
                var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(coords.x, coords.y);
                if (tile == null || !AffectsType(tile.type)) continue;
                // Every affected tile becomes greenery, with no other condition.
                deltas.Add(new Delta(tile, Type.Greenery));
            }

            deltas = SortDeltasByDistanceToBuilding(deltas);
            // Footprint changes go after the sorted area changes and are locked too.
            deltas.AddRange(ChangeToBuildingType());
            
            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltas)
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
            
            return deltas;
        }

        public override void RunPreCommandPlacementLogic(Command c)
        {
            // Cleared first, so the list holds only this placement's picks, while the climate map
            // data only gains entries.
            _idealCoords = new List<Vector2Int>();
            foreach (var coord in CoordsToLock)
            {
                // Each locked coordinate, footprint included, gets its own roll and is kept with
                // chance 0.2.
                if (Random.value < 0.2f)
                {
                    _idealCoords.Add(coord);
                    GameController.Instance.GameState.climateState.mapData.AddToIdealVegetationCoords(coord);
                }
            }
        }

        public List<Tile> ShowAllPossibleTiles()
        {
            var tiles = new List<Tile>();
            foreach (var coord in GetArea())
            {
                var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(coord.x, coord.y);
                // Every existing tile is returned, whatever its type, so the preview can include
                // tiles the building will not change.
                if (tile != null)
                    tiles.Add(tile);
            }

            return tiles;
        }

        private Vector2Int[] GetArea()
        {
            GetAffectedAreaFromRotation();
            List<Vector2Int> localCoords = new List<Vector2Int>();

            foreach (var bottomLeft in _squareBottomLefts)
            {
                // Each square spans offsets 0 to 9 from its bottom-left. The outer squares start 8
                // away from the middle square's corner, so neighbouring squares overlap; the
                // shared coordinates are kept once below.
                foreach (var coord in CartesianUtils.GetRect(bottomLeft, bottomLeft + new Vector2Int(9, 9)))
                {
                    localCoords.Add(coord);
                }
            }

            // Distinct drops the shared coordinates. Three 10 by 10 blocks give 300 entries, and
            // every layout below overlaps by 40 of them, leaving 260.
            return localCoords.Distinct().ToArray();
        }

        private void GetAffectedAreaFromRotation()
        {
            _squareBottomLefts = new List<Vector2Int>();

            // The middle block covers x - 3 to x + 6 and z - 3 to z + 6. The others sit 8 tiles to
            // its left, right, below or above it.
            Vector2Int middleSquareBottomLeft = new Vector2Int(x-3, z-3);
            Vector2Int leftSquareBottomLeft = new Vector2Int(x-11,z-3);
            Vector2Int rightSquareBottomLeft = new Vector2Int(x+5, z-3);
            Vector2Int verticalLeftSquareBottomLeft = new Vector2Int(x-3, z-11);
            Vector2Int verticalRightSquareBottomLeft = new Vector2Int(x-3, z + 5);

            // Rotations 0 to 3 form an L of the middle block and two neighbours at right angles; 4
            // is a horizontal row and 5 a vertical column. Any other value leaves the list empty,
            // so the area is empty.
            switch (rotation)
            {
                case 0:
                    _squareBottomLefts.Add(middleSquareBottomLeft);
                    _squareBottomLefts.Add(leftSquareBottomLeft);
                    _squareBottomLefts.Add(verticalLeftSquareBottomLeft);
                    break;
                case 1:
                    _squareBottomLefts.Add(middleSquareBottomLeft);
                    _squareBottomLefts.Add(leftSquareBottomLeft);
                    _squareBottomLefts.Add(verticalRightSquareBottomLeft);
                    break;
                case 2:
                    _squareBottomLefts.Add(middleSquareBottomLeft);
                    _squareBottomLefts.Add(verticalRightSquareBottomLeft);
                    _squareBottomLefts.Add(rightSquareBottomLeft);
                    break;
                case 3:
                    _squareBottomLefts.Add(middleSquareBottomLeft);
                    _squareBottomLefts.Add(rightSquareBottomLeft);
                    _squareBottomLefts.Add(verticalLeftSquareBottomLeft);
                    break;
                case 4:
                    _squareBottomLefts.Add(middleSquareBottomLeft);
                    _squareBottomLefts.Add(rightSquareBottomLeft);
                    _squareBottomLefts.Add(leftSquareBottomLeft);
                    break;
                case 5:
                    _squareBottomLefts.Add(middleSquareBottomLeft);
                    _squareBottomLefts.Add(verticalRightSquareBottomLeft);
                    _squareBottomLefts.Add(verticalLeftSquareBottomLeft);
                    break;
            }
        }

        public void Rotate(bool backwards = false)
        {
            if (backwards)
            {
                rotation--;
                // Wraps across the six layouts: 0 backwards goes to 5, and 5 forwards goes to 0.
                if (rotation < 0)
                    rotation = 5;
            }
            else
            {
                rotation++;
                if (rotation > 5)
                    rotation = 0;
            }
        }
      
        public void SetRotation(int newRotation)
        {
            // Clamped, not wrapped: 7 becomes 5 and -1 becomes 0.
            rotation = Mathf.Clamp(newRotation, 0, 5);
        }

        public int GetRotation()
        {
            return rotation;
        }

        /// <summary>
        /// The climate doesn't change this building's reach, so every range gives its own deltas.
        /// </summary>
        public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange) => GenerateDeltasForBuilding();

        public List<Vector2Int> IdealCoords
        {
            get => _idealCoords;
        }

        public ClimateEffectivenessRange ClimateRange
        {
            get => _climateRange;
        }
    }
}
