/*
 * Declares a singleton component with no members of its own.
 */
using Utils;

namespace Lib.View
{
    public class PlaneOptimiser : MonoSingleton<PlaneOptimiser>
    {
    }
}
