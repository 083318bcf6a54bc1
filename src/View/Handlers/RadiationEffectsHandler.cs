/*
 * Plays a Geiger-counter effect for the selected tile in the city region. It sums the
 * radioactivity of tiles within a radius of the selection, turns that total into a randomized tick
 * interval, and fades in a looping whine above a higher threshold. Update polls the selection
 * every frame and recalculates only when it changes to a non-null tile, so deselecting keeps the
 * last sound state. The tick timer and whine target volume that the recalculation sets are then
 * used by the countdown and the volume ramp in Update.
 */
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model;
using SoundManager;
using UnityEngine;
using Utils;
using View.Handlers.Selection;
using View.Tiles.Gameplay;

//Controls the sounds of radiation
namespace View.Handlers {
    public class RadiationEffectsHandler : MonoBehaviour {
        /// <summary>
        /// Radius, in tiles, of the filled circle that is summed around the selected tile.
        /// </summary>
        [SerializeField] int geigerCounterRange;
        /// <summary>
        /// Numerator of the tick interval: the interval in seconds is this value divided by the
        /// summed radioactivity.
        /// </summary>
        [SerializeField][Tooltip("Higher numbers mean more time between ticks")] float geigerCounterDivisor;

        [SerializeField] FloatRange intervalRandomMultiplier;

        /// <summary>
        /// Probability that an elapsed tick plays no sound; the timer still restarts either way.
        /// </summary>
        [SerializeField] [Range(0f, 1f)] float tickSoundSkipChance;

        /// <summary>
        /// Seconds until the next tick; float.MaxValue means no tick is scheduled, because
        /// subtracting frame times leaves such a large float unchanged.
        /// </summary>
        float _tickSoundTimer;
        float _tickSoundInterval;

        GameplayTile _prevSelectedTile;

        private EffectSoundInstance _whineLoop;
        private float _targetWhineVolume;

        void Start() {
            if (GameController.Instance.Region != Region.City) {
                Destroy(gameObject);
                return;
            }

            // The whine starts looping at zero volume right away, and Update later ramps it toward
            // the target.
            _whineLoop = SoundManager.EffectSoundBankExtenstions.Play(ScriptableObjectSingleton<AudioHolder>.Instance.geigerCounterWhine);
            _whineLoop.SetLooping(true);
            _whineLoop.VolumeMultiplier = 0;
            // No ticks play until a tile with enough radioactivity is selected.
            _tickSoundTimer = float.MaxValue;
        }
        void Update() {
            var selected = SelectionHandler.Instance.SelectedTile;
            if (selected != _prevSelectedTile && selected != null) {
                RecalculateTickInterval(selected);
            }

            _tickSoundTimer -= Time.deltaTime;
            if (_tickSoundTimer <= 0) {
                // The new delay is scaled by a random factor, e.g. an interval of 0.5 with a
                // factor of 1.2 gives 0.6 seconds.
                _tickSoundTimer = _tickSoundInterval * intervalRandomMultiplier.ChooseRandom();
                if (UnityEngine.Random.value > tickSoundSkipChance) {
                    ScriptableObjectSingleton<AudioHolder>.Instance.geigerCounterTick.Play();
                }
            }

            _prevSelectedTile = selected;

            // Volume moves toward the target by one unit per second, so a full fade from 0 to 1
            // takes about a second.
            if (_whineLoop) {
                if (_whineLoop.VolumeMultiplier < _targetWhineVolume) {
                    _whineLoop.VolumeMultiplier += Time.deltaTime;
                }

                if (_whineLoop.VolumeMultiplier > _targetWhineVolume) {
                    _whineLoop.VolumeMultiplier -= Time.deltaTime;
                }
            }
        }

        private void RecalculateTickInterval(GameplayTile selectedTile) {
            var count = GetRadioactiveTileCount(selectedTile);
            // Totals under 10 silence both the ticks and the whine.
            if (count < 10) {
                _tickSoundInterval = float.MaxValue;
                _tickSoundTimer = float.MaxValue;
                _targetWhineVolume = 0;
                return;
            }

            // LerpUnclamped from 0 to 1 returns its t unchanged, so the interval is divisor /
            // count; a divisor of 50 and a count of 100 give 0.5 seconds.
            _tickSoundInterval = Mathf.LerpUnclamped(0, 1, geigerCounterDivisor / count);
            // A pending timer of at most one second is kept, so moving between hot tiles doesn't
            // postpone the next tick, while a timer left at float.MaxValue is restarted with the
            // new interval.
            if (_tickSoundTimer > 1) {
                _tickSoundTimer = _tickSoundInterval;
            }

            if (count > 150) {
                // Lerp clamps t, so a count of 200 gives volume 0.5 and any count from 400 up
                // gives full volume.
                _targetWhineVolume = Mathf.Lerp(0, 1, count / 400f);
            } else {
                _targetWhineVolume = 0;
            }
        }

        private int GetRadioactiveTileCount(GameplayTile selectedTile) {
            int total = 0;
            if (selectedTile) {
                var list = CartesianUtils.GetFilledCircle(geigerCounterRange,
                    new Vector2Int(selectedTile.X, selectedTile.Z));
                foreach (var vector2Int in list) {
                    var tile = MapController.Instance.GetGameplayTile(vector2Int.x, vector2Int.y);
                    // Tiles the map controller doesn't return, and tiles with non-positive values,
                    // add nothing.
                    if (tile && tile.radioactivity > 0) {
                        total += tile.radioactivity;
                    }
                }
            }

            return total;
        }
    }
}
