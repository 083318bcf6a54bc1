/*
 * Implements ICapability for DeviceFillRate, exposing a settable Level value.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class FillRateCapability : ICapability<DeviceFillRate>
    {
        public DeviceFillRate Level { get; set; }
    }
}
