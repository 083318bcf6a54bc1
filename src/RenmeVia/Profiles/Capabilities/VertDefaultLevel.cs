/*
 * Closes CapabilityLevelContainer over DeviceVertCapability as a concrete, non-generic type.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class VertDefaultLevel : CapabilityLevelContainer<DeviceVertCapability>
    {
    }
}
