/*
 * A MusicTrack backed by one sound-bank instance. PlayNext starts the instance only if none is
 * playing, Stop fades or stops it and drops the reference, and GetPlayTime measures from the last
 * fresh start. _stopRequest acts as a generation counter, so a delayed fade-out from Stop is
 * cancelled by any later PlayNext or later delayed Stop.
 */
using Controller;
using Framework;
using Shapes;
using SoundManager;
using UnityEngine;
using Utils;

namespace View.Audio
{
    public class StaticTrack : MusicTrack
    {
        [SerializeField] private SoundManager.EffectSoundBank staticTrack;

        [SerializeField] private float firstTimeStart;

        private SoundManager.EffectSoundInstance _staticTrackInstance;

        public SoundManager.EffectSoundInstance SoundInstance => _staticTrackInstance;
        
        private float _playTimeStamp;

        private bool _playedFirstTime = false;

        private int _stopRequest;
        
        public override bool IsPlaying()
        {
            return _staticTrackInstance != null && _staticTrackInstance.IsPlaying;
        }

        public string DebugString()
        {
            return
                $"instance={_staticTrackInstance}; _statictrackAudioSourcePlaying={_staticTrackInstance.AudioSource.isPlaying}";
        }

        public override void PlayNext()
        {
            base.PlayNext();
            // Bumping the counter here cancels any pending delayed stop, even when the instance
            // keeps playing.
            _stopRequest++;
            if (!IsPlaying())
            {
                _staticTrackInstance = staticTrack.Play();
                // 0 is the highest AudioSource priority, so this source is the last to lose its
                // voice when Unity runs out of voices.
                _staticTrackInstance.AudioSource.priority = 0;
                // On the first play, starts at firstTimeStart with a 0.05 s fade-in. ResetOnceOff
                // decides whether this applies in a level.
                if (!_playedFirstTime)
                {
                    _staticTrackInstance.SetTime(firstTimeStart,true);
                    _staticTrackInstance.FadeIn(0.05f,true);
                    _playedFirstTime = true;
                }
                _playTimeStamp = Time.timeSinceLevelLoad;
            }
        }
        
        public override void Stop(bool fadeOut, float fadeDelay, float fadeDuration)
        {
            if (fadeOut)
            {
                if (fadeDelay > 0f)
                {
                    // The instance reference is cleared only once the delay has elapsed. If
                    // PlayNext runs before then, the delayed callback does nothing.
                    int request = ++_stopRequest;
                    CoroutineUtils.StartCoroutine(CoroutineUtils.AfterSeconds(fadeDelay, () =>
                    {
                        if (request != _stopRequest)
                            return;

                        if (IsPlaying())
                        {
                            _staticTrackInstance.FadeOutAndDestroy(fadeDuration, false);
                        }

                        _staticTrackInstance = null;
                    }));
                }
                else
                {
                    if (IsPlaying())
                    {
                        _staticTrackInstance.FadeOutAndDestroy(fadeDuration, false);
                    }

                    _staticTrackInstance = null;
                }
            }
            else
            {
                if (IsPlaying())
                {
                    _staticTrackInstance.StopAndDestroy();
                }

                _staticTrackInstance = null;
            }

            // Runs at once in every branch, so the object deactivates and the cooldown starts even
            // while a delayed fade is pending.
            base.Stop(fadeOut, fadeDelay, fadeDuration);
        }

        public override float GetPlayTime()
        {
            return Time.timeSinceLevelLoad - _playTimeStamp;
        }

        public override void Reset()
        {
            base.Reset();

            // Stops without a fade and, unlike Stop, leaves the active state and cooldown alone.
            if (IsPlaying())
                _staticTrackInstance.StopAndDestroy();
            _staticTrackInstance = null;
        }

        public override void ResetOnceOff()
        {
            base.ResetOnceOff();
            //If region temperate, have it played the first time it starts.
            if (SceneReferences.Instance.IsCurrentSceneMain && GameController.Instance)
            {
                // In Main, only temperate levels get the firstTimeStart offset. Outside Main the
                // flag keeps its value.
                _playedFirstTime = GameController.Instance.Region != Model.Region.Temperate;
            }
        }
    }
}
