/*
 * Caches the GameplayTile on the same GameObject when it wakes, for its climate effect method.
 */
namespace View.Tiles.Gameplay
{
    using DG.Tweening;
    using Model;
    using UnityEngine;

    public class TileClimateImpact : MonoBehaviour
    {
        private GameplayTile _gameplayTile;

        private void Awake()
        {
            _gameplayTile = GetComponent<GameplayTile>();
        }

        public void CreateClimateEffects(Model.Type newType)
        {
        }
    }
}
