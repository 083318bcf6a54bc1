/*
 * Flies the airship through its end-of-game run using DOTween sequences. StartSequence waits,
 * climbs, then either travels to the water recycler and runs the cable claw down and back before
 * FlyAway, or goes straight to FlyAway when no recycler exists. Update fades the sound in while
 * the ship is on screen and out while it is off screen. FlyAway heads for a random far point,
 * fades in the ending canvas after the turn, and, if an airship special building was placed,
 * replaces the first airship building found through a zero-cost command.
 */
using System;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Lib.Recyclers;
using Model;
using SoundManager;
using UnityEngine;
using Utils;
using View.Effects;
using Random = System.Random;

namespace View.Buildings.Tier3
{
    public class Airship : MonoSingleton<Airship>
    {
        [SerializeField] private AirshipCable cableClaw;
        [SerializeField] private Animation animation;
        [SerializeField] private Renderer renderer;
        [SerializeField] private ParticleSystem groundDust, turbineMain, turbineFR, turbineFL, turbineBR, turbineBL;
        /// <summary>
        /// Null whenever no sound is playing; it is cleared by the sound's finish callback, by
        /// Update once playback stops, and at the end of the fly-away move.
        /// </summary>
        private EffectSoundInstance _airshipSfx;
        private float _rotationSpeed = 10f;
        /// <summary>
        /// Static, and used two ways: added to the start height when taking off, and used as the
        /// absolute Y of the hover point and the fly-away target.
        /// </summary>
        public static float FlyingHeight = 6f;
        private WaterRecycler _waterRecycler;

        public void StartSequence()
        {
            // Cached because PlayCableSequence and RetractCable read it after the tweens finish;
            // when it is null the cable steps are skipped entirely.
            _waterRecycler = GameController.Instance.waterRecycler;
            // Unparenting lets later changes to the old parent leave the tweened flight alone.
            transform.parent = null;
            animation.Play();
            _airshipSfx = AudioHolder.Instance.airshipSequence.Play();
            _airshipSfx.OnFinish(() => _airshipSfx = null);
            Sequence airshipSequence = DOTween.Sequence();

            // The 10 s delay sits on the first tween, so the whole chain waits for it before the 5
            // s climb.
            airshipSequence.Append(transform.DOMoveY(transform.position.y + FlyingHeight, 5f).SetEase(Ease.InOutQuad)
                .SetDelay(10f));
            if (_waterRecycler)
            {
                // Both positions are flattened to Y 0, so the ship turns only around the vertical
                // axis toward the recycler.
                Vector3 targetRotation = Quaternion.LookRotation(
                    (_waterRecycler.transform.position.WithY(0f) - transform.position.WithY(0))
                    .normalized).eulerAngles;
                airshipSequence.Append(transform.DORotate(targetRotation, 2).SetEase(Ease.InOutSine));
                // Duration is distance / 3, so the ship moves at about 3 units per second; e.g. 30
                // units gives 10 s. The distance is measured now, from the pre-climb position.
                var time = Vector3.Distance(transform.position, _waterRecycler.transform.position) / 3f;
                airshipSequence.Append(transform.DOMove(_waterRecycler.transform.position.PlusY(FlyingHeight), time)
                    .SetEase(Ease.InOutSine).OnComplete(PlayCableSequence));
            }
            else
            {
                // With no recycler the ship leaves as soon as the climb finishes.
                airshipSequence.OnComplete(FlyAway);
            }

            airshipSequence.Play();
        }

