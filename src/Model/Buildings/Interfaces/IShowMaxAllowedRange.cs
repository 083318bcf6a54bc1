namespace Model.Buildings.Interfaces
{
    /// <summary>
    /// Implemented by buildings that decide tile by tile what is inside their range.
    /// </summary>
    public interface IShowMaxAllowedRange
    {
        /// <summary>
        /// Used for checking which tiles are inside the allowable range
        /// </summary>
        /// <param name="tile"></param>
        /// <returns></returns>
        public bool ShouldShowTileAsPartOfMaxRange(Tile tile);
    }
}
