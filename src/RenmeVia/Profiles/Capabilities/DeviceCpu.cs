/*
 * Device CPU tiers Low, Medium and High, numbered 0 to 2.
 */
using UnityEngine;

namespace RenmeVia.Profiles.Capabilities
{
	public enum DeviceCpu
	{
		Low,
		Medium,
		High
	}
}
