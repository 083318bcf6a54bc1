/*
 * Builds a caldera map. Concentric height rings form a central height-3 mound, a low basin around
 * it, and a rim that peaks at height 4, and the result is wrapped in a MapState. After the rings,
 * the steps carve lakes, lava pools, rock rivers, sparse rocks, lava rivers, fissures and ash into
 * the same MapGenData. Every step edits that one MapGenData in place and draws from its shared
 * random generator. The call order therefore decides which step overwrites another's tiles, and it
 * also shifts the random values each later step receives. Lava sources are gathered as building
 * data, and lake tiles are gathered only as coordinates, not written into the tiles.
 */
using Config;
using Model;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Model.State;

namespace MapGeneration.Generators
{
    public class TropicalCalderaGenerator : IGenerator
    {
        /// <summary>
        /// The helpers fill the buildings and lake lists passed to them, and both lists are
        /// attached to the returned MapState. A helper that places a LavaSource must therefore also
        /// receive the buildings list.
        /// </summary>
        public MapState GenerateMap(GameState gameState)
        {
            var buildingsToInstantiate = new List<MapState.BuildingInstantiationData>();
            var tilesToReplaceWithLake = new List<Vector2Int>();

            MapGenData mapGenData = new(GameConstants.MapSize);

            ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState, true);

            // Later rings overwrite earlier ones where they overlap. Going outward from the
            // slightly shifted centre, heights end up roughly 3 below radius 5, then 1 out to 10,
            // then 1 from 12. They rise through 2 and 3 to a height-4 rim at 18 to 23, then fall
            // back through 3, 2 and 1 out to about 40. Only the height-2, 3 and 4 rings add
            // cliffs.
            GenerateRing(mapGenData, 12, 40, 1, 2, 2);
            GenerateRing(mapGenData, 13, 35, 2, 3, 1.5f, 2, 15, 20);
            GenerateRing(mapGenData, 16, 30, 3, 3, 1, 3, 10, 18);
            GenerateRing(mapGenData, 18, 23, 4, 2, 0.9f, 3, 8, 13);
            GenerateRing(mapGenData, 0, 10, 1, 1, 0.9f);
            GenerateRing(mapGenData, 0, 5, 3, 1.5f, 0.9f);

            // Called once for each height the rings used, 1 to 4.
            CliffCreator.SmoothCliffs(mapGenData, 1);
            CliffCreator.SmoothCliffs(mapGenData, 2);
            CliffCreator.SmoothCliffs(mapGenData, 3);
            CliffCreator.SmoothCliffs(mapGenData, 4);

            //Remove stark height drops greater than one
            bool cont = false;
            // Each pass only raises tiles and never above the highest height already on the map.
            // Repeating until a pass changes nothing therefore always ends.
            while (!cont)
                cont = !RemoveStarkDrops(mapGenData);

            // Runs after the smoothing passes so the flood fill sees the raised heights. A limit
            // of 2 takes in every connected tile of height 2 or less.
            SetLakeTiles(mapGenData, 2, tilesToReplaceWithLake);
            // Lava pools come before both river steps, so rock and lava paths drawn later can
            // overwrite pool tiles where they cross. Ash runs last, so it only replaces Wasteland
            // that no earlier step changed.
            MakeLavaPools(mapGenData, buildingsToInstantiate);
            MakeRockRivers(mapGenData, 8, 0.9f);
            SpawnSparseRocksInRing(mapGenData, 14f, 29f, 0.5f, 5);
            MakeLavaRivers(mapGenData, buildingsToInstantiate, 2);
            CreateFissures(mapGenData, buildingsToInstantiate);
            GenerateAsh(mapGenData);

            return new MapState(mapGenData.tiles, mapGenData.seed)
            {
                buildingsToInstantiateOnLoad = buildingsToInstantiate,
                tilesToReplaceWithLake = tilesToReplaceWithLake
            };
        }


