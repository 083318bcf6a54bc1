namespace SoundManager
{
    public static class EffectSoundBankExtenstions
    {
        /// <summary>
        /// Plays the bank if there is one; a missing bank gives no instance.
        /// </summary>
        public static EffectSoundInstance Play(this EffectSoundBank bank)
        {
            return bank != null ? bank.Play() : null;
        }
    }
}
