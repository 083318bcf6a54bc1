/*
 * Plays one of two serialized effect sound banks at the object's current position; both methods
 * take no arguments and return nothing.
 */
using SoundManager;
using UnityEngine;

namespace View.Animals
{
    public class AnimalSounds : MonoBehaviour
    {
        [SerializeField] private SoundManager.EffectSoundBank largeSound;
        [SerializeField] private SoundManager.EffectSoundBank smallSound;

        public void PlaySmallSound()
        {
            smallSound.Play(this.transform.position);
        }

        public void PlayLargeSound()
        {
            largeSound.Play(this.transform.position);
        }
    }
}
