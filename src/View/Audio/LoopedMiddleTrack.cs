/*
 * Runs a three-part track with a start clip, a looping middle and an end clip. PlaySpecial(Start)
 * plays the start clip and sets the timer to its length. LateUpdate counts the timer down, and
 * when 15 s remain it fades the start clip over 2 s and begins the loop, which repeats until
 * PlaySpecial(End). End fades out the start and loop clips and plays the end clip. If this is
 * still MusicController's current track when the end clip finishes, MusicController clears it and
 * moves to the next track.
 */
using Framework;
using SoundManager;
using UnityEngine;
using Utils;

namespace View.Audio
{
    /// <summary>
    /// Track that has set up -> loop -> wind down structure
    /// </summary>
    public class LoopedMiddleTrack : MusicTrack
    {
        [SerializeField] private EffectSoundBank start;
        [SerializeField] private EffectSoundBank loop;
        [SerializeField] private EffectSoundBank end;

        private EffectSoundInstance _loopInstance;
        /// <summary>
        /// float.MaxValue acts as a "no deadline" value: LateUpdate still subtracts from it, but it
        /// will not come down to 15 in practice.
        /// </summary>
        private float _currentTrackTimer = float.MaxValue;
        private EffectSoundInstance _startInstance;
        private PlayMode _currentPlayMode;

        public enum PlayMode
        {
            None,
            Start,
            Looping,
            End
        }

        public override bool IsPlaying()
        {
            if (_currentPlayMode == PlayMode.End)
            {
                // In End mode, IsPlaying depends on the timer rather than on the end clip itself.
                return _currentTrackTimer > 0;
            }

            return _currentPlayMode == PlayMode.Start || _currentPlayMode == PlayMode.Looping;
        }

        public void PlaySpecial(PlayMode playMode)
        {
            // This calls the base PlayNext bookkeeping directly; the overridden entry point here
            // is PlaySpecial.
            base.PlayNext();
            _currentPlayMode = playMode;
            if (playMode == PlayMode.Start)
            {
                var instance = start.Play();
                _startInstance = instance;
                instance.AudioSource.priority = 0;
                
                // For example, with a 40 s start clip the loop begins 25 s in, overlapping the
                // start clip's 2 s fade.
                _currentTrackTimer = instance.Length;
            }

            if (playMode == PlayMode.End)
            {
                // If the start clip is still playing, it is faded here.
                if (_startInstance != null)
                {
                    if (_startInstance.IsPlaying)
                    {
                        _startInstance.FadeOutAndDestroy(2);
                    }

                    _startInstance = null;
                }
                
                if (_loopInstance != null)
                {
                    if (_loopInstance.IsPlaying)
                    {
                        // The loop gets a longer 7 s fade than the 2 s used for the start clip.
                        _loopInstance.FadeOutAndDestroy(7);
                    }

                    _loopInstance = null;
                }

                var endTrack = end.Play();
                endTrack.AudioSource.priority = 0;
                endTrack.OnFinish(() =>
                {
                    // This check stops an end clip from advancing the music after another track
                    // has become current.
                    if (MusicController.Instance.currentTrack == this)
                    {
                        MusicController.Instance.currentTrack = null;
                        MusicController.Instance.PlayNext();
                    }
                });
            }
        }

        private void PlayLoop()
        {
            _currentPlayMode = PlayMode.Looping;
            _loopInstance = loop.Play();
            _loopInstance.AudioSource.priority = 0;
            // The loop keeps repeating until PlaySpecial(End) fades it out.
            _loopInstance.SetLooping(true);
        }

        private void LateUpdate()
        {
            if (!IsPlaying())
            {
                return;
            }
            
            if (_currentTrackTimer > 0)
            {
                _currentTrackTimer -= Time.deltaTime;
                if (_currentTrackTimer <= 15 && _currentPlayMode == PlayMode.Start)
                {
                    if (_startInstance != null)
                    {
                        _startInstance.FadeOutAndDestroy(2);
                        _startInstance = null;
                    }
                    
                    PlayLoop();
                    // The timer is reset to the sentinel so the switch to the loop happens only
                    // once.
                    _currentTrackTimer = float.MaxValue;
                }
            }
        }
    }
}
