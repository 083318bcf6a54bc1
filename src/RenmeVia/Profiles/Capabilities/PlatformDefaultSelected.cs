/*
 * Closes CapabilityLevelContainer over PlatformSelected as a concrete, non-generic type.
 */
using BitCode.Profiles;

namespace RenmeVia.Profiles.Capabilities
{
    public class PlatformDefaultSelected : CapabilityLevelContainer<PlatformSelected>
    {
    }
}
