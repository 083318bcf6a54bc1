/*
 * Plain helper, one per GameplayTile and created in that tile's Start, that plays effects when the
 * tile's type changes.
 */
namespace View.Tiles.Gameplay
{
    using UnityEngine;
    using Framework;
    using Data;
    using Model;
    using Utils;

    public class TileEffects
    {
        private GameplayTile _gameplayTile;

        public TileEffects(GameplayTile gameplayTile)
        {
            _gameplayTile = gameplayTile;
        }
        
        public void CreateResourceTornado(Model.Type newType, Vector3 origin)
        {
            if (newType.WillGenerateCurrency())
            {
                // Needs a currency-generating type and a non-default origin; ChangeType's default
                // origin, and any origin at exactly the world zero point, sends nothing.
                if (origin != default)
                {
                    MonoSingleton<Handlers.ResourceTornadoHandler>.Instance.SendResourceBackToCurrencyPoint(_gameplayTile.GetSurfacePosition(), origin);
                }
            }
        }
    }
}
