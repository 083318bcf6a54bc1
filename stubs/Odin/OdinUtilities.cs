// Stand-in for Sirenix.Utilities: the string and collection extension methods the game calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sirenix.Utilities
{
    public static class StringExtensions
    {
        /// <summary>Upper-cases the first letter and every letter after an underscore, and drops the underscores ("my_value" gives "MyValue").</summary>
        public static string ToTitleCase(this string input)
        {
            var sb = new StringBuilder(input.Length);
            bool upper = true;
            foreach (char c in input)
            {
                if (c == '_') { upper = true; continue; }
                sb.Append(upper ? char.ToUpperInvariant(c) : c);
                upper = false;
            }
            return sb.ToString();
        }
    }

    public static class CollectionExtensions
    {
        public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> range)
        {
            foreach (var item in range) hashSet.Add(item);
        }

        /// <summary>Stable in-place sort of a list or array by the comparison.</summary>
        public static void Sort<T>(this IList<T> list, Comparison<T> comparison)
        {
            for (int i = 1; i < list.Count; i++)
            {
                T x = list[i];
                int j = i - 1;
                while (j >= 0 && comparison(list[j], x) > 0) { list[j + 1] = list[j]; j--; }
                list[j + 1] = x;
            }
        }
    }
}
