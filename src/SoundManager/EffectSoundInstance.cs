using UnityEngine;

namespace SoundManager
{
    /// <summary>
    /// A one-shot or looping effect started by an EffectSoundBank.
    /// </summary>
    public class EffectSoundInstance : SoundInstance
    {
        public EffectSoundInstance SetLooping(bool looping)
        {
            IsLooping = looping;
            return this;
        }

        public EffectSoundInstance SetVolumeMultiplier(float multiplier)
        {
            VolumeMultiplier = multiplier;
            return this;
        }
    }
}