        /// <summary>
        /// Volume ramps in at 2 per second (silent to full in 0.5 s) and out at 1 per second (full
        /// to silent in 1 s), clamped to the range 0 to 1.
        /// </summary>
        private void Update()
        {
            if (_airshipSfx)
            {
                if (renderer.isVisible)
                {
                    _airshipSfx.VolumeMultiplier += 2f * Time.deltaTime;
                    _airshipSfx.VolumeMultiplier = Mathf.Min(_airshipSfx.VolumeMultiplier, 1f);
                }
                else
                {
                    _airshipSfx.VolumeMultiplier -= 1f * Time.deltaTime;

                    _airshipSfx.VolumeMultiplier = Mathf.Max(_airshipSfx.VolumeMultiplier, 0f);
                }

                if (!_airshipSfx.IsPlaying)
                {
                    _airshipSfx = null;
                }
            }
        }

        private void PlayCableSequence()
        {
            // The claw drops to 0.2 above the recycler over 2 s; the 3 s Invoke leaves about 1 s
            // at the bottom before retracting.
            cableClaw.MoveTowardsPoint(_waterRecycler.transform.position.PlusY(.2f), 2f, _waterRecycler);
            Invoke(nameof(RetractCable), 3);
        }

        private void RetractCable()
        {
            cableClaw.Retract(2.5f, _waterRecycler);
            // The retraction takes 2.5 s, so the ship waits roughly half a second more before
            // leaving.
            Invoke(nameof(FlyAway), 3);
        }

        public void PlayGroundDust()
        {
            groundDust.Play();
        }

        public void ShowMainTurbineBlur()
        {
            turbineMain.Play();
        }

        public void ShowFLTurbineBlur()
        {
            turbineFL.Play();
        }

        public void ShowFRTurbineBlur()
        {
            turbineFR.Play();
        }

        public void ShowBLTurbineBlur()
        {
            turbineBL.Play();
        }

        public void ShowBRTurbineBlur()
        {
            turbineBR.Play();
        }

        private void FlyAway()
        {
            // The target is a random point on a circle of radius 100 around the map origin, raised
            // to FlyingHeight.
            var circleSpawnPos = CartesianUtils.GetRandomPointOnCircle(100, Vector2Int.zero, new Random());
            var pos = new Vector3(circleSpawnPos.x, FlyingHeight, circleSpawnPos.y);
            // The move lasts distance / 2 seconds, about 2 units per second; e.g. 100 units takes
            // 50 s.
            var distance = Vector3.Distance(pos, transform.position);
            Sequence flyAwaySequence = DOTween.Sequence();
            var targetRotation = Quaternion.LookRotation((pos.WithY(0f) - transform.position.WithY(0))
                .normalized).eulerAngles;
            // The ending canvas fades in as soon as the 2 s turn ends, while the ship is still
            // flying off.
            flyAwaySequence.Append(transform.DORotate(targetRotation, 2).SetEase(Ease.Linear).OnComplete(delegate
            {
                MonoSingleton<EndingScreenHandler>.Instance.FadeInEndingCanvas();
            }));
            flyAwaySequence.Append(transform.DOMove(pos, distance/2).OnComplete(delegate
            {
                _airshipSfx = null;
            }));
            flyAwaySequence.Play();
            // Only the first building with a ViewAirshipBuilding component is replaced, because
            // the return ends the search. Every tile it covers gets a delta to its recycled type,
            // with no currency change.
            if (MonoSingleton<GameController>.Instance.SpecialBuildingsPlaced.Contains(Model.Type.Airship))
            {
                foreach (var building in MonoSingleton<MapController>.Instance.Buildings)
                {
                    if (building.GetComponent<ViewAirshipBuilding>())
                    {
                        var deltas = new System.Collections.Generic.List<Model.Commands.Delta>();
                        building.UnderlyingBuilding.LoopOverTilesBuildingCovers(t =>
                        {
                            deltas.Add(new Model.Commands.Delta(t,
                                building.UnderlyingBuilding.BuildingData.typeToCreateWhenRecycled));
                        });
                        var newCommand = new Model.Commands.Command(deltas);
                        newCommand.currencyDelta = 0;
                        MonoSingleton<GameController>.Instance.ExecuteCommand(newCommand);
                        return;
                    }
                }
            }
        }
    }
}
