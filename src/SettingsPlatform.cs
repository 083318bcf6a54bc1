/*
 * Bit flags for platforms; values combine with bitwise OR, and All sets every bit.
 */
using System;
using Data;
using Global;
using RenmeVia;
using UnityEngine;

[Flags]
public enum SettingsPlatform : uint {
	None = 0,
	Desktop = 1 << 0,
	Android = 1 << 1,
	IOS = 1 << 2,

	All = Desktop | Android | IOS
}
