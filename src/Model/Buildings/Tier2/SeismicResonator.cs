/*
 * Places a resonator near the ocean, links it to other resonators whose joining line is not mostly
 * ocean, and derives land polygons from the network of those links. GenerateDeltasForBuilding
 * builds the link set. RunPostCommandPlacementLogic and RunWhenRemovedPlacementLogic keep links
 * mutual, and Save and Load turn the set into coordinates and back. GetPolygonsOnMap marks every
 * link line as border tiles in a static set. It then flood-fills flat non-ocean land near
 * resonators into blocks walled by that border, grows each block onto adjacent border tiles, and
 * keeps blocks of five tiles or more.
 */
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.State;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using Tile = Model.Tile;
using Type = Model.Type;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier2
{
    [System.Serializable]
    public class SeismicResonator : Building
    {
        //public serialized
        public List<UnityEngine.Vector2Int> connectedResonatorCoords;

        //public unserialized
        [System.NonSerialized] public HashSet<SeismicResonator> ConnectedResonators;

        // Used during pathfinding.
        [System.NonSerialized] public int g;
        [System.NonSerialized] public int h;
        [System.NonSerialized] public int f;
        [System.NonSerialized] public SeismicResonator parent;

        /// <summary>
        /// Scratch state shared by GetPolygonsOnMap and its helpers. _borderTiles holds link-line
        /// tiles and must be filled before GetContiguousBlocks runs. _floodedTiles holds every tile
        /// claimed by any fill during one GetContiguousBlocks call. _currentFlood holds the fill in
        /// progress. Being static, these sets are shared by all resonators and replaced on each
        /// call.
        /// </summary>
        private static HashSet<Tile> _floodedTiles;
        private static HashSet<Tile> _currentFlood;
        private static HashSet<Tile> _borderTiles;

        public SeismicResonator(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        /// <summary>
        /// Requires buildable land or rock at a height from AllowedHeights.Min to
        /// AllowedHeights.Max inclusive. It then accepts the tile if the tile is within one tile of
        /// ocean, or if another resonator from the tile's range lookup stands within one tile of
        /// ocean. For example, an inland tile passes when a coastal resonator is in that range.
        /// </summary>
        public override bool AllowedOnTile(Tile tile)
        {
            if (!tile.type.IsBuildableLand() && tile.type != Type.Rock)
            {
                return false;
            }
            else if (tile.height < AllowedHeights.Min || tile.height > AllowedHeights.Max)
            {
                return false;
            }

            //allowed if tile is in range of ocean
            if (tile.distanceHelper.IsTileInRangeOfOcean(1))
            {
                return true;
            }

            //allowed if another resonator is in range enough for this tile to be in range of ocean
            Building[] buildingsInRange = tile.GetBuildingsOfTypeInRange(Type.SeismicResonator);
            for (int i = 0; i < buildingsInRange.Length; i++)
            {
                // Skips empty slots and this resonator itself, so a building cannot qualify by its
                // own position.
                if (buildingsInRange[i] != null && buildingsInRange[i] != this)
                {
                    if (MapController.Instance.MapState.GetTile(buildingsInRange[i].x, buildingsInRange[i].z).distanceHelper.IsTileInRangeOfOcean(1))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            List<Delta> deltas = new List<Delta>();

            // Every existing tile in the filled circle of Range gets a delta that keeps its type.
            // The same scan rebuilds ConnectedResonators from scratch, so links from an earlier
            // generation are dropped.
            Vector2Int[] circleCoords = CartesianUtils.GetFilledCircle(this.Range, new Vector2Int(x, z));

            ConnectedResonators = new HashSet<SeismicResonator>();

            foreach (var vect in circleCoords)
            {
                MapState mapState = MapController.Instance.MapState;
                Tile t = mapState.GetTile(vect.x, vect.y);

                if (t != null)
                {
                    deltas.Add(new Delta(t, t.type, null, null, -99, null, null, true, -98, -1, -1, -1, false, false));

                    // Detect other resonators whose lines may pass through the center.
                    if (t.type == Type.SeismicResonator)
                    {
                        // The cast assumes that a tile typed SeismicResonator holds a
                        // SeismicResonator building. Only resonators whose joining line passes
                        // HasValidConnection become links. This side of each link is recorded here
                        // and the other side in RunPostCommandPlacementLogic.
                        SeismicResonator other = (SeismicResonator)mapState.GetBuildingAt(t);
                        if (HasValidConnection(other))
                        {
                            Building buildingAt = MapController.Instance.MapState.GetBuildingAt(t);
                            ConnectedResonators.Add((SeismicResonator)buildingAt);
                        }
                    }
                }
            }

            deltas.AddRange(ChangeToBuildingType());

            // Every delta coordinate is locked, including the building-type deltas, with one entry
            // per delta.
            CoordsToLock = new List<Vector2Int>();

            foreach (var delta in deltas)
            {
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
            }

            return deltas;
        }

        public override void RunPostCommandPlacementLogic(Command c)
        {
            base.RunPostCommandPlacementLogic(c);

            // Add ourselves to our connections.
            foreach (SeismicResonator other in ConnectedResonators)
            {
                // Makes each link mutual, which RunWhenRemovedPlacementLogic relies on to take the
                // link down from the partner's side.
                if (!other.ConnectedResonators.Contains(this))
                {
                    other.ConnectedResonators.Add(this);
                }
            }
        }

        /// <summary>
        /// Counts ocean tiles on the drawn line between the two resonators, with off-map
        /// coordinates counting as non-ocean, and accepts the link while the ocean share is below
        /// 0.75. On an 8-tile line, 5 ocean tiles give 0.625 and pass, while 6 give 0.75 and fail.
        /// An empty line would give 0f/0f, which is NaN, and the comparison would return false.
        /// </summary>
        public bool HasValidConnection(SeismicResonator other)
        {
            int oceanCount = 0;
            var line = GetLineFromOtherResonator(other);

            foreach (var coord in line)
            {
                Tile t = MapController.Instance.MapState.GetTile(coord.x, coord.y);
                if (t != null && t.type.IsOcean())
                {
                    oceanCount++;
                }
            }

            float maxLandOccupancyPerc = 0.75f;
            return (float)oceanCount / (float)line.Length < maxLandOccupancyPerc;
        }

        public Vector2Int[] GetLineFromOtherResonator(SeismicResonator other)
        {
            return CartesianUtils.DrawLine(new Vector2Int(x, z), new Vector2Int(other.x, other.z));
        }

        public override void Load(MapState mapState)
        {
            base.Load(mapState);

            // Rebuilds links from the saved coordinates. It relies on the map state already
            // holding the resonator building at each saved coordinate, since the lookup result is
            // added to the set as is.
            ConnectedResonators = new HashSet<SeismicResonator>();
            foreach (Vector2Int coords in connectedResonatorCoords)
            {
                Tile t = mapState.GetTile(coords.x, coords.y);
                SeismicResonator resonator = (SeismicResonator)mapState.GetBuildingAt(t);
                ConnectedResonators.Add(resonator);
            }
        }

        public override void Save()
        {
            base.Save();

            connectedResonatorCoords = new List<Vector2Int>();

            foreach (var c in ConnectedResonators)
            {
                connectedResonatorCoords.Add(new UnityEngine.Vector2Int(c.x, c.z));
            }
        }

        public override void RunWhenRemovedPlacementLogic()
        {
            base.RunWhenRemovedPlacementLogic();

            // Removes this resonator from each partner's set so no partner keeps a link to a
            // removed building; this resonator's own set is left as is.
            foreach (SeismicResonator other in ConnectedResonators)
            {
                if (other.ConnectedResonators.Contains(this))
                {
                    other.ConnectedResonators.Remove(this);
                }
            }
        }

        public static List<HashSet<Tile>> GetPolygonsOnMap()
        {
            var allPolygons = new List<HashSet<Tile>>();
            // Rebuilt before the fill, because GetContiguousBlocks and FloodFillTile treat border
            // tiles as walls.
            _borderTiles = new HashSet<Tile>();

            var resonators = new List<SeismicResonator>();

            // Find all seismic resonators on map.
            foreach (var b in MapController.Instance.MapState.Buildings)
            {
                if (b.Type == Type.SeismicResonator)
                {
                    if (b is SeismicResonator resonator)
                    {
                        resonators.Add(resonator);

                        foreach (var other in resonator.ConnectedResonators)
                        {
                            // Add line tiles.
                            var lineCoords = CartesianUtils.DrawLine(
                                new Vector2Int(resonator.x, resonator.z), new Vector2Int(other.x, other.z));

                            var tileFrom = MapController.Instance.MapState.GetTile(resonator.x, resonator.z);
                            // Both endpoints are added explicitly as well as the drawn line; a
                            // coordinate whose lookup yields no tile is skipped.
                            if (tileFrom)
                            {
                                _borderTiles.Add(tileFrom);
                            }

                            var tileTo = MapController.Instance.MapState.GetTile(other.x, other.z);
                            if (tileTo)
                            {
                                _borderTiles.Add(tileTo);
                            }

                            foreach (var coord in lineCoords)
                            {
                                var tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
                                if (tile)
                                {
                                    _borderTiles.Add(tile);
                                }
                            }
                        }
                    }
                }
            }

            // Get all contiguous tiles we can safely travel on as heated polygons.
            var heatedAreas = GetContiguousBlocks();

            // If the border includes at least one heated tile, and it's large enough, it's a valid polygon.
            foreach (var possibleBlock in heatedAreas)
            {
                // AddBordersToBlock adds to and returns the same set it receives. A block that
                // touches no qualifying border tile is discarded, which also drops the empty sets
                // GetContiguousBlocks can record.
                HashSet<Tile> block = AddBordersToBlock(possibleBlock, out bool validBlock);

                if (validBlock)
                {
                    // Run twice to get cardinal neighbors of neighbors that didn't have a cardinal neighbor in line.
                    block = AddBordersToBlock(block, out validBlock);
                    // The second pass can only add border tiles next to tiles the first pass
                    // added. The size test counts fill tiles and border tiles together.
                    if (block.Count >= 5)
                    {
                        allPolygons.Add(block);
                    }
                }
            }

            return allPolygons;
        }

        private static HashSet<Tile> AddBordersToBlock(HashSet<Tile> block, out bool validBlock)
        {
            validBlock = false;

            // Add all neighbors that are in our border.
            foreach (var entry in block.ToArray())
            {
                // Duplicating logic to make sure static border added to existing blocks.
                foreach (var neighbor in entry.Get8Neighbours())
                {
                    // Border tiles join only if they are flat non-ocean land. Iterating a ToArray
                    // snapshot lets the set grow while its tiles are visited, and tiles added in
                    // this pass are not expanded in the same pass.
                    if (_borderTiles.Contains(neighbor) && PassesTileChecks(neighbor))
                    {
                        block.Add(neighbor);
                        validBlock = true;
                    }
                }
            }

            return block;
        }

        private static bool PassesTileChecks(Tile tile)
        {
            // Only non-ocean tiles at height exactly 0 qualify, so any raised or lowered tile
            // stops the fill and is never added as border.
            return !tile.type.IsOcean() && tile.height == 0;
        }

        private static List<HashSet<Tile>> GetContiguousBlocks()
        {
            var foundBlocks = new List<HashSet<Tile>>();
            _floodedTiles = new HashSet<Tile>();

            // Starts a fill only at a qualifying, not-yet-claimed tile with a resonator in range.
            // Because _floodedTiles persists across fills, each tile joins at most one block.
            foreach (var tile in MapController.Instance.MapState.map)
            {
                if (PassesTileChecks(tile) && !_floodedTiles.Contains(tile))
                {
                    // Only care about tiles that reside in the border.
                    var resonator = tile.GetBuildingOfTypeInRange(Type.SeismicResonator);
                    if (resonator != null)
                    {
                        _currentFlood = new HashSet<Tile>();
                        FloodFill(tile);

                        // Don't include too-large flood fills, they aren't worth looking at.
                        if (_currentFlood.Count < 500)
                        {
                            // A fill of 500 or more tiles is dropped, but its tiles stay in
                            // _floodedTiles, so no later start inside that region refills it. When
                            // the start tile is a border tile, the fill is empty and an empty set
                            // is recorded.
                            foundBlocks.Add(_currentFlood);
                        }

                    }
                }
            }

            return foundBlocks;
        }

        /// <summary>
        /// 4-way fill driven by an explicit stack, so a large open region does not deepen the call
        /// stack.
        /// </summary>
        private static void FloodFill(Tile t)
        {
            // Neighbours are pushed unchecked and tested by FloodFillTile when popped, so a tile
            // may be pushed several times but is added only once.
            var pending = new Stack<Tile>();
            pending.Push(t);
            while (pending.Count > 0)
            {
                FloodFillTile(pending.Pop(), pending);
            }
        }

        private static void FloodFillTile(Tile t, Stack<Tile> pending)
        {
            // Ignore excluded tile types.
            if (!PassesTileChecks(t))
            {
                return;
            }

            // Ignore already-added tiles.
            if (_currentFlood.Contains(t))
            {
                return;
            }

            // Ignore known tiles so they can contain blocks from both sides.
            if (_floodedTiles.Contains(t))
            {
                return;
            }

            // Ignore border tiles.
            if (_borderTiles.Contains(t))
            {
                return;
            }

            // Claiming the tile in both sets defines this block and keeps any later fill from
            // revisiting it.
            _currentFlood.Add(t);
            _floodedTiles.Add(t);

            // Only the four cardinal neighbours are pushed, so a drawn line whose tiles touch only
            // diagonally still seals off its two sides.
            var tile_zplus1 = MapController.Instance.MapState.GetTile(t.x, t.z + 1);
            if (tile_zplus1 != null)
            {
                pending.Push(tile_zplus1);
            }

            var tile_zminus1 = MapController.Instance.MapState.GetTile(t.x, t.z - 1);
            if (tile_zminus1 != null)
            {
                pending.Push(tile_zminus1);
            }

            var tile_xminus1 = MapController.Instance.MapState.GetTile(t.x - 1, t.z);
            if (tile_xminus1 != null)
            {
                pending.Push(tile_xminus1);
            }

            var tile_xplus1 = MapController.Instance.MapState.GetTile(t.x + 1, t.z);
            if (tile_xplus1 != null)
            {
                pending.Push(tile_xplus1);
            }
        }
    }
}
