namespace Utils.AStar
{
    /// <summary>
    /// The interface for pathNoding source. This allows you to use your own pathNoding classes
    /// to be used with the A* algorithm
    /// </summary>
    public interface IPathNode<TUserContext>
    {
        /// <summary>
        /// Is this pathNode walkable given the context?
        /// </summary>
        bool IsWalkable(TUserContext inContext);
    }
}
