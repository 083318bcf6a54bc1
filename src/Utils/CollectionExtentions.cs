/*
 * Picks a uniformly random element of a list using Unity's global random generator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public static class CollectionExtentions
    {
        public static T ChooseOne<T>(this IList<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
