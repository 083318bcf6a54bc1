/*
 * Building rotation direction: Forward is 0 and Backward is 1.
 */
namespace View.Handlers
{
    public enum RotateBuildingDirection
    {
        Forward,
        Backward
    }
}
