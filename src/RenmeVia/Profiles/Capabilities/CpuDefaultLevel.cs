/*
 * Closes CapabilityLevelContainer over DeviceCpu as a concrete, non-generic type.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class CpuDefaultLevel : CapabilityLevelContainer<DeviceCpu>
    {
    }
}
