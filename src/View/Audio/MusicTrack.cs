/*
 * Base class for a playable music entry. Its object is inactive while not playing, priority and
 * autoAdvanceDelay steer MusicController, and every Stop starts a cooldown that IsCooledDown
 * reports.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace View.Audio
{
    public class MusicTrack : MonoBehaviour
    {
        public int priority = 50;

        public float autoAdvanceDelay = -1;

        public float cooldownInSeconds;
        public float cooldownTimer;

        public bool IsCooledDown => cooldownTimer <= 0;

        public virtual bool IsPlaying()
        {
            return false;
        }

        private void Awake()
        {
            gameObject.SetActive(false);
            // -1 means cooled down from the start.
            cooldownTimer = -1;
        }

        public virtual void ResetOnceOff()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void PlayNext()
        {
            gameObject.SetActive(true);
        }

        public virtual float GetPlayTime()
        {
            return -1;
        }

        public virtual void Stop(bool fadeOut, float fadeDelay, float fadeDuration)
        {
            gameObject.SetActive(false);
            cooldownTimer = cooldownInSeconds;
            // Runs through CoroutineUtils because this object was just deactivated, and Unity
            // cannot run coroutines on inactive objects.
            Framework.CoroutineUtils.StartCoroutine(CooldownTrack());
        }

        private IEnumerator CooldownTrack()
        {
            while (cooldownTimer > 0)
            {
                cooldownTimer -= Time.deltaTime;
                yield return null;
            }
        }
    }
}
