/*
 * Finds a path between two map tiles with A*. The public Pathfind builds a fresh grid with one
 * node per map coordinate, runs the private search on it and maps the result nodes back to tiles.
 * The search repeatedly takes the open node with the lowest f = g + h. It then expands four or
 * eight neighbours, filtered by allowed types, radiation, concrete, height and pound-lock rules.
 * Every step costs 1, and h is the rounded Euclidean distance. If the destination is never
 * reached, the search runs again toward the closest explored node, reusing the same node grid.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Config;
using Model;
using UnityEngine;
using Utils;
using View.Buildings.Tier3;
using View.Tiles.Gameplay;
using Type = Model.Type;

namespace Lib.Pathfinding
{
    public static class Pathfinder
    {
        
        /// <summary>
        /// canPathTo lists the tile types a step may land on. The node grid is rebuilt on every
        /// call, so no g, f or parent values carry over between calls.
        /// </summary>
        public static List<GameplayTile> Pathfind(GameplayTile from, GameplayTile to, bool includeStartNode, bool canMoveDiagonal, bool canMoveOverHeights, bool ignoreDiagonalsForInvalidTypes, params Model.Type[] canPathTo)
        {
            // The grid is indexed [X, Z] to match the tile coordinates used to pick the start and
            // destination nodes.
            PathfindingAStarNode[,] aStarNodeMap = new PathfindingAStarNode[GameConstants.MapSize, GameConstants.MapSize];
            for(var x = 0; x < GameConstants.MapSize; x++)
            {
                for(var y = 0; y < GameConstants.MapSize; y++)
                {
                    var gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(x, y);
                    aStarNodeMap[x, y] = new PathfindingAStarNode { gameplayTile = gameplayTile };
                }
            }

            // canReturnClosestSolution is passed as true, so an unreachable target gives a path
            // toward the nearest explored tile instead of ending the search empty.
            var results = Pathfind(aStarNodeMap[from.X, from.Z], aStarNodeMap[to.X, to.Z], aStarNodeMap, includeStartNode, canMoveDiagonal, canMoveOverHeights, ignoreDiagonalsForInvalidTypes, true, canPathTo);
            var tiles = new List<GameplayTile>();
            foreach(var aStarNode in results)
            {
                // Coords is the node tile's (X, Z), so this lookup returns the tile at the same
                // map position.
                tiles.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(aStarNode.Coords.x, aStarNode.Coords.y));
            }

            return tiles;
        }

        /// <summary>
        /// Returns the straight-line distance rounded to an int. For example, (0,0) to (3,4) gives
        /// 5, and (0,0) to (1,1) gives 1.414, which rounds to 1.
        /// </summary>
        static int EuclideanDistance(PathfindingAStarNode a, PathfindingAStarNode b) {
            return Mathf.RoundToInt(Vector2.Distance(a.Coords, b.Coords));
        }

        private static List<PathfindingAStarNode> Pathfind(
            PathfindingAStarNode start,
            PathfindingAStarNode destination,
            PathfindingAStarNode[,] map,
            bool includeStartNode,
            bool canMoveDiagonal,
            /// <summary>
            /// Set to true when you want the path to proceed regardless of the height difference between tiles.
            /// </summary>
            bool canMoveOverHeights,
            bool ignoreDiagonalsForInvalidTypes,
            bool canReturnClosestSolution,
            params Model.Type[] canPathTo)
        {
            PathfindingAStarNode currNode;

            HashSet<PathfindingAStarNode> open = new HashSet<PathfindingAStarNode>();
            HashSet<PathfindingAStarNode> closed = new HashSet<PathfindingAStarNode>();
            HashSet<PathfindingAStarNode> solution = new HashSet<PathfindingAStarNode>();
            // The types are copied into a set for fast lookups. If canPathTo is empty, no
            // neighbour passes the type test, so only the start node gets explored.
            HashSet<Model.Type> _canPathTo = new HashSet<Model.Type>(canPathTo);

            // The start is reset explicitly because the rerun toward the closest node reuses nodes
            // whose values were written by the first search.
            start.g = 0;
            start.h = EuclideanDistance(start, destination);
            start.f = start.g + start.h;
            start.parent = null;
            open.Add(start);

            while(true)
            {
                // An empty open set means every reachable node has been explored without reaching
                // the destination. The loop then falls through to the fallback below.
                if(open.Count == 0)
                {
                    break;
                }
                var bestF = int.MaxValue;
                currNode = null;

                // A linear scan over the open set picks the lowest f. The strict < keeps the first
                // lowest-f node it meets.
                foreach(PathfindingAStarNode node in open)
                {
                    if(node.f < bestF)
                    {
                        bestF = node.f;
                        currNode = node;
                    }
                }

                open.Remove(currNode);
                closed.Add(currNode);

                // This is a reference comparison, which works because both nodes come from the
                // same map array.
                if(currNode == destination)
                {
                    // Only the destination is added here. The rest of the path is collected
                    // afterwards by following parent links.
                    solution.Add(destination);
                    break;
                }

                // Setup Neighbor nodes
                var up =    currNode.Coords.y + 1 < map.GetLength(1) ? map[currNode.Coords.x, currNode.Coords.y + 1] : null;
                // Each neighbour is null when it would lie outside the map. GetLength(0) bounds x
                // and GetLength(1) bounds y. Nulls stay in the list and are skipped in the loop.
                var down =  currNode.Coords.y - 1 >= 0               ? map[currNode.Coords.x, currNode.Coords.y - 1] : null;
                var left =  currNode.Coords.x - 1 >= 0               ? map[currNode.Coords.x - 1, currNode.Coords.y] : null;
                var right = currNode.Coords.x + 1 < map.GetLength(0) ? map[currNode.Coords.x + 1, currNode.Coords.y] : null;

                // Diagonals need both coordinate bounds checks, so a corner tile has only one
                // diagonal.
                var upLeft = currNode.Coords.y + 1 < map.GetLength(1) && currNode.Coords.x - 1 >= 0 ? map[currNode.Coords.x - 1, currNode.Coords.y + 1] : null;
                var upRight = currNode.Coords.y + 1 < map.GetLength(1) && currNode.Coords.x + 1 < map.GetLength(0) ? map[currNode.Coords.x + 1, currNode.Coords.y + 1] : null;
                var downLeft = currNode.Coords.y - 1 >= 0 && currNode.Coords.x - 1 >= 0 ? map[currNode.Coords.x - 1, currNode.Coords.y - 1] : null;
                var downRight = currNode.Coords.y - 1 >= 0 && currNode.Coords.x + 1 < map.GetLength(0) ? map[currNode.Coords.x + 1, currNode.Coords.y - 1] : null;

                // The four orthogonal neighbours are always candidates. Diagonals are added only
                // when canMoveDiagonal is set.
                var neighbors = new List<PathfindingAStarNode> { up, down, left, right };

                if(canMoveDiagonal)
                {
                    // A diagonal is added only when both orthogonal tiles beside it are inside the
                    // map and of an allowed type. For example, upLeft needs both up and left to be
                    // valid. This check looks at type alone, not height, concrete or radiation.
                    if(ignoreDiagonalsForInvalidTypes)
                    {
                        var upTypeValid = up != null && _canPathTo.Contains(up.gameplayTile.type);
                        var leftTypeValid = left != null && _canPathTo.Contains(left.gameplayTile.type);
                        var downTypeValid = down != null && _canPathTo.Contains(down.gameplayTile.type);
                        var rightTypeValid = right != null && _canPathTo.Contains(right.gameplayTile.type);
                        
                        if (upTypeValid && leftTypeValid)
                        {
                            neighbors.Add(upLeft);
                        }

                        if (upTypeValid && rightTypeValid)
                        {
                            neighbors.Add(upRight);
                        }

                        if (downTypeValid && rightTypeValid)
                        {
                            neighbors.Add(downRight);
                        }

                        if (downTypeValid && leftTypeValid)
                        {
                            neighbors.Add(downLeft);
                        }
                    }
                    else
                    {
                        // Without the flag, all four diagonals are added. Any of them that fall
                        // off the map are null and get skipped later.
                        neighbors.Add(upLeft);
                        neighbors.Add(upRight);
                        neighbors.Add(downLeft);
                        neighbors.Add(downRight);
                    }
                }

                foreach(PathfindingAStarNode neighbor in neighbors)
                {
                    if(neighbor == null)
                    {
                        continue;
                    }

                    // When Radiation is among the allowed types, a tile is judged only by
                    // radioactivity. It must be above 0, and the tile must not be a Sunflower or
                    // Heliocage. A tile that passes jumps straight to the cost update, skipping
                    // the type, concrete and height checks.
                    if (_canPathTo.Contains(Type.Radiation))
                    {
                        if (neighbor.gameplayTile.radioactivity <= 0 
                            || neighbor.gameplayTile.type == Type.Sunflower 
                            || neighbor.gameplayTile.type == Type.Heliocage)
                        {
                            continue;
                        }
                        else
                        {
                            goto bypassHeightChecks;
                        }
                    }
                    
                    // Outside radiation mode, a neighbour's own type must be in canPathTo.
                    if (!_canPathTo.Contains(neighbor.gameplayTile.type))
                    {
                        continue;
                    }
                    
                    // Concrete tiles at height 0 or above are blocked. Concrete with a negative
                    // height goes on to the height checks.
                    if (neighbor.gameplayTile.type.IsConcrete() && neighbor.gameplayTile.height >= 0)
                    {
                        continue;
                    }
                    
                    // Height and lock rules are skipped when canMoveOverHeights is set, and also
                    // on the TropicalArchipelago and TemperateBay missions.
                    if(!canMoveOverHeights && MonoSingleton<GameController>.Instance.Mission != Mission.TropicalArchipelago && MonoSingleton<GameController>.Instance.Mission != Mission.TemperateBay)
                    {
                        // if either tile is validly on the terrain at all (Could be a shallow near the edge
                        if(currNode.gameplayTile.height >= 0 || neighbor.gameplayTile.height >= 0)
                        {
                            // a height difference between current and the candidate node
                            if(currNode.gameplayTile.height != neighbor.gameplayTile.height 
                               // And neither of them are locks. Assumption here: One should be a lock, and we're trying to pathfind out of the current pit. Hence we allow for a height difference on that case.  
                               && currNode.gameplayTile.type != Type.PoundLock
                               && neighbor.gameplayTile.type != Type.PoundLock)
                            {
                                // For example, stepping from height 1 to height 2 with no
                                // PoundLock on either tile is rejected.
                                continue;
                            }

                            // When leaving a pound lock whose top and bottom tiles both contain
                            // river, the only neighbours allowed are that lock's topTile and
                            // botTile. The flag is true for any other neighbour. If either tile is
                            // missing or has no river, no restriction applies.
                            if (currNode.gameplayTile.type == Type.PoundLock)
                            {
                                var poundLock = currNode.gameplayTile.GetComponentInChildren<ViewPoundLock>();
                                var topTileIsRiver = poundLock.topTile && poundLock.topTile.type.ContainsRiver();
                                var botTileIsRiver = poundLock.botTile && poundLock.botTile.type.ContainsRiver();
                                var currentNodeIsConnectedToLock = neighbor.gameplayTile != poundLock.topTile && neighbor.gameplayTile != poundLock.botTile;

                                if (topTileIsRiver && botTileIsRiver && currentNodeIsConnectedToLock)
                                {
                                    continue;
                                }
                            }

                            // This mirrors the rule above when entering a lock: with both of its
                            // tiles containing river, the lock can be entered only from its
                            // topTile or botTile.
                            if (neighbor.gameplayTile.type == Type.PoundLock)
                            {
                                var poundLock = neighbor.gameplayTile.GetComponentInChildren<ViewPoundLock>();
                                var topTileIsRiver = poundLock.topTile && poundLock.topTile.type.ContainsRiver();
                                var botTileIsRiver = poundLock.botTile && poundLock.botTile.type.ContainsRiver();
                                var currentNodeIsConnectedToLock = currNode.gameplayTile != poundLock.topTile && currNode.gameplayTile != poundLock.botTile;

                                if (topTileIsRiver && botTileIsRiver && currentNodeIsConnectedToLock)
                                {
                                    continue;
                                }
                            }
                        }
                    }

                    // Radiation-mode neighbours land here directly. From this point on, every
                    // neighbour is treated alike.
                    bypassHeightChecks:

                    var cost = currNode.g + 1;

                    // The step cost is currNode.g + 1 for both orthogonal and diagonal moves. If
                    // an already open or closed node is reached more cheaply, it is removed so the
                    // check below adds it back with the new cost and parent. For example, a node
                    // with g 5 reached from a parent with g 3 gets cost 4 and is reopened. The g
                    // != 0 guard leaves out nodes whose g is 0, such as the start.
                    if(neighbor.g != 0 && open.Contains(neighbor) && cost < neighbor.g)
                    {
                        open.Remove(neighbor);
                    }

                    if(neighbor.g != 0 && closed.Contains(neighbor) && cost < neighbor.g)
                    {
                        closed.Remove(neighbor);
                    }

                    // Only nodes in neither set get new values. A neighbour reached again at an
                    // equal or higher cost keeps its first parent.
                    if(!open.Contains(neighbor) && !closed.Contains(neighbor))
                    {
                        neighbor.g = cost;
                        neighbor.h = EuclideanDistance(neighbor, destination);
                        neighbor.f = neighbor.g + neighbor.h;
                        neighbor.parent = currNode;
                        open.Add(neighbor);
                    }
                }
            }

            // This runs when the destination was never reached. It picks the closed node with the
            // smallest rounded distance to the destination, keeping the first on ties, and
            // searches again toward it.
            if(canReturnClosestSolution && solution.Count == 0)
            {
                var bestDist = int.MaxValue;
                PathfindingAStarNode closest = null;
                foreach(var node in closed)
                {
                    var newDist = EuclideanDistance(node, destination);
                    if(newDist < bestDist)
                    {
                        bestDist = newDist;
                        closest = node;
                    }
                }

                if(closest == null)
                {
                    return new List<PathfindingAStarNode>(solution);
                }

                // The rerun passes canReturnClosestSolution as false, so it cannot fall back
                // again. Its open and closed sets start empty, so any node it reaches has its old
                // values overwritten.
                return Pathfind(start, closest, map, includeStartNode, canMoveDiagonal, canMoveOverHeights, ignoreDiagonalsForInvalidTypes, false, canPathTo);
            }

            // Walks the parent links from the destination back to the start, adding each node. The
            // start itself is not added inside the loop.
            currNode = destination;

            while(currNode != start)
            {
                solution.Add(currNode);
                currNode = currNode.parent;
            }

            var res = new List<PathfindingAStarNode>(solution);
            // After the loop, currNode is the start node. It is appended only when requested.
            if(includeStartNode)
            {
                res.Add(currNode);
            }

            return res;
        }

        /// <summary>
        /// Per-tile search state. g is the step count from the start, h is the rounded distance to
        /// the destination, and f is their sum, used to pick the next node. parent links back
        /// toward the start. Coords is recomputed from the tile's X and Z on every read.
        /// </summary>
        private class PathfindingAStarNode
        {
            public int g;
            public int h;
            public int f;
            public PathfindingAStarNode parent;
            public Vector2Int Coords => new Vector2Int(gameplayTile.X, gameplayTile.Z);

            public GameplayTile gameplayTile;
        }
    }
}
