using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public static class Extensions
    {
        /// <summary>
        /// A null comparer means default equality, and duplicates collapse into one entry.
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer = null)
        {
            return new HashSet<T>(source, comparer);
        }

        /// <summary>
        /// Converts an ienumerable of components to another type of component.
        /// All elements in the source which are not of the specified type are silently discarded
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<T> ConvertCollection<T>(this IEnumerable<Component> list) where T : Component
        {
            List<T> newlist = new List<T>();
            foreach (var e in list)
            {
                // The search covers each element's whole GameObject. A component of another type
                // therefore still yields a T attached alongside it.
                if (e.TryGetComponent(out T component))
                {
                    newlist.Add(component);
                }
            }
            return newlist;
        }

        /// <summary>
        /// Converts a vector2 to a vector3 by puting the Y as Z, we assume we are using Vector2 
        /// to represent grid position in 3D
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector3 ToVector3XZ(this Vector2Int vector)
        {
            // Grid position (2, 5) becomes (2, 0, 5), on the ground plane with y at 0.
            return new Vector3(vector.x, 0, vector.y);
        }

    }
}