        /// <summary>
        /// Draws numRivers paths from the height-4 rim out to the map border, one per angular
        /// sector. Each tile along a path becomes either Wasteland or Rock.
        /// </summary>
        private void MakeRockRivers(MapGenData mapGenData, int numRivers, float rockFillChance)
        {
            for (int i = 0; i < numRivers; i++)
            {
                float angle;
                Vector2Int calderaMiddle;
                Vector2Int searchPosition;
                Tile riverSource;
                int attempts = 10;
                do
                {
                    //Get random angle
                    angle = mapGenData.random.Value() * (300f / numRivers)
                        + i * (360f / numRivers)
                        + 15f;

                    //Get river source tile
                    calderaMiddle = new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2);
                    // A radius of 18 to 22 aims the search at the height-4 rim band.
                    searchPosition = CartesianUtils.GetPointOnCircle(mapGenData.random.Next(18, 22), calderaMiddle, angle);
                    riverSource = mapGenData.GetNonObstacleNear(mapGenData.GetTile(searchPosition.x, searchPosition.y));

                    attempts--;

                } while (attempts > 0 && (riverSource == null || riverSource.height != 4));

                if (riverSource != null)
                {
                    //Get river target
                    Vector2Int rand = CartesianUtils.GetPointOnCircle(90, calderaMiddle, angle);
                    rand.x = Mathf.Clamp(rand.x, 0, 63);
                    rand.y = Mathf.Clamp(rand.y, 0, 63);
                    Tile riverTarget = mapGenData.GetNonObstacleNear(mapGenData.GetTile(rand.x, rand.y), riverSource);

                    var aStar = RiverCreator.CreateRiver(mapGenData, riverTarget, riverSource, brushSize: 1);

                    foreach (var tile in aStar)
                    {
                        // A roll below rockFillChance leaves the tile as Wasteland and any other
                        // roll makes it Rock. With 0.9, about one path tile in ten becomes Rock.
                        if (mapGenData.random.Value() < rockFillChance)
                            mapGenData.SetTileType(tile.vector2Int.x, tile.vector2Int.y, Type.Wasteland);
                        else
                            mapGenData.SetTileType(tile.vector2Int.x, tile.vector2Int.y, Type.Rock);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same source and target search as MakeRockRivers but without the 15-degree
        /// shift. With 2 rivers, the angles fall in 0 to 150 and 180 to 330 degrees. Each path is
        /// painted as Lava and gets a recorded LavaSource.
        /// </summary>
        private void MakeLavaRivers(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate, int numRivers)
        {
            for (int i = 0; i < numRivers; i++)
            {
                const int MAXATTEMPTS = 10;
                int attempts = MAXATTEMPTS;
                float angle;
                Vector2Int calderaMiddle;
                Vector2Int searchPosition;
                Tile riverSource;
                do
                {
                    //Get random angle
                    angle = mapGenData.random.Value() * (300f / numRivers)
                        + i * (360f / numRivers);

                    //Get river source tile
                    calderaMiddle = new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2);
                    searchPosition = CartesianUtils.GetPointOnCircle(mapGenData.random.Next(18, 22), calderaMiddle, angle);
                    riverSource = mapGenData.GetNonObstacleNear(mapGenData.GetTile(searchPosition.x, searchPosition.y));

                    attempts--;

                } while (attempts > 0 && (riverSource == null || riverSource.height != 4));

                if (riverSource != null)
                {
                    //Lower source by one
                    mapGenData.SetTileHeight(riverSource.x, riverSource.z, riverSource.height - 1);

                    //Get river target
                    Vector2Int rand = CartesianUtils.GetPointOnCircle(90, calderaMiddle, angle);
                    rand.x = Mathf.Clamp(rand.x, 0, 63);
                    rand.y = Mathf.Clamp(rand.y, 0, 63);
                    Tile riverTarget = mapGenData.GetNonObstacleNear(mapGenData.GetTile(rand.x, rand.y), riverSource);

                    //River to render
                    var aStar = RiverCreator.CreateRiver(mapGenData, riverTarget, riverSource, brushSize: 1);

                    //Render river as lava
                    foreach (var tile in aStar)
                    {
                        // Lava replaces whatever type the tile had, including rock-river tiles
                        // from the earlier step.
                        mapGenData.SetTileType(tile.vector2Int.x, tile.vector2Int.y, Type.Lava);
                    }

                    //Set source type
                    mapGenData.SetTileType(riverSource.x, riverSource.z, Type.LavaSource);
                    // The source type is set after the path loop, so it ends up as LavaSource even
                    // if the path covered it. The same spot is recorded so a building is created
                    // there on load.
                    buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.LavaSource, riverSource.x, riverSource.z, 1));
                }
            }
        }

