/*
 * Plays the AudioSource on the same object once, delay seconds (0.4 by default) after Start, via
 * Invoke by method name.
 */
using UnityEngine;

namespace View.Audio
{
    public class PlayAudioSourceDelayed : MonoBehaviour
    {
        [SerializeField]
        private float delay = 0.4f;
        private void Start()
        {
            Invoke("PlayAudioSource",delay);
        }

        private void PlayAudioSource()
        {
            GetComponent<AudioSource>().Play();
        }
        
        
    }
}
