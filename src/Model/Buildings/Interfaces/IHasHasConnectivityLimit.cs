/*
 * Exposes whether a building accepts another connection and its current connection count.
 */
namespace Model.Buildings.Interfaces
{
    public interface IHasHasConnectivityLimit
    {
        bool CanBeConnectedTo();
        int GetCurrentConnectionCount();
    }
}
