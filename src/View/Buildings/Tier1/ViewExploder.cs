using System.Collections.Generic;
using Controller;
using Controller.Map;
using UnityEngine;
using Framework;
using Model;
using Utils;
using View.Effects;
using View.Effects.TileAnims;
using View.Handlers;

namespace View.Buildings.Tier1
{
    public class ViewExploder : MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private ParticleSystem explosionEffect;
        
        private ViewBuilding _viewBuilding;
        
        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // Used both as the delay before the wave and as the delay before the camera shake.
            float hangTime = 2.65f;

            if(explosionEffect)
            {
                explosionEffect.transform.SetParent(null, true);

                // The shake only happens when an explosion effect is assigned.
                this.InvokeDelayed(hangTime, () =>
                {
                    MonoSingleton<CameraShake>.Instance.PlayOneShot(shakeDuration: 15f, shakeAmount: 0.75f, decreaseFactor: 0.97f);
                });
            }

            var coordsToLock = _viewBuilding.UnderlyingBuilding.CoordsToAnimateAndUnlock;
            TileAnimCircleTween.CreateTileWaveOutwards(new Vector2Int(_viewBuilding.X, _viewBuilding.Z),
                new HashSet<Vector2Int>(coordsToLock),
                delay: hangTime,
                maxSize: _viewBuilding.UnderlyingBuilding.Range + 1,
                tileChangedCallback: EruptFissure,
                ringWaitTime: 0.15f);
            
            // Unlocks 3 s after placement, shortly after the wave starts at 2.65 s.
            Invoke(nameof(UnlockTiles), 3);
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
        
        // Same sequence as Radial Excavator
        static void EruptFissure(View.Tiles.Gameplay.GameplayTile gT)
        {
            if (gT.type == Model.Type.Fissure)
            {
                MonoSingleton<ParticleEffectsHandler>.Instance.PlayFissureEruptEffect(gT.transform.position);
                // Hides undo after an eruption, which replaces the building automatically.
                MonoSingleton<UIHandler>.Instance.undoButton.Hide();
                CoroutineUtils.StartCoroutine(EruptFissureRoutine(gT));
            }
        }
        
        // Same sequence as Radial Excavator
        private static System.Collections.IEnumerator EruptFissureRoutine(View.Tiles.Gameplay.GameplayTile gT, float delay = 1)
        {
            // In the event the radial excavator is destroyed before a fissure tile is sychronised,
            // this prevents subsequent lakes being placed by the same building.
            yield return new UnityEngine.WaitForSeconds(delay);
            new Lib.BuildingAutomaticReplacer().ReplaceBuilding(gT.UnderlyingTile);
        }
    }
}
