/*
 * Powers implementing this return the set of tiles to highlight as affected.
 */
using System.Collections.Generic;
using View.Tiles.Gameplay;

namespace Lib.Powers.Interfaces
{
    public interface IHasAffectedHighlight
    {
        HashSet<GameplayTile> GetAffectedHighlightTiles();
    }
}
