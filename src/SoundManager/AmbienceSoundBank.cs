using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// A looping ambience that plays on a transform and follows it, e.g. the sound of an animal
    /// group. A random clip of the bank is chosen for each Play.
    /// </summary>
    [CreateAssetMenu(menuName = "Sound/Ambience Sound Bank")]
    public class AmbienceSoundBank : ScriptableObject
    {
        [SerializeField] private AudioClip[] clips;
        [SerializeField] private float volume = 1f;
        [SerializeField] private float spatialBlend = 1f;

        public AmbienceSoundInstance Play(Transform follow)
        {
            var clip = clips != null && clips.Length > 0 ? clips[Random.Range(0, clips.Length)] : null;
            var instance = SoundInstance.Create<AmbienceSoundInstance>(name);
            instance.Begin(clip, volume, 1f, true, spatialBlend, null, follow);
            return instance;
        }
    }
}
