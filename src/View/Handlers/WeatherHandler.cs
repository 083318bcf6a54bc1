/*
 * Drives a rain or snow cycle once the climate is restored, based on a shared weather-cycle timer
 * kept in the game's climate state. LateStart picks snow for the Polar region and rain otherwise,
 * then binds the matching post-process volume and post-effect material. Each frame, Update
 * advances the timer and maps it to one of four phases: fade-in, full weather, fade-out and clear.
 * In each phase it sets the volume weight, cloud strength, global ripple strength and post-effect
 * strength. Other code can query whether the effect is playing or cut the rain off at once.
 */
using Controller;
using Model;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Utils;
using View.Audio;
using View.Effects;

namespace View.Handlers
{
    public class WeatherHandler : MonoSingleton<WeatherHandler>, MonoBehaviourMethodExtensions.ILateStart
    {
        public enum WeatherType
        {
            None,
            Rain,
            Snow
        }

        [SerializeField] private PostProcessVolume rainVolume;
        [SerializeField] private PostProcessVolume snowVolume;
        [SerializeField] private Camera mainCamera;
        private Bloom _bloom;
        private Vignette _vignette;
        private ColorGrading _colorGrading;
        private HeightFog _heightFog;
        
        public float CloudStrengthSunny = 1f;
        /// <summary>
        /// With no serialized value this stays 0, so clouds lerp from 1 when sunny down to 0 in
        /// rain.
        /// </summary>
        public float CloudStrengthRainy;

        private static readonly int CloudStrength = Shader.PropertyToID("_CloudStrength");
        private static readonly int SpecularStrength = Shader.PropertyToID("_SpecularStrength");
        private static readonly int CloudOpacity = Shader.PropertyToID("_CloudOpacity");
        
        [SerializeField] Material snowPostMaterial;
        [SerializeField] Material rainPostMaterial;
        private ShaderHelper _shaderHelper;
        private Region _region;
        private bool startedTransitioning = false;
        /// <summary>
        /// Length in seconds of both the fade-in and the fade-out phase.
        /// </summary>
        private float _transitionTime = 30f;

        private PostProcessVolume weatherVolume;

        private static readonly int RippleStrength = Shader.PropertyToID("_RippleStrength");

        /// <summary>
        /// Makes sure the rain music is requested at most once per handler lifetime.
        /// </summary>
        private bool _hasPlayedRainTrack=false;

        public WeatherType weatherType;

        private RainAndLightning rainAndLightning;
        public RainAndLightning RainAndLightning => rainAndLightning;

        private WeatherPostEffect weather;
        public WeatherPostEffect Weather => weather;

        private void Start()
        {
            _shaderHelper = FindObjectOfType<ShaderHelper>();
            weather = mainCamera.GetComponent<WeatherPostEffect>();
            rainAndLightning = mainCamera.GetComponentInChildren<RainAndLightning>();
            
        }

