/*
 * Finds a four-way grid path with A* over the shared node grid held in MapGenData.obstacles. Each
 * node carries its cell, its obstacle flag and the search fields g, h, f and parent. The search
 * writes straight into those fields, so each call leaves its values on the nodes for the next
 * call. Every step costs 1 and the heuristic is the rounded straight-line distance. Once the
 * destination is taken from the open list, the parent chain from it back to start is collected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapGeneration
{
    public static class MapPathfinder
    {
        public class AStarVector2Int
        {
            public int g; // Cost of path from start to this node
            public int h; // Heuristic cost from this node to destination
            public int f; // f() = g() + h()
            public AStarVector2Int parent;
            public Vector2Int vector2Int;
            public bool isObstacle;
        }

        public static List<AStarVector2Int> PathAroundObstacles(AStarVector2Int start, AStarVector2Int destination,
            AStarVector2Int[,] obstacles)
        {
            // Nodes are compared by reference, so start and destination must be the instances
            // stored in the grid for the search to stop on them.
            var openList = new HashSet<AStarVector2Int>();
            var closedList = new HashSet<AStarVector2Int>();
            var path = new HashSet<AStarVector2Int>();

            start.g = 0;
            start.h = EuclideanDistance(start, destination);
            start.f = start.g + start.h;
            start.parent = null;

            openList.Add(start);

            while (openList.Count != 0)
            {
                AStarVector2Int current = null;
                var lowestF = int.MaxValue;
                // A linear scan picks the open node with the lowest f; on ties, the first node met
                // in set enumeration wins.
                foreach (var node in openList)
                {
                    if (node.f < lowestF)
                    {
                        lowestF = node.f;
                        current = node;
                    }
                }

                openList.Remove(current);
                closedList.Add(current);

                if (current == destination)
                {
                    path.Add(destination);
                    break;
                }

                // Only the four orthogonal neighbours are used; positions off the grid become null
                // so the loop below can skip them.
                var up = current.vector2Int.y + 1 < obstacles.GetLength(1)
                    ? obstacles[current.vector2Int.x, current.vector2Int.y + 1]
                    : null;
                var down = current.vector2Int.y - 1 >= 0
                    ? obstacles[current.vector2Int.x, current.vector2Int.y - 1]
                    : null;
                var left = current.vector2Int.x - 1 >= 0
                    ? obstacles[current.vector2Int.x - 1, current.vector2Int.y]
                    : null;
                var right = current.vector2Int.x + 1 < obstacles.GetLength(0)
                    ? obstacles[current.vector2Int.x + 1, current.vector2Int.y]
                    : null;

                var neighbors = new[] { up, down, left, right };
                foreach (var neighbor in neighbors)
                {
                    // Obstacle cells are never entered; start and destination themselves are not
                    // checked.
                    if (neighbor == null || neighbor.isObstacle)
                    {
                        continue;
                    }

                    var tentativeG = current.g + 1;

                    // When a cheaper route reaches a node already in the open or closed list, the
                    // node is taken out so the block below re-adds it with the new g, f and
                    // parent.
                    if (neighbor.g != 0 && openList.Contains(neighbor))
                    {
                        if (tentativeG < neighbor.g)
                        {
                            openList.Remove(neighbor);
                        }
                    }

                    if (neighbor.g != 0 && closedList.Contains(neighbor))
                    {
                        if (tentativeG < neighbor.g)
                        {
                            closedList.Remove(neighbor);
                        }
                    }

                    if (!openList.Contains(neighbor) && !closedList.Contains(neighbor))
                    {
                        neighbor.g = tentativeG;
                        neighbor.h = EuclideanDistance(neighbor, destination);
                        neighbor.f = neighbor.g + neighbor.h;
                        neighbor.parent = current;
                        openList.Add(neighbor);
                    }
                }
            }

            // If the open list empties without reaching the destination, path is still empty and
            // an empty list is returned.
            if (path.Count == 0)
            {
                return new List<AStarVector2Int>(path);
            }


            // Walks parent links from the destination back to start; the destination is already in
            // the set, so the HashSet drops the repeat.
            var temp = destination;
            while (temp != start)
            {
                path.Add(temp);
                temp = temp.parent;
            }

            // The list takes the HashSet's enumeration order, with start added last.
            return new List<AStarVector2Int>(path) { start };
        }

        private static int EuclideanDistance(AStarVector2Int a, AStarVector2Int b)
        {
            // The distance is rounded to the nearest integer, e.g. (0,0) to (3,4) gives 5 and
            // (0,0) to (1,1) gives 1.
            return Mathf.RoundToInt(Vector2.Distance(a.vector2Int, b.vector2Int));
        }
    }
}
