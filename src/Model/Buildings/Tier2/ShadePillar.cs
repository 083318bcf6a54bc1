/*
 * Places a shade pillar beside higher ground and connects it to other pillars within Range whose
 * joining line holds no shade. It then shades the ground inside every triangle formed by this
 * pillar and two connected pillars that are also connected to each other.
 * GenerateDeltasForBuilding evaluates the climate range, refreshes the connection cache, builds
 * the triangles and turns the covered tiles into deltas. RunPreCommandPlacementLogic later unlocks
 * ideal coordinates using that stored climate range. Connections live in a cached list that is
 * saved as coordinates and lazily rebuilt by ConnectedPillars after load. Removal takes this
 * pillar out of each partner's list and coordinates.
 */
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.State;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using Type = Model.Type;
using UnityEngine;
using System.Linq;
using Utils;

namespace Model.Buildings.Tier2
{
    [Serializable]
    public class ShadePillar : Building, IShowMaxRange, IHasClimateEffectivenessRange, IHasCantPlaceReason
    {
        /// <summary>
        /// Reset to None at the start of each AllowedOnTile and set only when a nearby pillar
        /// blocks placement, so it describes the latest check.
        /// </summary>
        private CantPlaceReason _cantPlaceReason;

        //public serialized
        public List<Vector2Int> connectedPillarCoords;

        //privates
        [System.NonSerialized] public List<ShadeTriangle> shadeTriangles;
        /// <summary>
        /// Cache of connected pillars. While it is null, ConnectedPillars rebuilds it from
        /// connectedPillarCoords; once set, it is returned as is.
        /// </summary>
        [System.NonSerialized] private List<ShadePillar> _connectedPillars;
        private HashSet<Tile> _flooded;
        /// <summary>
        /// Filled by RunPreCommandPlacementLogic only when the climate range is Ideal; otherwise it
        /// stays the empty list from the constructor.
        /// </summary>
        private List<Vector2Int> _idealCoords;
        private ClimateEffectivenessRange _climateRange;

        public ShadePillar(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
            _idealCoords = new List<Vector2Int>();
        }

        public override bool TileHasRequiredResources(Tile tile)
        {
            return !tile.HasResource(Resource.Shade);
        }

        public override bool AllowedOnTile(Tile tile)
        {
            _cantPlaceReason = CantPlaceReason.None;

            if(!HasHigherNeighbour(tile))
            {
                return false;
            }

            //cant place unless there are no other shade pillars within two tiles
            Vector2Int[] tilesInRange = CartesianUtils.GetFilledCircle(3, new Vector2Int(tile.x, tile.z));
            foreach (var vect in tilesInRange)
            {
                MapState mapState = MapController.Instance.MapState;
                Tile t = mapState.GetTile(vect.x, vect.y);

                if (t != null)
                {
                    if (t.type == Type.ShadePillar)
                    {
                        _cantPlaceReason = CantPlaceReason.TooClose;

                        return false;
                    }
                }
            }

            // Once the neighbour and spacing checks pass, only buildable land, wetland or
            // mangroves are accepted.
            return tile.type.IsBuildableLand() || tile.type == Type.Wetland || tile.type == Type.Mangroves;
        }

        private bool HasHigherNeighbour(Tile t)
        {
            // Checks the four cardinal neighbours. A height 0 tile beside a height 2 tile passes,
            // while a height -1 tile beside a height 0 tile fails because that neighbour is below
            // 1.
            return t.Get4Neighbours().Any(nTile => (nTile.height > t.height) && nTile.height >= 1);
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            _climateRange = Helpers.ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);

            //shade stuff
            _connectedPillars = new List<ShadePillar>(GetShadePillarsCanConnectTo(false));
            GenerateShadeTriangles(MapController.Instance.MapState);

            var deltas = CalcDeltasForClimateRange(_climateRange);

            var changeToBuildingTypeDeltas = ChangeToBuildingType();
            foreach (var delta in changeToBuildingTypeDeltas)
            {
                Tile t = MapController.Instance.MapState.GetTile(delta.x, delta.z);

                // Footprint tiles below height 0 are raised to 0 and higher tiles keep their
                // height; for example, -2 becomes 0 and 3 stays 3.
                delta.newHeight = Mathf.Max(t.height, 0);
            }

            deltas.AddRange(changeToBuildingTypeDeltas);

            // Every delta coordinate is locked with one entry per delta, so tiles shared by
            // several triangles appear more than once.
            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltas)
            {
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
            }