        /// <summary>
        /// Samples Perlin noise at a step of 0.15 per tile. A random offset of at least 1000 moves
        /// the sample window so each map reads a different patch. Tiles scoring above 0.5 that are
        /// still Wasteland become Ash.
        /// </summary>
        private void GenerateAsh(MapGenData mapGenData)
        {
            //Creates a perlin to make ash tiles
            int randomOffset = mapGenData.random.Next(1000, 10000);
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    //noise
                    if (Mathf.PerlinNoise(x * 0.15f + randomOffset, z * 0.15f + randomOffset) > 0.5f)
                    {
                        if (mapGenData.tiles[x, z].type == Type.Wasteland)
                        {
                            //type
                            mapGenData.SetTileType(x, z, Type.Ash);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places two lava pools: one a few tiles from the centre and one near a corner. Each has a
        /// LavaSource at its middle that is also recorded as a building.
        /// </summary>
        private void MakeLavaPools(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate)
        {
            Vector2Int center = new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2);

            //Lava pool
            Vector2Int calderaMiddle = CartesianUtils.GetRandomPointOnCircle(
                radius: mapGenData.random.Next(7, 9),
                center: center,
                random: mapGenData.random
                );

            Vector2Int[] lavaPoolPoints = CartesianUtils.GetFilledCircle(4, calderaMiddle);
            int height = mapGenData.GetTile(calderaMiddle.x, calderaMiddle.y).height;

            foreach (Vector2Int point in lavaPoolPoints)
            {
                // Only tiles no higher than the pool centre turn to Lava, so the pool stops where
                // the ground rises.
                if (mapGenData.GetTile(point.x, point.y).height <= height)
                    mapGenData.SetTileType(point.x, point.y, Type.Lava);
            }

            mapGenData.SetTileType(calderaMiddle.x, calderaMiddle.y, Type.LavaSource);
            buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.LavaSource, calderaMiddle.x, calderaMiddle.y, 1));
            
            //Secondary
            Vector2Int randomSecondary = new Vector2Int(
                mapGenData.random.Next(3, 11) + mapGenData.random.Next(0, 2) * 45,
                mapGenData.random.Next(3, 11) + mapGenData.random.Next(0, 2) * 45);

            // Each coordinate is 3 to 10 plus either 0 or 45, which puts the pool near one of the
            // four corners. For example, draws of 7 and 1 give 7 + 45 = 52.
            Vector2Int[] lavaPoolPointsImperfect = CartesianUtils.GetFilledImperfectCircle(5, randomSecondary, 0.65f, 1, mapGenData.random);
            height = mapGenData.GetTile(randomSecondary.x, randomSecondary.y).height;

            foreach (Vector2Int point in lavaPoolPointsImperfect)
            {
                // Bounds are checked here because a radius-5 circle around a coordinate as low as
                // 3 can reach past the edge.
                if(mapGenData.IsWithinBounds(point) && mapGenData.GetTile(point.x, point.y).height <= height)
                    mapGenData.SetTileType(point.x, point.y, Type.Lava);
            }

            mapGenData.SetTileType(randomSecondary.x, randomSecondary.y, Type.LavaSource);
            buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.LavaSource, randomSecondary.x, randomSecondary.y, 1));
        }

        /// <summary>
        /// Scatters fissures on low Wasteland along widening circles around the map centre, then
        /// tries one in each corner region.
        /// </summary>
        private void CreateFissures(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate)
        {
            Vector2Int caldera = new Vector2Int(mapGenData.Size / 2, mapGenData.Size / 2);
            //Create fissure around the caldera
            int maxRadius = Mathf.RoundToInt(Mathf.Sqrt(2) * mapGenData.Size);
            int setupRadius = 3;
            for (; setupRadius < maxRadius; setupRadius += 2)
            {
                // sqrt(r)/10 is below 1 for every radius under 100. Only iii = 0 then runs, so
                // each such radius gets one random point.
                for (int iii = 0; iii <= Mathf.Sqrt(setupRadius) / 10; iii++)
                {
                    Vector2Int position = CartesianUtils.GetRandomPointOnCircle(setupRadius, caldera, mapGenData.random);
                    if (!mapGenData.IsWithinBounds(position))
                        continue;

                    Tile tile = mapGenData.GetTile(position.x, position.y);
                    // A height under 3 keeps fissures off the height-3 and height-4 bands. The
                    // type test skips tiles that earlier steps turned into Lava, Rock or any other
                    // type.
                    if (tile.height < 3 && tile.type == Type.Wasteland)
                        FissureCreator.CreateFissureAt(mapGenData, ref buildingsToInstantiate, position.x, position.y);
                }
            }
            //Create an additional fissure in the corners outside of the caldera
            Vector2Int cornerFissurePos = new Vector2Int(mapGenData.random.Next(3, 11), mapGenData.random.Next(3, 11));
            if (mapGenData.GetTile(cornerFissurePos.x, cornerFissurePos.y).type == Type.Wasteland)
                FissureCreator.CreateFissureAt(mapGenData, ref buildingsToInstantiate, cornerFissurePos.x, cornerFissurePos.y);
            cornerFissurePos = new Vector2Int(mapGenData.random.Next(55, 63), mapGenData.random.Next(3, 11));
            if (mapGenData.GetTile(cornerFissurePos.x, cornerFissurePos.y).type == Type.Wasteland)
                FissureCreator.CreateFissureAt(mapGenData, ref buildingsToInstantiate, cornerFissurePos.x, cornerFissurePos.y);
            cornerFissurePos = new Vector2Int(mapGenData.random.Next(3, 11), mapGenData.random.Next(55, 63));
            if (mapGenData.GetTile(cornerFissurePos.x, cornerFissurePos.y).type == Type.Wasteland)
                FissureCreator.CreateFissureAt(mapGenData, ref buildingsToInstantiate, cornerFissurePos.x, cornerFissurePos.y);
            cornerFissurePos = new Vector2Int(mapGenData.random.Next(55, 63), mapGenData.random.Next(55, 63));
            if (mapGenData.GetTile(cornerFissurePos.x, cornerFissurePos.y).type == Type.Wasteland)
                FissureCreator.CreateFissureAt(mapGenData, ref buildingsToInstantiate, cornerFissurePos.x, cornerFissurePos.y);
        }

        /// <summary>
        /// Compares each tile only with its four diagonal neighbours. When the highest of them is
        /// more than one above, the tile is raised to one below it; for example, a height-1 tile
        /// with a diagonal 4 becomes 3. Updates happen in place, so a raised tile can trigger
        /// raises on tiles visited later in the same pass. Returns whether anything changed.
        /// </summary>
        private bool RemoveStarkDrops(MapGenData mapGenData)
        {
            bool changed = false;
            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    Tile tile = mapGenData.GetTile(x, z);
                    int maxHeight = tile.height;
                    for (int ox = -1; ox < 2; ox += 2)
                    {
                        for (int oz = -1; oz < 2; oz += 2)
                        {
                            if (mapGenData.IsWithinBounds(x + ox, z + oz))
                            {
                                Tile other = mapGenData.GetTile(x + ox, z + oz);
                                if (other.height > maxHeight)
                                {
                                    maxHeight = other.height;
                                }
                            }
                        }
                    }
                    if (maxHeight - tile.height > 1)
                    {
                        mapGenData.SetTileHeight(x, z, maxHeight - 1);
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Adds to tilesToReplaceWithLake the coordinates of one connected region of tiles at or
        /// below maxLakeTileHeight, joined through all eight neighbours. The region starts from the
        /// first low tile found by walking up z from the centre. Tile types and heights are left
        /// unchanged here.
        /// </summary>
        private void SetLakeTiles(MapGenData mapGenData, int maxLakeTileHeight, List<Vector2Int> tilesToReplaceWithLake)
        {
            List<Tile> searchList = new();
            List<Tile> madeList = new();
            //Find appropriate starting spot
            Vector2Int vector2Int = new(mapGenData.Size / 2, mapGenData.Size / 2);
            // With the rings above, the centre sits on the height-3 mound, so this walks outward
            // along z into the lower basin. Running off the map logs a message and leaves the list
            // unchanged.
            while (mapGenData.GetTile(vector2Int.x, vector2Int.y).height > maxLakeTileHeight)
            {
                vector2Int.y++;
                if (!mapGenData.IsWithinBounds(vector2Int.x, vector2Int.y))
                {
                    Debug.Log("Couldn't find lake");
                    return;
                }
            }
            searchList.Add(mapGenData.GetTile(vector2Int.x, vector2Int.y));
            madeList.Add(mapGenData.GetTile(vector2Int.x, vector2Int.y));

            // searchList works as a first-in first-out queue and madeList remembers every tile
            // ever queued, so each tile is expanded only once.
            while (searchList.Count > 0)
            {
                var tile = searchList[0];
                for (int ox = -1; ox < 2; ox++)
                {
                    for (int oz = -1; oz < 2; oz++)
                    {
                        if ((ox == 0 && oz == 0) || !mapGenData.IsWithinBounds(tile.x + ox, tile.z + oz))
                        {
                            continue;
                        }
                        var other = mapGenData.GetTile(tile.x + ox, tile.z + oz);
                        if (other.height <= maxLakeTileHeight && !tilesToReplaceWithLake.Contains(new(tile.x + ox, tile.z + oz)) && !madeList.Contains(other))
                        {
                            searchList.Add(other);
                            madeList.Add(other);
                        }
                    }
                }

                if (!tilesToReplaceWithLake.Contains(new(tile.x, tile.z)))
                {
                    tilesToReplaceWithLake.Add(new(tile.x, tile.z));
                }

                searchList.Remove(tile);
            }
        }

        /// <summary>
        /// The two offsets sum to 1, so the rounded shift moves the centre by at most one tile.
        /// Every angleSkip degrees, one point at a random whole radius from startRadius up to below
        /// endRadius gets a rockSpawnChance roll. With 5 and 0.5, that is 72 tries and about 36
        /// rocks.
        /// </summary>
        private void SpawnSparseRocksInRing(MapGenData mapGenData, float startRadius, float endRadius, float rockSpawnChance, int angleSkip)
        {
            float offset1 = mapGenData.random.Value();
            float offset2 = 1 - offset1;

            Vector2Int center = new Vector2Int(
                (mapGenData.Size / 2) + Mathf.RoundToInt(offset1),
                (mapGenData.Size / 2) + Mathf.RoundToInt(offset2));

            for (int i = 0; i < 360; i += angleSkip)
            {
                Vector2Int vector2Int = CartesianUtils.GetPointOnCircle((int)(mapGenData.random.Value() * (endRadius - startRadius) + startRadius), center, i);
                if (mapGenData.random.Value() < rockSpawnChance)
                {
                    mapGenData.SetTileType(vector2Int.x, vector2Int.y, Type.Rock);
                }
            }
        }

        /// <summary>
        /// Sets the height of every tile whose distance from a jittered centre is at least
        /// startRadius and below endRadius plus a random per-tile extra of up to
        /// endRadiusVariation. It then places numCliffs cliffs of that same height on the circle at
        /// endRadius.
        /// </summary>
        private void GenerateRing(MapGenData mapGenData, float startRadius, float endRadius, int height, float centreVariation, float endRadiusVariation, int numCliffs = 0, int cliffSizeMin = 0, int cliffSizeMax = 0)
        {
            float offset1 = mapGenData.random.Value();
            float offset2 = 1 - offset1;
            offset1 *= centreVariation * (mapGenData.random.Next(2) * 2 - 1);//Sets sign
            // offset2 = 1 − offset1 splits centreVariation between the two axes before the random
            // signs are applied. For example, centreVariation 2 and offset1 0.3 give shifts of
            // ±0.6 and ±1.4, which both round to ±1.
            offset2 *= centreVariation * (mapGenData.random.Next(2) * 2 - 1);//Sets sign

            Vector2Int center = new Vector2Int(
                (mapGenData.Size / 2) + Mathf.RoundToInt(offset1),
                (mapGenData.Size / 2) + Mathf.RoundToInt(offset2));

            for (int x = 0; x < mapGenData.Size; x++)
            {
                for (int z = 0; z < mapGenData.Size; z++)
                {
                    Vector2Int position = new Vector2Int(x, z);
                    float distance = (position - center).magnitude;
                    // The extra radius is drawn separately for each tile, and only once a tile
                    // passes startRadius, which leaves the outer edge ragged.
                    if (distance >= startRadius && distance < endRadius + endRadiusVariation * mapGenData.random.Value())
                    {
                        mapGenData.SetTileHeight(position.x, position.y, height);
                    }
                }
            }

            for (int i = 0; i < numCliffs; i++)
            {
                // On wide rings this point can fall off the map; such cliffs are logged and
                // skipped.
                Vector2Int vector2Int = CartesianUtils.GetRandomPointOnCircle(Mathf.RoundToInt(endRadius), center, mapGenData.random);
                if (mapGenData.IsWithinBounds(vector2Int.x, vector2Int.y))
                {
                    CliffCreator.CreateCliffAt(mapGenData, mapGenData.GetTile(vector2Int.x, vector2Int.y), mapGenData.random.Next(cliffSizeMin, cliffSizeMax), height, false);
                }
                else
                {
                    Debug.Log(string.Format("MG: Failed to spawn cliff {0}, {1}", startRadius, i));
                }
            }
        }
    }
}
