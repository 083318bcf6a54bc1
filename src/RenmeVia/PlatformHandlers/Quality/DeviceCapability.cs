/*
 * Bundles a device's CPU, fill-rate, RAM, vertex and quality capability tiers into one value.
 */
using RenmeVia.Profiles.Capabilities;

namespace RenmeVia.PlatformHandlers.Quality
{
	public struct DeviceCapability
	{
		public DeviceCpu Cpu;
		public DeviceFillRate FillRate;
		public DeviceRam Ram;
		public DeviceVertCapability Vert;
		public DeviceQualityCapability Quality;
	}
}
