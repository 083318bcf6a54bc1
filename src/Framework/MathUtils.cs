using System;
using UnityEngine;

namespace Framework
{
    public static class MathUtils
    {
        /// <summary>
        /// Maps value linearly from the in range onto the out range, without clamping.
        /// </summary>
        public static float Map(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        /// <summary>
        /// Wraps value into min..max, both included, so Wrap(4, 0, 3) is 0 and Wrap(-1, 0, 3) is 3.
        /// </summary>
        public static int Wrap(int value, int min, int max)
        {
            int range = max - min + 1;
            return min + ((value - min) % range + range) % range;
        }

        /// <summary>
        /// Wraps an index into 0..count-1, negative indices included.
        /// </summary>
        public static int WrapIndex(int index, int count)
        {
            return (index % count + count) % count;
        }

        /// <summary>
        /// A sine moved into 0..1.
        /// </summary>
        public static float NormalizedSin(float x)
        {
            return (Mathf.Sin(x) + 1f) * 0.5f;
        }

        public static Vector3 ProjectPointOnPlane(Plane plane, Vector3 point)
        {
            return plane.ClosestPointOnPlane(point);
        }

        /// <summary>
        /// Points along a chain of the given length hanging between start and end under gravity
        /// (along -y): segments + 1 points, start and end included. A chain no longer than the
        /// straight distance, or hanging straight down, is returned as a straight line.
        /// </summary>
        public static Vector3[] CalculateCatenaryPoints(Vector3 start, Vector3 end, float length, int segments)
        {
            if (segments < 1)
            {
                return new[] { start };
            }

            var points = new Vector3[segments + 1];
            var horizontal = new Vector3(end.x - start.x, 0f, end.z - start.z);
            double dx = horizontal.magnitude;
            double dy = end.y - start.y;
            double chord = Math.Sqrt(dx * dx + dy * dy);

            if (length <= chord || dx < 1e-6)
            {
                for (int i = 0; i <= segments; i++)
                {
                    points[i] = Vector3.Lerp(start, end, (float)i / segments);
                }
                return points;
            }

            // The catenary y = a cosh((x - xm) / a) + c through both ends has length L when
            // 2a sinh(dx / 2a) = sqrt(L^2 - dy^2). The left side falls as a grows, so a is
            // found by bisection.
            double target = Math.Sqrt((double)length * length - dy * dy);
            double low = dx * 1e-6, high = dx * 1e6;
            for (int iteration = 0; iteration < 200; iteration++)
            {
                double mid = 0.5 * (low + high);
                double arc = 2.0 * mid * Math.Sinh(dx / (2.0 * mid));
                if (double.IsInfinity(arc) || arc > target)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }
            double a = 0.5 * (low + high);
            double ratio = Math.Max(-0.999999999, Math.Min(0.999999999, dy / length));
            double xm = dx / 2.0 - a * 0.5 * Math.Log((1.0 + ratio) / (1.0 - ratio));
            double c = -a * Math.Cosh(-xm / a);

            var direction = horizontal / (float)dx;
            for (int i = 0; i <= segments; i++)
            {
                double x = dx * i / segments;
                double y = a * Math.Cosh((x - xm) / a) + c;
                points[i] = new Vector3(start.x, start.y + (float)y, start.z) + direction * (float)x;
            }
            // The ends are placed exactly, free of rounding.
            points[0] = start;
            points[segments] = end;
            return points;
        }
    }
}
