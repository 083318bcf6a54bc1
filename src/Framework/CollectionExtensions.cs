using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Framework
{
    public static class CollectionExtensions
    {
        public static bool Contains<T>(this T[] array, T item)
        {
            return Array.IndexOf(array, item) >= 0;
        }

        /// <summary>
        /// A copy of count elements starting at index.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int index, int count)
        {
            var result = new T[count];
            Array.Copy(array, index, result, 0, count);
            return result;
        }

        /// <summary>
        /// The elements without the first one equal to item; the array itself is not changed.
        /// </summary>
        public static IEnumerable<T> Remove<T>(this T[] array, T item)
        {
            int index = Array.IndexOf(array, item);
            for (int i = 0; i < array.Length; i++)
            {
                if (i != index)
                {
                    yield return array[i];
                }
            }
        }

        public static int IndexOf<T>(this T[] array, T item)
        {
            return Array.IndexOf(array, item);
        }

        /// <summary>
        /// Adds every item to the set. Declared on ISet so that a HashSet overload of another
        /// imported library, where one is in scope, is the closer match instead of a clash.
        /// </summary>
        public static void AddRange<T>(this ISet<T> set, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                set.Add(item);
            }
        }

        /// <summary>
        /// Adds the item unless the list already holds it.
        /// </summary>
        public static void AddIfNotContained<T>(this IList<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Puts the elements in a random order in place (Fisher-Yates, on the engine's Random).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static T Choose<T>(this IList<T> list)
        {
            return RandomUtils.Choose(list);
        }

        /// <summary>
        /// The value for the key, or the given default when the key is absent.
        /// </summary>
        public static TValue GetDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static TKey[] GetKeys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            var keys = new TKey[dictionary.Count];
            dictionary.Keys.CopyTo(keys, 0);
            return keys;
        }

        public static TValue[] GetValues<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            var values = new TValue[dictionary.Count];
            dictionary.Values.CopyTo(values, 0);
            return values;
        }

        public static List<TResult> SelectList<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            var result = new List<TResult>();
            foreach (var item in source)
            {
                result.Add(selector(item));
            }
            return result;
        }
    }
}