            return deltas;
        }

        public override void RunOnUndoInstantiationLogic()
        {
            Debug.Log("Running on undo logic for shade pillar".Green().Bold());

            base.RunOnUndoInstantiationLogic();
            // On undo the connections are recomputed ignoring shade on the joining lines, so every
            // other pillar within Range is reconnected.
            _connectedPillars = new List<ShadePillar>(GetShadePillarsCanConnectTo(true));
        }

        private List<Delta> GetDeltasCoveredByShadeTriangles(ClimateEffectivenessRange climateRange)
        {
            var deltas = new List<Delta>();

            // For every shade triangle...
            foreach (var triangle in shadeTriangles)
            {
                // Get the tiles covered by this triangle.
                HashSet<Tile> duplicates = new HashSet<Tile>(GetTilesCoveredByShadeTriangle(triangle));
                // duplicates holds every covered tile of this triangle for membership tests, while
                // coveredTiles is the list turned into deltas. A tile covered by several triangles
                // gets one delta per triangle.
                List<Tile> coveredTiles = GetTilesCoveredByShadeTriangle(triangle);

                if (climateRange == ClimateEffectivenessRange.Poor)
                {
                    // Remove edge tiles with shade from coveredTiles.
                    coveredTiles = new List<Tile>(RemoveEdgeTiles(new HashSet<Tile>(duplicates)));
                }

                // For each tile in this triangle...
                foreach (Tile t in coveredTiles)
                {
                    if (t != null)
                    {
                        // Set as having major shade if it was inside of a triangle.
                        List<Resource> rAdd = null;
                        List<Building> bAdd = null;
                        if (duplicates.Contains(t))
                        {
                            rAdd = new List<Resource> { Resource.Shade };
                        }
                        else
                        {
                            bAdd = new List<Building> { this };
                        }

                        var delta = new Delta(t, t.type, rAdd, null, -99, bAdd, null, true, -98, -1, -1, -1, false, false);

                        if (AffectsType(t.type))
                        {
                            // Affected tile types become tropical forest; other tiles keep their
                            // type but still get the resource or building change.
                            delta = new Delta(t, Type.TropicalForest, rAdd, null, -99, bAdd, null, true, -98, -1, -1, -1, false, false);
                        }

                        deltas.Add(delta);
                    }
                }
            }

            return deltas;
        }

        public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
        {
            var deltas = GetDeltasCoveredByShadeTriangles(climateRange);

            return deltas;
        }

        public override void RunPreCommandPlacementLogic(Command c)
        {
            // Relies on _climateRange as set by GenerateDeltasForBuilding, so it must run after
            // delta generation. For each ideal coordinate, List.Remove takes out the first
            // matching lock entry.
            if(_climateRange == ClimateEffectivenessRange.Ideal)
            {
                _idealCoords = Model.Helpers.ClimateEffectivenessHelper.GetIdealCoords(this);

                foreach (var idealCoord in _idealCoords)
                {
                    if(CoordsToLock.Contains(idealCoord))
                    {
                        CoordsToLock.Remove(idealCoord);
                    }
                }
            }
        }

        private HashSet<Tile> RemoveEdgeTiles(HashSet<Tile> triangle)
        {
            HashSet<Tile> edgeTiles = new HashSet<Tile>();
            foreach (Tile t in triangle)
            {
                // Marks tiles whose four cardinal neighbours all lie in the set; for a 3x3 block,
                // only the centre tile is returned.
                bool isEdgeTile = true;
                foreach (var tile in t.Get4Neighbours())
                {
                    if (!triangle.Contains(tile))
                    {
                        // if we have hit an edge tile, remove the shade
                        isEdgeTile = false;
                        break;
                    }
                }
                if (isEdgeTile)
                {
                    edgeTiles.Add(t);
                }
            }

            return edgeTiles;
        }
        private HashSet<Tile> ExpandShadeTiles(HashSet<Tile> triangle)
        {
            // Returns the set plus every 8-neighbour of its tiles, so a single tile grows to at
            // most nine tiles.
            HashSet<Tile> expandedTiles = new HashSet<Tile>(triangle);

            foreach (Tile t in triangle)
            {
                expandedTiles.Add(t);

                foreach (var tile in t.Get8Neighbours())
                {
                    expandedTiles.Add(tile);
                }
            }

            return expandedTiles;
        }

        public void GenerateShadeTriangles(MapState mapState)
        {
            shadeTriangles = new List<ShadeTriangle>();

            // Generate every triangle combination of this pillar and its connected pillars.
            foreach (var pillar in ConnectedPillars(mapState))
            {
                // Every ordered pair of distinct connected pillars is tried, and a triangle is
                // kept only if the first pillar's own connections include the second.
                // ShadeTriangle equality ignores vertex order, so the pairs B,C and C,B yield one
                // triangle. With connections B, C and D where only B and C are linked, the single
                // result is this pillar, B and C.
                if (pillar != null)
                {
                    foreach (var secondPillar in ConnectedPillars(mapState))
                    {
                        if (pillar != secondPillar && secondPillar != null)
                        {
                            if (pillar.ConnectedPillars(mapState).Contains(secondPillar))
                            {
                                var shadeTriangle = new ShadeTriangle(
                                    new Vector2Int(x, z),
                                    new Vector2Int(pillar.x, pillar.z),
                                    new Vector2Int(secondPillar.x, secondPillar.z));

                                if (shadeTriangles.Contains(shadeTriangle))
                                {
                                    continue;
                                }

                                shadeTriangles.Add(shadeTriangle);
                            }
                        }
                    }
                }
            }
        }

        //Returns true if there is a major shade tile between the two pillars
        public bool IsShadyFromPillarTo(ShadePillar pillar)
        {
            // The drawn line includes both endpoints; pillar tiles are excluded so the pillars
            // themselves never count as shade.
            Vector2Int[] tiles = CartesianUtils.DrawLine(new Vector2Int(x, z), new Vector2Int(pillar.x, pillar.z));

            for (int i = 0; i < tiles.Length; i++)
            {
                Tile tile = MapController.Instance.MapState.GetTile(tiles[i].x, tiles[i].y);
                if (tile != null && tile.HasResource(Resource.Shade) && tile.type != Type.ShadePillar)
                {
                    return true;
                }
            }

            return false;
        }

        public HashSet<ShadePillar> GetOtherShadePillarsInRange()
        {
            // The circle includes this pillar's own tile, so the result can contain this pillar;
            // GetShadePillarsCanConnectTo filters it out.
            Vector2Int[] circleCoords = CartesianUtils.GetFilledCircle(this.Range, new Vector2Int(x, z));

            var shadePillarsInRange = new HashSet<ShadePillar>();

            foreach (var vect in circleCoords)
            {
                MapState mapState = MapController.Instance.MapState;
                Tile t = mapState.GetTile(vect.x, vect.y);

                if (t != null)
                {
                    if (t.type == Type.ShadePillar)
                    {
                        Building b = MapController.Instance.MapState.GetBuildingAt(t);
                        if (b != null)
                        {
                            shadePillarsInRange.Add((ShadePillar)b);
                        }
                    }
                }
            }

            return shadePillarsInRange;
        }

        public List<ShadePillar> GetShadePillarsCanConnectTo(bool ignoreShade)
        {
            HashSet<ShadePillar> shadePillarsInRange = new HashSet<ShadePillar>();

            foreach (var sp in GetOtherShadePillarsInRange())
            {
                // Unless ignoreShade is true, a pillar is dropped when shade lies on the line
                // between the two.
                if (sp != this && (ignoreShade || !IsShadyFromPillarTo(sp)))
                {
                    shadePillarsInRange.Add(sp);
                }
            }

            // Make sure there's no duplicates here
            return shadePillarsInRange.ToList();
        }

        public List<Tile> GetTilesCoveredByShadeTriangle(ShadeTriangle triangle)
        {
            List<Tile> tilesCovered = new List<Tile>();

            // Find the bounding box to check.
            // Get min/max x, min/max y
            int minX = Mathf.Min(triangle.points[0].x, triangle.points[1].x, triangle.points[2].x);
            int maxX = Mathf.Max(triangle.points[0].x, triangle.points[1].x, triangle.points[2].x);

            int minY = Mathf.Min(triangle.points[0].y, triangle.points[1].y, triangle.points[2].y);
            int maxY = Mathf.Max(triangle.points[0].y, triangle.points[1].y, triangle.points[2].y);

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    // See if the tile is within the triangle.
                    if (CartesianUtils.PointInTriangle(new Vector2Int(x, y), triangle.points[0], triangle.points[1], triangle.points[2]))
                    {
                        // If it is, add the corresponding tile and give it resource shade.
                        Tile t = MapController.Instance.MapState.GetTile(x, y);

                        // Only add tiles that have an effect type under them.
                        if (t != null && AffectsType(t.type))
                        {
                            tilesCovered.Add(t);
                        }
                    }
                }
            }

            return tilesCovered;
        }

        public override void Load(MapState mapState)
        {
            base.Load(mapState);
            // Restores the connection cache from saved coordinates before the triangles are built;
            // coordinates with no pillar building there are left out.
            ConnectedPillars(mapState);
            GenerateShadeTriangles(mapState);
        }

        public List<ShadePillar> ConnectedPillars(MapState mapState)
        {
            // Returns the cached list itself, so callers share it and can change it;
            // RunWhenRemovedPlacementLogic removes entries through this.
            if (_connectedPillars != null)
            {
                return _connectedPillars;
            }

            _connectedPillars = new List<ShadePillar>();

            foreach (Vector2Int coords in connectedPillarCoords)
            {
                Tile t = mapState.GetTile(coords.x, coords.y);
                // Only coordinates whose tile is still a shade pillar are resolved, and entries
                // without a building are skipped.
                if (t.type == Type.ShadePillar)
                {
                    ShadePillar pillar = (ShadePillar)mapState.GetBuildingAt(t);

                    // tile's connected pillar was null but error was called, this line should fix it
                    if (pillar != null)
                    {
                        _connectedPillars.Add(pillar);
                    }
                }
            }

            return _connectedPillars;
        }

        public override void Save()
        {
            base.Save();

            connectedPillarCoords = new List<Vector2Int>();

            // Writes the cached connections back as coordinates, skipping null entries; the cache
            // must already be set, as it is after delta generation or Load.
            foreach (var pillar in _connectedPillars)
            {
                if (pillar != null)
                {
                    connectedPillarCoords.Add(new Vector2Int(pillar.x, pillar.z));
                }
            }
        }

        public Vector2Int GetCenterOfShadeTriangles()
        {
            Vector2Int center = Vector2Int.zero;
            int total = 0;
            // Averages every vertex of every triangle, counting this pillar once per triangle, and
            // the integer division truncates each component. Triangle (0,0),(3,0),(0,3) sums to
            // (3,3), and (3,3)/3 gives (1,1).
            foreach (var shadeTriangle in shadeTriangles)
            {
                center += shadeTriangle.points[0];
                center += shadeTriangle.points[1];
                center += shadeTriangle.points[2];
                total += 3;
            }

            return center / total;
        }

        public HashSet<Tile> GetMaxRangeTiles()
        {
            //Get the tiles in X range of the current tile
            var tilesInRange = GetTilesInCircle(Range);
            HashSet<Tile> result = new HashSet<Tile>();
            // Keeps only tiles that exist, giving the on-map part of the circle of Range.
            foreach (var t in tilesInRange)
            {
                if (t != null)
                {
                    result.Add(t);
                }
            }

            return result;
        }

        public override void RunWhenRemovedPlacementLogic()
        {
            base.RunWhenRemovedPlacementLogic();

            // Partner cleanup runs only while a map controller exists, but this pillar's own list
            // and coordinates are cleared in every case.
            if (MapController.Instance)
            {
                foreach (var pillar in ConnectedPillars(MapController.Instance.MapState))
                {
                    // Each partner loses this pillar from both its cached list and its saved
                    // coordinates, so neither a later Save nor a rebuild brings the link back.
                    if (pillar.ConnectedPillars(MapController.Instance.MapState).Contains(this))
                    {
                        pillar.ConnectedPillars(MapController.Instance.MapState).Remove(this);
                    }

                    //If its in the coords, remove it aswell
                    Vector2Int coords = new Vector2Int(x, z);
                    if (pillar.connectedPillarCoords.Contains(coords))
                    {
                        pillar.connectedPillarCoords.Remove(coords);
                    }
                }
            }

            _connectedPillars = new List<ShadePillar>();
            connectedPillarCoords = new List<Vector2Int>();
        }


        public List<Vector2Int> IdealCoords { get => _idealCoords; }
        public ClimateEffectivenessRange ClimateRange { get => _climateRange; }

        public CantPlaceReason GetCantPlaceReason()
        {
            return _cantPlaceReason;
        }

        [Serializable]
        public struct ShadeTriangle
        {
            public readonly Vector2Int[] points;
            public ShadeTriangle(Vector2Int a, Vector2Int b, Vector2Int c)
            {
                points = new Vector2Int[3];
                points[0] = a;
                points[1] = b;
                points[2] = c;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // Triangles are equal when they hold the same vertices in any order, which lets
                // List.Contains in GenerateShadeTriangles spot repeats.
                HashSet<Vector2Int> set1 = new HashSet<Vector2Int>(points);
                HashSet<Vector2Int> set2 = new HashSet<Vector2Int>(((ShadeTriangle)obj).points);

                return set1.SetEquals(set2);
            }

            public override int GetHashCode()
            {
                if (points == null)
                {
                    return 0;
                }

                int hash = 0;
                foreach (var point in points)
                {
                    // XOR does not depend on order, so triangles that Equals treats as equal also
                    // hash alike.
                    hash ^= point.GetHashCode();
                }

                return hash;
            }
        }
    }
}
