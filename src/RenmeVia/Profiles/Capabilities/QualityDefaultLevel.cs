/*
 * Closes CapabilityLevelContainer over DeviceQualityCapability as a concrete, non-generic type.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class QualityDefaultLevel : CapabilityLevelContainer<DeviceQualityCapability>
    {
    }
}
