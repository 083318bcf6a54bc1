using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// A set of clips for one effect. Each Play starts a new EffectSoundInstance with a clip
    /// from the bank (in order, or at random without repeating the last one) at a volume and
    /// pitch drawn from the bank's ranges.
    /// </summary>
    [CreateAssetMenu(menuName = "Sound/Effect Sound Bank")]
    public class EffectSoundBank : ScriptableObject
    {
        [SerializeField] private AudioClip[] clips;
        [SerializeField] private bool playInOrder;
        [SerializeField] private float minVolume = 1f;
        [SerializeField] private float maxVolume = 1f;
        [SerializeField] private float minPitch = 1f;
        [SerializeField] private float maxPitch = 1f;
        [SerializeField] private bool loop;
        [Tooltip("How 3D a sound played at a position or on a transform is (0 = 2D, 1 = 3D).")]
        [SerializeField] private float spatialBlend = 1f;

        private int _lastClipIndex = -1;

        public int GetClipCount()
        {
            return clips != null ? clips.Length : 0;
        }

        public EffectSoundInstance Play()
        {
            return Spawn(null, null);
        }

        public EffectSoundInstance Play(Vector3 position)
        {
            return Spawn(position, null);
        }

        public EffectSoundInstance Play(Transform follow)
        {
            return Spawn(null, follow);
        }

        private EffectSoundInstance Spawn(Vector3? position, Transform follow)
        {
            var instance = SoundInstance.Create<EffectSoundInstance>(name);
            instance.Begin(NextClip(), Random.Range(minVolume, maxVolume), Random.Range(minPitch, maxPitch), loop,
                spatialBlend, position, follow);
            return instance;
        }

        private AudioClip NextClip()
        {
            var count = GetClipCount();
            if (count == 0)
                return null;

            int index;
            if (playInOrder)
            {
                index = (_lastClipIndex + 1) % count;
            }
            else
            {
                index = Random.Range(0, count);
                // Never the same clip twice in a row when there is a choice.
                if (count > 1 && index == _lastClipIndex)
                    index = (index + 1 + Random.Range(0, count - 1)) % count;
            }

            _lastClipIndex = index;
            return clips[index];
        }
    }
}
