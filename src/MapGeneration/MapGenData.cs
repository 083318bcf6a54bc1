/*
 * Holds the state that the generation steps share: a square grid of tiles, a parallel grid of
 * pathfinding nodes whose isObstacle flags mark blocked cells, lists of cliff and lake centre
 * tiles, and one seeded random generator. The constructor fixes the seed, either from the custom
 * seed input or from random coordinates, and seeds random from it. It leaves every grid cell null;
 * ObstacleCreator.SetUpMapAndCreateObstacles fills them. The helpers do bounds-checked reads and
 * writes and search for an unblocked tile near a point, optionally one with a path to a target.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Lib;
using Utils;
using Model;
using UnityEngine;
using Random = System.Random;

namespace MapGeneration
{
    public class MapGenData
    {
        public Tile[,] tiles;
        /// <summary>
        /// Indexed [x, z] like tiles; each node's vector2Int is its own cell, and the pathfinder
        /// writes its search state into these nodes.
        /// </summary>
        public MapPathfinder.AStarVector2Int[,] obstacles;
        public List<Tile> cliffCentres;
        public List<Tile> lakeCentres;
        public Random random;
        public Vector2 seed;
        /// <summary>
        /// Only the first dimension is read, so the grid is treated as square.
        /// </summary>
        public int Size => tiles.GetLength(0);

        public MapGenData(int size)
        {
            tiles = new Tile[size, size];
            obstacles = new MapPathfinder.AStarVector2Int[size, size];
            cliffCentres = new List<Tile>();
            lakeCentres = new List<Tile>();
            switch (WorldMap.CustomSeedInput.HasCustomSeed)
            {
                case true:
                    seed = WorldMap.CustomSeedInput.Seed;
                    break;
                case false:
                    seed = SeedCoordinateGenerator.GetRandomCoords();
                    break;
            }

            // Draws made through random follow from the seed, so the same seed and the same order
            // of calls repeat the same results.
            random = new Random(SeedCoordinateGenerator.CoordToInt(seed));
        }

        public Tile this[int i, int j]
        {
            get => tiles[i, j];
            set => tiles[i, j] = value;
        }

        public Tile GetRandomPoint()
        {
            // x is drawn before z; Next's upper bound is exclusive, so both lie in 0 to Size - 1.
            return tiles[random.Next(0, Size), random.Next(0, Size)];
        }

        [Pure]
        public bool IsWithinBounds(int x, int y)
        {
            return x >= 0 && x < Size && y >= 0 && y < Size;
        }

        [Pure]
        public bool IsWithinBounds(Vector2Int v) => IsWithinBounds(v.x, v.y);

        public void SetTileType(int x, int y, Type type)
        {
            if (!IsWithinBounds(x, y))
            {
                return;
            }

            tiles[x, y].type = type;
        }

        public void SetTileHeight(int x, int y, int height)
        {
            if (!IsWithinBounds(x, y))
            {
                return;
            }

            tiles[x, y].height = height;
        }

        public void SetTile(int x, int y, Type type, int height = 0)
        {
            if (!IsWithinBounds(x, y))
            {
                return;
            }

            tiles[x, y].type = type;
            tiles[x, y].height = height;
            // concreteHeight follows height only for concrete and rubble; every other type gets
            // -99.
            if (type == Type.Concrete || type == Type.Rubble)
            {
                tiles[x, y].concreteHeight = height;
            }
            else
            {
                tiles[x, y].concreteHeight = -99;
            }
        }

        public Tile GetTile(int x, int y)
        {
            // Unlike the indexer, out-of-bounds coordinates return null instead of throwing.
            return IsWithinBounds(x, y) ? tiles[x, y] : null;
        }

        /// <summary>
        /// Samples random points on a circle around p until one is in bounds and not an obstacle
        /// and, if mustHavePathTo is given, A* finds a non-empty path from it to that tile. The
        /// first ten samples use distAway, and after that the radius grows by one every eleven
        /// samples. With the default 100 iterations, 100 samples are tried before the warning and a
        /// null return.
        /// </summary>
        public Tile GetNonObstacleNear(Tile p, Tile mustHavePathTo = null, int distAway = 1, int maxIterations = 100)
        {
            var loopResetCount = 0;
            var MAX_ITERATIONS = maxIterations;
            Vector2Int pos;
            do
            {
                loopResetCount++;
                MAX_ITERATIONS--;
                if (MAX_ITERATIONS < 0)
                {
                    Debug.LogWarning("Stopped infinite loop in GetNonObstacleNear");
                    return null;
                }

                if (loopResetCount > 10)
                {
                    loopResetCount = 0;
                    distAway++;
                }

                pos = CartesianUtils.GetRandomPointOnCircle(distAway, new Vector2Int(p.x, p.z), random);
                if (pos.x >= 0 && pos.x < Size && pos.y >= 0 && pos.y < Size)
                {
                    if (!obstacles[pos.x, pos.y].isObstacle)
                    {
                        if (mustHavePathTo == null)
                        {
                            break;
                        }

                        // Each path check runs a full A* search, which overwrites g, h, f and
                        // parent on the shared obstacle nodes; mustHavePathTo is indexed without a
                        // check, so it must lie on the grid.
                        var frog = MapPathfinder.PathAroundObstacles(obstacles[pos.x, pos.y],
                            obstacles[mustHavePathTo.x, mustHavePathTo.z], obstacles);
                        if (frog != null && frog.Count > 0)
                        {
                            break;
                        }
                    }
                }
            } while (true);

            return tiles[pos.x, pos.y];
        }
        /// <summary>
        /// Same sampling and radius growth as the overload above, with a fixed limit of 100 samples
        /// and no path check.
        /// </summary>
        public Tile GetNonObstacleNear(Vector2Int p,  int distAway = 1)
        {
            var loopResetCount = 0;
            var MAX_ITERATIONS = 100;
            Vector2Int pos;
            do
            {
                loopResetCount++;
                MAX_ITERATIONS--;
                if (MAX_ITERATIONS < 0)
                {
                    Debug.LogWarning("Stopped infinite loop in GetNonObstacleNear");
                    return null;
                }

                if (loopResetCount > 10)
                {
                    loopResetCount = 0;
                    distAway++;
                }

                pos = CartesianUtils.GetRandomPointOnCircle(distAway, new Vector2Int(p.x, p.y), random);
                
            } while (pos.x < 0 || pos.x >= Size || pos.y < 0 || pos.y >= Size ||obstacles[pos.x, pos.y].isObstacle);

            return tiles[pos.x, pos.y];
        }
    }
}
