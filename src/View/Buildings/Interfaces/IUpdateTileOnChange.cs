/*
 * Implementers react when the given GameplayTile changes, through one update method.
 */
using Model.Buildings;
using View.Effects;
using Model;
using View.Tiles.Gameplay;

namespace View.Buildings.Interfaces
{
    public interface IUpdateTileOnChange
    {
        void UpdateOnTileChange(GameplayTile gameplayTile);
    }
}
