using System;
using UnityEngine;

/// <summary>
/// Marks an array field whose elements belong to the values of an enum, one element per value in
/// declaration order, so the inspector labels each element with its enum value.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumIndexedAttribute : PropertyAttribute
{
    public readonly Type EnumType;

    public EnumIndexedAttribute(Type enumType)
    {
        EnumType = enumType;
    }
}
