/*
 * Counts plays against the bank's clip count: IsPlaying stays true until as many plays have been
 * made as the bank holds, and Reset rewinds the count and the timer. Each successful play arms
 * _ticker, which LateUpdate counts down before calling PlayNext again. Plays that arrive within
 * cooldown seconds of the previous one are ignored.
 */
using SoundManager;
using UnityEngine;
using Utils;
using Framework;

namespace View.Audio
{
    // This track plays the clips of a bank one by one, each next clip after a random delay from a configured range
    public class DynamicTrack : MusicTrack
    {
        [SerializeField] private EffectSoundBank dynamicProgression;
        [SerializeField] private FloatRange autoPlayDelayRange;
        [SerializeField] private float cooldown;

        private int _clipIndex;
        private float _ticker;
        private float _lastSoundTime;
        private SoundInstance _lastSoundInstance;
        
        public override bool IsPlaying()
        {
            // _clipIndex counts plays, not clip positions; it stops the track once it reaches the
            // bank's clip count.
            return _clipIndex < dynamicProgression.GetClipCount();
        }

        public override void Reset()
        {
            base.Reset();
            _clipIndex = 0;
            _ticker = 0;
        }

        public override void PlayNext()
        {
            base.PlayNext();

            // A blocked call returns before _ticker is rearmed. If LateUpdate made that call, the
            // ticker stays at or below 0, so the next play needs another outside PlayNext.
            if (Time.timeSinceLevelLoad < _lastSoundTime + cooldown)
            {
                return;
            }
            
            if (_clipIndex < dynamicProgression.GetClipCount())
            {
                var instance = dynamicProgression.Play();
                instance.AudioSource.priority = 0;
                _clipIndex++;
                // For example, a range of 5 to 10 gives a delay between 5 and 10 s before
                // LateUpdate plays the next clip.
                _ticker = autoPlayDelayRange.ChooseRandom();
                _lastSoundTime = Time.timeSinceLevelLoad;
            }
        }

        private void LateUpdate()
        {
            if (!IsPlaying())
            {
                return;
            }
            if (_ticker > 0)
            {
                _ticker -= Time.deltaTime;
                if (_ticker <= 0)
                {
                    PlayNext();
                }
            }
        }
    }
}
