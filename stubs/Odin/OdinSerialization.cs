// Stand-in for Odin Serializer (Sirenix.Serialization): the OdinSerialize attribute that marks a member for Odin's serializer.
using System;

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OdinSerializeAttribute : Attribute { }
}
