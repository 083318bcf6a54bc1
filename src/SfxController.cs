/*
 * Fades in a looping wind sound, then keeps easing its volume toward random targets over random
 * intervals for as long as the source plays.
 */
using Framework;
using UnityEngine;

public class SfxController : MonoBehaviour
{
    public float WindVolumeMultiplier = 1f;
    
    [SerializeField] private AudioSource windSource;
    [SerializeField] private FloatRange windVolume;
    [SerializeField] private FloatRange windChangeInterval;

    private void Start()
    {
        StartCoroutine(WindVolumeRoutine());
    }

    private System.Collections.IEnumerator WindVolumeRoutine()
    {
        windSource.Play();
        float ticker = 0f;
        while (ticker < 1)
        {
            ticker += Time.deltaTime;
            // ticker runs from 0 to 1 over about one second but is halved before easing, so the
            // fade-in stops at the halfway point of the ease toward the average volume;
            // WindVolumeMultiplier is not applied here.
            windSource.volume = Easing.Ease(0, windVolume.AverageValue, ticker * 0.5f, EasingType.SineInOut);
            yield return null;
        }

        // The changes below start from the volume the fade-in reached.
        float unscaledVolume = windSource.volume;
        while (windSource.isPlaying)
        {
            float targetVolume = windVolume.ChooseRandom();
            float duration = windChangeInterval.ChooseRandom();
            float currentVolume = unscaledVolume;

            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                // Each change eases from the unscaled volume, and the multiplier is applied once
                // when the result is written to the source.
                unscaledVolume = Easing.Ease(currentVolume, targetVolume, t / duration, EasingType.SineInOut);
                windSource.volume = unscaledVolume * WindVolumeMultiplier;
                yield return null;
            }
        }
    }
}
