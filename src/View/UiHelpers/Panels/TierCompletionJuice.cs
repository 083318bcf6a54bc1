/*
 * Plays the tier-complete sound, then shakes a RectTransform about its rest position by Perlin
 * noise that fades to nothing over the duration, and runs the follow-up afterwards. Play records
 * the rest position and starts the Shake coroutine. ClearShake stops that coroutine and puts the
 * target back, and Shake calls it too when it ends.
 */
using System;
using System.Collections;
using Data;
using Framework;
using SoundManager;
using UnityEngine;

namespace View.UiHelpers.Panels
{
    /// <summary>
    /// The flourish when a tier is completed: the tier-complete sound plays and the goal panel
    /// shakes, fading out over the duration, before the follow-up runs.
    /// </summary>
    public class TierCompletionJuice : MonoBehaviour
    {
        [Tooltip("What shakes; this object when left empty.")]
        [SerializeField] private RectTransform shakeTarget;
        [SerializeField] private float duration = 1f;
        [SerializeField] private float strength = 12f;
        [SerializeField] private float frequency = 25f;

        private Coroutine _shakeRoutine;
        private Vector2 _restPosition;
        private bool _shaking;

        private RectTransform Target => shakeTarget ? shakeTarget : transform as RectTransform;

        /// <summary>
        /// onComplete runs once the shake has ended.
        /// </summary>
        public void Play(Action onComplete)
        {
            // Clearing first puts the target back at rest, so a second Play records the true rest
            // position and not a shaken one.
            ClearShake();
            var audioHolder = ScriptableObjectSingleton<AudioHolder>.Instance;
            if (audioHolder)
                EffectSoundBankExtenstions.Play(audioHolder.completeTier);

            var target = Target;
            // An inactive component cannot run a coroutine, so the follow-up runs at once after
            // the sound.
            if (!target || !isActiveAndEnabled)
            {
                onComplete?.Invoke();
                return;
            }

            _restPosition = target.anchoredPosition;
            _shaking = true;
            _shakeRoutine = StartCoroutine(Shake(target, onComplete));
        }

        /// <summary>
        /// Stops a running shake and puts the target back where it rests.
        /// </summary>
        public void ClearShake()
        {
            if (_shakeRoutine != null)
            {
                StopCoroutine(_shakeRoutine);
                _shakeRoutine = null;
            }

            if (_shaking)
            {
                _shaking = false;
                var target = Target;
                if (target)
                    target.anchoredPosition = _restPosition;
            }
        }

        private IEnumerator Shake(RectTransform target, Action onComplete)
        {
            var time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                // Each noise sample minus 0.5 lies in roughly -0.5 to 0.5, so the offset reaches
                // about ±strength. With strength 12, halfway through a 1-second shake the fade is
                // 0.5, which gives about ±6.
                var fade = 1f - Mathf.Clamp01(time / duration);
                var offset = new Vector2(
                    Mathf.PerlinNoise(time * frequency, 0f) - 0.5f,
                    Mathf.PerlinNoise(0f, time * frequency) - 0.5f) * (2f * strength * fade);
                target.anchoredPosition = _restPosition + offset;
                yield return null;
            }

            // This is cleared before ClearShake so that call does not stop the coroutine that is
            // running it.
            _shakeRoutine = null;
            ClearShake();
            onComplete?.Invoke();
        }
    }
}
