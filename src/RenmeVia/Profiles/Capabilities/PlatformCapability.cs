/*
 * Implements ICapability for PlatformSelected, exposing a settable Level value.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class PlatformCapability : ICapability<PlatformSelected>
    {
        public PlatformSelected Level { get; set; }
    }
}
