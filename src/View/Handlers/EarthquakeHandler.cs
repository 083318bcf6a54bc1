/*
 * Runs a one-time scripted earthquake in the City region, for missions whose climate data includes
 * geological stability. Start removes the handler when that parameter is absent. Update first sets
 * which climate panels are visible. While the city is at progression tier 2 and no earthquake has
 * played, it arms a random countdown with five pre-shocks. When the countdown ends,
 * StartEarthquakeSequence builds a DOTween sequence: warning, a wait for stability to reach zero,
 * shaking, depot breaks, stopping, cleanup and the switch to radioactivity. The
 * hasPlayedEarthquake flag in the shared game state stops a second run.
 */
using System.Collections;
using Controller;
using Data;
using DG.Tweening;
using Framework;
using Global;
using Model;
using Model.State;
using SoundManager;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Audio;
using View.Buildings;
using View.Decor.City;
using View.Effects;
using View.UiHelpers;
using View.UiHelpers.Panels;

namespace View.Handlers
{
    public class EarthquakeHandler : MonoSingleton<EarthquakeHandler>
    {
        /// <summary>
        /// Makes the panel setup in Update run on the first frame only; the earthquake check below
        /// runs every frame.
        /// </summary>
        private bool _firstFrame = true;
        
        private EffectSoundInstance _alarmLoop;

        /// <summary>
        /// float.MaxValue means no countdown is armed; Update treats any value below 200 as a
        /// running countdown in seconds.
        /// </summary>
        private float _earthquakeStartTimer = float.MaxValue;
        
        /// <summary>
        /// Blocks a second StartEarthquakeSequence call until StopEarthquake clears it.
        /// </summary>
        private bool _isEarthquakePlaying;

        private WarningPing _alert;

        /// <summary>
        /// Kept as a field so CheckIfCanStartEarthquake and the CanStartEarthquake coroutine can
        /// pause and resume the running sequence.
        /// </summary>
        private Sequence _s;

        private void Start()
        {
            var climateParameterStartingState = MonoSingleton<GameController>.Instance.GameState.MissionData.climateData.parametersPresent;

            // The handler stays only if GeologicalStability is among the mission's starting
            // parameters; otherwise its GameObject is destroyed.
            foreach (var t in climateParameterStartingState)
            {
                if (t.parameter == ClimateParameter.GeologicalStability)
                {
                    return;
                }
            }

            Destroy(gameObject);
        }

