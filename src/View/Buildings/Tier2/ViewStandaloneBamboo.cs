/*
 * On placement, starts the standalone bamboo's radial spray and a delayed looped animation
 * together. RadialSpraySequence waits sprayStartDelay, walks one line of tiles at the start angle,
 * then sweeps the rest of the circle in 3° steps. SyncTileAt syncs and unlocks a tile only where
 * the gameplay tile's type differs from the model's, and leaves matching tiles alone.
 */
using System.Collections;
using Controller;
using Controller.Map;
using UnityEngine;
using Utils;
using View.Effects.TileAnims;

namespace View.Buildings.Tier2
{
    public class ViewStandaloneBamboo : MonoBehaviour, ICallOnPlace
    {
        /// <summary>
        /// Time in seconds set for the circular sweep, spread over steps of 3°.
        /// </summary>
        [SerializeField] private float sprayDuration;
        [SerializeField] private float sprayStartDelay;
        [SerializeField] private int sprayStartAngle;
        [SerializeField] private float loopedAnimDelay;
        [SerializeField] private string loopedAnimName;
        [SerializeField] private float initAnimationDuration = 1f;
        [SerializeField] private Animation anim;
        
        private ViewBuilding _viewBuilding;
        private Model.Buildings.Tier2.StandaloneBamboo _standaloneBamboo;
        
        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            // The model is cast once here, so this component works only on a StandaloneBamboo's
            // view.
            _standaloneBamboo = (Model.Buildings.Tier2.StandaloneBamboo) _viewBuilding.UnderlyingBuilding;
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // Both the radial spray and the looped animation start on placement.
            Vector2Int coords = new Vector2Int(_standaloneBamboo.x, _standaloneBamboo.z);

            StartCoroutine(RadialSpraySequence(coords, sprayStartAngle, sprayDuration, sprayStartDelay));
            StartCoroutine(PlayLoopedAnimation());
        }

        private IEnumerator RadialSpraySequence(Vector2Int origin, int startingAngle, float duration, float delay)
        {
            // The whole spray first waits sprayStartDelay, and the walked line then takes
            // initAnimationDuration before the sweep begins.
            yield return new WaitForSeconds(delay);
            
            // Faster to sync to the end therefore increasing distance
            var radialExtendedEndPoint = GetPointOnCircle(startingAngle, _standaloneBamboo.Range + 3, origin);
            var cardinalEndpoint = CartesianUtils.DrawLine(origin, radialExtendedEndPoint);

            // For example, a 6-point line over 1 s waits about 0.167 s per tile.
            var perTileDelay = initAnimationDuration / cardinalEndpoint.Length;
            
            foreach (var pos in cardinalEndpoint)
            {
                SyncTileAt(pos);
                yield return new WaitForSeconds(perTileDelay);
            }
            
            const int increment = 3;

            // 360 / 3 = 120, so a 12 s duration gives 0.1 s per line; the loop runs 119 lines,
            // covering 357° in about 11.9 s.
            var step = duration / (360 / increment);
            var radius = _standaloneBamboo.Range + 3;

            // Begins one step past the start angle, since the walked line at startingAngle has
            // already been synced.
            for (int i = startingAngle + increment; i < (startingAngle + 360); i += increment)
            {
                var targetPoint = (GetPointOnCircle(i, radius, origin));
                var cardinalPoints = CartesianUtils.DrawLine(origin, targetPoint);
                Debug.DrawLine(cardinalPoints[0].ToVector3XZ(), cardinalPoints[cardinalPoints.Length - 1].ToVector3XZ(), Color.green, 10);
                foreach (var pos in cardinalPoints)
                {
                    MonoSingleton<MapSyncController>.Instance.ResetLockClearTimer();
                    SyncTileAt(pos);
                }

                yield return new WaitForSeconds(step);
            }
        }

        private Vector2Int GetPointOnCircle(float angle, float radius, Vector2Int origin)
        {
            var angleInRadians = angle * Mathf.Deg2Rad;
            var x = Mathf.Cos(angleInRadians) * radius;
            var z = Mathf.Sin(angleInRadians) * radius;

            // Angle 90 at radius 5 gives cos ≈ 0 and sin 5, so the point is origin + (0, 5).
            return origin + new Vector2Int(Mathf.RoundToInt(x), Mathf.RoundToInt(z));
        }

        private void SyncTileAt(Vector2Int coords)
        {
            var targetGameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(coords.x, coords.y);
            // Coordinates with no gameplay tile are skipped.
            if (targetGameplayTile == null)
                return;
            
            var existingType= MonoSingleton<MapController>.Instance.MapState.GetTile(coords.x, coords.y).type;
            var newType = targetGameplayTile.type;

            // Only tiles whose displayed type differs from the model's are synced and unlocked.
            if (existingType != newType)
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(coords);
                MonoSingleton<MapSyncController>.Instance.UnlockTile(coords);
            }
        }

        private IEnumerator PlayLoopedAnimation()
        {
            // The looped animation starts loopedAnimDelay after placement, regardless of the
            // spray's timing.
            yield return new WaitForSeconds(loopedAnimDelay);
            anim.Play(loopedAnimName);
        }
        
    }
}
