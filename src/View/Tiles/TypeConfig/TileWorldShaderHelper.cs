/*
 * Pushes a tile's new type into world-wide shader data. Water types only draw the tile's water
 * layer into the water mask and stop there. Other types update the tile's atlas entry, and beach
 * types also write the same type into every ocean tile among the eight neighbours.
 */
namespace View.Tiles.TypeConfig
{
    using Config;
    using Controller.Map;
    using Data;
    using Effects;
    using Framework;
    using Gameplay;
    using UnityEngine;
    using Utils;
    using static Model.TypeExtensions;

    public class TileWorldShaderHelper
    {
        private static Atlas _atlas;

        private readonly GameplayTile _gameplayTile;

        public TileWorldShaderHelper(GameplayTile gameplayTile)
        {
            _gameplayTile = gameplayTile;
        }

        public void UpdateWorldShaders(Model.Type newType)
        {
            if (newType.IsWaterTextureType())
            {
                MonoSingleton<ShaderHelper>
                    .Instance.DrawToWaterMask(_gameplayTile.X, _gameplayTile.Z,
                        ScriptableObjectSingleton<WaterTextureHolder>
                            .Instance.GetWaterDataForType(_gameplayTile).WaterLayer);
                return;
            }

            // The atlas lookup is kept in a static shared by every helper after first use.
            if (_atlas == null)
            {
                _atlas = MonoSingleton<Atlas>.Instance;
            }

            _atlas.UpdateTile(_gameplayTile.X, _gameplayTile.Z, newType);

            // Non-beach types stop after their own atlas entry.
            if (!newType.IsBeachTextureType()) return;

            // Without a live map controller the neighbour pass is skipped.
            if (!MonoSingleton<MapController>.Instance) return;

            foreach (var eightNeighbourTile in this._gameplayTile.GetEightAdjNeighbourTiles())
            {
                if (eightNeighbourTile.neighbour.type.IsOcean())
                {
                    _atlas.UpdateTile(eightNeighbourTile.neighbour.X,
                        eightNeighbourTile.neighbour.Z, newType);
                }
            }
        }
    }
}
