/*
 * RAM tiers 0 to 3. InspectorName makes the Unity Inspector show them as "2 GB" to "6 GB".
 */
using UnityEngine;

namespace RenmeVia.Profiles.Capabilities
{
	public enum DeviceRam : int
	{
		[InspectorName("2 GB")]
		GB_2,
		[InspectorName("3 GB")]
		GB_3,
		[InspectorName("4 GB")]
		GB_4,
		[InspectorName("6 GB")]
		GB_6
	}
}
