/*
 * Closes HasCapabilityRule over PlatformSelected as a concrete, non-generic rule type.
 */
using BitCode.Profiles.Rules;

namespace RenmeVia.Profiles.Capabilities
{
    public class PlatformMatchingRule : HasCapabilityRule<PlatformSelected>
    {
    }
}
