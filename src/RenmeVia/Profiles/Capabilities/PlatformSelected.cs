/*
 * Selected platform profile: Mobile is 0 and Standalone is 1.
 */
namespace RenmeVia.Profiles.Capabilities
{
	public enum PlatformSelected
	{
		Mobile,
		Standalone
	}
}
