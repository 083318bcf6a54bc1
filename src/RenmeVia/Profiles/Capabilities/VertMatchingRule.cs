/*
 * Closes HasCapabilityRule over DeviceVertCapability as a concrete, non-generic rule type.
 */
using BitCode.Profiles.Rules;

namespace RenmeVia.Profiles.Capabilities
{
    public class VertMatchingRule : HasCapabilityRule<DeviceVertCapability>
    {
    }
}
