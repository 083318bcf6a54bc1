/*
 * Device quality capability tiers, from High (0) down to VeryLow (3).
 */
namespace RenmeVia.Profiles.Capabilities
{
	public enum DeviceQualityCapability
	{
		High,
		Medium,
		Low,
		VeryLow
	}
}
