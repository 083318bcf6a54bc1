/*
 * Tells monorail highlighting whether to use the max-range tiles.
 */
namespace Model.Buildings.Interfaces
{
    public interface IShowContextualMonorailHighlight
    {
        bool UseMaxRangeTiles();
    }
}
