using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace Utils
{
    /// <summary>
    /// Shapes on the integer tile grid. Every shape is returned as an array of grid points with
    /// no point twice; points may lie off the map, so callers check bounds. A point (dx, dy) from
    /// the centre is inside a circle of radius r when dx * dx + dy * dy &lt;= r * r.
    /// </summary>
    public static class CartesianUtils
    {
        public static Vector2Int[] GetFilledCircle(int radius, Vector2Int center)
        {
            return GetFilledCircle((float)radius, center);
        }

        public static Vector2Int[] GetFilledCircle(float radius, Vector2Int center)
        {
            var points = new List<Vector2Int>();
            if (radius < 0f)
            {
                return points.ToArray();
            }

            int reach = Mathf.FloorToInt(radius);
            float radiusSquared = radius * radius;
            for (int dx = -reach; dx <= reach; dx++)
            {
                for (int dy = -reach; dy <= reach; dy++)
                {
                    if (dx * dx + dy * dy <= radiusSquared)
                    {
                        points.Add(new Vector2Int(center.x + dx, center.y + dy));
                    }
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// The outline of a circle, drawn with the midpoint circle algorithm: a ring one point
        /// wide. Rings of neighbouring radii do not cover every point between them.
        /// </summary>
        public static Vector2Int[] GetEmptyCircle(int radius, Vector2Int center)
        {
            var points = new HashSet<Vector2Int>();
            var ordered = new List<Vector2Int>();
            if (radius <= 0)
            {
                if (radius == 0)
                {
                    ordered.Add(center);
                }
                return ordered.ToArray();
            }

            int x = radius;
            int y = 0;
            int error = 1 - radius;
            while (x >= y)
            {
                AddOctants(center, x, y, points, ordered);
                y++;
                if (error < 0)
                {
                    error += 2 * y + 1;
                }
                else
                {
                    x--;
                    error += 2 * (y - x) + 1;
                }
            }
            return ordered.ToArray();
        }

        private static void AddOctants(Vector2Int c, int x, int y, HashSet<Vector2Int> seen, List<Vector2Int> ordered)
        {
            AddOnce(new Vector2Int(c.x + x, c.y + y), seen, ordered);
            AddOnce(new Vector2Int(c.x + y, c.y + x), seen, ordered);
            AddOnce(new Vector2Int(c.x - y, c.y + x), seen, ordered);
            AddOnce(new Vector2Int(c.x - x, c.y + y), seen, ordered);
            AddOnce(new Vector2Int(c.x - x, c.y - y), seen, ordered);
            AddOnce(new Vector2Int(c.x - y, c.y - x), seen, ordered);
            AddOnce(new Vector2Int(c.x + y, c.y - x), seen, ordered);
            AddOnce(new Vector2Int(c.x + x, c.y - y), seen, ordered);
        }

        private static void AddOnce(Vector2Int point, HashSet<Vector2Int> seen, List<Vector2Int> ordered)
        {
            if (seen.Add(point))
            {
                ordered.Add(point);
            }
        }

        /// <summary>
        /// The part of the filled circle whose direction from the centre lies between the two
        /// angles, in radians counter-clockwise from +x (x right, y up), going from startAngle to
        /// endAngle. The centre is always included.
        /// </summary>
        public static Vector2Int[] GetFilledCircleSector(int radius, Vector2Int center, float startAngle, float endAngle)
        {
            const float fullTurn = Mathf.PI * 2f;
            float span = endAngle - startAngle;
            var points = new List<Vector2Int>();
            foreach (var point in GetFilledCircle(radius, center))
            {
                int dx = point.x - center.x;
                int dy = point.y - center.y;
                if (dx == 0 && dy == 0 || span >= fullTurn)
                {
                    points.Add(point);
                    continue;
                }

                float angle = Mathf.Atan2(dy, dx);
                float fromStart = Mathf.Repeat(angle - startAngle, fullTurn);
                // A small tolerance keeps points that lie exactly on an edge of the sector.
                if (fromStart <= span + 1e-4f || fromStart >= fullTurn - 1e-4f)
                {
                    points.Add(point);
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Every point of the rectangle from min to max, both corners included.
        /// </summary>
        public static Vector2Int[] GetRect(Vector2Int min, Vector2Int max)
        {
            int minX = Math.Min(min.x, max.x), maxX = Math.Max(min.x, max.x);
            int minY = Math.Min(min.y, max.y), maxY = Math.Max(min.y, max.y);
            var points = new List<Vector2Int>((maxX - minX + 1) * (maxY - minY + 1));
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    points.Add(new Vector2Int(x, y));
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// A hexagon with flat top and bottom: the middle row reaches range points each way, and
        /// each row further up or down is half a point narrower on each side, so the rows at
        /// +-range reach range / 2 each way.
        /// </summary>
        public static Vector2Int[] GetFilledHexagon(Vector2Int center, int range)
        {
            var points = new List<Vector2Int>();
            for (int dy = -range; dy <= range; dy++)
            {
                int halfWidth = Mathf.FloorToInt(range - Math.Abs(dy) * 0.5f);
                for (int dx = -halfWidth; dx <= halfWidth; dx++)
                {
                    points.Add(new Vector2Int(center.x + dx, center.y + dy));
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// All points (dx, dy) from the centre with (dx / radiusX)^2 + (dy / radiusY)^2 &lt;= 1.
        /// </summary>
        public static Vector2Int[] GetFilledEllipse(int radiusX, int radiusY, Vector2Int center)
        {
            var points = new List<Vector2Int>();
            radiusX = Math.Abs(radiusX);
            radiusY = Math.Abs(radiusY);
            long rx2 = (long)radiusX * radiusX;
            long ry2 = (long)radiusY * radiusY;
            for (int dx = -radiusX; dx <= radiusX; dx++)
            {
                for (int dy = -radiusY; dy <= radiusY; dy++)
                {
                    // Multiplied out, so a zero radius gives a line instead of a division by zero.
                    if (dx * (long)dx * ry2 + dy * (long)dy * rx2 <= rx2 * ry2)
                    {
                        points.Add(new Vector2Int(center.x + dx, center.y + dy));
                    }
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// The points of a line from a to b, both ends included (Bresenham).
        /// </summary>
        public static Vector2Int[] DrawLine(Vector2Int a, Vector2Int b)
        {
            var points = new List<Vector2Int>();
            int x = a.x, y = a.y;
            int dx = Math.Abs(b.x - a.x), dy = -Math.Abs(b.y - a.y);
            int stepX = a.x < b.x ? 1 : -1, stepY = a.y < b.y ? 1 : -1;
            int error = dx + dy;
            while (true)
            {
                points.Add(new Vector2Int(x, y));
                if (x == b.x && y == b.y)
                {
                    break;
                }
                int doubled = 2 * error;
                if (doubled >= dy)
                {
                    error += dy;
                    x += stepX;
                }
                if (doubled <= dx)
                {
                    error += dx;
                    y += stepY;
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// A line from a to b, width points thick (rounded, at least 1): each point of the line
        /// grows into a square of width by width points, from -(width - 1) / 2 to width / 2
        /// around it.
        /// </summary>
        public static Vector2Int[] DrawThickLine(Vector2Int a, Vector2Int b, float width)
        {
            var seen = new HashSet<Vector2Int>();
            var points = new List<Vector2Int>();
            int thickness = Math.Max(1, Mathf.RoundToInt(width));
            int from = -(thickness - 1) / 2;
            int to = thickness / 2;
            foreach (var point in DrawLine(a, b))
            {
                for (int ox = from; ox <= to; ox++)
                {
                    for (int oy = from; oy <= to; oy++)
                    {
                        AddOnce(new Vector2Int(point.x + ox, point.y + oy), seen, points);
                    }
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// The grid point at the given angle, in degrees counter-clockwise from +x, on the circle
        /// of the given radius, rounded to the nearest point. The angle alone fixes the point; the
        /// random generator is accepted for callers that pass one and is not drawn from.
        /// </summary>
        public static Vector2Int GetPointOnCircle(int radius, Vector2Int center, float angle, Random random = null)
        {
            float radians = angle * Mathf.Deg2Rad;
            return new Vector2Int(
                center.x + Mathf.RoundToInt(radius * Mathf.Cos(radians)),
                center.y + Mathf.RoundToInt(radius * Mathf.Sin(radians)));
        }

        /// <summary>
        /// A point on the circle at an angle drawn from the generator.
        /// </summary>
        public static Vector2Int GetRandomPointOnCircle(int radius, Vector2Int center, Random random)
        {
            return GetPointOnCircle(radius, center, (float)(random.NextDouble() * 360.0));
        }

        /// <summary>
        /// A ragged blob: its radius is drawn from minRadius to maxRadius, both included. Every
        /// point within that radius belongs to it, and points further out up to radius * spread
        /// belong to it with a chance that falls from 1 to 0 across that band. A spread of 1 or
        /// less gives a plain filled circle.
        /// </summary>
        public static Vector2Int[] GetClusterAt(Vector2Int center, float spread, int minRadius, int maxRadius, Random random)
        {
            if (maxRadius < minRadius)
            {
                (minRadius, maxRadius) = (maxRadius, minRadius);
            }
            int radius = random.Next(minRadius, maxRadius + 1);
            float outer = radius * Mathf.Max(spread, 1f);
            if (outer <= radius)
            {
                return GetFilledCircle(radius, center);
            }

            var points = new List<Vector2Int>();
            int reach = Mathf.FloorToInt(outer);
            for (int dx = -reach; dx <= reach; dx++)
            {
                for (int dy = -reach; dy <= reach; dy++)
                {
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    if (distance <= radius)
                    {
                        points.Add(new Vector2Int(center.x + dx, center.y + dy));
                    }
                    else if (distance <= outer)
                    {
                        float chance = 1f - (distance - radius) / (outer - radius);
                        if (random.NextDouble() < chance)
                        {
                            points.Add(new Vector2Int(center.x + dx, center.y + dy));
                        }
                    }
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// A filled circle with a wobbly edge. Around the circle the edge moves in or out in a
        /// random walk: each step changes it by up to noise, and it never strays more than delta
        /// from the radius. The walk is bent so it meets itself where it started. A noise of 0
        /// gives the plain filled circle.
        /// </summary>
        public static Vector2Int[] GetFilledImperfectCircle(int radius, Vector2Int center, float noise, int delta, Random random)
        {
            return GetFilledImperfectCircleFloat(radius, center, noise, delta, random);
        }

        public static Vector2Int[] GetFilledImperfectCircleFloat(float radius, Vector2Int center, float noise, float delta, Random random)
        {
            if (noise <= 0f || delta <= 0f)
            {
                return GetFilledCircle(radius, center);
            }

            // One step of the walk per point of circumference, at least eight.
            int steps = Math.Max(8, Mathf.CeilToInt(2f * Mathf.PI * radius));
            var offsets = new float[steps + 1];
            for (int i = 1; i <= steps; i++)
            {
                float step = (float)(random.NextDouble() * 2.0 - 1.0) * noise;
                offsets[i] = Mathf.Clamp(offsets[i - 1] + step, -delta, delta);
            }
            float drift = offsets[steps];
            for (int i = 0; i <= steps; i++)
            {
                offsets[i] = Mathf.Clamp(offsets[i] - drift * i / steps, -delta, delta);
            }

            var points = new List<Vector2Int>();
            int reach = Mathf.CeilToInt(radius + delta);
            for (int dx = -reach; dx <= reach; dx++)
            {
                for (int dy = -reach; dy <= reach; dy++)
                {
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    float edge = radius;
                    if (dx != 0 || dy != 0)
                    {
                        float turn = Mathf.Repeat(Mathf.Atan2(dy, dx), Mathf.PI * 2f) / (Mathf.PI * 2f) * steps;
                        int index = Mathf.Min(Mathf.FloorToInt(turn), steps - 1);
                        edge += Mathf.Lerp(offsets[index], offsets[index + 1], turn - index);
                    }
                    if (distance <= edge)
                    {
                        points.Add(new Vector2Int(center.x + dx, center.y + dy));
                    }
                }
            }
            return points.ToArray();
        }

        public static bool IsPointInsideCircle(int centerX, int centerZ, int pointX, int pointZ, float radius)
        {
            float dx = pointX - centerX;
            float dz = pointZ - centerZ;
            return dx * dx + dz * dz <= radius * radius;
        }

        public static bool IsPointInsideCircle(Vector2Int center, Vector2Int point, float radius)
        {
            return IsPointInsideCircle(center.x, center.y, point.x, point.y, radius);
        }

        /// <summary>
        /// Whether p lies inside the triangle abc or on its edges, whatever the winding.
        /// </summary>
        public static bool PointInTriangle(Vector2Int p, Vector2Int a, Vector2Int b, Vector2Int c)
        {
            long d1 = Cross(p, a, b);
            long d2 = Cross(p, b, c);
            long d3 = Cross(p, c, a);
            bool hasNegative = d1 < 0 || d2 < 0 || d3 < 0;
            bool hasPositive = d1 > 0 || d2 > 0 || d3 > 0;
            return !(hasNegative && hasPositive);
        }

        private static long Cross(Vector2Int p, Vector2Int a, Vector2Int b)
        {
            return (long)(p.x - b.x) * (a.y - b.y) - (long)(a.x - b.x) * (p.y - b.y);
        }
    }
}
