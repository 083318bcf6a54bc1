/*
 * Turns bursts of Ping calls into a rising series of sounds. Each Ping adds to a counter, and
 * Update plays the pending sounds at most once per _soundRate, raising the pitch by _extraPitch
 * each time.
 */
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Audio
{
    public class ScorePinger : MonoSingleton<ScorePinger>
    {
        public float _soundRate = 0.2f;

        public float _volume = 0.6f;

        public float _extraPitch = 0.1f;

        private Transform _bounce;

        public AudioClip[] clips;

        private float _currentExtraPitch;

        private int _pingCount;

        private int _soundCount;

        private AudioSource _audioSource;

        private float _lastPingTime;

        private float _lastSoundTime;

        private void Start()
        {
            _audioSource = GetComponent<AudioSource>();
            _bounce = UIHandler.Instance.currencyText.transform;
        }

        private void Update()
        {
            // More than four times _soundRate since the last ping (0.8 s by default), or weather
            // playing, resets the run and the pitch.
            if (Time.time - _lastPingTime > _soundRate * 4f || WeatherHandler.Instance.IsWeatherPlaying())
            {
                _pingCount = 0;
                _soundCount = 0;
                _currentExtraPitch = 0f;
                _audioSource.pitch = 1f;
            }
            else if (Time.time - _lastPingTime < _soundRate * 2f && Time.time - _lastSoundTime >= _soundRate &&
                     _soundCount < _pingCount)
            {
                // Sounds play only within twice _soundRate of the last ping. Between two and four
                // times, pending sounds wait without a reset. While pings keep arriving,
                // successive sounds play at pitch 1.0, 1.1, 1.2.
                _audioSource.pitch = 1f + _currentExtraPitch;
                // The clip follows the ping count, clamped to the last clip.
                _audioSource.PlayOneShot(clips[Mathf.Clamp(_pingCount, 0, clips.Length - 1)], _volume);
                _currentExtraPitch += _extraPitch;
                _lastSoundTime = Time.time;
                _soundCount++;
            }

            _bounce.localScale = Vector3.one;
        }

        public void Ping()
        {
            _bounce.localScale = Vector3.one;
            _pingCount++;
            _lastPingTime = Time.time;
        }
    }
}
