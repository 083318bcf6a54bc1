/*
 * Builds a square map with a raised wall along one edge, a deep circular bay off the opposite
 * edge, a winding main river from the wall down into the bay, four side rivers, clusters of
 * concrete buildings with roads and rubble, and rock clusters. GenerateMap runs these stages in a
 * fixed order on one shared MapGenData. Later stages read fields that earlier ones fill: the bay's
 * centre and radius set where the main river stops, and the river's two edge lists supply the side
 * rivers' start points. Every random choice draws from mapGenData.random. Rubble that needs its
 * own object is collected in a list and returned with the tiles in the MapState.
 */
using System.Collections.Generic;
using MapGeneration;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace MapGeneration.Generators {
    /// <summary>
    /// Each field is assigned during a GenerateMap call before it is read, so nothing carries over
    /// from one generated map to the next.
    /// </summary>
    public class TemperateBayGenerator : IGenerator {
        // Parameters
        private int highWallWidth;
        /// <summary>
        /// Both widths count rows inward from the far edge along bayDirection. The outer
        /// highWallWidth rows end up at height 2, and the mediumWallWidth rows at height 1 or more.
        /// mediumWallWidth also keeps main-river cliffs out of that band.
        /// </summary>
        private int mediumWallWidth;
        /// <summary>
        /// Positions are built as layer * bayDirection + z * perpendicularDirection. With (0,1),
        /// layer is the y coordinate and z is the x coordinate.
        /// </summary>
        private Vector2Int bayDirection;
        /// <summary>
        /// Swapping the components gives a perpendicular axis only for axis-aligned vectors such as
        /// (0,1), which becomes (1,0).
        /// </summary>
        private Vector2Int perpendicularDirection;

        // Map state
        private int bayRadius;
        /// <summary>
        /// GenerateBay writes bayRadius and bayPoint, and GenerateMainRiver reads them to find
        /// where the river ends. The bay must therefore be generated first.
        /// </summary>
        private Vector2Int bayPoint;
        /// <summary>
        /// The river edge lists hold one tile just outside each side of the main river per river
        /// row, ordered from the wall end toward the bay. Tiles that became cliffs are removed.
        /// TryCreateMinorRiver picks its start points from these lists.
        /// </summary>
        private List<Vector2Int> outerRiverEdge;
        private List<Vector2Int> innerRiverEdge;
        /// <summary>
        /// This list is created fresh on each call, filled by the rubble pass, and handed to the
        /// returned MapState for instantiation on load.
        /// </summary>
        private List<MapState.BuildingInstantiationData> buildingsToInstantiate;

        public MapState GenerateMap(GameState gameState) {
            MapGenData mapGenData = new MapGenData(Config.GameConstants.MapSize);
            Debug.Log($"Seed: {mapGenData.seed}");
            // The obstacle grid must exist before the stages below, which mark water as obstacles
            // and clear river edges.
            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState);
            buildingsToInstantiate = new List<MapState.BuildingInstantiationData>();

            // Set up parameters
            bayDirection = new Vector2Int(0, 1);
            perpendicularDirection = new Vector2Int(bayDirection.y, bayDirection.x);
            Debug.Log($"Seed {mapGenData.seed}");
            highWallWidth = 3;
            mediumWallWidth = 8;

            // Stage order matters. The bay reads nothing from the walls, but the main river needs
            // bayPoint and bayRadius. The minor rivers need the edge lists. Buildings come after
            // the water so their Wasteland check skips water and riverbeds.
            GenerateWallCliffs(mapGenData);
            GenerateBay(mapGenData);
            GenerateMainRiver(mapGenData);
            GenerateMinorRivers(mapGenData);
            Debug.Log($"Seed {mapGenData.seed}");
            GenerateBuildings(mapGenData, buildingsToInstantiate);
            GenerateRocks(mapGenData);
            
            // The tiles and seed form the map. The rubble entries travel separately so they can be
            // instantiated on load.
            return new MapState(mapGenData.tiles, mapGenData.seed) {
                buildingsToInstantiateOnLoad = buildingsToInstantiate
            };
        }

        /// <summary>
        /// Repaints every Wasteland tile flagged as an obstacle as Ash, which makes the obstacle
        /// grid visible on the map itself.
        /// </summary>
        private void ShowObstacles(MapGenData mapGenData) {
            for (var x = 0; x < mapGenData.Size; x++) {
                for (var z = 0; z < mapGenData.Size; z++) {
                    if (mapGenData.obstacles[x, z].isObstacle && mapGenData.GetTile(x, z).type == Type.Wasteland) {
                        mapGenData.SetTileType(x, z, Type.Ash);
                    }
                }
            }
        }
        
        private void GenerateWallCliffs(MapGenData mapGenData) {
            // For example, with Size 64 and width 8, layers run from 63 down to 56. The innermost
            // layer is raised only when NextDouble exceeds 0.6, about 40% of tiles, so the wall's
            // foot is ragged.
            for (int layer = mapGenData.Size - 1; layer >= mapGenData.Size - mediumWallWidth; layer--) {
                for (int z = 0; z < mapGenData.Size; z++) {
                    if (layer != mapGenData.Size - mediumWallWidth || mapGenData.random.NextDouble() > 0.6) {
                        Vector2Int coord = new Vector2Int(layer * bayDirection.x + z * perpendicularDirection.x, layer * bayDirection.y + z * perpendicularDirection.y);
                        mapGenData.SetTileHeight(coord.x, coord.y, 1);
                        
                        // About 2.5% of raised wall tiles get a tree placed near them.
                        if (mapGenData.random.NextDouble() < 0.025) {
                            TreeCreator.CreateTreeNear(mapGenData, coord, 3);
                        }
                    }
                }
            }
            // Smoothing runs after each height pass, so the height-2 band is laid over an already
            // smoothed height-1 band.
            CliffCreator.SmoothCliffs(mapGenData, 1, Type.None);
            
            for (int layer = mapGenData.Size - 1; layer >= mapGenData.Size - highWallWidth; layer--) {
                for (int z = 0; z < mapGenData.Size; z++) {
                    // Rows inside the high band become height 2. Its innermost row becomes 2 for
                    // about 40% of tiles and is set to 1 otherwise, matching the medium band.
                    if (layer != mapGenData.Size - highWallWidth || mapGenData.random.NextDouble() > 0.6) {
                        mapGenData.SetTileHeight(layer * bayDirection.x + z * perpendicularDirection.x, layer * bayDirection.y + z * perpendicularDirection.y, 2);
                    }
                    else {
                        mapGenData.SetTileHeight(layer * bayDirection.x + z * perpendicularDirection.x, layer * bayDirection.y + z * perpendicularDirection.y, 1);
                    }
                }
            }
            CliffCreator.SmoothCliffs(mapGenData, 2, Type.None);

            // With bayDirection (0,1), these are the tiles (0, Size-1) and (Size-1, Size-1). Both
            // are forced to height 2 after smoothing.
            mapGenData.SetTileHeight((mapGenData.Size - 1) * bayDirection.x, (mapGenData.Size - 1) * bayDirection.y, 2);
            mapGenData.SetTileHeight(mapGenData.Size - 1, mapGenData.Size - 1, 2);
        }
        
        private void GenerateBay(MapGenData mapGenData) {
            // Integer arithmetic: Size 64 gives a radius of 384 / 10 = 38 and a centre of (32,
            // -28), which lies off the map beyond the near edge.
            bayRadius = (mapGenData.Size * 6) / 10;
            bayPoint = perpendicularDirection * (mapGenData.Size / 2) - bayDirection * 28;

            // Three nested circles are drawn, each smaller one overwriting the middle of the
            // previous. This leaves a one-tile rim at -1, a ring at -2, and the rest at -3. Only
            // the outer circle marks obstacles, but it covers the inner ones. The circles include
            // off-map points, so the obstacle write is bounds-checked.
            foreach (var point in CartesianUtils.GetFilledCircle(bayRadius, bayPoint)) {
                mapGenData.SetTile(point.x, point.y, Type.DirtyOcean, -1);
                if (mapGenData.IsWithinBounds(point)) {
                    mapGenData.obstacles[point.x, point.y].isObstacle = true;
                }
            }
            
            foreach (var point in CartesianUtils.GetFilledCircle(bayRadius - 1, bayPoint)) {
                mapGenData.SetTile(point.x, point.y, Type.DirtyOcean, -2);
            }
            
            foreach (var point in CartesianUtils.GetFilledCircle(bayRadius - 2, bayPoint)) {
                mapGenData.SetTile(point.x, point.y, Type.DirtyOcean, -3);
            }
        }
        
        private void GenerateMainRiver(MapGenData mapGenData) {
            // Since bayPoint lies below zero on the bay axis, Min picks that coordinate. For Size
            // 64: -28 + 38 - 2 = 8, the far reach of the deepest circle.
            var bayStart = Mathf.Min(bayPoint.x, bayPoint.y) + bayRadius - 2;
            var minorAmplitude = 3f;
            var majorAmplitude = 1f;
            var period = 3f;
            var offset = Mathf.PI / 10f;
            var smallRiverWidth = 2.5f;
            var largeRiverWidth = 7f;
            var maxSplash = 0f;
            var splashThreshold = 0.6f;
            outerRiverEdge = new List<Vector2Int>();
            innerRiverEdge = new List<Vector2Int>();

            // Layer 0 sits on row Size, one past the map edge. The last layer sits on row bayStart
            // + 1, so the river runs from the wall side until it touches the -3 circle.
            for (int layer = 0; layer < mapGenData.Size - bayStart; layer++)
            {
                // Progression goes from 0 toward 1, covering three full sine periods. Along the
                // way, amplitude shrinks from 3 to 1 and width grows from 2.5 to 7, so the river
                // straightens and widens toward the bay.
                var progression = (float)layer / (mapGenData.Size - bayStart);
                var angle = progression * period * 2 * Mathf.PI;
                var amp = minorAmplitude + (majorAmplitude - minorAmplitude) * progression;
                var inner = 1;
                // The centre line is Size / 2 shifted along perpendicularDirection by the sine
                // offset, on row Size - layer along the bay axis. The inner multiplier is always
                // 1.
                var x = Mathf.RoundToInt(Mathf.Sin(angle + offset) * amp * perpendicularDirection.x * inner + (mapGenData.Size / 2) * perpendicularDirection.x) + (mapGenData.Size - layer) * bayDirection.x;
                var y = Mathf.RoundToInt(Mathf.Sin(angle + offset) * amp * perpendicularDirection.y * inner + (mapGenData.Size / 2) * perpendicularDirection.y) + (mapGenData.Size - layer) * bayDirection.y;
                var riverWidth = smallRiverWidth + (largeRiverWidth - smallRiverWidth) * progression;
                var sinAngle = Mathf.Sin(angle + offset);
                // xmin holds the positive half-width and xmax the negative one, so the
                // cross-section loop runs from xmax up to xmin.
                var xmin = riverWidth * 0.5f;
                var xmax = riverWidth * -0.5f;
                
                if (Mathf.Abs(sinAngle) > splashThreshold)
                {
                    var splash = (Mathf.Abs(sinAngle) - splashThreshold) / (1f - splashThreshold) * maxSplash;
                    if (sinAngle > 0)
                    {
                        xmin += splash;
                    }
                    else
                    {
                        xmax -= splash;
                    }
                }
                
                // Depth grows toward the middle. With width 2.5 the bounds round to -1 and 1, and
                // z = -1, 0, 1 give heights -1, -2, -1 from the max expression.
                for (int z = Mathf.RoundToInt(xmax); z <= Mathf.RoundToInt(xmin); z++)
                {
                    var newX = x + z * perpendicularDirection.x;
                    var newZ = y + z * perpendicularDirection.y;
                    var height = Mathf.Max(Mathf.RoundToInt(xmax) - z, z - Mathf.RoundToInt(xmin)) - 1;
                    // River rows 21 to 23 force every tile at depth -2 or below to -3, cutting a
                    // deeper stretch.
                    if (layer >= 21 && layer <= 23 && height <= -2)
                    {
                        height = -3;
                    }
                    // Clamps each cross-section height to the range -3 to -1, so every river tile
                    // lies below ground.
                    height = Mathf.Max(Mathf.Min(height, -1), -3);

                    if (mapGenData.IsWithinBounds(newX, newZ))
                    {
                        mapGenData.SetTile(newX, newZ, Type.DirtyOcean, height);
                    }
                    // Every in-bounds river tile is flagged as an obstacle, just as the bay's
                    // outer circle is.
                    if (mapGenData.IsWithinBounds(newX, newZ))
                    {
                        mapGenData.obstacles[newX, newZ].isObstacle = true;
                    }
                }

                // Offsets round(xmax - 1) and round(xmin + 1) step one tile past each side. With
                // width 2.5 these are -2 and 2. These tiles are un-flagged as obstacles so they
                // can serve as land start points for minor rivers.
                var coord = new Vector2Int(x + Mathf.RoundToInt(xmax - 1) * perpendicularDirection.x, y + Mathf.RoundToInt(xmax - 1) * perpendicularDirection.y);
                if (mapGenData.IsWithinBounds(coord)) {
                    outerRiverEdge.Add(coord);
                    mapGenData.obstacles[coord.x, coord.y].isObstacle = false;
                }
                coord = new Vector2Int(x + Mathf.RoundToInt(xmin + 1) * perpendicularDirection.x, y + Mathf.RoundToInt(xmin + 1) * perpendicularDirection.y);
                if (mapGenData.IsWithinBounds(coord)) {
                    innerRiverEdge.Add(coord);
                    mapGenData.obstacles[coord.x, coord.y].isObstacle = false;
                }
                    
                // Fires only at the peaks of the meander, where |sin| exceeds 0.99, and only when
                // both coordinates lie below the medium-wall band.
                if (Mathf.Abs(sinAngle) > 0.99 && Mathf.Max(x, y) < (mapGenData.Size - mediumWallWidth)) {
                    // The centre sits about amp off Size / 2 in the direction of the sine's sign.
                    // Stepping back 2 * amp lands roughly amp on the other side of Size / 2.
                    var tileToCliff = Mathf.RoundToInt(x - perpendicularDirection.x * amp * 2f * Mathf.Sign(sinAngle));
                    var tileToCliffY = Mathf.RoundToInt(y - perpendicularDirection.y * amp * 2f * Mathf.Sign(sinAngle));

                    Tile startTile = mapGenData.GetTile(tileToCliff, tileToCliffY);

                    // The cliff is created with arguments 6 and 1, with rubble and river reset
                    // enabled. Zero to two trees are placed near it, and a 30% roll adds another
                    // zero to three.
                    Vector2Int[] cliffs = CliffCreator.CreateCliffAt(mapGenData, startTile, 6, 1, leaveRubbleTile: true, resetRiver: true);
                    TreeCreator.CreateTreeNear(mapGenData, new Vector2Int(tileToCliff, tileToCliffY), mapGenData.random.Next(0, 3));
                    if (mapGenData.random.NextDouble() > 0.7) {
                        TreeCreator.CreateTreeNear(mapGenData, new Vector2Int(tileToCliff, tileToCliffY), mapGenData.random.Next(0, 4));
                    }
                    // Cliff tiles are removed from both edge lists, so minor rivers never pick
                    // them as start points.
                    foreach (Vector2Int tilePos in cliffs) {
                        if (innerRiverEdge.Contains(tilePos)) {
                            innerRiverEdge.Remove(tilePos);
                        }
                        if (outerRiverEdge.Contains(tilePos)) {
                            outerRiverEdge.Remove(tilePos);
                        }
                    }
                }
            }
        }
        
        private void GenerateBuildings(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate) {
            int range = 6;
            List<Vector2Int> buildingClusters = new List<Vector2Int>();
            // Next(-range, range) excludes its upper bound, so each anchor coordinate shifts by -6
            // to 5. For Size 64, 0.25 * 64 = 16 gives 10 to 21.
            buildingClusters.Add(new Vector2Int(Mathf.RoundToInt(0.25f * mapGenData.Size + mapGenData.random.Next(-range, range)), Mathf.RoundToInt(0.25f * mapGenData.Size + mapGenData.random.Next(-range, range))));
            buildingClusters.Add(new Vector2Int(Mathf.RoundToInt(0.25f * mapGenData.Size + mapGenData.random.Next(-range, range)), Mathf.RoundToInt(0.72f * mapGenData.Size + mapGenData.random.Next(-range, range))));
            buildingClusters.Add(new Vector2Int(Mathf.RoundToInt(0.72f * mapGenData.Size + mapGenData.random.Next(-range, range)), Mathf.RoundToInt(0.25f * mapGenData.Size + mapGenData.random.Next(-range, range))));
            buildingClusters.Add(new Vector2Int(Mathf.RoundToInt(0.7f * mapGenData.Size + mapGenData.random.Next(-range, range)), Mathf.RoundToInt(0.7f * mapGenData.Size + mapGenData.random.Next(-range, range))));

            // One list is shared by all four clusters. The forced-build rule below therefore looks
            // at buildings from every cluster, and the rubble pass covers all of them.
            List<HashSet<Tile>> buildings = new List<HashSet<Tile>>();
            foreach (Vector2Int buildingPoint in buildingClusters) {
                GenerateBuildingCluster(mapGenData, buildingPoint, buildings);
            }
            
            CreateRubbleAtCorners(mapGenData, buildingsToInstantiate, buildings);
        }

        private void GenerateBuildingCluster(MapGenData mapGenData, Vector2Int clusterPoint, List<HashSet<Tile>> buildings) {
            // Upper bounds are exclusive: 2 to 4 cell columns and 2 to 3 cell rows, each cell 3 to
            // 5 tiles wide. xPoints and zPoints hold the cumulative cell boundaries.
            Vector2Int clusterSize = new Vector2Int(mapGenData.random.Next(2, 5), mapGenData.random.Next(2, 4));
            int[] xPoints = new int[clusterSize.x + 1];
            int[] zPoints = new int[clusterSize.y + 1];

            zPoints[0] = clusterPoint.y;
            xPoints[0] = clusterPoint.x;

            for (int i = 1; i <= clusterSize.x; i++) {
                int xSize = mapGenData.random.Next(3, 6);
                xPoints[i] = xPoints[i - 1] + xSize;
            }
            
            for (int i = 1; i <= clusterSize.y; i++) {
                int ySize = mapGenData.random.Next(3, 6);
                zPoints[i] = zPoints[i - 1] + ySize;
            }

            for (int xi = 0; xi < clusterSize.x; xi++) {
                for (int zi = 0; zi < clusterSize.y; zi++) {
                    HashSet<Tile> building = new HashSet<Tile>();
                    int maxHeight = 0;
                    bool canBuild = true;
                    // Randomly assign building size
                    int buildingX = mapGenData.random.Next(2, xPoints[xi + 1] - xPoints[xi]);
                    int buildingZ = mapGenData.random.Next(2, zPoints[zi + 1] - zPoints[zi]);
                    // Height is 1 or 2 above the highest ground tile under the footprint.
                    int height = mapGenData.random.Next(1, 3);
                    
                    // Make less common for more clusters, always do first in case no buildings
                    float minBuildRange = 0.8f - clusterSize.x * clusterSize.y * 0.03f;
                    // Once the second cell column is reached with no building anywhere yet, the
                    // roll is skipped so at least one building gets a chance.
                    if (xi >= 1 && buildings.Count == 0) {
                        minBuildRange = 1;
                    }
                    
                    if (mapGenData.random.NextDouble() <= minBuildRange) {
                        // Check for buildability
                        for (int xii = 0; xii < buildingX; xii++) {
                            for (int zii = 0; zii < buildingZ; zii++) {
                                Tile tile = mapGenData.GetTile(xii + xPoints[xi], zii + zPoints[zi]);
                                if (!canBuild || tile == null || tile.type != Type.Wasteland) {
                                    canBuild = false;
                                    break;
                                }

                                maxHeight = Mathf.Max(tile.height, maxHeight);
                                building.Add(tile);
                            }

                            if (!canBuild) {
                                break;
                            }
                        }

                        if (canBuild) {
                            buildings.Add(building);
                            foreach (Tile tile in building) {
                                // Every tile of a building gets the same top height, so the
                                // concrete block is flat even on uneven ground.
                                mapGenData.SetTile(tile.x, tile.z, Type.Concrete, height + maxHeight);
                            }
                            DrawRoadsForBuilding(mapGenData, building);
                        }
                    }
                }
            }
        }

        private void DrawRoadsForBuilding(MapGenData mapGenData, HashSet<Tile> building) {
            // bl and tr track the footprint's bounding box grown by one tile on every side.
            Vector2Int bl = new Vector2Int(99, 99);
            Vector2Int tr = new Vector2Int(0, 0);
            foreach (var tile in building) {
                if (tile.x + 1 > tr.x) {
                    tr.x = tile.x + 1;
                }
                 if (tile.x - 1 < bl.x) {
                    bl.x = tile.x - 1;
                }
                if (tile.z + 1 > tr.y) {
                    tr.y = tile.z + 1;
                }
                 if (tile.z - 1 < bl.y) {
                    bl.y = tile.z - 1;
                }
            }
            
            // For example, tiles x 10..12 and z 20..21 give bl (9,19) and tr (13,22). com is then
            // (2,1) + bl = (11,20), and distToClearance is √8 + 1 ≈ 3.83.
            Vector2Int com = new Vector2Int((tr.x - bl.x) / 2, (tr.y - bl.y) / 2) + bl;
            float distToClearance = Vector2Int.Distance(com, tr) + 1;

            int distFromEdge = mapGenData.random.Next(1, 3);
            List<Vector2Int> roads = new List<Vector2Int>();
            // Each side of the grown box gets a line with a 50% roll. The line runs distFromEdge
            // tiles past both corners.
            if (RandomExtensions.Value(mapGenData.random) > 0.5f) {
                roads.AddRange(CartesianUtils.DrawLine(new Vector2Int(bl.x, bl.y - distFromEdge), new Vector2Int(bl.x, tr.y + distFromEdge)));
            }
            if (RandomExtensions.Value(mapGenData.random) > 0.5f) {
                roads.AddRange(CartesianUtils.DrawLine(new Vector2Int(tr.x, bl.y - distFromEdge), new Vector2Int(tr.x, tr.y + distFromEdge)));
            }
            if (RandomExtensions.Value(mapGenData.random) > 0.5f) {
                roads.AddRange(CartesianUtils.DrawLine(new Vector2Int(bl.x - distFromEdge, bl.y), new Vector2Int(tr.x + distFromEdge, bl.y)));
            }
            if (RandomExtensions.Value(mapGenData.random) > 0.5f) {
                roads.AddRange(CartesianUtils.DrawLine(new Vector2Int(bl.x - distFromEdge, tr.y), new Vector2Int(tr.x + distFromEdge, tr.y)));
            }

            foreach (var maybeRoad in roads) {
                Tile tile = mapGenData.GetTile(maybeRoad.x, maybeRoad.y);
                // A road cell turns to Ash when the roll exceeds 0.25 near the building centre, or
                // 0.75 farther out. Only Wasteland changes, so concrete and water are kept.
                float threshold = Vector2Int.Distance(com, maybeRoad) < distToClearance ? 0.25f : 0.75f;
                if (tile != null && tile.type == Type.Wasteland && RandomExtensions.Value(mapGenData.random) > threshold) {
                    mapGenData.SetTileType(tile.x, tile.z, Type.Ash);
                }
            }
        }

        /// <summary>
        /// Turns some outside corners of each building into rubble. Corners that can host a 2×2
        /// piece may get one; other corners may get a single-tile piece.
        /// </summary>
        private void CreateRubbleAtCorners(MapGenData mapGenData,
            List<MapState.BuildingInstantiationData> buildingsToInstantiate, List<HashSet<Tile>> buildingBlocks) {
            foreach (HashSet<Tile> buildingBlock in buildingBlocks) {
                // The centre of mass is used only as the start of the debug lines drawn below.
                var CoM = GetCoM(buildingBlock);
                foreach (Tile tile in buildingBlock) {
                    if (IsCorner(ref mapGenData, tile, buildingBlock, out List<Tile> inSet)) {
                        bool allowLargeRubble = true;
                        Vector2Int opposite = default;
                        // If an adjacent building tile is itself a corner, that side is only two
                        // tiles long, and a 2×2 piece would reach the far corner.
                        foreach (Tile neighbourTile in inSet) {
                            if (IsCorner(ref mapGenData, neighbourTile, buildingBlock, out _)) {
                                allowLargeRubble = false;
                                break;
                            }

                            // A neighbour sharing x supplies the diagonal's z, and one sharing z
                            // supplies its x. Together they form the tile diagonally inward from
                            // the corner.
                            if (neighbourTile.x == tile.x) {
                                opposite.y = neighbourTile.z;
                            }
                            else if (neighbourTile.z == tile.z) {
                                opposite.x = neighbourTile.x;
                            }
                        }
                        
                        var oppositeTile = mapGenData.GetTile(opposite.x, opposite.y);
                        if (oppositeTile) {
                            // The 2×2 piece needs the diagonal tile inside the building and not
                            // itself a corner.
                            if (!buildingBlock.Contains(oppositeTile)) {
                                allowLargeRubble = false;
                            }
                            
                            if (IsCorner(ref mapGenData, oppositeTile, buildingBlock, out List<Tile> inOppositeSet)) {
                                allowLargeRubble = false;
                            }
                        }

                        if (allowLargeRubble) {
                            // The large piece covers tile.x..tile.x+1 and tile.z..tile.z+1. The
                            // corner must therefore hold the lowest x and z of the group, or the
                            // piece would spill outside the building.
                            if (tile.x > oppositeTile.x || tile.x > inSet[0].x || tile.x > inSet[1].x) {
                                allowLargeRubble = false;
                            }

                            if (tile.z > oppositeTile.z || tile.z > inSet[0].z || tile.z > inSet[1].z) {
                                allowLargeRubble = false;
                            }
                        }
                        
                        if (allowLargeRubble) {
                            // Eligible corners get a large piece 40% of the time. When the roll
                            // fails they get nothing, because the single-tile branch below belongs
                            // only to ineligible corners.
                            if (RandomExtensions.Value(mapGenData.random) < 0.4f) {
                                Debug.DrawLine(CoM, new Vector3(tile.x, tile.height, tile.z), Color.blue, 20);
                                int height = tile.height;
                                for (int x = 0; x <= 1; x++) {
                                    for (int z = 0; z <= 1; z++) {
                                        // All four tiles drop to one below the corner's height
                                        // before the rubble object is recorded.
                                        mapGenData.SetTile(tile.x + x, tile.z + z, Type.Concrete, height - 1);
                                    }
                                }
                                buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, tile.x, tile.z, 2));
                            }
                        }
                        else if (RandomExtensions.Value(mapGenData.random) < 0.5f) {
                            Debug.DrawLine(CoM, new Vector3(tile.x, tile.height, tile.z), Color.red, 20);
                            int height = tile.height;
                            mapGenData.SetTile(tile.x, tile.z, Type.Concrete, height - 1);
                            buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, tile.x, tile.z, 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A tile counts as a corner when exactly two of its four neighbours are in the set, those
        /// two are not in line with each other, and the other two are outside. inSet is always
        /// filled with the in-set neighbours.
        /// </summary>
        private bool IsCorner(ref MapGenData mapGenData, Tile tile, HashSet<Tile> set, out List<Tile> inSet) {
            int inSetCount = 0;
            int notInSetCount = 0;
            inSet = new List<Tile>();
            foreach (Tile neighbour in tile.Get4Neighbours(mapGenData.tiles)) {
                if (set.Contains(neighbour)) {
                    inSetCount++;
                    inSet.Add(neighbour);
                }
                else {
                    notInSetCount++;
                }
            }
            
            // Two in-set neighbours sharing x or z lie opposite each other, so the tile sits on a
            // straight run, not a corner.
            if (inSetCount == 2) {
                if (inSet[0].x == inSet[1].x || inSet[0].z == inSet[1].z) {
                    return false;
                }
            }

            if (inSetCount == 2 && notInSetCount == 2) {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Averages tile positions, using height as the middle component. Building sets here are
        /// always at least 2×2, so the divisor is never zero.
        /// </summary>
        private Vector3 GetCoM(HashSet<Tile> set) {
            var CoM = Vector3.zero;
            float tileCount = 0;
            foreach (var tile in set) {
                CoM += new Vector3(tile.x, tile.height, tile.z);
                tileCount++;
            }

            return CoM / tileCount;
        }

        private void GenerateMinorRivers(MapGenData mapGenData) {
            // One river is made for each pairing of lower or upper stretch with outer or inner
            // bank.
            CreateMinorRiver(mapGenData, false, false);
            CreateMinorRiver(mapGenData, true, false);
            CreateMinorRiver(mapGenData, false, true);
            CreateMinorRiver(mapGenData, true, true);
        }
        
        private void CreateMinorRiver(MapGenData mapGenData, bool upper, bool inner) {
            // Up to seven attempts are made, with the random spread around the chosen edge index
            // growing from 4 to 10. A warning is logged only if all seven fail.
            for (int range = 0; range < 7; range++) {
                if (TryCreateMinorRiver(mapGenData, upper, inner, range + 4)) {
                    return;
                }
            }
            Debug.LogWarning($"Tried and failed to make minor river. Seed: {mapGenData.seed}, upper: {upper}, inner: {inner}");
        }
        
        private bool TryCreateMinorRiver(MapGenData mapGenData, bool upper, bool inner, int range) {
            // The target's row along bayDirection is drawn from 45 to 59 for upper rivers and from
            // 10 to 24 for lower ones.
            var start = upper ? 45 : 10;
            var end = upper ? 60 : 25;
            // river / 5 selects a fraction of the edge list. Edges run from the wall end, so 2/5
            // lies nearer the wall than 4/5. For example, with 56 edges, 2 * 56 / 5 = 22, shifted
            // by up to ±range and clamped to the list.
            var river = upper ? 2 : 4;
            int distAlongBay = mapGenData.random.Next(start, end);
            Tile bayStart; 
            if (inner) {
                // The inner target sits at 0 on the perpendicular axis, and the outer one at 63.
                bayStart = mapGenData.GetTile(distAlongBay * bayDirection.x, distAlongBay * bayDirection.y);
            }
            else {
                bayStart = mapGenData.GetTile(distAlongBay * bayDirection.x + (perpendicularDirection.x * 63), distAlongBay * bayDirection.y + (perpendicularDirection.y * 63));
            }
            var riverEdge = inner ? innerRiverEdge: outerRiverEdge;
            if (riverEdge == null || riverEdge.Count == 0) {
                return false;
            }
                    
            int riverIndex = Mathf.Min(Mathf.Max(river * riverEdge.Count / 5 + mapGenData.random.Next(-range, range), 0), riverEdge.Count - 1);
            Vector2Int point = riverEdge[riverIndex];
            // Asks GetNonObstacleNear for a start tile around the chosen edge point, passing
            // bayStart and 1. Edge points were un-flagged as obstacles by GenerateMainRiver.
            Tile riverStart = mapGenData.GetNonObstacleNear(mapGenData.GetTile(point.x, point.y), bayStart, 1);
            var path = RiverCreator.CreateRiver(mapGenData, riverStart, bayStart, 1);
            // A null or empty path counts as a failure, and CreateMinorRiver then retries with a
            // new target and a wider spread.
            bool success = path != null && path.Count > 0;
            if (success) {
                int height = riverStart.height;
                // After a success, a dry riverbed is laid from the start tile at its height. It
                // runs along +perpendicular for inner rivers and -perpendicular for outer ones,
                // until it leaves the map or meets DirtyOcean.
                Vector2Int dir = (inner ? 1 : -1) * perpendicularDirection;
                Vector2Int startCoord = new Vector2Int(riverStart.x + dir.x, riverStart.z + dir.y);
                Tile nextTile = mapGenData.GetTile(startCoord.x, startCoord.y);

                // The bounds are checked before the type, since GetTile returns null for off-map
                // coordinates.
                while (mapGenData.IsWithinBounds(startCoord) && nextTile.type != Type.DirtyOcean) {
                    mapGenData.SetTile(startCoord.x, startCoord.y, Type.DryRiverbed, height);
                    startCoord = new Vector2Int(startCoord.x + dir.x, startCoord.y + dir.y); 
                    nextTile = mapGenData.GetTile(startCoord.x, startCoord.y);
                }
            }

            return success;
        }

        private void GenerateRocks(MapGenData mapGenData) {
            // Seven anchors are placed. Four sit near the map corners at Size / 6 and 5 * (Size /
            // 6), using integer division, so Size 64 gives 10 and 50. Three surround the centre,
            // about 13 tiles out and spaced like a triangle.
            Vector2Int[] mainRockPositions = {
                new Vector2Int(Mathf.RoundToInt((mapGenData.Size / 6)), Mathf.RoundToInt((mapGenData.Size / 6))),
                new Vector2Int(Mathf.RoundToInt(5 * (mapGenData.Size / 6)), Mathf.RoundToInt(5 * (mapGenData.Size / 6))),
                new Vector2Int(Mathf.RoundToInt(mapGenData.Size / 6), Mathf.RoundToInt(5 * (mapGenData.Size / 6))),
                new Vector2Int(Mathf.RoundToInt(5 * (mapGenData.Size / 6)), Mathf.RoundToInt(mapGenData.Size / 6)),
                new Vector2Int(Mathf.RoundToInt(mapGenData.Size/2 + -13 * Mathf.Sqrt(3)/2), Mathf.RoundToInt(mapGenData.Size/2 + 6)),
                new Vector2Int(Mathf.RoundToInt(mapGenData.Size/2 + 13 * Mathf.Sqrt(3)/2), Mathf.RoundToInt(mapGenData.Size/2 + 6)),
                new Vector2Int(Mathf.RoundToInt(mapGenData.Size/2), Mathf.RoundToInt(mapGenData.Size/2 - 13))
                
            };

            foreach (Vector2Int point in mainRockPositions) {
                // Each cluster spawns on a circle of random radius Size / 20 to Size / 10 - 1
                // around its anchor, which is 3 to 5 for Size 64.
                Vector2Int spawnCoord =
                    CartesianUtils.GetRandomPointOnCircle(mapGenData.random.Next(mapGenData.Size / 20, mapGenData.Size / 10), point, mapGenData.random);
                RockCreator.CreateRockCluster(mapGenData, spawnCoord, 2, 0);
            }
        }
    }
}
