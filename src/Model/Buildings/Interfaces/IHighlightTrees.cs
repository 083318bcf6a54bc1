namespace Model.Buildings.Interfaces
{
    /// <summary>
    /// Marks buildings that work with the trees around them (the beehive).
    /// </summary>
    public interface IHighlightTrees
    {
    }
}
