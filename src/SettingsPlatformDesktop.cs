/*
 * Desktop platform flags, where All equals 7 and sets all three OS bits.
 */
using System;

[Flags]
public enum SettingsPlatformDesktop : uint
{
	None = 0,
	Windows = (1u << 0),
	MacOS = (1u << 1),
	Linux = (1u << 2),

	All = (1u << 0) | (1u << 1) | (1u << 2),
}
