/*
 * Closes HasCapabilityRule over DeviceCpu as a concrete, non-generic rule type.
 */
using BitCode.Profiles.Rules;

namespace RenmeVia.Profiles.Capabilities
{
    public class CpuMatchingRule : HasCapabilityRule<DeviceCpu>
    {
    }
}
