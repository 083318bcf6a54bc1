namespace SoundManager
{
    /// <summary>
    /// A looping ambience started by an AmbienceSoundBank, faded in and out by its owner.
    /// </summary>
    public class AmbienceSoundInstance : SoundInstance
    {
    }
}
