/*
 * A base for JSON objects that stores the concrete runtime type's assembly-qualified name.
 * FromJson first reads that name, then deserializes the whole string again as that type.
 */
using System;
using UnityEngine;
public abstract class PolymorphicObject
{
    [HideInInspector] public string AssemblyQualifiedName;
    public string TypeName;

    //Polymorphic Deserialization
    public static T FromJson<T>(string json) where T : PolymorphicObject
    {
        Type type = Type.GetType(JsonUtility.FromJson<T>(json).AssemblyQualifiedName);
        return (T)JsonUtility.FromJson(json, type);
    }

    public PolymorphicObject()
    {
        Type typeX = this.GetType();
        this.AssemblyQualifiedName = typeX.AssemblyQualifiedName; //Observed correct results for nested
        this.TypeName = typeX.Name.Split(',')[0];
    }
}
