/*
 * Powers implementing this return the set of tiles to highlight as negative.
 */
using System.Collections.Generic;
using View.Tiles.Gameplay;

namespace Lib.Powers.Interfaces
{
    public interface IHasNegativeHighlight
    {
        HashSet<GameplayTile> GetNegativeHighlightTiles();
    }
}
