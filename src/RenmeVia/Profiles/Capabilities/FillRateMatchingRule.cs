/*
 * Closes HasCapabilityRule over DeviceFillRate as a concrete, non-generic rule type.
 */
using BitCode.Profiles.Rules;

namespace RenmeVia.Profiles.Capabilities
{
    public class FillRateMatchingRule : HasCapabilityRule<DeviceFillRate>
    {
    }
}