        /// <summary>
        /// Chooses the weather kind and resets the volume and effect to zero strength, so the first
        /// Update fades in from nothing.
        /// </summary>
        public override void LateStart()
        {
            base.LateStart();
            weather = Camera.main.GetComponent<WeatherPostEffect>();
            rainAndLightning = Camera.main.GetComponentInChildren<RainAndLightning>();
            weatherType = GameController.Instance.Region == Region.Polar ? WeatherType.Snow : WeatherType.Rain;
            weatherVolume = weatherType == WeatherType.Snow ? snowVolume : rainVolume;
            weatherVolume.gameObject.SetActive(true);
            weatherVolume.weight = 0f;
            weather.weatherMaterial = weatherType == WeatherType.Snow ? snowPostMaterial : rainPostMaterial;
            // The copy is refreshed after swapping the material so that SetStrength acts on the
            // newly assigned rain or snow material.
            weather.RefreshMaterialCopy();
            weather.SetStrength(0);
            // Restores the ripple state right away when a save is loaded in the middle of a cycle.
            InitRainRipples();
        }
        
        
        void Update()
        {
            // Nothing runs, not even the timer, until the climate is restored.
            if (!GameController.Instance.GameState.climateState.IsClimateRestored) return;

            GameController.Instance.GameState.climateState.IncrementWeatherCycleTimer(Time.deltaTime);
            if (!_hasPlayedRainTrack)
            {
                // The rain track only takes over when no track is playing or the current one has
                // priority 80 or lower.
                if (MusicController.Instance.currentTrack == null ||
                    MusicController.Instance.currentTrack.priority <= 80)
                {
                    MusicController.Instance.PlayRainTrack();
                    _hasPlayedRainTrack = true;
                    
                }
            }
            
            
            var cycleTimer = GameController.Instance.GameState.climateState.WeatherCycleTimer;
            var totalTimer = GameController.Instance.GameState.climateState.TotalCycleTime;
            if (cycleTimer > 0 && cycleTimer < _transitionTime)
            {
                // Fade-in: at 15 s into the cycle, progress is 0.5, so the volume is at half
                // weight and clouds are halfway to rainy.
                var progress = cycleTimer / _transitionTime;
                weatherVolume.weight = progress;
                _shaderHelper.SetCloudStrength(Mathf.Lerp(CloudStrengthSunny,CloudStrengthRainy,progress));
                if(weatherType == WeatherType.Rain)
                    rainAndLightning.StartThundering();
                if(weatherType == WeatherType.Snow)
                    weather.SetStrength(progress);
                startedTransitioning = true;
                
                // Rain only becomes visible in the last 5 s of fade-in. At 27.5 s the strength is
                // 1 - (2.5 / 5) = 0.5.
                if (cycleTimer > _transitionTime - 5f && weatherType == WeatherType.Rain)
                {
                    weather.SetStrength(1-Mathf.Clamp01((_transitionTime - cycleTimer) / 5));
                    rainAndLightning.StartRain();
                }
                // Ripples ramp up over the final 2 s. At 29 s the ripple factor is (29 - 30 + 2) /
                // 2 = 0.5, which gives a strength of 1.
                float ripple = Mathf.Clamp01((cycleTimer  - _transitionTime + 2f) / 2);
                Shader.SetGlobalFloat(RippleStrength, Mathf.Lerp(0, 2, ripple));
            }
            else if (cycleTimer > _transitionTime && cycleTimer < totalTimer / 2f)
            {
                if (weatherType == WeatherType.Rain)
                    rainAndLightning.StartRain();
                if(weatherType == WeatherType.Snow)
                    weather.SetStrength(1);
                startedTransitioning = false;

                weatherVolume.weight = 1f;
                weather.SetStrength(1);
                _shaderHelper.SetCloudStrength(CloudStrengthRainy);
                Shader.SetGlobalFloat(RippleStrength, 2);
            }
            else if (cycleTimer > totalTimer / 2f && cycleTimer < totalTimer / 2f + _transitionTime)
            {
                // Fade-out begins at half the cycle and lasts _transitionTime seconds.
                var progress = (cycleTimer - (totalTimer / 2f)) / _transitionTime;
                weatherVolume.weight = 1f - progress;
                _shaderHelper.SetCloudStrength(Mathf.Lerp(CloudStrengthRainy,CloudStrengthSunny,progress));

                float ripple = Mathf.Clamp01((cycleTimer - totalTimer / 2f) / 2f);
                Shader.SetGlobalFloat(RippleStrength, Mathf.Lerp(2, 0, ripple));
                if (weatherType == WeatherType.Rain)
                    rainAndLightning.StopRain(true, 5f);
                // The post effect is gone by progress 1/6, which is 5 s. At progress 1/12 the
                // strength is (1/6 - 1/12) * 6 = 0.5.
                weather.SetStrength(Mathf.Clamp01(1f / 6f - progress) * 6f);
                
            }
            else
            {
                // The clear phase covers the second half of the cycle after fade-out, and any
                // timer value not matched by the earlier ranges.
                weatherVolume.weight = 0f;
                _shaderHelper.SetCloudStrength(CloudStrengthSunny);
                Shader.SetGlobalFloat(RippleStrength, 0);
                weather.SetStrength(0);
            }
        }

        private void InitRainRipples()
        {
            var cycleTimer = GameController.Instance.GameState.climateState.WeatherCycleTimer;
            var totalTimer = GameController.Instance.GameState.climateState.TotalCycleTime;
            // Uses the same full-weather window as Update, so ripples are either fully on or off
            // at load time.
            if (GameController.Instance.GameState.climateState.IsClimateRestored && cycleTimer > _transitionTime && cycleTimer < totalTimer * 0.5f)
            {
                Shader.SetGlobalFloat(RippleStrength, 2);
            }
            else
            {
                Shader.SetGlobalFloat(RippleStrength, 0);
            }
        }

        public bool IsWeatherPlaying()
        {
            return weather.IsPlaying;
        }

        public void StopRainImmediate()
        {
            rainAndLightning.StopRain(false, 1);
            // The post effect is only zeroed for rain. Snow keeps its current strength.
            if (weatherType == WeatherType.Rain)
                weather.SetStrength(0);
        }
    }
}
