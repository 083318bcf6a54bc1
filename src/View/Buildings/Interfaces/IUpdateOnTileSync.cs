using View.Tiles.Gameplay;

namespace View.Buildings.Interfaces
{
    /// <summary>
    /// This interface is called when a tile the building is on gets it's data synced. It's used for checking if the type
    /// the building should be placed on has the correct neighbours. Used in <b>IntersectionView</b> for example.
    /// </summary>
    public interface IUpdateOnTileSync
    {
        /// <summary>
        /// Receives the tile whose data was synced.
        /// </summary>
        void UpdateOnTileSync(GameplayTile gameplayTile);
    }
}
