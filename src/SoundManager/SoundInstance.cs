using System;
using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// One playing sound: a component on its own game object, with its own AudioSource. It plays
    /// the clip it was given, keeps its own play position on the frame loop (in unscaled time, so
    /// a paused game does not stop sounds), fades its volume over time, and destroys itself when
    /// it has finished unless it was made persistent.
    /// </summary>
    public abstract class SoundInstance : MonoBehaviour
    {
        private AudioSource _audioSource;
        private AudioClip _clip;
        private Transform _follow;

        private float _baseVolume = 1f;
        private float _basePitch = 1f;
        private float _volumeMultiplier = 1f;
        private float _pitchMultiplier = 1f;

        private float _fade = 1f;
        private float _fadeTarget = 1f;
        private float _fadeSpeed;
        private bool _destroyWhenFaded;

        private float _delay;
        private float _time;
        private bool _finished;
        private bool _released;
        private Action _onFinish;

        public AudioSource AudioSource => _audioSource;

        /// <summary>
        /// True from Play until the sound ends, is stopped or has faded out. A pending delay
        /// counts as playing.
        /// </summary>
        public bool IsPlaying => !_finished;

        public bool IsLooping
        {
            get => _audioSource != null && _audioSource.loop;
            set
            {
                if (_audioSource != null)
                    _audioSource.loop = value;
            }
        }

        /// <summary>
        /// True once the instance has been handed back (finished and destroyed): it no longer
        /// belongs to whoever started it.
        /// </summary>
        public bool IsPooled => _released;

        /// <summary>
        /// Length in seconds of the clip being played (0 without a clip).
        /// </summary>
        public float Length => _clip != null ? _clip.length : 0f;

        public float VolumeMultiplier
        {
            get => _volumeMultiplier;
            set
            {
                _volumeMultiplier = value;
                ApplyVolume();
            }
        }

        public float PitchMultiplier
        {
            get => _pitchMultiplier;
            set
            {
                _pitchMultiplier = value;
                ApplyPitch();
            }
        }

        /// <summary>
        /// Whether the instance destroys itself once it has finished playing.
        /// </summary>
        public bool AutoDestroy { get; set; } = true;

        internal static T Create<T>(string name) where T : SoundInstance
        {
            var go = new GameObject(name);
            var source = go.AddComponent<AudioSource>();
            var instance = go.AddComponent<T>();
            instance._audioSource = source;
            return instance;
        }

        /// <summary>
        /// Starts the clip. With a follow target the sound stays at that transform's position;
        /// with neither position nor target it is a 2D sound.
        /// </summary>
        internal void Begin(AudioClip clip, float volume, float pitch, bool loop, float spatialBlend,
            Vector3? position, Transform follow)
        {
            _clip = clip;
            _baseVolume = volume;
            _basePitch = pitch;
            _follow = follow;
            if (follow != null)
                transform.position = follow.position;
            else if (position.HasValue)
                transform.position = position.Value;

            _audioSource.clip = clip;
            _audioSource.loop = loop;
            _audioSource.spatialBlend = position.HasValue || follow != null ? spatialBlend : 0f;
            ApplyVolume();
            ApplyPitch();
            _time = 0f;
            _audioSource.Play();
        }

        public SoundInstance SetPersistant(bool persistent = true)
        {
            if (persistent)
                DontDestroyOnLoad(gameObject);
            AutoDestroy = !persistent;
            return this;
        }

        /// <summary>
        /// Holds the sound back for the given seconds, then plays it from the start.
        /// </summary>
        public SoundInstance SetDelay(float seconds)
        {
            if (_finished)
                return this;
            _delay = Mathf.Max(0f, seconds);
            _time = 0f;
            if (_delay > 0f)
                _audioSource.Stop();
            return this;
        }

        /// <summary>
        /// Moves the play position to the given second. With wrapAroundLength a time past the end
        /// of the clip wraps around, otherwise it is clamped to the end.
        /// </summary>
        public SoundInstance SetTime(float seconds, bool wrapAroundLength)
        {
            var length = Length;
            if (length > 0f)
                seconds = wrapAroundLength ? Mathf.Repeat(seconds, length) : Mathf.Clamp(seconds, 0f, length);
            else
                seconds = 0f;
            _time = seconds;
            _audioSource.time = seconds;
            return this;
        }

        /// <summary>
        /// Fades the volume up to full over the duration; fromSilence starts the fade at zero,
        /// otherwise it starts at the current fade level.
        /// </summary>
        public SoundInstance FadeIn(float duration, bool fromSilence = true)
        {
            if (fromSilence)
                _fade = 0f;
            StartFade(1f, duration, false);
            return this;
        }

        /// <summary>
        /// Fades the volume down to silence over the duration; the sound keeps playing.
        /// </summary>
        public SoundInstance FadeOut(float duration)
        {
            StartFade(0f, duration, false);
            return this;
        }

        /// <summary>
        /// Fades to silence and then stops and destroys the instance. fromFullVolume starts the
        /// fade at full volume, otherwise it starts at the current fade level.
        /// </summary>
        public SoundInstance FadeOutAndDestroy(float duration, bool fromFullVolume = false)
        {
            if (_finished)
                return this;
            if (fromFullVolume)
                _fade = 1f;
            StartFade(0f, duration, true);
            return this;
        }

        public void StopAndDestroy()
        {
            if (!_finished)
                Finish();
            Release();
        }

        /// <summary>
        /// Calls the action when the sound ends in any way (played out, stopped, faded out). If it
        /// has already ended the action runs at once.
        /// </summary>
        public SoundInstance OnFinish(Action action)
        {
            if (action == null)
                return this;
            if (_finished)
                action();
            else
                _onFinish += action;
            return this;
        }

        private void StartFade(float target, float duration, bool destroyWhenDone)
        {
            _fadeTarget = target;
            _destroyWhenFaded = destroyWhenDone;
            if (duration <= 0f)
            {
                _fade = target;
                _fadeSpeed = 0f;
                ApplyVolume();
                if (destroyWhenDone)
                    StopAndDestroy();
                return;
            }

            _fadeSpeed = 1f / duration;
            ApplyVolume();
        }

        private void Update()
        {
            if (_finished)
                return;

            var deltaTime = Time.unscaledDeltaTime;

            if (_fadeSpeed > 0f)
            {
                _fade = Mathf.MoveTowards(_fade, _fadeTarget, _fadeSpeed * deltaTime);
                ApplyVolume();
                if (Mathf.Approximately(_fade, _fadeTarget))
                {
                    _fadeSpeed = 0f;
                    if (_destroyWhenFaded)
                    {
                        StopAndDestroy();
                        return;
                    }
                }
            }

            if (_delay > 0f)
            {
                _delay -= deltaTime;
                if (_delay > 0f)
                    return;
                deltaTime = -_delay;
                _delay = 0f;
                _audioSource.time = 0f;
                _audioSource.Play();
            }

            _time += deltaTime * Mathf.Abs(_basePitch * _pitchMultiplier);
            var length = Length;
            if (IsLooping)
            {
                // A loop only ends when it is stopped or faded out.
                if (length > 0f)
                    _time = Mathf.Repeat(_time, length);
            }
            else if (_time >= length)
            {
                Finish();
                if (AutoDestroy)
                    Release();
            }
        }

        private void LateUpdate()
        {
            if (_follow != null)
                transform.position = _follow.position;
        }

        private void Finish()
        {
            _finished = true;
            _fadeSpeed = 0f;
            if (_audioSource != null)
                _audioSource.Stop();
            var callbacks = _onFinish;
            _onFinish = null;
            callbacks?.Invoke();
        }

        private void Release()
        {
            if (_released)
                return;
            _released = true;
            if (this != null)
                Destroy(gameObject);
        }

        private void ApplyVolume()
        {
            if (_audioSource != null)
                _audioSource.volume = _baseVolume * _volumeMultiplier * _fade;
        }

        private void ApplyPitch()
        {
            if (_audioSource != null)
                _audioSource.pitch = _basePitch * _pitchMultiplier;
        }
    }
}
