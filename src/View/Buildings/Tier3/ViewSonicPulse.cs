/*
 * On placement, plays the sonic pulse effect scaled to the building's range. 3.16 seconds later,
 * it unlocks its own tile and every tile its model locked.
 */
using Controller.Map;
using Controller;
using UnityEngine;
using UnityEngine.Serialization;
using ViewBuilding = View.Buildings.ViewBuilding;
using MapController = Controller.Map.MapController;

namespace View.Buildings.Tier3
{
    public class ViewSonicPulse : MonoBehaviour, ICallOnPlace
    {
        /// <summary>
        /// Keeps a reference saved under the earlier field name explosionEffect.
        /// </summary>
        [FormerlySerializedAs("explosionEffect")]
        [SerializeField]
        private ParticleSystem particleSystem;

        private ViewBuilding _viewBuilding;
        
        [SerializeField] private Animation anim;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if (particleSystem)
            {
                // Unparented with its world position kept, so the effect stays in place and no
                // longer follows the building's transform.
                particleSystem.transform.SetParent(null, true);
                var sonicPulse = _viewBuilding.UnderlyingBuilding as Model.Buildings.Tier3.SonicPulse;
                if (sonicPulse != null)
                {
                    // Uniform scale equal to the model's effective range scale; left unchanged
                    // when the model is not a SonicPulse.
                    particleSystem.transform.localScale = Vector3.one * sonicPulse.GetEffectiveRangeScale();
                }
                particleSystem.Play();
            }

            Invoke(nameof(UnlockTiles), 3.16f);
        }

        private void UnlockTiles()
        {
            var coordToUnlock = new Vector2Int(_viewBuilding.X, _viewBuilding.Z);
            
            // Only the root tile also re-syncs its buildings after unlocking.
            if (MapSyncController.Instance.IsTileLocked(coordToUnlock))
            {
                MapSyncController.Instance.UnlockTile(coordToUnlock);
                var viewTile = MapController.Instance.GetGameplayTile(coordToUnlock.x, coordToUnlock.y);
                MapController.Instance.SyncBuildings(_viewBuilding.UnderlyingBuilding.RootTile, viewTile, false);
            }

            // Coordinates that are already unlocked are skipped.
            foreach (var lockedCoord in _viewBuilding.UnderlyingBuilding.CoordsToLock)
            {
                if (MapSyncController.Instance.IsTileLocked(lockedCoord))
                {
                    MapSyncController.Instance.UnlockTile(lockedCoord);
                }
            }
        }
    }
}
