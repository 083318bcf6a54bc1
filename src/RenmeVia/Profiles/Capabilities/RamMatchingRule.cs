/*
 * Closes HasCapabilityRule over DeviceRam as a concrete, non-generic rule type.
 */
using BitCode.Profiles.Rules;

namespace RenmeVia.Profiles.Capabilities
{
    public class RamMatchingRule : HasCapabilityRule<DeviceRam>
    {
    }
}
