/*
 * Spawns an airship hovering over the map centre when a static flag asks for it and no tutorial is
 * running, then waits for the handbook to close before playing its landing and breakdown.
 * LateStart places the ship and subscribes PlaySequence to HandbookHandler.HandbookOpened.
 * PlaySequence unsubscribes itself and animates the ship down. When that ends it plays the recycle
 * effects, sends resources from the ship toward the currency display and destroys the ship.
 */
namespace View.Handlers
{
    using Config;
    using Controller;
    using Controller.Map;
    using Data;
    using DG.Tweening;
    using Framework;
    using SoundManager;
    using UnityEngine;
    using Utils;
    using View.Buildings.Tier3;
    using View.HandbookPrototype;
    using View.Tiles.Gameplay;

    public class AirshipDecontructIntroHandler : MonoBehaviour, MonoBehaviourMethodExtensions.ILateStart
    {
        /// <summary>
        /// Static, so it can be set before this handler runs; LateStart clears it after one spawn,
        /// so each setting plays the sequence once.
        /// </summary>
        public static bool ShowAirshipDeconstructionSequence;
        public GameObject airshipPrefab;
        private GameObject _airship;

        public void LateStart()
        {
            if (!ShowAirshipDeconstructionSequence)
            {
                return;
            }

            if (MonoSingleton<TutorialController>.Instance && MonoSingleton<TutorialController>.Instance.TutorialInProgress)
            {
                return;
            }

            int mapCenter = GameConstants.MapSize / 2;
            Vector3 spawnPosition = new Vector3(mapCenter, Airship.FlyingHeight, mapCenter);
            Quaternion spawnRotation = Quaternion.Euler(Quaternion.LookRotation(new Vector3(Random.Range(0, 360), 0f, 0f)).eulerAngles);
            _airship = Instantiate(airshipPrefab, spawnPosition, spawnRotation);
            // PlaySequence moves _airship, so the ship is created before the handler is
            // subscribed.
            HandbookHandler.HandbookOpened += PlaySequence;
            ShowAirshipDeconstructionSequence = false;
        }

        private void PlaySequence(bool opened)
        {
            // Opening events are ignored; only a close (false) starts the sequence.
            if (opened)
            {
                return;
            }

            // Unsubscribed at once so later handbook closes do not replay the sequence on a
            // destroyed airship.
            HandbookHandler.HandbookOpened -= PlaySequence;

            int mapCenter = GameConstants.MapSize / 2;
            GameplayTile centerTile = MonoSingleton<MapController>.Instance.GetGameplayTile(mapCenter, mapCenter);
            // Uses height 1 when the centre has no gameplay tile.
            int groundHeight = centerTile != null ? centerTile.height : 1;
            Vector3 pos = new Vector3(mapCenter, groundHeight, mapCenter);
            Vector3 targetRotation = Quaternion.LookRotation(new Vector3(-30f, 0f, 0f)).eulerAngles;

            // The 4.5 passed here equals the 2 s turn plus the 2.5 s descent in the sequence
            // below.
            MonoSingleton<UIHandler>.Instance.CountDownUpBy(0, 0, MonoSingleton<GameController>.Instance.GameState.currency, 0f, 2f, 4.5f);
            MonoSingleton<UIHandler>.Instance.SetCurrencyText(0);

            Sequence sequence = DOTween.Sequence();
            sequence.Append(_airship.transform.DORotate(targetRotation, 2f, RotateMode.Fast).SetEase(Ease.InOutSine));
            // Lands one unit above the ground height clamped to at least 0, so a height of 3 ends
            // at y 4.
            sequence.Append(_airship.transform.DOMoveY(Mathf.Max(groundHeight, 0) + 1, 2.5f, false).SetEase(Ease.InOutSine));
            // Runs after both tweens; the airship is destroyed last because the resource effect
            // starts from its position.
            sequence.OnComplete(() =>
            {
                ScriptableObjectSingleton<AudioHolder>.Instance.generalRecycle.Play();
                MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(pos, 5);
                MonoSingleton<ResourceTornadoHandler>.Instance.SendResourceBackToCurrencyPointLots(_airship.transform.position, pos.PlusY(3f));
                MonoSingleton<ProgressionInterfaceHandler>.Instance.FadeInCanvas(0.5f, 0f);
                Destroy(_airship);
            });
            sequence.Play();
        }
    }
}
