/*
 * Drives the camera transition into and out of the globe view. AnimateZoom moves this object
 * toward or away from a fixed close-up point while PlanetController turns the planet, cloud
 * particles play and a fullscreen overlay fades. The sequences it starts are kept in _tweens, and
 * Update lets any key press finish them at once, which still runs their completion callbacks. The
 * static WhooshEffect survives a scene change, so Start fades out one left playing and OnDisable
 * drops the reference.
 */
using System.Collections.Generic;
using Data;
using DG.Tweening;
using Framework;
using UnityEngine;
using Config;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Utils;

namespace WorldMap
{
    public class PlanetEffects : MonoSingleton<PlanetEffects>
    {
        /// <summary>
        /// Static, so it is shared across instances and scenes; a sound stored here is faded out in
        /// Start or stopped when a zoom-out finishes.
        /// </summary>
        public static SoundManager.EffectSoundInstance WhooshEffect;

        [SerializeField] private Camera cam;
        [SerializeField] private Material planetMat;
        [SerializeField] private ParticleSystem cloudsHeavyToLight;
        [SerializeField] private ParticleSystem cloudsLightToHeavy;
        [FormerlySerializedAs("fullscreenWhiteImage")]
        [SerializeField] private CanvasGroup fullscreenImage;

        private SoundManager.EffectSoundInstance _soundInstance;
        private List<Sequence>                   _tweens;
        /// <summary>
        /// Captured from the camera in Awake; zoom-in always starts from this point and zoom-out
        /// always returns to it.
        /// </summary>
        private Vector3                          _cameraRestPosition;

        public override void Awake()
        {
            base.Awake();
            _cameraRestPosition = cam.transform.position;
        }

        void Start()
        {
            if (WhooshEffect != null)
            {
                WhooshEffect.FadeOutAndDestroy(3f)
                            .OnFinish(() => { WhooshEffect = null; });
            }
        }

        // For zooming in -> set zoomIn to true, set targets to the country being zoomed into
        public void AnimateZoom(bool zoomIn, Vector3 target, float duration, System.Action onComplete = null)
        {
            // A fresh list on each call; the completion callbacks clear it, and an empty list
            // tells Update that no transition is running.
            _tweens = new List<Sequence>();
            if (zoomIn)
            {
                transform.position = _cameraRestPosition;
                fullscreenImage.alpha = 0f;
                fullscreenImage.GetComponentInChildren<UnityEngine.UI.Image>().color = GameConstants.FadeColour;
                _ = AudioHolder.Instance.planetZoomIn.Play().SetPersistant().AutoDestroy = true;
                
                CampaignProgressBar.Instance.AnimateOpacity(0f, 0.5f);

                // The rotation ends one second early to leave room for the fade. With duration 3,
                // the planet turns for 2 s and the overlay fades from 2 s to 3 s, finishing
                // together with the camera move.
                PlanetController.Instance.RotateToShowLocation(target, duration - 1f);
                var s = DOTween.Sequence();
                s.AppendCallback(() => { cloudsLightToHeavy.Play(); })   // emit "cloud" particles
                 .Append(transform.DOMove(new Vector3(0f, 0f, -5.8f), duration).SetEase(Ease.InCubic)   // move camera closer to globe
                                  .OnComplete(() =>
                                  {
                                      onComplete?.Invoke();
                                      _tweens.Clear();
                                  })
                                  );
                var s2 = DOTween.Sequence();

                s2.Append(fullscreenImage.DOFade(1f, 1f).SetDelay(duration - 1f)); // fade to a solid colour

                s.Play();
                s2.Play();

                _tweens.AddRange(new[] { s2, s });
            }
            else
            {
                Sequence s;
                Sequence s_ef;
                
                // The whoosh plays at this transform and is stopped in the completion callback if
                // it is still playing.
                _soundInstance = AudioHolder.Instance.cloudsWhooshPlanet.Play(transform);

                // Zoom-out starts exactly where zoom-in ends, with the overlay fully opaque in the
                // cloud colour to hide the jump. The overlay then clears over one second while the
                // camera eases back out over the whole duration.
                transform.position                                                 = new Vector3(0f,0f,-5.8f);
                fullscreenImage.GetComponentInChildren<UnityEngine.UI.Image>().color = GameConstants.CloudWhiteColour;
                fullscreenImage.alpha                                              = 1f;
                PlanetController.Instance.RotateToNeutralRotation(target, duration - 1f);
                s = DOTween.Sequence();
                s.Append(transform.DOMove(_cameraRestPosition, duration)
                                  .SetEase(Ease.OutSine))
                 .OnComplete(() =>
                             {
                                 CameraController.SetDefaultCursorLockState();
                                 
                                 onComplete?.Invoke();
                                 _tweens.Clear();
                                 if (_soundInstance != null)
                                 {
                                     if (_soundInstance.IsPlaying)
                                         _soundInstance.StopAndDestroy();
                                     _soundInstance = null;
                                 }

                                 if (WhooshEffect != null)
                                 {
                                     if (WhooshEffect.IsPlaying)
                                         WhooshEffect.StopAndDestroy();
                                     WhooshEffect = null;
                                 }
                             });
                s_ef = DOTween.Sequence();
                s_ef.Append(fullscreenImage.DOFade(0f, 1f)); // fade out the fullscreen image
                
                cloudsHeavyToLight.Play();
                s_ef.Play();
                s.Play();

                _tweens.AddRange(new[] { s_ef, s });
            }
        }

        private void Update()
        {
            // Runs only while a transition is in progress; holding any key skips it.
            if (_tweens != null && _tweens.Count > 0 && Keyboard.current.anyKey.isPressed)
            {
                if(cloudsHeavyToLight.isPlaying)
                {
                    cloudsHeavyToLight.Stop();
                }
                if(cloudsLightToHeavy.isPlaying)
                {
                    cloudsLightToHeavy.Stop();
                }
                // Iterates over a copy because Complete(true) runs the completion callbacks, and
                // those clear _tweens in the middle of the loop. Since the callbacks still fire,
                // onComplete is invoked even when the animation is skipped.
                foreach (Sequence s in _tweens.ToArray())
                {
                    s.Complete(true);
                }
            }
        }

        private void OnDisable()
        {
            // Drops the static reference without stopping the sound itself.
            WhooshEffect = null;
        }
    }
}
