using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// An enum whose values are assets: every asset of a subclass under Resources is one value,
    /// named by the asset's name.
    /// </summary>
    public abstract class ScriptableEnum : ScriptableObject
    {
        private static readonly Dictionary<Type, ScriptableEnum[]> ValuesByType = new Dictionary<Type, ScriptableEnum[]>();

        public static T[] GetValues<T>() where T : ScriptableEnum
        {
            return GetValues(typeof(T)).Cast<T>().ToArray();
        }

        public static T GetValue<T>(string name) where T : ScriptableEnum
        {
            return (T)GetValue(typeof(T), name);
        }

        /// <summary>
        /// The value of the type with the given asset name, or null when there is none.
        /// </summary>
        public static ScriptableEnum GetValue(Type type, string name)
        {
            return GetValues(type).FirstOrDefault(value => value.name == name);
        }

        private static ScriptableEnum[] GetValues(Type type)
        {
            // An empty result is not kept, so a later call looks again.
            if (!ValuesByType.TryGetValue(type, out var values) || values.Length == 0 || values.Any(v => v == null))
            {
                values = Resources.LoadAll(string.Empty, type).OfType<ScriptableEnum>().ToArray();
                ValuesByType[type] = values;
            }
            return values;
        }
    }

    /// <summary>
    /// A set of values of a scriptable enum, chosen in the inspector.
    /// </summary>
    [Serializable]
    public class ScriptableEnumMask<T> where T : ScriptableEnum
    {
        [SerializeField] private List<T> values = new List<T>();
    }
}
