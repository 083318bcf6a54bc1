/*
 * Plays the radial excavator's dig by syncing map tiles along lines running out from the building,
 * swept round like a clock hand. RadialDigSequence first walks one line at the start angle tile by
 * tile. After the rest of the start delay, it sweeps a full circle in 3° steps, syncing every tile
 * on each line. SyncTileAt turns changed tiles into dry riverbed and syncs and unlocks unchanged
 * ones. On a fissure it plays an eruption, and a second later BuildingAutomaticReplacer replaces
 * the building on that tile.
 */
using System.Collections;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Lib;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Buildings.Tier2
{
    public class ViewRadialExcavator : MonoBehaviour, ICallOnPlace
    {
        /// <summary>
        /// Total time in seconds for the 360° sweep.
        /// </summary>
        [SerializeField] private float digDuration;
        /// <summary>
        /// Time from the start of the sequence to the start of the sweep; the first line's walk,
        /// which takes initAnimationDuration, counts toward it.
        /// </summary>
        [SerializeField] private float digStartDelay;
        [SerializeField] private int digStartAngle;
        [SerializeField] private float initAnimationDuration = 1f;
        private ViewBuilding _viewBuilding;
        private Model.Buildings.Tier2.RadialExcavator _radialExcavator;
        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            // The model is cast once here, so this component works only on a RadialExcavator's
            // view.
            _radialExcavator = (Model.Buildings.Tier2.RadialExcavator) _viewBuilding.UnderlyingBuilding;
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            Vector2Int coords = new Vector2Int(_radialExcavator.x, _radialExcavator.z);
            StartCoroutine(RadialDigSequence(coords, digStartAngle, digDuration, digStartDelay));
        }

        private IEnumerator RadialDigSequence(Vector2Int origin, int startingAngle, float duration, float delay)
        {
            // Faster to sync to the end therefore increasing distance
            var radialExtendedEndPoint = GetPointOnCircle(startingAngle, _radialExcavator.Range + 3, origin);
            var cardinalEndpoint = CartesianUtils.DrawLine(origin, radialExtendedEndPoint);

            // The first line's walk takes initAnimationDuration in total: 8 points over 1 s wait
            // 0.125 s each.
            var perTileDelay = initAnimationDuration / cardinalEndpoint.Length;
            
            foreach (var pos in cardinalEndpoint)
            {
                SyncTileAt(pos);
                yield return new WaitForSeconds(perTileDelay);
            }
            
            // Waits out the rest of the start delay: a 3 s delay minus the 1 s walk leaves 2 s.
            yield return new WaitForSeconds(delay - initAnimationDuration);

            const int increment = 3;

            // The sweep has 360 / 3 = 120 steps sharing the duration, so a 6 s sweep waits 0.05 s
            // per line.
            var step = duration / (360 / increment);
            var radius = _radialExcavator.Range + 3;

            // Starts at startingAngle itself, so the first sweep line covers the walked line
            // again.
            for (int i = startingAngle; i < (startingAngle + 360); i += increment)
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
            // Offsets are rounded to whole tiles: angle 45 at radius 7 gives (4.95, 4.95), which
            // becomes (5, 5) from the origin.
            var angleInRadians = angle * Mathf.Deg2Rad;
            var x = Mathf.Cos(angleInRadians) * radius;
            var z = Mathf.Sin(angleInRadians) * radius;

            return origin + new Vector2Int(Mathf.RoundToInt(x), Mathf.RoundToInt(z));
        }

        private void SyncTileAt(Vector2Int coords)
        {
            var targetGameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(coords.x, coords.y);
            // Coordinates with no gameplay tile are skipped.
            if (targetGameplayTile == null)
                return;

            if (targetGameplayTile.type == Model.Type.Fissure)
            {
                MonoSingleton<ParticleEffectsHandler>.Instance.PlayFissureEruptEffect(
                    targetGameplayTile.transform.position);
                CoroutineUtils.StartCoroutine(EruptFissureRoutine(targetGameplayTile));
                return;
            }
            
            // Compares the model's tile type with the gameplay tile's displayed type. If they
            // differ, the displayed tile becomes DryRiverbed; if they match, the tile is synced
            // and unlocked.
            var existingType= MonoSingleton<MapController>.Instance.MapState.GetTile(coords.x, coords.y).type;
            var newType = targetGameplayTile.type;

            if (existingType != newType)
            {
                targetGameplayTile.ChangeType(Model.Type.DryRiverbed);
            }
            else
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(coords);
                MonoSingleton<MapSyncController>.Instance.UnlockTile(coords);
            }
        }

        private static IEnumerator EruptFissureRoutine(GameplayTile gT, float delay = 1)
        {
            // In the event the radial excavator is destroyed before a fissure tile is sychronised,
            // this prevents subsequent lakes being placed by the same building.
            yield return new WaitForSeconds(delay);
            new BuildingAutomaticReplacer().ReplaceBuilding(gT.UnderlyingTile);
        }
    }
}
