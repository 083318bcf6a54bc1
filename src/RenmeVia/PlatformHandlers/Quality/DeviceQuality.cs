/*
 * Device quality levels, from High (0) down to VeryLow (3).
 */
namespace RenmeVia.PlatformHandlers.Quality
{
	public enum DeviceQuality
	{
		High,
		Mid,
		Low,
		VeryLow
	}
}
