namespace Model
{
    /// <summary>
    /// Climate regions; None is the default.
    /// </summary>
    public enum Region //if we change a region to its own water, we can blend it significantly differently, change the colours of lights, atmosphere etc
    {
        None,
        Temperate,
        Tropical,
        Polar,
        Arid, 
        City,
        Test
    }
}