        private void Update()
        {
            if (_firstFrame)
            {
                _firstFrame = false;

                if (MonoSingleton<GameController>.Instance.Region == Region.City)
                {
                    // In CoastalCity, the visible panel depends on the saved flag: geological
                    // stability is hidden once the earthquake has played, and radioactivity is
                    // hidden until then.
                    if (MonoSingleton<GameController>.Instance.Mission == Mission.CoastalCity)
                    {
                        if (MonoSingleton<GameController>.Instance.GameState.climateState.hasPlayedEarthquake == true)
                        {
                            MonoSingleton<ClimateInterfaceHandler>.Instance.HideClimateParameter(ClimateParameter.GeologicalStability);
                        }
                        else
                        {
                            MonoSingleton<ClimateInterfaceHandler>.Instance.HideClimateParameter(ClimateParameter.Radioactivity);
                        }
                    }
                    else
                    {
                        // In any other city mission the earthquake counts as already played. The
                        // flag is set, the panels are swapped, and the state is autosaved. A
                        // callback with a 5-second delay flags radioactivity as spawned and
                        // autosaves again.
                        MonoSingleton<GameController>.Instance.GameState.climateState.hasPlayedEarthquake = true;
                        MonoSingleton<ClimateInterfaceHandler>.Instance.HideClimateParameter(ClimateParameter.GeologicalStability);
                        MonoSingleton<ClimateInterfaceHandler>.Instance.ShowClimateParameter(ClimateParameter.Radioactivity);
                        MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();
                        CoroutineUtils.AfterSecondsRoutine(5f, () =>
                        {
                            MonoSingleton<GameController>.Instance.GameState.climateState.hasRadioactivitySpawned = true;
                            MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();
                        });
                    }
                }
            }
            // If the conditions stop holding mid-countdown, the timer keeps its value and stops
            // decreasing; pre-shocks already queued with Invoke still fire.
            if (CheckConditionsForEarthquake())
            {
                if (_earthquakeStartTimer < 200)
                {
                    _earthquakeStartTimer -= Time.deltaTime;
                    if (_earthquakeStartTimer <= 0)
                    {
                        // Disarms the countdown. StartEarthquakeSequence sets hasPlayedEarthquake,
                        // so the conditions fail from then on and nothing re-arms.
                        _earthquakeStartTimer = float.MaxValue;
                        StartEarthquakeSequence();
                    }
                }
                else
                {
                    // The integer Random.Range gives 90 to 119 seconds. With 100, the five
                    // pre-shocks land at random points in 10–20, 30–40, 50–60, 70–80 and 80–90
                    // seconds, all before the quake. Invoke finds PreShakeShock by its string
                    // name, so renaming the method silently stops the shocks.
                    _earthquakeStartTimer = Random.Range(90, 120);
                    Invoke("PreShakeShock", Random.Range(_earthquakeStartTimer * 0.1f, _earthquakeStartTimer * 0.2f));
                    Invoke("PreShakeShock", Random.Range(_earthquakeStartTimer * 0.3f, _earthquakeStartTimer * 0.4f));
                    Invoke("PreShakeShock", Random.Range(_earthquakeStartTimer * 0.5f, _earthquakeStartTimer * 0.6f));
                    Invoke("PreShakeShock", Random.Range(_earthquakeStartTimer * 0.7f, _earthquakeStartTimer * 0.8f));
                    Invoke("PreShakeShock", Random.Range(_earthquakeStartTimer * 0.8f, _earthquakeStartTimer * 0.9f));
                }
            }
        }

        private void PreShakeShock()
        {
            // Plays a brief camera shake together with the rumble sound, as a warning before the
            // main quake.
            MonoSingleton<CameraShake>.Instance.PlayOneShot(1, 15, 0.97f);
            ScriptableObjectSingleton<AudioHolder>.Instance.earthquakeRumble.Play();
        }
        

        private bool CheckConditionsForEarthquake()
        {
            // All three must hold: the City region, no earthquake played yet, and progression tier
            // exactly 2.
            return MonoSingleton<GameController>.Instance.Region == Region.City && !MonoSingleton<GameController>.Instance.GameState.climateState.hasPlayedEarthquake 
                                                                                && MonoSingleton<GameController>.Instance.GameState.progressionState.ProgressionTier == 2;
        }
        
        public void StartEarthquakeSequence()
        {
            // The method is public, so this guard also covers outside callers while a sequence is
            // running.
            if (_isEarthquakePlaying) return;
            
            MonoSingleton<UIHandler>.Instance.undoButton.Hide();
            
            MonoSingleton<GameController>.Instance.CurrentInteractionMode.SetBuildingPlacementState(false, false);

            var geoParam =
                MonoSingleton<ClimateInterfaceHandler>.Instance.GetClimateParameterPanel(ClimateParameter
                    .GeologicalStability);
            
            geoParam.FlashBarBorder();
            
            _alert = MonoSingleton<UIHandler>.Instance.ShowWarningAlert(geoParam.headingIcon.rectTransform.position, 
                MonoSingleton<StringsController>.Instance.GetStringOrDefault("Climate.ExtraStrings.EarthquakeWarning"));

            // Set at the start rather than the end, so Update's conditions fail at once even
            // though the sequence lasts many seconds.
            MonoSingleton<GameController>.Instance.GameState.climateState.hasPlayedEarthquake = true;
            MonoSingleton<MusicController>.Instance.PlayEarthquakeBuildupTrack();
            _isEarthquakePlaying = true;
            // Timeline: warning at 0 s; at 5 s the sequence pauses until stability is zero. It
            // then continues with the quake 1 s later, three depot breaks 1, 3 and 5 s after that,
            // the stop 2 s later, cleanup 2 s after, and radioactivity 1 s after that.
            _s = DOTween.Sequence();
            _s.AppendCallback(StartWarning);
            _s.AppendInterval(5);
            _s.AppendCallback(CheckIfCanStartEarthquake);
            _s.AppendInterval(1);
            _s.AppendCallback(StartEarthquake);
            _s.AppendInterval(1);
            _s.AppendCallback(BreakRadiationStore);
            _s.AppendInterval(2);
            _s.AppendCallback(BreakRadiationStore);
            _s.AppendInterval(2);
            _s.AppendCallback(BreakRadiationStore);
            _s.AppendInterval(2);
            _s.AppendCallback(StopEarthquake);
            _s.AppendInterval(2);
            _s.AppendCallback(HideGeoParam);
            _s.AppendInterval(1);
            _s.AppendCallback(() =>
            {
                MonoSingleton<GameController>.Instance.GameState.climateState.hasRadioactivitySpawned = true;
                MonoSingleton<ClimateInterfaceHandler>.Instance.ShowClimateParameter(ClimateParameter
                    .Radioactivity);
                MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();
            });
            _s.Play();
        }

