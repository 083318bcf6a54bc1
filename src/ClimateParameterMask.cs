/*
 * Closes the generic ScriptableEnumMask over ClimateParameter as a concrete Serializable class.
 */
using System;
using Framework;
using UnityEngine;

[Serializable]
public class ClimateParameterMask : ScriptableEnumMask<ClimateParameter>
{
}
