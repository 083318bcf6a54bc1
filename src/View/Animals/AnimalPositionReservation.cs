/*
 * Reserves a disc of path-grid nodes around a position for one animal, so that other animals can
 * check whether a node is taken. The constructor and ReservePosition both snap the position to the
 * herd's closest node. They then take a filled circle of grid indexes, whose radius comes from the
 * animal's nodeDistanceToReserve setting, and keep only the indexes inside
 * AnimalsHandler.Instance.pathNodes. ValidateReservation then lets the owning animal through and
 * blocks other animals only on reserved nodes.
 */
using Controller.Map;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Utils.AStar;
using View.Handlers;

namespace View.Animals
{
    public class AnimalPositionReservation
    {
        /// <summary>
        /// Owner of the reservation; ValidateReservation compares callers against it by reference.
        /// </summary>
        private Animal animal;
        /// <summary>
        /// A set, so overlapping circles from repeated reservations hold each node once; nothing
        /// here removes nodes, so the reservation only grows.
        /// </summary>
        private HashSet<PathNode> reservedNodes;

        public AnimalPositionReservation(Animal animal, Vector3 position)
        {
            this.animal = animal;
            this.reservedNodes = new HashSet<PathNode>();
            PathNode closestNode = animal.CurrentHerd.GetClosestNodeToPosition(position);
            Vector2Int[] indexesToReserve = CartesianUtils.GetFilledCircle(animal.behaviourController.AnimalConfig.behaviourSettings.nodeDistanceToReserve, new Vector2Int(closestNode.index.x, closestNode.index.y));
            PathNode[,] filterGrid = AnimalsHandler.Instance.pathNodes;
            foreach (Vector2Int index in indexesToReserve)
            {
                // Circles near the grid edge yield out-of-range indexes; for example, centre (0,3)
                // with radius 2 includes x = -2 and x = -1, which are skipped.
                if (index.x >= 0 && index.x < filterGrid.GetLength(0) && index.y >= 0 && index.y < filterGrid.GetLength(1))
                {
                    this.reservedNodes.Add(filterGrid[index.x, index.y]);
                }
            }
        }

        public void ReservePosition(Animal animal, Vector3 position)
        {
            // Ownership passes to the latest caller, and nodes reserved earlier stay in the set
            // under the new owner.
            this.animal = animal;
            PathNode closestNode = animal.CurrentHerd.GetClosestNodeToPosition(position);
            Vector2Int[] indexesToReserve = CartesianUtils.GetFilledCircle(animal.behaviourController.AnimalConfig.behaviourSettings.nodeDistanceToReserve, new Vector2Int(closestNode.index.x, closestNode.index.y));
            PathNode[,] filterGrid = AnimalsHandler.Instance.pathNodes;
            int xLength = filterGrid.GetLength(0);
            int yLength = filterGrid.GetLength(1);
            foreach (Vector2Int index in indexesToReserve)
            {
                if (index.x >= 0 && index.x < xLength && index.y >= 0 && index.y < yLength)
                {
                    PathNode nodeRef = filterGrid[index.x, index.y];
                    if (!reservedNodes.Contains(nodeRef))
                    {
                        this.reservedNodes.Add(nodeRef);
                    }
                }
            }
        }

        public bool ValidateReservation(Animal animal, PathNode nodeToEvaluate)
        {
            if (animal == this.animal)
            {
                return true;
            }
            else
            {
                // Any node outside the set is allowed, even for non-owners.
                if (reservedNodes.Contains(nodeToEvaluate))
                {
                    return false;
                }
                return true;
            }
        }

        public void DrawReservation(Color colour)
        {
            foreach (PathNode node in reservedNodes)
            {
                MapController.Instance.GetSurfaceHeightFromTile(node.tile);
                Vector3 start = node.pos;
                List<Vector3> directions = new List<Vector3>();
                // Four 0.1-unit segments around each node form a small cross, drawn for one frame
                // only.
                directions.Add(start - Vector3.forward * 0.1f);
                directions.Add(start - Vector3.back * 0.1f);
                directions.Add(start - Vector3.left * 0.1f);
                directions.Add(start - Vector3.right * 0.1f);
                foreach (Vector3 direction in directions)
                {
                    Debug.DrawLine(start, direction, colour);
                }
            }
        }
    }
}