        private void StartWarning()
        {
            Siren.TurnOnAllSirens();
            _alarmLoop = ScriptableObjectSingleton<AudioHolder>.Instance.warningSiren.Play();
            _alarmLoop.SetLooping(true);
            _alarmLoop.FadeIn(1.5f);
        }

        private void CheckIfCanStartEarthquake()
        {
            // Pauses the sequence and polls once per frame. If GeologicalStability never drops to
            // zero, the sequence stays paused with the siren looping.
            _s.Pause();
            StartCoroutine(CanStartEarthquake());
        }
        
        private IEnumerator CanStartEarthquake()
        {
            while (MonoSingleton<GameController>.Instance.GameState.climateState.ClimateParameters[ClimateParameter.GeologicalStability] > 0)
            {
                yield return null;
            }
            _s.Play();
        }
        
        private void StopWarning()
        {
            // Fades the looping siren out over 2 seconds only if it is still playing, then drops
            // the reference.
            if (_alarmLoop.IsPlaying)
            {
                _alarmLoop.FadeOutAndDestroy(2f);
            }
            
            _alarmLoop = null;
        }

        private void StartEarthquake()
        {
            MonoSingleton<MusicController>.Instance.PlayEarthquakeTrack();
            MonoSingleton<CameraShake>.Instance.StartSustained(35);
            ScriptableObjectSingleton<AudioHolder>.Instance.earthquake.Play();
        }

        public void BreakRadiationStore()
        {
            // Breaks at most one RadioactiveDepot per call, the first one found, so the three
            // calls in the sequence break up to three depots. The break ends the loop right after
            // the replacement, so iteration does not continue over the changed map.
            foreach (var building in MonoSingleton<Controller.Map.MapController>.Instance.Buildings)
            {
                if (building.type == Model.Type.RadioactiveDepot)
                {
                    new Lib.BuildingAutomaticReplacer().ReplaceBuilding(building.UnderlyingBuilding.RootTile);

                    ScriptableObjectSingleton<AudioHolder>.Instance.radiationBuildingBreak.Play();
                    MonoSingleton<ParticleEffectsHandler>.Instance.PlayRadiationStoreBreak(building.transform.position + new Vector3(0.5f, 0, 0.5f));
                    break;
                }
            }
        }

        private void StopEarthquake()
        {
            MonoSingleton<CameraShake>.Instance.StopSustained();
            // Re-enables building placement, which StartEarthquakeSequence turned off, before
            // silencing the siren and autosaving.
            MonoSingleton<GameController>.Instance.CurrentInteractionMode.SetBuildingPlacementState(true, true);
            StopWarning();
            _isEarthquakePlaying = false;
            MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();
        }

        private void HideGeoParam()
        {
            Siren.TurnOffAllSirens();
            // Destroys the warning alert created in StartEarthquakeSequence; this step relies on
            // that alert existing.
            _alert.gameObject.SmartDestroy();
            MonoSingleton<ClimateInterfaceHandler>.Instance.HideClimateParameter(ClimateParameter
                .GeologicalStability);
        }
    }
}
