using Controller.Map;
using UnityEngine;
using View.Handlers;
using View.Tiles.Gameplay;

namespace Utils.AStar
{
    /// <summary>
    /// A point of the animals' walking grid: its world position, its index in the grid, and the
    /// gameplay tile under it.
    /// </summary>
    public class PathNode : IPathNode<AnimalPathContext>
    {
        public Vector3 pos;
        public Vector2Int index;

        private GameplayTile _tile;

        public PathNode(Vector3 pos, Vector2Int index)
        {
            this.pos = pos;
            this.index = index;
        }

        /// <summary>
        /// The gameplay tile under the node, looked up on first use; null off the map.
        /// </summary>
        public GameplayTile tile
        {
            get
            {
                if (_tile == null && MapController.Instance)
                {
                    _tile = MapController.Instance.GetGameplayTile(pos.x, pos.z);
                }
                return _tile;
            }
        }

        /// <summary>
        /// Walkable when the tile under the node is one of the animal's walkable types (its
        /// default or its alternative mode) and, if the context asks for it, no other animal has
        /// reserved the node for the current second.
        /// </summary>
        public bool IsWalkable(AnimalPathContext context)
        {
            var gameplayTile = tile;
            if (gameplayTile == null || context?.animal == null)
            {
                return false;
            }

            var config = context.animal.behaviourController.AnimalConfig;
            bool walkableType = Framework.CollectionExtensions.Contains(config.walkableTypes, gameplayTile.type)
                                || Framework.CollectionExtensions.Contains(config.altmodeWalkableTypes, gameplayTile.type);
            if (!walkableType)
            {
                return false;
            }

            if (context.checkReservations && context.animal.CurrentHerd != null && AnimalsHandler.Instance)
            {
                // Slot 0 holds the reservations of the current second.
                return AnimalsHandler.Instance.CheckPositionsForOtherReservation(context.animal, 0, pos);
            }
            return true;
        }
    }
}
