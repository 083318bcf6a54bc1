/*
 * Implements ICapability for DeviceCpu, exposing a settable Level value.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class CpuCapability : ICapability<DeviceCpu>
    {
        public DeviceCpu Level { get; set; }
    }
}
