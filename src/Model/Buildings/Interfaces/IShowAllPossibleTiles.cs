/*
 * Implementers return the list of tiles they may possibly be placed on.
 */
using System.Collections.Generic;

namespace Model.Buildings.Interfaces
{
    public interface IShowAllPossibleTiles
    {
        public List<Tile> ShowAllPossibleTiles();
    }
}
