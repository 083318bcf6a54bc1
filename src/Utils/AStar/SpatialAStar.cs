using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils.AStar
{
    /// <summary>
    /// A* search over a grid of nodes, moving to the eight neighbours of a cell (diagonal steps
    /// cost sqrt(2)). Empty cells and nodes that are not walkable in the context block the way.
    /// </summary>
    public class SpatialAStar<TPathNode, TUserContext> where TPathNode : IPathNode<TUserContext>
    {
        private static readonly float Diagonal = Mathf.Sqrt(2f);

        private readonly TPathNode[,] _grid;
        private readonly int _width;
        private readonly int _height;

        public SpatialAStar(TPathNode[,] grid)
        {
            _grid = grid;
            _width = grid.GetLength(0);
            _height = grid.GetLength(1);
        }

        /// <summary>
        /// The nodes from start to end, both included, or null when end cannot be reached or
        /// either end lies outside the grid or cannot be walked on.
        /// </summary>
        public LinkedList<TPathNode> Search(Vector2Int start, Vector2Int end, TUserContext context)
        {
            if (!IsOpen(start, context) || !IsOpen(end, context))
            {
                return null;
            }

            var cameFrom = new Dictionary<Vector2Int, Vector2Int>();
            var cost = new Dictionary<Vector2Int, float> { [start] = 0f };
            var closed = new HashSet<Vector2Int>();
            // Ordered by priority, then by insertion order (unique), so the cell never needs comparing.
            var open = new SortedSet<(float priority, int order, Vector2Int cell)>(
                Comparer<(float priority, int order, Vector2Int cell)>.Create((a, b) =>
                    a.priority != b.priority ? a.priority.CompareTo(b.priority) : a.order.CompareTo(b.order)));
            int order = 0;
            open.Add((Heuristic(start, end), order++, start));

            while (open.Count > 0)
            {
                var current = open.Min;
                open.Remove(current);
                var cell = current.cell;
                if (!closed.Add(cell))
                {
                    continue;
                }

                if (cell == end)
                {
                    return Rebuild(cameFrom, end);
                }

                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx == 0 && dy == 0)
                        {
                            continue;
                        }

                        var next = new Vector2Int(cell.x + dx, cell.y + dy);
                        if (closed.Contains(next) || !IsOpen(next, context))
                        {
                            continue;
                        }

                        float nextCost = cost[cell] + (dx != 0 && dy != 0 ? Diagonal : 1f);
                        if (cost.TryGetValue(next, out var known) && known <= nextCost)
                        {
                            continue;
                        }

                        cost[next] = nextCost;
                        cameFrom[next] = cell;
                        open.Add((nextCost + Heuristic(next, end), order++, next));
                    }
                }
            }
            return null;
        }

        private bool IsOpen(Vector2Int cell, TUserContext context)
        {
            if (cell.x < 0 || cell.y < 0 || cell.x >= _width || cell.y >= _height)
            {
                return false;
            }
            var node = _grid[cell.x, cell.y];
            return node != null && node.IsWalkable(context);
        }

        /// <summary>
        /// The octile distance: the exact cost of the shortest free path on this grid.
        /// </summary>
        private static float Heuristic(Vector2Int from, Vector2Int to)
        {
            int dx = Math.Abs(from.x - to.x);
            int dy = Math.Abs(from.y - to.y);
            return Math.Max(dx, dy) + (Diagonal - 1f) * Math.Min(dx, dy);
        }

        private LinkedList<TPathNode> Rebuild(Dictionary<Vector2Int, Vector2Int> cameFrom, Vector2Int end)
        {
            var path = new LinkedList<TPathNode>();
            var cell = end;
            path.AddFirst(_grid[cell.x, cell.y]);
            while (cameFrom.TryGetValue(cell, out var previous))
            {
                cell = previous;
                path.AddFirst(_grid[cell.x, cell.y]);
            }
            return path;
        }
    }
}
