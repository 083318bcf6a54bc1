/*
 * Builds a procedural city map as a MapState from a seeded MapGenData. The grid starts as dirty
 * ocean, then jittered chunks are carved into concrete blocks at heights -1, 0 or 1. Craters, a
 * shore strip, bays, hills, pillars, radiation stores and rubble are then stamped on top in a
 * fixed order, and later stamps overwrite earlier tiles except where DrawRect skips reserved
 * coordinates. Reservations live in the instance field _buildingCoords, which is reset on each
 * GenerateMap call, and queued buildings collect in one list handed to the returned MapState. The
 * flood-fill helpers share two instance fields and are entered through GetContiguousBlocks, while
 * the rect solver and rect arithmetic helpers do not touch the map.
 */
using System;
using System.Collections.Generic;
using Config;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Rectangle = System.Drawing.Rectangle;
using Type = Model.Type;

namespace MapGeneration.Generators
{
    public class CityGenerator : IGenerator
    {
        /// <summary>
        /// Pairs a rectangle with the elevation it was drawn at. Value equality over both fields
        /// lets GenerateMap keep these in a HashSet, where an identical rect at the same height is
        /// stored only once.
        /// </summary>
        [Serializable]
        public struct RectWithZHeight
        {
            public Rect    rect;
            public int     zHeight;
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
                    // Multiplies the rect hash by 397 before folding in the height so the two
                    // fields mix. unchecked lets the product wrap rather than throw if the build
                    // enables overflow checking.
                    return (rect.GetHashCode() * 397) ^ zHeight;
                }
            }
        }

        /// <summary>
        /// Tiles reserved by pillars and radiation stores in the current GenerateMap run; DrawRect
        /// leaves them untouched. It is recreated at the start of each run, so reservations never
        /// carry over from one map to the next.
        /// </summary>
        private HashSet<Vector2Int> _buildingCoords;

        public MapState GenerateMap(GameState gameState)
        {
            MapGenData mapGenData = new MapGenData(GameConstants.MapSize);
            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState, false);
            var buildingsToInstantiate = new List<MapState.BuildingInstantiationData>();

            // Baseline sea-floor elevation. The shore strip's first four rows and the bays use one
            // below this, -3.
            int concreteStartingHeight = -2;
            _buildingCoords = new HashSet<Vector2Int>();
            // Fill with ocean at baseline
            for (int x = 0; x < GameConstants.MapSize; x++)
            {
                for (int y = 0; y < GameConstants.MapSize; y++)
                {
                    mapGenData.SetTile(x, y, Type.DirtyOcean, concreteStartingHeight);
                    // Clears the obstacle flags left by ObstacleCreator across the whole grid;
                    // bays and hills set their own flags again later.
                    mapGenData.obstacles[x, y].isObstacle = false;
                }
            }

            // Pour buildings in with some overlap

            // First, a 8x8 array, split it into a 4x4 array of 16 cells
            List<Rect> chunkyRects = RectSplitter.Split(new Rect(Vector2.zero, new Vector2(GameConstants.MapSize, GameConstants.MapSize)), new Vector2(8, 8));
            // ChunkyRectArray       
            //     |-----|-----|-----|-----|
            //     |     |     |     |     |
            //     | 0,0 | 0,1 | 0,2 | 0,3 |
            //     |     |     |     |     |
            //     |-----|-----|-----|-----|
            //     |     |     |     |     |
            //     | 1,0 | 1,1 | 1,2 | 1,3 |
            //     |     |     |     |     |
            //     |-----|-----|-----|-----|
            //     |     |     |     |     |
            //     | 2,0 | 2,1 | 2,2 | 2,3 |
            //     |     |     |     |     |
            //     |-----|-----|-----|-----|
            //     |     |     |     |     |
            //     | 3,0 | 3,1 | 3,2 | 3,3 |
            //     |     |     |     |     |
            //     |-----|-----|-----|-----|
            // Arrange the chunks so they don't form uniform lines (wobble them around a bit)
            // Each chunk is moved by up to one tile in a random direction. Repeat this n times and all chunks will be uneven.
            // Now, repeat this n times so chunks interleave with each other
            for (int archOffIterations = 0; archOffIterations < 5; archOffIterations++)
            {
                for (int i = 0; i < chunkyRects.Count; i++)
                {
                    Rect chunkyRect = chunkyRects[i];
                    // Each of the 5 passes moves every chunk by one random step per axis, so
                    // displacements add up across passes. Chunks can drift past the map edge or
                    // overlap their neighbours, which is what breaks up the straight grid lines.
                    chunkyRect.position += new Vector2(mapGenData.random.Range(-1, 2), mapGenData.random.Range(-1, 2));
                    chunkyRects[i] = chunkyRect;
                }
            }

            // Now foreach of the chunks, do the same algorithm we did to the whole canvas but with smaller cells
            ChooseBag<int> buildingSelector = new ChooseBag<int>(mapGenData.random,
                             new ChooseBag<int>.BagElement(0.7f, -1),
                             new ChooseBag<int>.BagElement(0.2f, 0),
                             new ChooseBag<int>.BagElement(0.1f, 1));
                          
            // buildingSelector above picks -1 with weight 0.7, 0 with 0.2 and 1 with 0.1. Every
            // placed sub-rect is recorded here with its final height so later rects can steer away
            // from nearby heights; the order in which chunks are visited therefore decides which
            // rect picks first.
            HashSet<RectWithZHeight> allRectsWithHeight = new HashSet<RectWithZHeight>();
            foreach (Rect chunkyRect in chunkyRects)
            {
                // Split it into a 4x4 grid that contains 4 shorter but wider rects
                List<Rect> shortWideRectArray = RectSplitter.Split(chunkyRect, new Vector2(4, 4));

                // Foreach shortWideRect:
                for (var i = 0; i < shortWideRectArray.Count; i++)
                {
                    Rect shortWideRect = shortWideRectArray[i];
                    if (shortWideRect.width <= 1)
                    {
                        shortWideRect.width = 2;
                    }

                    if (shortWideRect.height <= 1)
                    {
                        shortWideRect.height = 2;
                    }

                    // Set topleft, offset by +1
                    int offset = 0;
                    if (mapGenData.random.NextDouble() < 1)
                    {
                        offset = 1;
                    }

                    // Setting xMin or yMin on a Unity Rect keeps the opposite edge and resizes the
                    // rect. The min edge is shifted by offset and rounded, while the max edge is
                    // only rounded. With offset 1, a rect with xMin 8.4 and xMax 12.6 becomes xMin
                    // 9 and xMax 13, width 4, leaving a one-tile gap to the neighbour on its low
                    // side.
                    shortWideRect.xMin = Mathf.Round(shortWideRectArray[i].xMin + offset);
                    shortWideRect.yMin = Mathf.Round(shortWideRectArray[i].yMin + offset);
                    // Set bottomright
                    shortWideRect.xMax = Mathf.Round(shortWideRectArray[i].xMax);
                    shortWideRect.yMax = Mathf.Round(shortWideRectArray[i].yMax);

                    // Pick a random height from -1, 0, 1 (ocean, normal, skyscraper)
                    int buildingHeight = buildingSelector.Choose();
                    // The neighbour check runs for any non-ocean pick and for ocean picks that
                    // pass the second random test. Other ocean picks keep -1 and are drawn as they
                    // are.
                    if (buildingHeight != -1 || mapGenData.random.Next() < 0.25)
                    {
                        HashSet<int> foundHeights = new HashSet<int>();

                        // For each existing rect, if the distance between the new rect's center and the existing rect is less than the (largest side of the new rect + largest side of the existing rect), then add the existing rect's height to the selected heights
                        foreach (RectWithZHeight maybeOverlap in allRectsWithHeight)
                        {
                            // Two rects count as near when their centres are closer than the sum
                            // of their longest sides. This loose test also catches rects that do
                            // not touch; for example, a 4x2 and a 3x3 rect count as near if their
                            // centres are under 7 apart.
                            float dist = Vector2.Distance(maybeOverlap.center, shortWideRect.center);
                            float maxSide = Mathf.Max(shortWideRect.height, shortWideRect.width);
                            if (dist < maxSide + Mathf.Max(maybeOverlap.rect.height, maybeOverlap.rect.width))
                            {
                                foundHeights.Add(maybeOverlap.zHeight);
                            }
                        }

                        // If fewer than 3 elevations are nearby, pick again until the height differs from its neighbours (or 100 iter)
                        if (foundHeights.Count < 3)
                        {
                            // Only three heights exist, so fewer than three distinct neighbour
                            // heights guarantees at least one free value. The reroll draws from
                            // the same weighted bag until it lands on a free value, giving up
                            // after 100 draws and keeping the last pick. For example, neighbours
                            // at -1 and 0 leave only 1, which each draw hits 10% of the time. When
                            // all three heights are nearby, the first pick stands.
                            for (int tries = 0; tries < 100; tries++)
                            {
                                if (!foundHeights.Contains(buildingHeight))
                                {
                                    break;
                                }

                                buildingHeight = buildingSelector.Choose();
                            }
                        }
                    }

                    // Every sub-rect is drawn as Concrete, including those at height -1. DrawRect
                    // skips column and row 0 and any reserved coordinate, though nothing is
                    // reserved yet at this stage.
                    DrawRect(ref mapGenData, shortWideRect, Type.Concrete, buildingHeight);
                    allRectsWithHeight.Add(new RectWithZHeight
                    {
                        rect = shortWideRect,
                        zHeight = buildingHeight,
                    });
                }
            }

            // Crater base points come from fixed coordinate windows, are jittered a second time,
            // and get a radius drawn from Range(3, 6). CreateCrater turns that radius into stepped
            // depths.
            Vector2Int craterPos = new Vector2Int(mapGenData.random.Range(36, 44), mapGenData.random.Range(36, 44));
            // Random offset around craterPos
            CreateCrater(ref mapGenData, craterPos + new Vector2Int(mapGenData.random.Range(-4, 4), mapGenData.random.Range(-4, 4)),
                mapGenData.random.Range(3, 6));
            craterPos = new Vector2Int(mapGenData.random.Range(16, 24), mapGenData.random.Range(16, 24));
            // Random offset around craterPos
            CreateCrater(ref mapGenData, craterPos + new Vector2Int(mapGenData.random.Range(-4, 4), mapGenData.random.Range(-4, 4)),
                mapGenData.random.Range(3, 6));

            // Rewrites the low-y edge after the city pass: rows 0 to 3 drop to -3 and rows 4 to 7
            // return to baseline -2. This erases any blocks or crater tiles there, so the map
            // opens onto water along that side.
            for (int x = 0; x < GameConstants.MapSize; x++)
            {
                for (int y = 0; y < GameConstants.MapSize; y++)
                {
                    if (y < 4)
                    {
                        // Fill 4 blocks of water deep with dirty ocean lake
                        mapGenData.SetTile(x, y, Type.DirtyOcean, concreteStartingHeight - 1);
                    }
                    else if (y < 8)
                    {
                        // Fill 4 blocks of water deep with dirty ocean lake
                        mapGenData.SetTile(x, y, Type.DirtyOcean, concreteStartingHeight);
                    }
                }
            }

            // Bays are carved after the shore rows so their ellipses deepen that strip, and they
            // mark their tiles as obstacles. Hills do the same near the opposite edge.
            GenerateBays(ref mapGenData, concreteStartingHeight - 1);
            GenerateHills(ref mapGenData);

            // A central crater of radius 6 gives rings at -3, -4 and -5. It is drawn after the
            // bays and hills so they cannot overwrite the centre, where the water recycler station
            // is queued at the end.
            CreateCrater(ref mapGenData, new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2), 6);

            // Create pillars surrounding the map
            List<Vector2Int> pillars = new List<Vector2Int>();
            // Keeps going until five pillars are accepted; a rejected candidate undoes the
            // increment, so it does not use up one of the five. Candidates lie on a circle of
            // random radius around the centre and must be at least 13 tiles from each pillar
            // already placed.
            for (int pillarAttempts = 0; pillarAttempts < 5; pillarAttempts++)
            {
                Vector2Int candidatePos = CartesianUtils.GetRandomPointOnCircle(mapGenData.random.Range(12, 29), new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2), mapGenData.random);
                bool tooNear = false;
                foreach (Vector2Int existingPillar in pillars)
                {
                    if (Vector2.Distance(existingPillar, candidatePos) < 13f)
                    {
                        tooNear = true;
                        break;
                    }
                }

                if (tooNear)
                {
                    pillarAttempts--;
                    continue;
                }

                for (int xOff = 0; xOff < 3; xOff++)
                {
                    for (int yOff = 0; yOff < 3; yOff++)
                    {
                        // Each pillar claims a 3x3 footprint running from the candidate point
                        // toward +x and +y. The tiles become ocean at -1 with concreteHeight
                        // forced to -99, and they are reserved so later DrawRect calls, such as
                        // the store rocks and the fire hut platform, skip them.
                        mapGenData.SetTile(candidatePos.x + xOff, candidatePos.y + yOff, Type.DirtyOcean, -1);
                        mapGenData[candidatePos.x + xOff, candidatePos.y + yOff].concreteHeight = -99;
                        _buildingCoords.Add(new Vector2Int(candidatePos.x + xOff, candidatePos.y + yOff));
                    }
                }
                pillars.Add(candidatePos);
                // The skyscraper is anchored at the footprint's minimum corner, not at its middle.
                buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Skyscraper, candidatePos.x, candidatePos.y));
            }
            
            // 3x Random 2x2 Radiation Stores
            
            // Left most store with y range bounds of 16 and 48 so they aren't impeeded on by the hills
            CreateRadiationStore(ref mapGenData, ref buildingsToInstantiate, new Vector2Int(mapGenData.random.Range(4, 8), mapGenData.random.Range(16, 48)));
            // Right most store
            CreateRadiationStore(ref mapGenData, ref buildingsToInstantiate, new Vector2Int(mapGenData.random.Range(56, 60), mapGenData.random.Range(16, 48)));
            // The middle store is up high, out of the way.
            CreateRadiationStore(ref mapGenData, ref buildingsToInstantiate, new Vector2Int(mapGenData.random.Range(16, 48), mapGenData.random.Range(52, 56)));

            // Add in another structure to the east of the starting point.
            var fireHutPlat = new Rect(16, 7, 3, 2);
            // Drawn after the pillars and stores, so reserved tiles inside it keep their earlier
            // content. Otherwise it covers x 16 to 18 and y 7 to 8 at height 1.
            DrawRect(ref mapGenData, fireHutPlat, Type.Concrete, 1);

            // Place a rubble where there are concrete corners (with some randomness)
            List<HashSet<Tile>> buildingBlocks = GetBuildingBlocks(ref mapGenData);
            // Blocks are collected after all terrain edits, so craters, the shore strip and the
            // pillars have already split the city into separate regions before corners are
            // searched.
            CreateRubbleAtCorners(ref mapGenData, ref buildingsToInstantiate, buildingBlocks);

            buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.WaterRecyclerStation, mapGenData.Size / 2, mapGenData.Size / 2));
            return new MapState(mapGenData.tiles, mapGenData.seed) { buildingsToInstantiateOnLoad = buildingsToInstantiate };
        }

        /// <summary>
        /// Stamps concentric filled circles, shrinking the radius by 2 and sinking one level per
        /// pass. The largest circle goes first so each smaller one overwrites the middle of the
        /// last. For example, radius 5 gives radius 5 at -3, radius 3 at -4 and radius 1 at -5; a
        /// radius of 0 or less draws nothing. The -3 start is local and independent of
        /// GenerateMap's -2 baseline.
        /// </summary>
        private void CreateCrater(ref MapGenData mapGenData, Vector2Int mid, int rad)
        {
            int concreteStartingHeight = -3;
            for (int i = rad; i > 0; i -= 2)
            {
                foreach (Vector2Int p in CartesianUtils.GetFilledCircle(i, mid))
                {
                    mapGenData.SetTile(p.x, p.y, Type.DirtyOcean, concreteStartingHeight);
                }

                concreteStartingHeight--;
            }
        }

        /// <summary>
        /// Places a 2x2 RadioactiveDepot on a wasteland pad with concrete rocks nearby. Queued
        /// buildings store their second map coordinate as z, which is why building.z is compared
        /// with location.y.
        /// </summary>
        private void CreateRadiationStore(ref MapGenData mapGenData, ref List<MapState.BuildingInstantiationData> buildingsToInstantiate, Vector2Int location)
        {
            foreach (MapState.BuildingInstantiationData building in buildingsToInstantiate)
            {
                // Only the first queued building found within 3 tiles triggers a shove of 5 tiles
                // on each axis in random directions. The new spot is not rechecked against the
                // other buildings.
                if (Vector2.Distance(new Vector2(building.x, building.z), location) < 3)
                {
                    // Shove it over a bit
                    location += new Vector2Int(
                        mapGenData.random.Value() > 0.5f ? -5 : 5,
                        mapGenData.random.Value() > 0.5f ? -5 : 5);
                    break;
                }
            }
            // Clamp inside map
            location = new Vector2Int(Mathf.Clamp(location.x, 2, mapGenData.Size - 3), Mathf.Clamp(location.y, 2, mapGenData.Size - 3));
            
            // The footprint is reserved after the clamp, which holds location within 2..Size-3.
            // With Size 64 that is 2..61, so the 2x2 footprint ends no further out than 62.
            for (int xOff = 0; xOff < 2; xOff++)
            {
                for (int yOff = 0; yOff < 2; yOff++)
                {
                    _buildingCoords.Add(new Vector2Int(location.x + xOff, location.y + yOff));
                }
            }
            
            // Place a rock floor with some holes for the radioactive store
            foreach (Vector2Int segment in CartesianUtils.GetClusterAt(location, 1.2f, 2, 4, mapGenData.random))
            {
                // Pad tiles become Wasteland at height 0 unless they are already Skyscraper. The
                // footprint reservation plays no part here because SetTile is called directly
                // rather than through DrawRect.
                if (mapGenData.GetTile(segment.x, segment.y).type != Type.Skyscraper)
                {
                    mapGenData.SetTile(segment.x, segment.y, Type.Wasteland, 0);
                }
            }

            // The loop bound calls Range again on every pass, so the rock count depends on
            // successive draws rather than on one number. Each rock starts at a random distance
            // from Range(3, 5) and extends toward +x and +y; DrawRect keeps it off reserved tiles,
            // including this store's own footprint.
            for (int i = 0; i < mapGenData.random.Range(1, 3); i++)
            {
                Vector2Int bigrockpos = CartesianUtils.GetRandomPointOnCircle(mapGenData.random.Range(3, 5), location, mapGenData.random);
                Rect bigrock = new Rect(bigrockpos, new Vector2(mapGenData.random.Range(2, 5), mapGenData.random.Range(2, 5)));
                DrawRect(ref mapGenData, bigrock, Type.Concrete, 1);
            }

            buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.RadioactiveDepot, location.x, location.y));
        }
        // SOLVER
        private void SolveRectEquilibrium(ref List<Rect> rects)
        {
            // Runs 10 relaxation passes. Each pass computes every push from the positions at the
            // start of that pass before moving any rect, so the result does not depend on list
            // order. Rects equal by value share one pushMap entry and get the same push.
            int ITERATIONS = 10;
            for (int i = 0; i < ITERATIONS; i++)
            {
                Dictionary<Rect, Vector2> pushMap = new Dictionary<Rect, Vector2>();
                foreach (Rect r in rects)
                {
                    if (pushMap.ContainsKey(r))
                    {
                        continue;
                    }

                    pushMap.Add(r, CalculatePushVector(rects, r));
                }

                for (int index = 0; index < rects.Count; index++)
                {
                    Rect r = new Rect(rects[index]);
                    // Moves the rect's centre by its push while keeping its width and height.
                    Vector2 newCenter = r.center + pushMap[rects[index]];
                    r.center = newCenter;
                    rects[index] = r;
                }
            }
        }

        private Vector2 CalculatePushVector(List<Rect> rects, Rect rect)
        {
            Vector2 v = rect.center;
            List<Vector2> repel = new List<Vector2>();
            // Only the outermost rows and columns of the square spanning -10 to MapSize+9 become
            // repellers. Every point of that square is still visited on each call, and the green
            // debug marks last 10 seconds.
            int mapBoundaryOffset = 10;
            for (int x = -mapBoundaryOffset; x < GameConstants.MapSize + mapBoundaryOffset; x++)
            {
                for (int y = -mapBoundaryOffset; y < GameConstants.MapSize + mapBoundaryOffset; y++)
                {
                    if (x == -mapBoundaryOffset || y == -mapBoundaryOffset || x == GameConstants.MapSize + mapBoundaryOffset - 1 ||
                        y == GameConstants.MapSize + mapBoundaryOffset - 1)
                    {
                        repel.Add(new Vector2(x, y));
                        Debug.DrawLine(new Vector3(x, 0, y), new Vector3(x, 0, y) + Random.insideUnitCircle.ToVector3XZ() * 0.1f, Color.green, 10);
                    }
                }
            }

            foreach (Rect r in rects)
            {
                // Skips any rect equal in value to the target, not just the same list entry.
                if (r == rect)
                {
                    continue;
                }

                float dist = Vector2.Distance(rect.center, r.center);
                // Pulls toward each other rect with strength 0.5/dist. A rect 2 tiles away adds a
                // vector of length 0.25 along the line between the two centres.
                v += (r.center - rect.center).normalized * (1 / dist) * 0.5f;
            }

            foreach (Vector2 r in repel)
            {
                float dist = Vector2.Distance(rect.center, r);
                // Pushes away from each ring point with strength 2/dist, four times the rect
                // weighting, so the border dominates for rects near the edge.
                v += (rect.center - r).normalized * (1 / dist) * 2;
            }

            Debug.DrawLine(rect.center.ToVector3XZ(), v.ToVector3XZ(), Color.red, 10);
            Debug.DrawLine(rect.center.ToVector3XZ(), rect.center.ToVector3XZ() + Random.insideUnitCircle.ToVector3XZ() * 0.1f, Color.yellow, 10);

            // v began as the centre, so centre minus v is the negated sum of the pulls and pushes,
            // and SolveRectEquilibrium adds this value to the centre. For example, a single pull
            // of (0.25, 0) with no other terms returns (-0.25, 0).
            return rect.center - v;
        }

        /// <summary>
        /// Returns false and an empty area when the rects do not overlap; Unity's Overlaps needs
        /// strict overlap, so rects sharing only an edge count as apart. On overlap, the area runs
        /// from the larger min edges to the smaller max edges. For example, (0,0,4,4) and (2,1,4,4)
        /// give (2,1,2,3).
        /// </summary>
        public static bool RectIntersection(Rect r1, Rect r2, out Rect area)
        {
            area = new Rect();
            if (r2.Overlaps(r1))
            {
                float xMax = Mathf.Min(r1.xMax, r2.xMax);
                float xMin = Mathf.Max(r1.xMin, r2.xMin);
                float yMax = Mathf.Min(r1.yMax, r2.yMax);
                float yMin = Mathf.Max(r1.yMin, r2.yMin);
                area.x = Mathf.Min(xMax, xMin);
                area.y = Mathf.Min(yMax, yMin);
                area.width = Mathf.Max(0.0f, xMax - xMin);
                area.height = Mathf.Max(0.0f, yMax - yMin);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Yields the parts of minuend outside subtrahend as up to four non-overlapping rectangles:
        /// a full-width band before the overlap in y, a left piece and a right piece level with it,
        /// and a full-width band after it. For example, (0,0,10,10) minus (3,4,2,2) yields
        /// (0,0,10,4), (0,4,3,2), (5,4,5,2) and (0,6,10,4). Disjoint inputs return the minuend
        /// whole.
        /// </summary>
        public static IEnumerable<Rectangle> Subtract(Rectangle minuend, Rectangle subtrahend)
        {
            // subtrahend is a struct parameter, so Intersect narrows only this local copy down to
            // the overlap.
            subtrahend.Intersect(minuend);

            if ((subtrahend.Width | subtrahend.Height) == 0)
            {
                yield return minuend;
                yield break;
            }

            int d;

            d = subtrahend.Top - minuend.Top;

            if (d > 0)
            {
                yield return new Rectangle(minuend.Left, minuend.Top, minuend.Width, d);
            }

            d = subtrahend.Left - minuend.Left;

            if (d > 0)
            {
                yield return new Rectangle(minuend.Left, subtrahend.Top, d, subtrahend.Height);
            }

            d = minuend.Right - subtrahend.Right;

            if (d > 0)
            {
                yield return new Rectangle(subtrahend.Right, subtrahend.Top, d, subtrahend.Height);
            }

            d = minuend.Bottom - subtrahend.Bottom;

            if (d > 0)
            {
                yield return new Rectangle(minuend.Left, subtrahend.Bottom, minuend.Width, d);
            }
        }

        /// <summary>
        /// Starts at the rounded min corner and runs while below the unrounded far edge, so
        /// fractional rects keep their extent. For example, x 2.6 with width 3 covers columns 3, 4
        /// and 5. Column 0, row 0 and reserved building coordinates are never painted.
        /// </summary>
        private void DrawRect(ref MapGenData mapGenData, Rect r, Type type, int height)
        {
            for (int x = Mathf.RoundToInt(r.x); x < r.x + r.width; x++)
            {
                for (int y = Mathf.RoundToInt(r.y); y < r.y + r.height; y++)
                {
                    if (x == 0 || y == 0) continue;
                    if (_buildingCoords.Contains(new Vector2Int(x, y))) continue;
                    mapGenData.SetTile(x, y, type, height);
                }
            }
        }

        /// <summary>
        /// Paints only the outline between the four rounded corners. Unlike DrawRect, it reaches
        /// the far edge at x + width and y + height, ignores reservations and does not skip row or
        /// column 0.
        /// </summary>
        private void DrawRectEmpty(ref MapGenData mapGenData, Rect r, Type type, int height)
        {
            var tl = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y));
            var tr = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y));
            var bl = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y + r.height));
            var br = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y + r.height));
            foreach (Vector2Int p in CartesianUtils.DrawLine(tl, tr))
            {
                mapGenData.SetTile(p.x, p.y, type, height);
            }

            foreach (Vector2Int p in CartesianUtils.DrawLine(tl, bl))
            {
                mapGenData.SetTile(p.x, p.y, type, height);
            }

            foreach (Vector2Int p in CartesianUtils.DrawLine(br, bl))
            {
                mapGenData.SetTile(p.x, p.y, type, height);
            }

            foreach (Vector2Int p in CartesianUtils.DrawLine(br, tr))
            {
                mapGenData.SetTile(p.x, p.y, type, height);
            }
        }

        /// <summary>
        /// Draws the same rounded outline in the XZ plane with Debug lines lasting 10 seconds.
        /// yOffset shifts the lines by -0.5 on x and z and leaves the vertical axis at 0.
        /// </summary>
        private void DrawRectDebug(Rect r, Color c)
        {
            var tl = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y));
            var tr = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y));
            var bl = new Vector2Int(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y + r.height));
            var br = new Vector2Int(Mathf.RoundToInt(r.x + r.width), Mathf.RoundToInt(r.y + r.height));
            Vector3 yOffset = new Vector3(-0.5f, 0, -0.5f);
            Debug.DrawLine(tl.ToVector3XZ() + yOffset, tr.ToVector3XZ() + yOffset, c, 10);
            Debug.DrawLine(tl.ToVector3XZ() + yOffset, bl.ToVector3XZ() + yOffset, c, 10);
            Debug.DrawLine(br.ToVector3XZ() + yOffset, bl.ToVector3XZ() + yOffset, c, 10);
            Debug.DrawLine(br.ToVector3XZ() + yOffset, tr.ToVector3XZ() + yOffset, c, 10);
        }

        /// <summary>
        /// Five passes, i from 1 to 5, each stamp a filled ellipse centred on or just past the
        /// low-y edge, so only part of each lands on the map; IsWithinBounds drops the rest.
        /// Stamped tiles become obstacles and dirty ocean at the given depth.
        /// </summary>
        private void GenerateBays(ref MapGenData mapGenData, int depth)
        {
            // Create bays with dirty ocean
            for (int i = 1; i < 6; i++)
            {
                int xPos = mapGenData.random.Next(0, 64);
                int yPos = mapGenData.random.Next(-2, 3);
                Vector2Int pos = new Vector2Int(xPos, yPos);
                int width = mapGenData.random.Next(9, 15);
                int height = mapGenData.random.Next(3, 9);

                foreach (Vector2Int p in CartesianUtils.GetFilledEllipse(width, height, pos))
                {
                    if (mapGenData.IsWithinBounds(p))
                    {
                        mapGenData.obstacles[p.x, p.y].isObstacle = true;
                        mapGenData.SetTile(p.x, p.y, Type.DirtyOcean, depth);
                    }
                }
            }
        }

        /// <summary>
        /// The first loop stamps five single-level wasteland ellipses at height 1, centred near the
        /// high-y edge, and marks them as obstacles.
        /// </summary>
        private void GenerateHills(ref MapGenData mapGenData)
        {
            // Create hills with wasteland
            for (int i = 1; i < 6; i++)
            {
                int xPos = mapGenData.random.Next(0, 64);
                int yPos = mapGenData.random.Next(62, 66);
                Vector2Int pos = new Vector2Int(xPos, yPos);
                int width = mapGenData.random.Next(9, 15);
                int height = mapGenData.random.Next(3, 9);

                foreach (Vector2Int p in CartesianUtils.GetFilledEllipse(width, height, pos))
                {
                    if (mapGenData.IsWithinBounds(p))
                    {
                        mapGenData.obstacles[p.x, p.y].isObstacle = true;
                        mapGenData.SetTile(p.x, p.y, Type.Wasteland, 1);
                    }
                }
            }
            
            // The second loop stacks terraces: a slightly larger ellipse at height 1 goes down
            // first, then the inner one at height 2, leaving a rim one step lower. For example,
            // width 8 and height 4 paint a 9x5 ellipse at 1 with an 8x4 ellipse at 2 on top.
            for (int i = 1; i < 6; i++)
            {
                int xPos = mapGenData.random.Next(0, 64);
                int yPos = mapGenData.random.Next(62, 66);
                Vector2Int pos = new Vector2Int(xPos, yPos);
                int width = mapGenData.random.Next(6, 12);
                int height = mapGenData.random.Next(2, 6);

                foreach (Vector2Int p in CartesianUtils.GetFilledEllipse(width+1, height+1, pos))
                {
                    if (mapGenData.IsWithinBounds(p))
                    {
                        mapGenData.obstacles[p.x, p.y].isObstacle = true;
                        mapGenData.SetTile(p.x, p.y, Type.Wasteland, 1);
                    }
                }
                
                foreach (Vector2Int p in CartesianUtils.GetFilledEllipse(width, height, pos))
                {
                    if (mapGenData.IsWithinBounds(p))
                    {
                        mapGenData.obstacles[p.x, p.y].isObstacle = true;
                        mapGenData.SetTile(p.x, p.y, Type.Wasteland, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Takes each block's corner tiles, as defined by IsCorner, and may lower them and queue
        /// Rubble. A corner gets the 2x2 variant only when neither in-block neighbour is a corner,
        /// the diagonal tile is in the block and not a corner, and the corner sits at the block's
        /// minimum x and z. That variant fires with 40% chance; any other corner gets a single-tile
        /// drop with 50% chance.
        /// </summary>
        private void CreateRubbleAtCorners(ref MapGenData mapGenData, ref List<MapState.BuildingInstantiationData> placeablesToInstantiate, List<HashSet<Tile>> buildingBlocks)
        {
            // We can't just place it on all corners, so we do a small check on the 4 direct neighbours of each corner tile.
            foreach (HashSet<Tile> tiles in buildingBlocks)
            {
                // The centre of mass serves only as the start point of the debug lines drawn for
                // chosen corners.
                Vector3 comPos = GetCoM(tiles);
                // Wandering approach here: go and place every available corner and see what we get

                foreach (Tile t in tiles)
                {
                    if (IsCorner(ref mapGenData, t, tiles, out var neighbours))
                    {
                        var adjacentCornerFound = true;

                        Vector2Int pos = new Vector2Int();
                        // pos gathers the diagonal tile: the neighbour sharing t's x supplies its
                        // z, and the one sharing t's z supplies its x. For example, t at (5,5)
                        // with neighbours (5,6) and (6,5) gives (6,6). IsCorner returned true, so
                        // exactly two neighbours are present.
                        foreach (Tile tile in neighbours)
                        {
                            if (IsCorner(ref mapGenData, tile, tiles, out _))
                            {
                                adjacentCornerFound = false;
                                break;
                            }

                            if (tile.x == t.x)
                            {
                                pos.y = tile.z;
                            }
                            else if (tile.z == t.z)
                            {
                                pos.x = tile.x;
                            }
                        }

                        Tile diagonalTile = mapGenData.GetTile(pos.x, pos.y);

                        if (diagonalTile)
                        {
                            if (!tiles.Contains(diagonalTile)) adjacentCornerFound = false;
                            if (IsCorner(ref mapGenData, diagonalTile, tiles, out _))
                                adjacentCornerFound = false;
                        }

                        // Rejects corners where t exceeds the diagonal or either neighbour on x or
                        // z, leaving only the corner at minimum x and z. That way the 2x2 floor
                        // toward +x and +z covers t, its two neighbours and the diagonal, all
                        // inside the block.
                        if (adjacentCornerFound)
                        {
                            // Only place rubble if we're OUT and NOT a direct corner
                            if (t.x > diagonalTile.x || t.x > neighbours[0].x || t.x > neighbours[1].x) adjacentCornerFound = false;
                            if (t.z > diagonalTile.z || t.z > neighbours[0].z || t.z > neighbours[1].z) adjacentCornerFound = false;
                        }

                        if (adjacentCornerFound)
                        {
                            if (mapGenData.random.Value() < 0.4f)
                            {
                                Debug.DrawLine(comPos, new Vector3(t.x, t.height, t.z), Color.blue, 20);
                                // Attempt to place a floor just for these
                                int height = t.height;
                                for (int xOff = 0; xOff <= 1; xOff++)
                                {
                                    for (int yOff = 0; yOff <= 1; yOff++)
                                    {
                                        // Lowers t, its +x and +z neighbours and the diagonal by
                                        // one level as concrete, under a 2x2 Rubble anchored at t.
                                        mapGenData.SetTile(t.x + xOff, t.z + yOff, Type.Concrete, height - 1);
                                    }
                                }

                                placeablesToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, t.x, t.z, 2));
                            }
                        }
                        else
                        {
                            if (mapGenData.random.Value() < 0.5f)
                            {
                                Debug.DrawLine(comPos, new Vector3(t.x, t.height, t.z), Color.red, 20);
                                int height = t.height;
                                // Lowers only the corner tile by one level and anchors a
                                // single-tile Rubble there.
                                mapGenData.SetTile(t.x, t.z, Type.Concrete, height - 1);
                                placeablesToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, t.x, t.z, 1));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A corner is a tile with exactly two 4-neighbours in the set, not opposite each other,
        /// and two outside it: the outer tip of an L. For example, in-set north and east with south
        /// and west outside returns true, while in-set north and south returns false. If
        /// Get4Neighbours returns fewer than four tiles, the counts cannot both be 2, so such a
        /// tile is never a corner.
        /// </summary>
        private bool IsCorner(ref MapGenData mapGenData, Tile tile, HashSet<Tile> set, out List<Tile> inSet)
        {
            int neighbours = 0;
            int outMap = 0;
            inSet = new List<Tile>();
            foreach (Tile neighbour in tile.Get4Neighbours(mapGenData.tiles))
            {
                if (set.Contains(neighbour))
                {
                    neighbours++;
                    inSet.Add(neighbour);
                }
                else
                {
                    outMap++;
                }
            }

            if (neighbours == 2)
            {
                // Two in-set neighbours sharing x, or sharing z, lie on a straight line through
                // the tile rather than forming a corner.
                if (inSet[0].x == inSet[1].x || inSet[0].z == inSet[1].z)
                {
                    return false;
                }
            }

            if (neighbours == 2 && outMap == 2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Groups tiles for which IsConcrete holds by exact height -1, 0 and 1, then splits each
        /// group into 4-connected blocks; concrete at any other height is left out. Blocks at
        /// different heights never merge even when adjacent, so a step between heights bounds both
        /// sides.
        /// </summary>
        private List<HashSet<Tile>> GetBuildingBlocks(ref MapGenData mapGenData)
        {
            List<HashSet<Tile>> buildingBlocks = new List<HashSet<Tile>>();
            // foreach height between -1 and 1
            for (int h = -1; h <= 1; h++)
            {
                HashSet<Tile> concreteZone = new HashSet<Tile>();
                foreach (Tile t in mapGenData.tiles)
                {
                    if (!t.type.IsConcrete()) continue;
                    if (t.height != h) continue;
                    concreteZone.Add(t);
                }

                foreach (HashSet<Tile> b in GetContiguousBlocks(ref mapGenData, concreteZone))
                {
                    buildingBlocks.Add(b);
                }
            }

            return buildingBlocks;
        }

        /// <summary>
        /// Shared between GetContiguousBlocks and FloodFill: _floodedTiles marks tiles already
        /// given to a block during the current call, and _currentFlood collects the block being
        /// grown.
        /// </summary>
        private HashSet<Tile> _floodedTiles;
        private HashSet<Tile> _currentFlood;

        /// <summary>
        /// Each unvisited tile seeds a new flood, so every tile of set ends up in exactly one
        /// returned block, and an empty set gives an empty list. Resetting _floodedTiles here keeps
        /// one call's results out of the next.
        /// </summary>
        public List<HashSet<Tile>> GetContiguousBlocks(ref MapGenData mapGenData, HashSet<Tile> set)
        {
            // 1. For each tile that isn't already flooded
            List<HashSet<Tile>> hashSets = new List<HashSet<Tile>>();

            _floodedTiles = new HashSet<Tile>();
            foreach (Tile t in set)
            {
                if (!_floodedTiles.Contains(t))
                {
                    _currentFlood = new HashSet<Tile>();
                    FloodFill(ref mapGenData, t, set);
                    hashSets.Add(_currentFlood);
                }
            }

            return hashSets;
        }

        /// <summary>
        /// Recursive depth-first fill over 4-neighbours that are in set and not yet visited, so
        /// recursion can go as deep as the block is large. The null check covers positions where
        /// GetTile yields no tile.
        /// </summary>
        private void FloodFill(ref MapGenData mapGenData, Tile t, HashSet<Tile> set)
        {
            _currentFlood.Add(t);
            _floodedTiles.Add(t);
            Tile north = mapGenData.GetTile(t.x, t.z + 1);
            if (north != null && !_floodedTiles.Contains(north) && !_currentFlood.Contains(north) && set.Contains(north)) FloodFill(ref mapGenData, north, set);
            Tile south = mapGenData.GetTile(t.x, t.z - 1);
            if (south != null && !_floodedTiles.Contains(south) && !_currentFlood.Contains(south) && set.Contains(south)) FloodFill(ref mapGenData, south, set);
            Tile west = mapGenData.GetTile(t.x - 1, t.z);
            if (west != null && !_floodedTiles.Contains(west) && !_currentFlood.Contains(west) && set.Contains(west)) FloodFill(ref mapGenData, west, set);
            Tile east = mapGenData.GetTile(t.x + 1, t.z);
            if (east != null && !_floodedTiles.Contains(east) && !_currentFlood.Contains(east) && set.Contains(east)) FloodFill(ref mapGenData, east, set);
        }


        /// <summary>
        /// Averages x, height and z with equal weight per tile. Flood-filled blocks are seeded with
        /// one tile each, so for them sumw is at least 1.
        /// </summary>
        private Vector3 GetCoM(HashSet<Tile> set)
        {
            Vector3 sum = Vector3.zero;
            float sumw = 0;
            foreach (Tile tile in set)
            {
                sum += new Vector3(tile.x, tile.height, tile.z);
                sumw++;
            }

            return sum / sumw;
        }
    }
}
