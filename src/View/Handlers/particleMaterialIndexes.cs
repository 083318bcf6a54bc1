namespace View.Handlers
{
    /// <summary>
    /// Dust poofs by the ground they rise from, as the int that ParticleEffectsHandler.PlayDustPoof
    /// takes: pavement gives the one-tile poof.
    /// </summary>
    public enum particleMaterialIndexes
    {
        pavement = 1
    }
}
