using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace Utils
{
    /// <summary>
    /// Spreads points over a width by height rectangle so that no two are closer than radius and
    /// the gaps are filled (Bridson's Poisson disc sampling). The same generator state gives the
    /// same points.
    /// </summary>
    public class PoissonDiscSampler
    {
        // Candidates tried around a point before it is given up.
        private const int Attempts = 30;

        private readonly float _width;
        private readonly float _height;
        private readonly float _radius;
        private readonly float _cellSize;
        private readonly int _gridWidth;
        private readonly int _gridHeight;

        public PoissonDiscSampler(float width, float height, float radius)
        {
            _width = width;
            _height = height;
            _radius = radius;
            // A cell of radius / sqrt(2) can hold at most one point.
            _cellSize = radius / Mathf.Sqrt(2f);
            _gridWidth = Mathf.Max(1, Mathf.CeilToInt(width / _cellSize));
            _gridHeight = Mathf.Max(1, Mathf.CeilToInt(height / _cellSize));
        }

        /// <summary>
        /// The points, each yielded as soon as it is placed. x lies in [0, width) and y in
        /// [0, height).
        /// </summary>
        public IEnumerable<Vector2> Samples(Random random)
        {
            var grid = new Vector2?[_gridWidth, _gridHeight];
            var active = new List<Vector2>();

            var first = new Vector2((float)random.NextDouble() * _width, (float)random.NextDouble() * _height);
            Place(first, grid, active);
            yield return first;

            while (active.Count > 0)
            {
                int index = random.Next(active.Count);
                var origin = active[index];
                bool placed = false;

                for (int attempt = 0; attempt < Attempts; attempt++)
                {
                    // A candidate in the ring from radius to twice the radius around the origin.
                    double angle = random.NextDouble() * Math.PI * 2.0;
                    double distance = _radius * Math.Sqrt(1.0 + random.NextDouble() * 3.0);
                    var candidate = new Vector2(
                        origin.x + (float)(Math.Cos(angle) * distance),
                        origin.y + (float)(Math.Sin(angle) * distance));

                    if (IsFree(candidate, grid))
                    {
                        Place(candidate, grid, active);
                        placed = true;
                        yield return candidate;
                        break;
                    }
                }

                if (!placed)
                {
                    active[index] = active[active.Count - 1];
                    active.RemoveAt(active.Count - 1);
                }
            }
        }

        private void Place(Vector2 point, Vector2?[,] grid, List<Vector2> active)
        {
            grid[CellX(point.x), CellY(point.y)] = point;
            active.Add(point);
        }

        private bool IsFree(Vector2 candidate, Vector2?[,] grid)
        {
            if (candidate.x < 0f || candidate.x >= _width || candidate.y < 0f || candidate.y >= _height)
            {
                return false;
            }

            int cx = CellX(candidate.x);
            int cy = CellY(candidate.y);
            float radiusSquared = _radius * _radius;
            for (int x = Math.Max(0, cx - 2); x <= Math.Min(_gridWidth - 1, cx + 2); x++)
            {
                for (int y = Math.Max(0, cy - 2); y <= Math.Min(_gridHeight - 1, cy + 2); y++)
                {
                    var other = grid[x, y];
                    if (other.HasValue && (other.Value - candidate).sqrMagnitude < radiusSquared)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private int CellX(float x) => Mathf.Clamp((int)(x / _cellSize), 0, _gridWidth - 1);

        private int CellY(float y) => Mathf.Clamp((int)(y / _cellSize), 0, _gridHeight - 1);
    }
}
