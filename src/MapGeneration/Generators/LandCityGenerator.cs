/*
 * Builds the tile map for a ruined city level and returns it as a MapState. Perlin noise minus
 * distance from the centre turns the outer ring into dirty ocean. Then the land is cut into
 * rectangular concrete blocks of height 1 or 2, separated by low wasteland seams and crossed by
 * straight streets. Skyscraper and depot footprints are reserved in _buildingCoords, which
 * GenerateMap resets before anything reads it. At the end, concrete tiles are grouped into
 * contiguous blocks by flood fill, and block corners are lowered and turned into rubble, with
 * every building queued for instantiation on load.
 */
using System.Collections.Generic;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;
using Rectangle = System.Drawing.Rectangle;

namespace MapGeneration.Generators
{
    /// <summary>
    /// Generates a ruined city surrounded by ocean, with building blocks, streets, skyscrapers and radiation stores.
    /// </summary>
    public class LandCityGenerator : IGenerator
    {
        /// <summary>
        /// Tile coordinates claimed by skyscraper and depot footprints. FootprintOverlaps reads it
        /// so depots don't land on earlier footprints, and DrawRect skips any tile in it.
        /// </summary>
        private HashSet<Vector2Int> _buildingCoords;
        /// <summary>
        /// Every tile visited by any flood fill during one GetContiguousBlocks call, so no tile is
        /// assigned to two blocks.
        /// </summary>
        private HashSet<Tile> _floodedTiles;
        /// <summary>
        /// The block being grown by the current FloodFill recursion. GetContiguousBlocks adds this
        /// set to its result once the fill returns.
        /// </summary>
        private HashSet<Tile> _currentFlood;
        
        /// <summary>
        /// The steps run in a fixed order: ocean, blocks, streets, skyscrapers, depots, ash, then
        /// rubble. Later steps overwrite tiles written by earlier ones, so reordering changes which
        /// write wins.
        /// </summary>
        public MapState GenerateMap(GameState gameState)
        {
            MapGenData mapGenData = new MapGenData(Config.GameConstants.MapSize);
            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState, false);

            List<MapState.BuildingInstantiationData> buildingsToInstantiate = new List<MapState.BuildingInstantiationData>();
            _buildingCoords = new HashSet<Vector2Int>();

            // Noise
            int noiseOffset = mapGenData.random.Range(1000, 100_000);

            // Find centre of the map, as a vector2
            Vector2Int mapCenter = new Vector2Int(Config.GameConstants.MapSize / 2, Config.GameConstants.MapSize / 2);
            // Scaled 5% past the centre-to-corner distance, so distanceNormalized stays below 1 on
            // every tile. For a map size of 64, the centre is (32,32), the corner distance is
            // about 45.25 and maxDistance is about 47.5.
            float maxDistance = Vector2.Distance(Vector2.zero, mapCenter) * 1.05f;
            
            // Redo mountains and valley, also find highest point
            Vector2Int highestPos = Vector2Int.zero;
            // Starts at 0, so highestPos stays at (0,0) unless some tile has a positive
            // noiseHeight.
            float highestNoiseHeight = 0;
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    // The 0.07 scale makes neighbouring tiles sample nearby noise values, giving a
                    // smooth coastline. The shared random offset moves the sample window for each
                    // seed.
                    float noise = Mathf.PerlinNoise(x * 0.07f + noiseOffset, z * 0.07f + noiseOffset);
                    float distanceNormalized = Vector2.Distance(new Vector2(x, z), mapCenter) / maxDistance;
                    // Perlin output, roughly 0 to 1, minus the normalized distance, so height
                    // falls toward the edges. Example: noise 0.5 at distance ratio 0.8 gives -0.3.
                    // That is below -0.15, so the tile becomes ocean at height -2, but not below
                    // -0.35, so it is not deepened to -3.
                    float noiseHeight = noise - distanceNormalized;

                    if (noiseHeight < -0.15f)
                    {
                        mapGenData.tiles[x, z].height = -2;
                        mapGenData.tiles[x, z].type = Type.DirtyOcean;
                        if (noiseHeight < -0.35f)
                        {
                            mapGenData.tiles[x, z].height = -3;
                        }
                    }

