/*
 * Closes CapabilityLevelContainer over DeviceFillRate as a concrete, non-generic type.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class FillRateDefaultLevel : CapabilityLevelContainer<DeviceFillRate>
    {
    }
}
