/*
 * Turns a circle of tiles around the building into wasteland and carves a straight riverbed out
 * from one side of it. The side is stored as a tile offset from (x, z). A four-entry table, chosen
 * once in the constructor by whether the research center has been placed, maps each side's offset
 * to the next side's offset, and rotating walks that cycle. GenerateDeltasForBuilding reads the
 * current side to walk the riverbed, keeps the bed's heights from rising, and locks the affected
 * coordinates. After the command is applied, fluid sources next to the changed tiles are
 * refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Framework;
using Model.Buildings.Interfaces;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier1
{
    [Serializable]
    public class Excavator : Building, IRotatable, IHasNegativeEffect, IResizable
    {
        /// <summary>
        /// Offset from (x, z) of the first riverbed tile. For rotation r it equals the resulting
        /// offset of table entry r.
        /// </summary>
        private int _riverbedStartingXDelta;
        private int _riverbedStartingYDelta;

        /// <summary>
        /// Radius of the circle of tiles turned into wasteland.
        /// </summary>
        public int negativeEffectSize = 4;
        /// <summary>
        /// The entries form a cycle: each entry's resulting offset is the next entry's starting
        /// offset, and the last one leads back to the first.
        /// </summary>
        private readonly RotationDeltas[] _rotationDeltas;
        /// <summary>
        /// Riverbed tiles from the latest delta generation. They are not serialized.
        /// </summary>
        [NonSerialized] public Tile[] riverbedTiles;

        public override Vector2Int Footprint
        {
            // Re-reads the research-center flag on every get, while the rotation table keeps
            // whatever the constructor chose.
            get => HasResearchCenterBeenPlaced() ? new Vector2Int(1, 1) : BuildingData.footprint;
        }

        public Excavator(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
            _rotationDeltas = new RotationDeltas[4];
            if (!HasResearchCenterBeenPlaced())
            {
                // These offsets sit one step past the middle of each side of the 3×3 block from
                // (x, z) to (x + 2, z + 2).
                _rotationDeltas[0] = new RotationDeltas(1, -1, -1, 1);
                _rotationDeltas[1] = new RotationDeltas(-1, 1, 1, 3);
                _rotationDeltas[2] = new RotationDeltas(1, 3, 3, 1);
                _rotationDeltas[3] = new RotationDeltas(3, 1, 1, -1);
            }
            else
            {
                // These offsets are the four tiles next to (x, z).
                _rotationDeltas[0] = new RotationDeltas(0, -1, -1, 0);
                _rotationDeltas[1] = new RotationDeltas(-1, 0, 0, 1);
                _rotationDeltas[2] = new RotationDeltas(0, 1, 1, 0);
                _rotationDeltas[3] = new RotationDeltas(1, 0, 0, -1);
            }

            // Starting at entry 1's offset, which is entry 0's result, matches rotation 0.
            _riverbedStartingXDelta = _rotationDeltas[1].x;
            _riverbedStartingYDelta = _rotationDeltas[1].y;
        }

        private bool HasResearchCenterBeenPlaced()
        {
            // False whenever no game state is loaded yet.
            return MonoSingleton<Global.CampaignStateManager>.Instance.HasGameState &&
                    MonoSingleton<Global.CampaignStateManager>.Instance.GameState.hasResearchCenterBeenPlaced;
        }

        /// <summary>
        /// One step of the rotation cycle: the offset (x, y) to match, and the offset (resultingX,
        /// resultingY) it turns into.
        /// </summary>
        private readonly struct RotationDeltas
        {
            public readonly int x;
            public readonly int y;
            public readonly int resultingX;
            public readonly int resultingY;

            public RotationDeltas(int x, int y, int resultingX, int resultingY)
            {
                this.x = x;
                this.y = y;
                this.resultingX = resultingX;
                this.resultingY = resultingY;
            }
        }

        public override List<Commands.Delta> GenerateDeltasForBuilding()
        {
            var mapState = MonoSingleton<MapController>.Instance.MapState;
            var myTile = mapState.GetTile(x, z);
            // Riverbed heights are capped, starting from the building tile's own height.
            var maxHeight = myTile.height;

            // Circle changes come before the riverbed, so the locked coordinates start with them.
            var deltas = CalcCircleTileDeltas(
                negativeEffectSize,
                Type.Wasteland,
                overridesRadioactivity:true);

            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltas)
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));

            // Recomputed on each call and kept on the field.
            riverbedTiles = GetNewRiverbedTiles();
            foreach (var tile in riverbedTiles)
            {
                var newType = TileRules.GetExcavatedType(tile.type);
                // A tile higher than the current cap is lowered to it, and any other tile passes
                // -99 as its height. The cap stays at the lowest height seen so far. For example,
                // a start height of 2 with bed heights 3, 1, 2 lowers the first tile to 2 and the
                // third to 1.
                deltas.Add(new Commands.Delta(tile, newType,
                          newHeight:tile.height > maxHeight ? maxHeight : -99));
                
                maxHeight = Mathf.Min(maxHeight, tile.height);
                if (maxHeight < 0) //This is to handle the city region, the riverbed slants down
                    maxHeight = 0;
                
                CoordsToLock.Add(new Vector2Int(tile.x, tile.z));
            }
            
            // Sorting runs before the footprint changes are appended, so those go last and are not
            // in CoordsToLock.
            deltas = SortDeltasByDistanceToBuilding(deltas);
            deltas.AddRange(ChangeToBuildingType());

            return deltas;
        }

        public override bool AllowedOnTile(Tile tile)
        {
            // Null tiles are rejected.
            return tile != null && tile.type.IsBuildableLand();
        }

        private Tile[] GetNewRiverbedTiles()
        {
            // The step direction follows the side. Entry 0's offset steps down in z, entry 1's
            // steps down in x, entry 2's steps up in z, and any other steps up in x, so the bed
            // runs straight away from the building.
            var xd = 0;
            var yd = 0;

            //Orienting towards the water
            if (_riverbedStartingXDelta == _rotationDeltas[0].x && _riverbedStartingYDelta == _rotationDeltas[0].y)
                yd = -1;
            else if (_riverbedStartingXDelta == _rotationDeltas[1].x && _riverbedStartingYDelta == _rotationDeltas[1].y)
                xd = -1;
            else if (_riverbedStartingXDelta == _rotationDeltas[2].x && _riverbedStartingYDelta == _rotationDeltas[2].y)
                yd = 1;
            else
                xd = 1;

            var startX = x + _riverbedStartingXDelta;
            var startY = z + _riverbedStartingYDelta;

            var tiles = new List<Tile>();
            // Walks at most Range tiles and stops at the first missing or non-excavatable tile, so
            // the bed can be shorter than Range or empty.
            for (var i = 0; i < Range; i++)
            {
                var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(startX + (xd * i), startY + (yd * i));
                if (tile == null || !tile.type.CanBeExcavated()) break;
                
                tiles.Add(tile);
            }

            return tiles.ToArray();
        }

        /// <summary>
        /// Replaces the base pre-placement step with nothing.
        /// </summary>
        public override void RunPreCommandPlacementLogic(Commands.Command c)
        {
        }

        public override void RunPostCommandPlacementLogic(Commands.Command c)
        {
            base.RunPostCommandPlacementLogic(c);
            // Runs after the base logic, over the tiles this command changed.
            new Lib.FluidSourceRefresher().RefreshAnyAdjacentFluidSources(c.deltas);
        }

        public void Rotate(bool backwards = false)
        {
            // Backwards is three clockwise steps, which lands one step counter-clockwise.
            RotateClockwise();
            if (backwards)
            {
                RotateClockwise();
                RotateClockwise();
            }
        }

        private void RotateClockwise()
        {
            foreach (var d in _rotationDeltas)
            {
                // Only the entry matching the current offset applies. If none matches, nothing
                // changes.
                if (_riverbedStartingXDelta != d.x || _riverbedStartingYDelta != d.y) continue;
                _riverbedStartingXDelta = d.resultingX;
                _riverbedStartingYDelta = d.resultingY;
                // Rotation becomes the index of the matched entry, so afterwards the offset equals
                // that entry's result. With the small table, (-1, 0) matches entry 1, moves to (0,
                // 1) and sets rotation to 1.
                rotation = _rotationDeltas.IndexOf(d);
                return;
            }
        }
      
        public void SetRotation(int newRotation)
        {
            // newRotation must be 0 to 3; the table lookup throws for any other value.
            rotation = newRotation;
            _riverbedStartingXDelta = _rotationDeltas[newRotation].resultingX;
            _riverbedStartingYDelta = _rotationDeltas[newRotation].resultingY;
        }

        public int GetRotation()
        {
            return rotation;
        }

        public Vector2Int GetCenter()
        {
            // Returns (x, z) once the research center has been placed, and otherwise (x + 1, z +
            // 1), the middle of the 3×3 block.
            return MonoSingleton<GameController>.Instance.GameState.hasResearchCenterBeenPlaced ? 
                new Vector2Int(x, z) : 
                new Vector2Int(x + 1, z + 1);
        }
    }
}
