/*
 * Drives rain particles, a looping rain sound, lightning flashes with thunder claps, and rolling
 * thunder, all from timers in Update. StartRain fades in the rain audio, ramps emission from 0 to
 * 1000 over 5 seconds and arms the lightning timer. StopRain fades out the audio, can play bird
 * sounds, stops the thunder rolls and ramps emission back to 0. While it rains, strikes come every
 * minWaitTime to maxWaitTime seconds, and twoStrikeChance gives a chance of a quick second strike.
 */
using System.Collections;
using SoundManager;
using UnityEngine;
using Utils;

namespace View.Effects
{
    public class RainAndLightning : MonoBehaviour
    {
        public float minWaitTime = 8;
        public float maxWaitTime = 12;
        public float twoStrikeChance = 0.1f;
        
        [SerializeField] private LightningFlash lightning;
        [SerializeField] private ParticleSystem rain;
        [SerializeField] private EffectSoundBank rainAudio;
        [SerializeField] private EffectSoundBank thunderRoll;
        [SerializeField] private EffectSoundBank thunderClap;
        [SerializeField] private EffectSoundBank birdSounds;

        private bool _isRaining;
        private bool _isThundering;
        private bool _doubleLightning;
        private SoundInstance _rainInstance;

        /// <summary>
        /// This counts down only while raining and triggers a flash plus a clap at zero.
        /// </summary>
        private float _lightningTimer = 0;
        /// <summary>
        /// This counts down only while thundering, and thunder rolls are independent of the
        /// lightning strikes.
        /// </summary>
        private float _thunderTimer = 0;
        
        public bool IsRaining => _isRaining;

        private void Awake()
        {
            _rainInstance = null;
        }

        private void Update()
        {
            if (_isThundering)
            {
                _thunderTimer -= Time.deltaTime;
                
                if (_thunderTimer <= 0)
                {
                    _thunderTimer = Random.Range(minWaitTime, maxWaitTime);
                    thunderRoll.Play();
                }
            }
            
            if (IsRaining)
            {
                _lightningTimer -= Time.deltaTime;
                
                if (_lightningTimer <= 0)
                {
                    // A double strike requires _doubleLightning to be false, so at most two
                    // strikes come close together. With a chance of 0.1, about one strike in ten
                    // is followed by another 0.2 to 0.4 seconds later, and then the normal wait
                    // returns.
                    if (Random.value < twoStrikeChance && !_doubleLightning)
                    {
                        _lightningTimer = Random.Range(0.2f, 0.4f);
                        _doubleLightning = true;
                    }
                    else
                    {
                        _lightningTimer = Random.Range(minWaitTime, maxWaitTime);
                        _doubleLightning = false;
                    }
                    
                    lightning.Flash();
                    thunderClap.Play();
                }

                // If the rain sound has been cleared while it is still raining, it is started
                // again with the same fade-in.
                if (_rainInstance == null)
                {
                    _rainInstance = ((SoundInstance)rainAudio.Play().SetLooping(true)).FadeIn(5f, true);
                }
            }
        }

        public void StartThundering()
        {
            _isThundering = true;
        }

        public void StopThundering()
        {
            _isThundering = false;
        }

        public void StartRain()
        {
            if (IsRaining)
                return;
            
            _rainInstance = ((SoundInstance)rainAudio.Play().SetLooping(true)).FadeIn(5f, true);
            StartCoroutine(LerpRainEmission(0, 1000f, 5));
            _lightningTimer = Random.Range(minWaitTime, maxWaitTime);
            // Starting rain clears any thunder rolls, so StartThundering must be called again
            // afterwards.
            _isThundering = false;
            _isRaining = true;
        }

        /// <summary>
        /// Mathf.Lerp clamps its factor, so the last frame sets emission to exactly the end value
        /// even when dT overshoots the time.
        /// </summary>
        private IEnumerator LerpRainEmission(float start, float end, float time)
        {
            var dT = 0f;
            
            while (dT < time)
            {
                dT += Time.deltaTime;
                var emission = rain.emission;
                emission.rateOverTime = Mathf.Lerp(start, end, dT / time);
                yield return null;
            }
        }

        public void StopRain(bool playBirdSounds, float fadeDuration)
        {
            if (!IsRaining)
                return;
            
            _isRaining = false;
            
            _rainInstance.FadeOutAndDestroy(fadeDuration, false);
             _rainInstance = null;

             if (playBirdSounds)
                ((SoundInstance)birdSounds.Play()).SetDelay(10);
             
             StopThundering();
             StartCoroutine(LerpRainEmission(1000f, 0, 5));
        }
    }
}
