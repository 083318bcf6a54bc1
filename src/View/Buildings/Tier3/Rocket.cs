/*
 * Launches the rocket. It plays the launch sounds, moves the camera toward the rocket, detaches
 * and shows it, and after 10 s accelerates it up to a height of 200 over 27.3 s. It also starts a
 * camera shake at 7 s and runs the silo cinematic if one exists.
 */
using System;
using Controller;
using DG.Tweening;
using Framework;
using Global;
using Model;
using SoundManager;
using UnityEngine;
using Utils;
using View.Decor;
using View.Effects;
using Random = UnityEngine.Random;

namespace View.Buildings.Tier3
{
    public class Rocket : MonoSingleton<Rocket>
    {
        [SerializeField] private EffectSoundBank launchSoundEffects;

        private void Start()
        {
            var instance = Instance;
        }

        public void PlayLaunchSequence()
        {
            launchSoundEffects.Play();
            var distanceToTravel = 40f;
            CoroutineUtils.StartCoroutine(MonoSingleton<CameraController>.Instance.MoveCameraToPoint(3f, transform.position,
                distanceToTravel));
            transform.parent = null;
            gameObject.SetActive(true);
            // The delay counts from this call, so the climb ends at 37.3 s, and the shake starting
            // at 7 s begins before liftoff.
            transform.DOMoveY(200f, 27.3f).SetEase(Ease.InCubic).SetDelay(10).OnComplete(delegate
            {
                // The flag is set and saved before the video plays, so every later launch skips
                // straight to the ending canvas.
                if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedEndingCinematic)
                {
                    MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedEndingCinematic = true;
                    MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
                    MonoSingleton<EndingScreenHandler>.Instance.PlayEndingVideo();
                }
                else
                {
                    MonoSingleton<EndingScreenHandler>.Instance.FadeInEndingCanvas();
                }
            });
            CoroutineUtils.StartCoroutine(CoroutineUtils.AfterSeconds(7,
                () => MonoSingleton<CameraShake>.Instance.PlayOneShot(32f, 14f, .997f)));
            if (RocketSiloCinematic.Instance != null)
            {
                RocketSiloCinematic.Instance.Play();
            }
        }
    }
}
