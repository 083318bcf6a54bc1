/*
 * Advances one tile's type a step per UpdateState call: wasteland becomes soil when a powered
 * toxin scrubber or cone filter is in range, otherwise greenery next to a river, and soil becomes
 * greenery with an irrigator in range or next to a river. ChangeType writes the new type to the
 * tile and adds one currency to the game state when the new type generates currency.
 */
using System;
using System.Linq;
using Data;

namespace Model.State
{
    [Serializable]
    public class TileState
    {
        [NonSerialized] Tile _tile;
        [NonSerialized] GameState _gameState;

        public TileState(Tile parentTile, GameState gameState)
        {
            _tile = parentTile;
            _gameState = gameState;
        }

        public void UpdateState()
        {
            switch (_tile.type)
            {
                case Type.Wasteland:
                    TryChangeFromWasteland();
                    break;
                case Type.Soil:
                    TryChangeFromSoil();
                    break;
                default:
                    break;
            }
        }

        public void ChangeType(Type to)
        {
            _tile.type = to;
            // Adds exactly 1 each time the tile changes into a currency-generating type.
            if (to.WillGenerateCurrency()) _gameState.currency += 1;
        }

        void TryChangeFromWasteland()
        {
            // First check for toxin scrubbers, then cone filters.
            var scrubber = _tile.GetBuildingOfTypeInRange(Type.ToxinScrubber);
            // Only a powered building converts the tile; it is then removed from this tile's
            // BuildingsInRange, so that building does not convert this tile again.
            if (scrubber != null && scrubber.HasResource(Resource.Power))
            {
                ChangeType(Type.Soil);
                _tile.BuildingsInRange.Remove(scrubber);
                return;
            }

            // Tried only when no powered scrubber acted, so at most one building is used per
            // update.
            var coneFilter = _tile.GetBuildingOfTypeInRange(Type.ConeFilter);
            if (coneFilter != null && coneFilter.HasResource(Resource.Power))
            {
                ChangeType(Type.Soil);
                _tile.BuildingsInRange.Remove(coneFilter);
                return;
            }
            
            // Check for neighbouring water.
            if (HasWaterNeighbour()) ChangeType(Type.Greenery);
        }

        void TryChangeFromSoil()
        {
            // Unlike the scrubber and filter, an irrigator converts the tile without any power
            // check.
            var irrigator = _tile.GetBuildingOfTypeInRange(Type.Irrigator);

            if (irrigator != null)
            {
                ChangeType(Type.Greenery);
                _tile.BuildingsInRange.Remove(irrigator);
            }
            else if (HasWaterNeighbour())
            {
                ChangeType(Type.Greenery);
            }
        }

        /// <summary>
        /// True if any of the four neighbours has a type that contains a river.
        /// </summary>
        bool HasWaterNeighbour()
        {
            var neighbours = _tile.Get4Neighbours();
            return neighbours.Any(t => t.type.ContainsRiver());
        }
    }
}
