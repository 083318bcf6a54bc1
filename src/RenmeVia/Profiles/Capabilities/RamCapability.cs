/*
 * Implements ICapability for DeviceRam, exposing a settable Level value.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class RamCapability : ICapability<DeviceRam>
    {
        public DeviceRam Level { get; set; }
    }
}
