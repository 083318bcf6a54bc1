/*
 * Implements ICapability for DeviceVertCapability, exposing a settable Level value.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class VertCapability : ICapability<DeviceVertCapability>
    {
        public DeviceVertCapability Level { get; set; }
    }
}
