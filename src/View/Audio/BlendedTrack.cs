/*
 * Plays several sound-bank layers together as one music track. Each layer's volume comes from its
 * curve, evaluated at Tier1 progress clamped to 0..1. PlayNext starts every layer when none is
 * playing, and in the main game scene it reapplies the curve volumes on each call, so repeated
 * calls keep the mix following progress. Stop and Reset end the layers through FadeOutInstances.
 * IsPlaying is true while any layer instance still reports playing.
 */
using Controller;
using SoundManager;
using UnityEngine;
using Utils;
using Framework;

namespace View.Audio
{
    public class BlendedTrack : MusicTrack
    {
        [SerializeField] private BlendLayer[] blendLayers;
        /// <summary>
        /// Start offset in seconds applied to every layer on the first start after creation or
        /// after ResetOnceOff.
        /// </summary>
        [SerializeField] private float firstTimeStart;
        
        private EffectSoundInstance[] _layerInstances;
        /// <summary>
        /// Time.timeSinceLevelLoad at the last time layers were started; GetPlayTime counts from
        /// here, and before any start it is 0.
        /// </summary>
        private float _playTimeStamp;
        private bool _playedFirstTime;
        
        public override bool IsPlaying()
        {
            if (_layerInstances == null)
            {
                return false;
            }
            
            foreach (var instance in _layerInstances)
            {
                if (instance && instance.IsPlaying)
                {
                    return true;
                }
            }

            return false;
        }
        
        public override void PlayNext()
        {
            base.PlayNext();
            // A fresh set of layers is created only when no old layer is still playing; otherwise
            // the existing layers carry on.
            if (!IsPlaying())
            {
                _layerInstances = new EffectSoundInstance[blendLayers.Length];
                for (int i = 0; i < blendLayers.Length; i++)
                {
                    _layerInstances[i] = blendLayers[i].soundBank.Play();
                    // In Unity, priority 0 is the highest AudioSource priority, which makes these
                    // sources the last to be culled when voices run short.
                    _layerInstances[i].AudioSource.priority = 0;
                    _layerInstances[i].SetVolumeMultiplier(blendLayers[i].volumeCurve.Evaluate(Mathf.Clamp01(GameController.Instance.GameState.progressionState.Tier1Progress)));
                    if(!_playedFirstTime)
                        _layerInstances[i].SetTime(firstTimeStart, true);
                }

                // This flag is set after the loop so that every layer of the first start receives
                // the offset.
                _playedFirstTime = true;
                _playTimeStamp = Time.timeSinceLevelLoad;
            }

            // Outside the main game scene, the layer volumes stay at the values set when they
            // started.
            if (IsPlaying() && MusicController.Instance.InMainGameScene)
            {
                for (int i = 0; i < _layerInstances.Length; i++)
                {
                    _layerInstances[i].SetVolumeMultiplier(blendLayers[i].volumeCurve.Evaluate(Mathf.Clamp01(GameController.Instance.GameState.progressionState.Tier1Progress)));
                }
            }
        }
        
        public override void Stop(bool fadeOut, float fadeDelay, float fadeDuration)
        {
            if (fadeOut)
            {
                if (fadeDelay > 0)
                {
                    // With a delay, the fade runs later, but base.Stop still runs straight away.
                    // If Reset or another Stop has replaced the layers by then, the delayed fade
                    // is skipped, so layers started again meanwhile keep playing.
                    var instances = _layerInstances;
                    CoroutineUtils.StartCoroutine(CoroutineUtils.AfterSeconds(fadeDelay, () =>
                    {
                        if (_layerInstances == instances)
                            FadeOutInstances(fadeDuration);
                    }));
                }
                else
                {
                    FadeOutInstances(fadeDuration);
                }
            }
            else
            {
                FadeOutInstances(fadeDuration: 0);
            }
            
            // base.Stop runs in every branch, immediately, even when the fade is delayed.
            base.Stop(fadeOut, fadeDelay, fadeDuration);
        }

        /// <summary>
        /// Leaves _layerInstances null, so IsPlaying reports false afterwards. Calling this while
        /// the array is already null does nothing.
        /// </summary>
        private void FadeOutInstances(float fadeDuration)
        {
            if (_layerInstances == null)
            {
                return;
            }

            for (int i = 0; i < _layerInstances.Length; i++)
            {
                var instance = _layerInstances[i];
                // A positive duration fades playing layers; zero stops them at once. Every slot is
                // cleared either way, whether or not it was playing.
                if (fadeDuration > 0)
                {
                    if (instance && instance.IsPlaying)
                    {
                        instance.FadeOutAndDestroy(fadeDuration, false);
                        print("Fade out instance".Red());
                    }
                }
                else
                {
                    if (instance && instance.IsPlaying)
                    {
                        instance.StopAndDestroy();
                        print("Fade out instance".Yellow());
                    }
                }

                _layerInstances[i] = null;
            }

            _layerInstances = null;
        }

        public override float GetPlayTime()
        {
            return Time.timeSinceLevelLoad - _playTimeStamp;
        }

        public override void Reset()
        {
            base.Reset();
            if (_layerInstances != null)
            {
                FadeOutInstances(fadeDuration: 0);
            }
        }

        public override void ResetOnceOff()
        {
            base.ResetOnceOff();
            // The next PlayNext that starts layers applies firstTimeStart again.
            _playedFirstTime = false;
        }

        [System.Serializable]
        private struct BlendLayer
        {
            public EffectSoundBank soundBank;
            public AnimationCurve volumeCurve;
        }
    }
}
