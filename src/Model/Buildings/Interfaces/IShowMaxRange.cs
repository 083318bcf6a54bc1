/*
 * Implementers return the set of tiles inside their maximum range.
 */
using System.Collections.Generic;

namespace Model.Buildings.Interfaces
{
    public interface IShowMaxRange
    {
        HashSet<Tile> GetMaxRangeTiles();
    }
}
