/*
 * On placement, detaches the steam effect from the building while keeping its world position. It
 * then starts a tile wave from the building's tile over the coordinates the model marks to animate
 * and unlock.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using UnityEngine;
using Utils;
using View.Effects.TileAnims;
using View.Handlers;

namespace View.Buildings.Tier1
{
    public class ViewUberCloudSeederLava : MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private ParticleSystem steamEffect;
        
        private ViewBuilding _viewBuilding;
        
        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if(steamEffect)
                steamEffect.transform.SetParent(null, true);

            var coordsToLock = _viewBuilding.UnderlyingBuilding.CoordsToAnimateAndUnlock;
            // Arguments: a 1 s delay, a wave reaching Range + 1, no per-tile callback, then true,
            // then a 0.15 s wait between rings.
            TileAnimCircleTween.CreateTileWaveOutwards(new Vector2Int(_viewBuilding.X, _viewBuilding.Z),
                new HashSet<Vector2Int>(coordsToLock), 1f, _viewBuilding.UnderlyingBuilding.Range + 1, null, true, 0.15f);
        }

        private void UnlockTiles()
        {
            var tilesToLock = _viewBuilding.UnderlyingBuilding.CoordsToLock;
            foreach (var tileCoord in tilesToLock)
            {
                if (MonoSingleton<MapSyncController>.Instance.IsTileLocked(tileCoord))
                {
                    MonoSingleton<MapSyncController>.Instance.UnlockTile(tileCoord);
                }
            }
        }
    }
}
