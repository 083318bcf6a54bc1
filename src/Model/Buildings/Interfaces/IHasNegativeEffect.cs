namespace Model.Buildings.Interfaces
{
    /// <summary>
    /// Marks buildings whose placement can harm the tiles around them; the placement preview
    /// shows their negative effect.
    /// </summary>
    public interface IHasNegativeEffect
    {
    }
}
