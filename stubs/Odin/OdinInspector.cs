// Stand-in for Odin Inspector (Sirenix.OdinInspector): the inspector attributes the game uses and the Odin-serialized base classes.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>Draws a type's members inline in the inspector; no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class InlinePropertyAttribute : Attribute { }

    /// <summary>A MonoBehaviour whose fields Odin also serializes (dictionaries, interfaces, [OdinSerialize] members).</summary>
    public abstract class SerializedMonoBehaviour : MonoBehaviour { }

    /// <summary>A ScriptableObject whose fields Odin also serializes (dictionaries, interfaces, [OdinSerialize] members).</summary>
    public abstract class SerializedScriptableObject : ScriptableObject { }
}
