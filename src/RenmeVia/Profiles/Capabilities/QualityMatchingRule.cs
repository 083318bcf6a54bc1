/*
 * Closes HasCapabilityRule over DeviceQualityCapability as a concrete, non-generic rule type.
 */
using BitCode.Profiles.Rules;

namespace RenmeVia.Profiles.Capabilities
{
    public class QualityMatchingRule : HasCapabilityRule<DeviceQualityCapability>
    {
    }
}
