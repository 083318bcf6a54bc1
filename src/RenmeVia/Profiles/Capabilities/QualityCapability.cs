/*
 * Implements ICapability for DeviceQualityCapability, exposing a settable Level value.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class QualityCapability : ICapability<DeviceQualityCapability>
    {
        public DeviceQualityCapability Level { get; set; }
    }
}