                    if (noiseHeight > highestNoiseHeight)
                    {
                        highestNoiseHeight = noiseHeight;
                        highestPos = new Vector2Int(x, z);
                    }
                }
            }

            // Each of the ten passes works on the result of the one before.
            for (int i = 0; i < 10; i++)
            {
                // Remove the lower bits of the ocean
                OceanEdgeSmoother.SmoothOceanEdge(mapGenData);
            }

            // Makes all ocean impassable and keeps the two surfaces apart: ocean left at height 0
            // or above is dropped to -1, and wasteland below 0 is raised to 1.
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    if (mapGenData.tiles[x, z].type == Type.DirtyOcean)
                    {
                        mapGenData.obstacles[x, z].isObstacle = true;
                        if (mapGenData.tiles[x, z].height >= 0)
                        {
                            mapGenData.tiles[x, z].height = -1;
                        }
                    }
                    if (mapGenData.tiles[x, z].type == Type.Wasteland)
                    {
                        if (mapGenData.tiles[x, z].height < 0)
                        {
                            mapGenData.tiles[x, z].height = 1;
                        }
                    }
                }
            }

            mapGenData.GetNonObstacleNear(mapGenData.tiles[highestPos.x, highestPos.y], null, 1, 100);
            
            // Make a rectangle for the city
            Rect mapRect = new Rect(Vector2.zero, new Vector2((float)Config.GameConstants.MapSize, (float)Config.GameConstants.MapSize));
            
            // Recursively split the rectangle into smaller and smaller rectangles
            List<Rect> intersectedRects = RectSplitter.Split(mapRect, new Vector2(8, 8));    

            // Choose a height for each of the smaller rectangles
            ChooseBag<int> buildingAddBag = new ChooseBag<int>(mapGenData.random, new ChooseBag<int>.BagElement(0.60f, 1), new ChooseBag<int>.BagElement(0.40f, 2));
            // Each drawn sub-rectangle with the height it got, so later rectangles can see which
            // heights their neighbours use.
            HashSet<RectWithZHeight> chosenRects = new HashSet<RectWithZHeight>();
            
            // Shrink each one by a random amount such that they *might* not intersect anymore
            foreach (Rect rect in intersectedRects)
            {
                // Each first-level piece is split again with the smaller 4x4 limit, and every
                // resulting sub-rectangle becomes one building block.
                List<Rect> intersectedRects2 = RectSplitter.Split(rect, new Vector2(4, 4));
                for (int i = 0; i < intersectedRects2.Count; i++)
                {
                    Rect r = intersectedRects2[i];
                    if (r.width <= 1)
                    {
                        r.width = 2;
                    }

                    if (r.height <= 1)
                    {
                        r.height = 2;
                    }
                    
                    // Only the minimum edges move inward, by 1 or 2 tiles with equal chance. The
                    // maximum edges stay put, so the space between neighbouring pieces is 1 or 2
                    // tiles wide (see DrawRect for a trace).
                    int shrinkBy = 2;
                    if (mapGenData.random.NextDouble() > 0.5f)
                    {
                        shrinkBy = 1;
                    }
                    // Rounding keeps every edge on whole tiles, so DrawRect's integer start and
                    // its float end bound line up with tile positions.
                    r.xMin = Mathf.Round(intersectedRects2[i].xMin + shrinkBy);
                    r.yMin = Mathf.Round(intersectedRects2[i].yMin + shrinkBy);
                    r.xMax = Mathf.Round(intersectedRects2[i].xMax);
                    r.yMax = Mathf.Round(intersectedRects2[i].yMax);

                    int height = buildingAddBag.Choose();
                    if (height != -1 || mapGenData.random.Next() < 0.25f)
                    {
                        // Check above a specific height
                        HashSet<int> alreadyUsedHeights = new HashSet<int>();
                        foreach (RectWithZHeight addedRect in chosenRects)
                        {
                            // Two rectangles count as neighbours when their centres are closer
                            // than the sum of their larger sides. This is a loose test that also
                            // catches some that don't touch. Example: a 4x6 and a 5x3 rectangle
                            // are neighbours when their centres are less than 6 + 5 = 11 apart.
                            if (Vector2.Distance(addedRect.center, r.center) < Mathf.Max(r.height, r.width) + Mathf.Max(addedRect.rect.height, addedRect.rect.width))
                            {
                                alreadyUsedHeights.Add(addedRect.zHeight);
                            }
                        }

                        // Re-rolls only when fewer than three distinct heights are nearby. It
                        // stops at the first draw no neighbour uses; if none turns up in 100
                        // tries, the last draw is kept.
                        if (alreadyUsedHeights.Count < 3)
                        {
                            // If not above, keep trying until it is
                            for (int attempt = 0; attempt < 100; attempt++)
                            {
                                if (!alreadyUsedHeights.Contains(height))
                                {
                                    break;
                                }
                                height = buildingAddBag.Choose();
                            }   
                        }
                    }
                    
                    // The rectangle is recorded only after it is drawn, so each choice sees
                    // earlier rectangles only.
                    DrawRect(ref mapGenData, r, Type.Concrete, height);

                    chosenRects.Add(new RectWithZHeight() { rect = r, zHeight = height });
                }
            }

            // Streets in center of map
            Vector2Int centerPoint = new Vector2Int(mapGenData.random.Range(36, 44), mapGenData.random.Range(36, 44));
            // Width-2 streets run from the bottom edge (z = 0) and the left edge (x = 0) into a
            // junction near the centre. They cut through blocks drawn earlier at height 0, about
            // 90% Stone and 10% Wasteland, and leave ocean tiles and tiles GetTile returns as null
            // untouched.
            foreach (Vector2Int coord in CartesianUtils.DrawThickLine(new Vector2Int(centerPoint.x, 0), centerPoint, 2))
            {
                Tile t = mapGenData.GetTile(coord.x, coord.y);
                if (t != null && t.type != Type.DirtyOcean)
                {
                    mapGenData.SetTile(coord.x, coord.y, mapGenData.random.NextDouble() > 0.1f ? Type.Stone : Type.Wasteland, 0);
                }
            }
            foreach (Vector2Int coord in CartesianUtils.DrawThickLine(new Vector2Int(0, centerPoint.y), centerPoint, 2))
            {
                Tile t = mapGenData.GetTile(coord.x, coord.y);
                if (t != null && t.type != Type.DirtyOcean)
                {
                    mapGenData.SetTile(coord.x, coord.y, mapGenData.random.NextDouble() > 0.1f ? Type.Stone : Type.Wasteland, 0);
                }
            }

            // Thinner streets from the opposite edges
            centerPoint = new Vector2Int(mapGenData.random.Range(16, 24), mapGenData.random.Range(16, 24));
            // The second junction lies nearer the origin, with width-1 streets coming from the far
            // edges at MapSize. The null check skips any coordinate for which GetTile gives no
            // tile.
            foreach (Vector2Int coord in CartesianUtils.DrawThickLine(new Vector2Int(centerPoint.x, Config.GameConstants.MapSize), centerPoint, 1))
            {
                Tile t = mapGenData.GetTile(coord.x, coord.y);
                if (t != null && t.type != Type.DirtyOcean)
                {
                    mapGenData.SetTile(coord.x, coord.y, mapGenData.random.NextDouble() > 0.1f ? Type.Stone : Type.Wasteland, 0);
                }
            }
            foreach (Vector2Int coord in CartesianUtils.DrawThickLine(new Vector2Int(Config.GameConstants.MapSize, centerPoint.y), centerPoint, 1))
            {
                Tile t = mapGenData.GetTile(coord.x, coord.y);
                if (t != null && t.type != Type.DirtyOcean)
                {
                    mapGenData.SetTile(coord.x, coord.y, mapGenData.random.NextDouble() > 0.1f ? Type.Stone : Type.Wasteland, 0);
                }
            }

            // Skyscrapers around the centre, kept apart from each other
            Vector2Int mapCentre = new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2);
            List<Vector2Int> skyscraperPositions = new List<Vector2Int>();
            // Runs until five positions are accepted. A rejected point decrements i and retries,
            // so the count of accepted skyscrapers is always five.
            for (int i = 0; i < 5; i++)
            {
                // The radius is drawn from 12 to 29 tiles around the centre, and the point is
                // taken on that circle.
                Vector2Int point = CartesianUtils.GetRandomPointOnCircle(mapGenData.random.Range(12, 29), mapCentre, mapGenData.random);
                bool farEnough = true;
                foreach (Vector2Int existing in skyscraperPositions)
                {
                    // Each skyscraper must be at least 13 tiles from every one already placed.
                    if (Vector2.Distance(existing, point) < 13)
                    {
                        farEnough = false;
                        break;
                    }
                }

                if (!farEnough)
                {
                    i--;
                    continue;
                }

                // The 3x3 footprint extends toward +x and +z from the chosen point. It is
                // flattened to wasteland at height 0 and reserved so depots avoid it. The building
                // itself is queued at the footprint's low corner.
                for (int x = 0; x < 3; x++)
                {
                    for (int z = 0; z < 3; z++)
                    {
                        mapGenData.SetTile(point.x + x, point.y + z, Type.Wasteland, 0);
                        _buildingCoords.Add(new Vector2Int(point.x + x, point.y + z));
                    }
                }

                skyscraperPositions.Add(point);
                buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.SkyscraperShell, point.x, point.y));
            }

            // Generate radiation stores
            Vector2Int store1 = new Vector2Int(mapGenData.random.Range(4, 8), mapGenData.random.Range(16, 48));
            Vector2Int store2 = new Vector2Int(mapGenData.random.Range(56, 60), mapGenData.random.Range(16, 48));
            Vector2Int store3 = new Vector2Int(mapGenData.random.Range(16, 48), mapGenData.random.Range(52, 56));
            // The calls run in order, so later depots see the skyscrapers and earlier depots both
            // in buildingsToInstantiate and in _buildingCoords.
            CreateRadiationStore(ref mapGenData, ref buildingsToInstantiate, store1);
            CreateRadiationStore(ref mapGenData, ref buildingsToInstantiate, store2);
            CreateRadiationStore(ref mapGenData, ref buildingsToInstantiate, store3);
            
            // Runs after all footprints and streets are laid, so skyscraper and depot pads, block
            // seams and the wasteland part of the streets can each turn to Ash with a 50% chance.
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    Tile t = mapGenData.GetTile(x, z);
                    if (t.type == Type.Wasteland && mapGenData.random.NextDouble() > 0.5f)
                    {
                        t.type = Type.Ash;
                    }
                }
            }

            // Block grouping runs last so it sees the final concrete layout, after streets and
            // footprints have cut into the rectangles.
            List<HashSet<Tile>> buildingBlocks = GetBuildingBlocks(ref mapGenData);

            CreateRubbleAtCorners(ref mapGenData, ref buildingsToInstantiate, buildingBlocks);

            // Only the tile grid, the seed and the queued buildings are carried into the MapState.
            return new MapState(mapGenData.tiles, mapGenData.seed)
            {
                buildingsToInstantiateOnLoad = buildingsToInstantiate
            };
        }
        
        /// <summary>
        /// Places one broken depot with a 4x4 footprint spanning offsets -1 to +2 from location on
        /// each axis. The footprint is flattened to wasteland at height 0 and reserved in
        /// _buildingCoords.
        /// </summary>
        private void CreateRadiationStore(ref MapGenData mapGenData, ref List<MapState.BuildingInstantiationData> buildingsToInstantiate, Vector2Int location)
        {
            // Only the first building closer than 3 tiles triggers a move: a single diagonal jump
            // of 5 tiles in a random direction. The footprint is checked again after clamping.
            foreach (MapState.BuildingInstantiationData b in buildingsToInstantiate)
            {
                // If there is just too much around already, then look into a new area
                if (Vector2.Distance(new Vector2(b.x, b.z), location) < 3)
                {
                    location += new Vector2Int(mapGenData.random.Value() > 0.5f ? -5 : 5, mapGenData.random.Value() > 0.5f ? -5 : 5);
                    break;
                }
            }
            
            // The clamp keeps the 4x4 footprint on the map: x runs from 2 to Size - 3, so the
            // footprint spans 1 to Size - 1. Example: location.x 0 clamps to 2, giving footprint
            // columns 1 to 4.
            location = new Vector2Int(UnityEngine.Mathf.Clamp(location.x, 2, mapGenData.Size - 3), UnityEngine.Mathf.Clamp(location.y, 2, mapGenData.Size - 3));

            // Keeps jumping 5 tiles diagonally in a random direction and re-clamping until no tile
            // in the footprint is reserved. There is no cap on tries.
            while (FootprintOverlaps(location))
            {
                location += new Vector2Int(mapGenData.random.Value() > 0.5f ? -5 : 5, mapGenData.random.Value() > 0.5f ? -5 : 5);
                location = new Vector2Int(UnityEngine.Mathf.Clamp(location.x, 2, mapGenData.Size - 3), UnityEngine.Mathf.Clamp(location.y, 2, mapGenData.Size - 3));
            }
            
            for (int x = -1; x < 3; x++)
            {
                for (int z = -1; z < 3; z++)
                {
                    _buildingCoords.Add(new Vector2Int(location.x + x, location.y + z));
                    mapGenData.SetTile(location.x + x, location.y + z, Type.Wasteland, 0);
                }
            }

            
            // Queued at location itself, which is one tile in from the footprint's low corner on
            // each axis.
            buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.RadioactiveDepotBroken, location.x, location.y));
        }

        /// <summary>
        /// Checks the same 4x4 window CreateRadiationStore claims and returns on the first reserved
        /// tile. Only skyscraper and depot coordinates are reserved, so concrete blocks and streets
        /// never count as overlap.
        /// </summary>
        private bool FootprintOverlaps(Vector2Int location)
        {
            for (int x = -1; x < 3; x++)
            {
                for (int z = -1; z < 3; z++)
                {
                    if (_buildingCoords.Contains(new Vector2Int(location.x + x, location.y + z)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Runs ten rounds. Each round computes every push from the positions at the start of that
        /// round, then moves all rectangles, so list order does not change the result. The
        /// dictionary is keyed by Rect value, so equal rectangles share one entry.
        /// </summary>
        private void SolveRectEquilibrium(ref List<Rect> rects)
        {
            int maxRuns = 10;
            for (int i = 0; i < maxRuns; i++)
            {
                Dictionary<Rect, Vector2> pushVectors = new Dictionary<Rect, Vector2>();
                foreach (Rect rect in rects)
                {
                    if (!pushVectors.ContainsKey(rect))
                    {
                        pushVectors.Add(rect, CalculatePushVector(rects, rect));
                    }
                }
            
                for (int j = 0; j < rects.Count; j++)
                {
                    // Rect is a struct, so the list element is copied, moved and written back.
                    Rect rect = new Rect(rects[j]);
                    rect.center += pushVectors[rects[j]];
                    rects[j] = rect;
                }
            }
        }
            
        /// <summary>
        /// Builds a ring of points 10 tiles outside the map: every (x, z) from -10 to MapSize + 9
        /// that lies on that square's edge. Starting from rect.center, it adds 0.5/distance toward
        /// each other rectangle and 2/distance away from each border point. It returns center minus
        /// that total, which is the negated sum, so applying it moves the rectangle opposite to
        /// those terms.
        /// </summary>
        private Vector2 CalculatePushVector(List<Rect> rects, Rect rect)
        {
            Vector2 pushVector = rect.center;
            List<Vector2> mapBorders = new List<Vector2>();
            int mapBorderWallRad = 10;
            for (int x = -mapBorderWallRad; x < Config.GameConstants.MapSize + mapBorderWallRad; x++)
            {
                for (int z = -mapBorderWallRad; z < Config.GameConstants.MapSize + mapBorderWallRad; z++)
                {
                    if (x == -mapBorderWallRad || z == -mapBorderWallRad || x == Config.GameConstants.MapSize + mapBorderWallRad - 1 || z == Config.GameConstants.MapSize + mapBorderWallRad - 1)
                    {
                        mapBorders.Add(new Vector2(x, z));
                        // Debug.DrawLine lines show only in the editor scene view and last 10
                        // seconds.
                        Debug.DrawLine(new Vector3(x, 0, z), new Vector3(x, 0, z) + Random.insideUnitCircle.ToVector3XZ() * 0.1f, Color.green, 10);
                    }
                }
            }

            foreach (Rect other in rects)
            {
                if (other == rect)
                {
                    continue;
                }

                float distance = Vector2.Distance(rect.center, other.center);
                pushVector = pushVector + (other.center - rect.center).normalized * (1 / distance) * 0.5f;
            }

            foreach (Vector2 border in mapBorders)
            {
                float distance = Vector2.Distance(rect.center, border);
                pushVector = pushVector + (rect.center - border).normalized * (1 / distance) * 2;
            }
                
            Debug.DrawLine(rect.center.ToVector3XZ(), pushVector.ToVector3XZ(), Color.red, 10);
            Debug.DrawLine(rect.center.ToVector3XZ(), rect.center.ToVector3XZ() + Random.insideUnitCircle.ToVector3XZ() * 0.1f, Color.yellow, 10);
            return rect.center - pushVector;
        }

        /// <summary>
        /// Fills from one tile before the rounded minimum corner up to but not including x + width.
        /// That first row and column become a wasteland seam at height 0, and the rest gets type
        /// and height. Example: r.x 10 with width 6 covers x 9 to 15, with 9 as seam. A neighbour
        /// ending at 8 leaves column 8 untouched, so blocks end up 2 tiles apart, or 1 tile when
        /// the shrink was 1.
        /// </summary>
        private void DrawRect(ref MapGenData mapGenData, Rect r, Type type, int height)
        {
            int originalStartX = UnityEngine.Mathf.RoundToInt(r.x) - 1;
            int originalStartY = UnityEngine.Mathf.RoundToInt(r.y) - 1;
            
            for (int x = originalStartX; x < r.x + r.width; x++)
            {
                for (int z = originalStartY; z < r.y + r.height; z++)
                {
                    // Row 0 and column 0 are never written, so tiles there keep what earlier steps
                    // set.
                    if (x == 0 || z == 0)
                    {
                        continue;
                    }

                    if (_buildingCoords.Contains(new Vector2Int(x, z)))
                    {
                        continue;
                    }
                    
                    Tile t = mapGenData.GetTile(x, z);
                    if (t != null && t.type != Type.DirtyOcean)
                    {
                        if (x == originalStartX || z == originalStartY )
                        {
                            mapGenData.SetTile(x, z, Type.Wasteland, 0);
                        }
                        else
                        {
                            mapGenData.SetTile(x, z, type, height);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes only the outline: four DrawLine edges between the rounded corners, each setting
        /// type and height. Unlike DrawRect, it does not check for ocean or reserved tiles.
        /// </summary>
        private void DrawRectEmpty(ref MapGenData mapGenData, Rect r, Type type, int height)
        {
            Vector2Int start = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y));
            Vector2Int end = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y));
            Vector2Int start2 = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y + r.height));
            Vector2Int end2 = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y + r.height));
            
            foreach (Vector2Int coord in CartesianUtils.DrawLine(start, end))
            {
                mapGenData.SetTile(coord.x, coord.y, type, height);
            }
                    
            foreach (Vector2Int coord in CartesianUtils.DrawLine(start, start2))
            {
                mapGenData.SetTile(coord.x, coord.y, type, height);
            }
                    
            foreach (Vector2Int coord in CartesianUtils.DrawLine(end2, start2))
            {
                mapGenData.SetTile(coord.x, coord.y, type, height);
            }
                    
            foreach (Vector2Int coord in CartesianUtils.DrawLine(end2, end))
            {
                mapGenData.SetTile(coord.x, coord.y, type, height);
            }
        }
        
        private void DrawRectDebug(Rect r, Color c)
        {
            Vector2Int start = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y));
            Vector2Int end = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y));
            Vector2Int start2 = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y + r.height));
            Vector2Int end2 = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y + r.height));

            // Shifts the lines by -0.5 on x and z, relative to the integer tile coordinates.
            Vector3 offset = new Vector3(-0.5f, 0, -0.5f);
            
            Debug.DrawLine(start.ToVector3XZ() + offset, end.ToVector3XZ() + offset, c, 10);
            Debug.DrawLine(start.ToVector3XZ() + offset, start2.ToVector3XZ() + offset, c, 10);
            Debug.DrawLine(end2.ToVector3XZ() + offset, start2.ToVector3XZ() + offset, c, 10);
            Debug.DrawLine(end2.ToVector3XZ() + offset, end.ToVector3XZ() + offset, c, 10);
        }
        
        /// <summary>
        /// Clips subtrahend to minuend, then yields up to four pieces covering the rest: a
        /// full-width strip above, strips left and right of the clipped area, and a full-width
        /// strip below. Example: (0,0,10,10) minus (3,4,2,2) yields (0,0,10,4), (0,4,3,2),
        /// (5,4,5,2) and (0,6,10,4).
        /// </summary>
        public static IEnumerable<Rectangle> Subtract(Rectangle minuend, Rectangle subtrahend) {
            // Intersect changes only this by-value copy. When nothing overlaps, it becomes
            // Rectangle.Empty, with all fields zero.
            subtrahend.Intersect(minuend);

            // Nothing is getting subtracted.
            if ((subtrahend.Width | subtrahend.Height) == 0) {
                yield return minuend;
                yield break;
            }

            // Top
            int delta = subtrahend.Top - minuend.Top;
            if (delta > 0) {
                yield return new Rectangle(
                    minuend.Left,
                    minuend.Top,
                    minuend.Width,
                    delta);
            }

            // Left
            delta = subtrahend.Left - minuend.Left;
            if (delta > 0) {
                yield return new Rectangle(
                        minuend.Left,
                        subtrahend.Top,
                        delta,
                        subtrahend.Height);
            }

            // Right
            delta = minuend.Right - subtrahend.Right;
            if (delta > 0) {
                yield return new Rectangle(
                    subtrahend.Right,
                    subtrahend.Top,
                    delta,
                    subtrahend.Height);
            }

            // Bottom
            delta = minuend.Bottom - subtrahend.Bottom;
            if (delta > 0) {
                yield return new Rectangle(
                    minuend.Left,
                    subtrahend.Bottom,
                    minuend.Width,
                    delta);
            }
        }
        
        /// <summary>
        /// Unity's Overlaps needs an overlap with positive area, so rectangles that only share an
        /// edge return false with area left at all zero. Example: (0,0,4,4) and (2,1,4,4) give area
        /// (2,1,2,3).
        /// </summary>
        public static bool RectIntersection(Rect r1, Rect r2, out Rect area)
        {
            area = new Rect();
            if (r2.Overlaps(r1)) {
                float xIntersect = Mathf.Min(r1.xMax, r2.xMax);
                float xIntersect2 = Mathf.Max(r1.xMin, r2.xMin);
                float yIntersect = Mathf.Min(r1.yMax, r2.yMax);
                float yIntersect2 = Mathf.Max(r1.yMin, r2.yMin);
                
                // With a real overlap, the max of the mins is never larger than the min of the
                // maxes, so Min picks the intersection's low corner.
                area.x = Mathf.Min(xIntersect, xIntersect2);
                area.y = Mathf.Min(yIntersect, yIntersect2);
                area.width = Mathf.Max(0, xIntersect - xIntersect2);
                area.height = Mathf.Max(0, yIntersect - yIntersect2);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks every corner tile of every block and decides whether to chip a 2x2 piece or a
        /// single tile. A 2x2 chip is allowed only when neither in-block neighbour is a corner and
        /// the diagonal tile inside the corner is in the block and not a corner. Lowered tiles drop
        /// one height level and queue a Rubble building of size 2 or 1.
        /// </summary>
        private void CreateRubbleAtCorners(ref MapGenData mapGenData, ref List<MapState.BuildingInstantiationData> buildingsToInstantiate, List<HashSet<Tile>> buildingBlocks)
        {
            foreach (HashSet<Tile> @set in buildingBlocks)
            {
                // The block's centre of mass serves only as the start of the debug lines.
                Vector3 com = GetCoM(@set);
                foreach (Tile tile in @set)
                {
                    if (!IsCorner(ref mapGenData, tile, @set, out List<Tile> inSet))
                    {
                        continue;
                    }

                    bool valid = true;
                    Vector2Int checkOther = Vector2Int.zero;
                    foreach (Tile t in inSet)
                    {
                        if (IsCorner(ref mapGenData, t, @set, out _))
                        {
                            valid = false;
                            break;
                        }
                            
                        // A neighbour in the same column supplies z and one in the same row
                        // supplies x, so checkOther ends up as the diagonal tile inside the
                        // corner.
                        if (t.x == tile.x)
                        {
                            checkOther.y = t.z;
                        }
                        else if (t.z == tile.z)
                        {
                            checkOther.x = t.x;
                        }
                    }

                    Tile checkOtherTile = mapGenData.GetTile(checkOther.x, checkOther.y);
                    if (checkOtherTile)
                    {
                        if (!@set.Contains(checkOtherTile))
                        {
                            valid = false;
                        }
                        else if (IsCorner(ref mapGenData, checkOtherTile, @set, out _))
                        {
                            valid = false;
                        }
                    }

                    if (valid)
                    {
                        // Only a corner whose x and z are no larger than its three partners
                        // qualifies. The 2x2 is written toward +x and +z from it, so this keeps
                        // the chip inside the block.
                        if (tile.x > checkOtherTile.x || tile.x > inSet[0].x || tile.x > inSet[1].x)
                        {
                            valid = false;
                        }

                        if (tile.z > checkOtherTile.z || tile.z > inSet[0].z || tile.z > inSet[1].z)
                        {
                            valid = false;
                        }
                    }
                        
                    if (valid)
                    {
                        // A 40% chance for a 2x2 chip.
                        if (mapGenData.random.Value() < 0.4f)
                        {
                            Debug.DrawLine(com, new Vector3(tile.x, tile.height, tile.z), Color.blue, 20);
                            int h = tile.height;
                            for (int x = 0; x <= 1; x++)
                            {
                                for (int z = 0; z <= 1; z++)
                                {
                                    mapGenData.SetTile(tile.x + x, tile.z + z, Type.Concrete, h - 1);
                                }
                            }

                            if (mapGenData.IsWithinBounds(tile.x, tile.z))
                            {
                                buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, tile.x, tile.z, 2));
                            }
                        }
                    }
                    else
                    {
                        // Rubble
                        if (mapGenData.random.Value() < 0.5f)
                        {
                            Debug.DrawLine(com, new Vector3(tile.x, tile.height, tile.z), Color.red, 20);
                            int h = tile.height;
                            mapGenData.SetTile(tile.x, tile.z, Type.Concrete, h - 1);
                            if (mapGenData.IsWithinBounds(tile.x, tile.z))
                            {
                                buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, tile.x, tile.z, 1));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when exactly two 4-neighbours are in the set, two are outside, and the two
        /// inside lie on different axes. Example: a block's lower-left tile has right and up inside
        /// and left and down outside, so it is a corner. A tile in a one-wide strip has its in-set
        /// neighbours on one line, so it is not.
        /// </summary>
        private bool IsCorner(ref MapGenData mapGenData, Tile tile, HashSet<Tile> set, out List<Tile> inSet)
        {
            int inSetCount = 0;
            int outSetCount = 0;
            inSet = new List<Tile>();
            foreach (Tile n in tile.Get4Neighbours(mapGenData.tiles))
            {
                if (set.Contains(n))
                {
                    inSetCount++;
                    inSet.Add(n);
                }
                else
                {
                    outSetCount++;
                }
            }

            if (inSetCount == 2)
            {
                if (inSet[0].x == inSet[1].x || inSet[0].z == inSet[1].z)
                {
                    return false;
                }
            }

            if (inSetCount == 2 && outSetCount == 2)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// For heights 0, 1 and 2 in turn, collects the concrete tiles at exactly that height and
        /// splits them into 4-connected groups. Touching blocks of different heights stay separate,
        /// and tiles at other heights are left out. The result is ordered by height.
        /// </summary>
        private List<HashSet<Tile>> GetBuildingBlocks(ref MapGenData mapGenData)
        {
            List<HashSet<Tile>> blockSets = new List<HashSet<Tile>>();
            for (int h = 0; h <= 2; h++)
            {
                HashSet<Tile> set = new HashSet<Tile>();
                
                Tile[,] tiles = mapGenData.tiles;
                int i = tiles.GetUpperBound(0);
                int j = tiles.GetUpperBound(1);

                for (int x = tiles.GetLowerBound(0); x <= i; x++)
                {
                    for (int z = tiles.GetLowerBound(1); z <= j; z++)
                    {
                        Tile t = tiles[x, z];
                        if (t.type.IsConcrete() && t.height == h)
                        {
                            set.Add(t);
                        }
                    }
                }

                foreach (HashSet<Tile> block in GetContiguousBlocks(ref mapGenData, set))
                {
                    blockSets.Add(block);
                }
            }
            
            return blockSets;
        }
        
        /// <summary>
        /// Resets the visited set, then seeds a fill from each tile not yet visited, so every tile
        /// lands in exactly one returned set. An empty input gives an empty list.
        /// </summary>
        public List<HashSet<Tile>> GetContiguousBlocks(ref MapGenData mapGenData, HashSet<Tile> set)
        {
            List<HashSet<Tile>> sets = new List<HashSet<Tile>>();
            _floodedTiles = new HashSet<Tile>();
            foreach (Tile t in set)
            {
                if (!_floodedTiles.Contains(t))
                {
                    _currentFlood = new HashSet<Tile>();
                    FloodFill(ref mapGenData, t, set);
                    sets.Add(_currentFlood);
                }
            }

            return sets;
        }

        /// <summary>
        /// Recursive, so the call depth grows with block size. A neighbour is followed only if it
        /// exists, is unvisited and is in the set. The order is up, down, left, right.
        /// </summary>
        private void FloodFill(ref MapGenData mapGenData, Tile t, HashSet<Tile> set)
        {
            _currentFlood.Add(t);
            _floodedTiles.Add(t);
            Tile up = mapGenData.GetTile(t.x, t.z + 1);
            if (up != null && !_floodedTiles.Contains(up) && !_currentFlood.Contains(up) && set.Contains(up))
            {
                FloodFill(ref mapGenData, up, set);
            }

            Tile down = mapGenData.GetTile(t.x, t.z - 1);
            if (down != null && !_floodedTiles.Contains(down) && !_currentFlood.Contains(down) && set.Contains(down))
            {
                FloodFill(ref mapGenData, down, set);
            }
                    
            Tile left = mapGenData.GetTile(t.x - 1, t.z);
            if (left != null && !_floodedTiles.Contains(left) && !_currentFlood.Contains(left) && set.Contains(left))
            {
                FloodFill(ref mapGenData, left, set);
            }
                    
            Tile right = mapGenData.GetTile(t.x + 1, t.z);
            if (right != null && !_floodedTiles.Contains(right) && !_currentFlood.Contains(right) && set.Contains(right))
            {
                FloodFill(ref mapGenData, right, set);
            }
        }

        /// <summary>
        /// The average of (x, height, z) over the set. An empty set divides zero by zero, giving
        /// NaN components.
        /// </summary>
        private Vector3 GetCoM(HashSet<Tile> set)
        {
            Vector3 v = Vector3.zero;
            float count = 0;
            foreach (Tile tile in @set)
            {
                v += new Vector3(tile.x, tile.height, tile.z);
                count++;
            }

            return v / count;
        }

        /// <summary>
        /// Pairs a block rectangle with the height it was drawn at. Equality and hashing use both
        /// fields, so chosenRects treats only identical rectangle-and-height pairs as duplicates.
        /// </summary>
        [System.Serializable]
        public struct RectWithZHeight
        {
            public Rect rect;
            public int zHeight;
            public Vector2 center => rect.center;

            public bool Equals(RectWithZHeight other)
            {
                return rect.Equals(other.rect) && zHeight == other.zHeight;
            }

            public override bool Equals(object obj)
            {
                return obj is RectWithZHeight other && Equals(other);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Multiplying by 397 before XOR keeps rectangles with swapped hash parts
                    // apart. unchecked lets the multiplication wrap instead of throwing.
                    return (rect.GetHashCode() * 397) ^ zHeight;
                }
            }
        }
    }
}
