using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Random helpers on the engine's Random.
    /// </summary>
    public static class RandomUtils
    {
        public static T Choose<T>(IList<T> list)
        {
            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Picks an element with a chance proportional to its weight. Elements with zero weight
        /// are never picked unless every weight is zero, in which case the pick is uniform.
        /// </summary>
        public static T Choose<T>(IList<T> list, IList<float> weights)
        {
            float total = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                total += Mathf.Max(0f, weights[i]);
            }
            if (total <= 0f)
            {
                return Choose(list);
            }

            float roll = Random.Range(0f, total);
            for (int i = 0; i < list.Count; i++)
            {
                float weight = Mathf.Max(0f, weights[i]);
                if (roll < weight)
                {
                    return list[i];
                }
                roll -= weight;
            }

            // A roll equal to the total lands here: the last element with weight.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (weights[i] > 0f)
                {
                    return list[i];
                }
            }
            return list[list.Count - 1];
        }

        /// <summary>
        /// A random unit vector lying in the plane with the given normal.
        /// </summary>
        public static Vector3 OnUnitCircleOnPlane(Vector3 normal)
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            GetPlaneAxes(normal, out var u, out var v);
            return u * Mathf.Cos(angle) + v * Mathf.Sin(angle);
        }

        /// <summary>
        /// A random point inside the unit disc lying in the plane with the given normal, spread
        /// evenly over the disc.
        /// </summary>
        public static Vector3 InsideUnitCircleOnPlane(Vector3 normal)
        {
            return OnUnitCircleOnPlane(normal) * Mathf.Sqrt(Random.Range(0f, 1f));
        }

        /// <summary>
        /// A random point on the circle of the given radius around center, in the plane with the
        /// given normal.
        /// </summary>
        public static Vector3 OnCircle(Vector3 center, float radius, Vector3 normal)
        {
            return center + OnUnitCircleOnPlane(normal) * radius;
        }

        /// <summary>
        /// A float from 0 to 1.
        /// </summary>
        public static float RandomValue() => Random.value;

        /// <summary>
        /// A float from -halfWidth to halfWidth.
        /// </summary>
        public static float RandomInterval(float halfWidth) => Random.Range(-halfWidth, halfWidth);

        /// <summary>
        /// A random unit vector in the plane.
        /// </summary>
        public static Vector2 RandomDirection2D()
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }

        private static void GetPlaneAxes(Vector3 normal, out Vector3 u, out Vector3 v)
        {
            var n = normal.normalized;
            var helper = Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right;
            u = Vector3.Cross(helper, n).normalized;
            v = Vector3.Cross(n, u);
        }
    }
}
