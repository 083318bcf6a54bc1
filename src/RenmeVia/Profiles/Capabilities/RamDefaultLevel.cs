/*
 * Closes CapabilityLevelContainer over DeviceRam as a concrete, non-generic type.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class RamDefaultLevel : CapabilityLevelContainer<DeviceRam>
    {
    }
}
