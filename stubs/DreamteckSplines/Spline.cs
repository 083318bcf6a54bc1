// Stand-in for Dreamteck Splines' Spline, SplinePoint and SplineSample: a curve through control points (cubic, B-spline, Bezier or linear) with evaluation and length.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    [Serializable]
    public struct SplinePoint
    {
        public Vector3 position;
        public Color color;
        public Vector3 normal;
        public float size;
        /// <summary>Bezier handle before the point.</summary>
        public Vector3 tangent;
        /// <summary>Bezier handle after the point.</summary>
        public Vector3 tangent2;

        public SplinePoint(Vector3 p)
        {
            position = p;
            tangent = p;
            tangent2 = p;
            normal = Vector3.up;
            color = Color.white;
            size = 1f;
        }
    }

    /// <summary>A point on a spline: where it is, which way it runs, and at what percent.</summary>
    public class SplineSample
    {
        public Vector3 position;
        public Vector3 up = Vector3.up;
        public Vector3 forward = Vector3.forward;
        public Color color = Color.white;
        public float size = 1f;
        public double percent;

        public Vector3 right => Vector3.Cross(up, forward).normalized;

        public SplineSample() { }

        public SplineSample(SplineSample input)
        {
            position = input.position;
            up = input.up;
            forward = input.forward;
            color = input.color;
            size = input.size;
            percent = input.percent;
        }
    }

    [Serializable]
    public class Spline
    {
        public enum Type
        {
            /// <summary>Catmull-Rom: passes through every point.</summary>
            Cubic,
            /// <summary>Uniform cubic B-spline: smooths past the inner points, passes through both ends.</summary>
            BSpline,
            /// <summary>Cubic Bezier segments shaped by each point's tangent handles.</summary>
            Bezier,
            Linear
        }

        public SplinePoint[] points = new SplinePoint[0];
        public Type type;
        /// <summary>Samples per segment used when measuring the curve.</summary>
        public int sampleRate = 10;

        public Spline(Type type)
        {
            this.type = type;
        }

        public SplineSample Evaluate(double percent)
        {
            percent = Clamp01(percent);
            var sample = new SplineSample { percent = percent, position = EvaluatePosition(percent) };
            if (points.Length == 0) return sample;

            const double eps = 1e-4;
            double a = Math.Max(0.0, percent - eps), b = Math.Min(1.0, percent + eps);
            Vector3 dir = EvaluatePosition(b) - EvaluatePosition(a);
            if (dir.sqrMagnitude < 1e-12f && points.Length > 1)
                dir = points[Math.Min(points.Length - 1, SegmentOf(percent, out _) + 1)].position - points[SegmentOf(percent, out _)].position;
            if (dir.sqrMagnitude > 1e-12f) sample.forward = dir.normalized;

            int seg = SegmentOf(percent, out float t);
            SplinePoint p1 = points[seg], p2 = points[Math.Min(seg + 1, points.Length - 1)];
            Vector3 n = Vector3.LerpUnclamped(p1.normal, p2.normal, t);
            sample.up = n.sqrMagnitude > 1e-12f ? n.normalized : Vector3.up;
            sample.color = Color.LerpUnclamped(p1.color, p2.color, t);
            sample.size = Mathf.LerpUnclamped(p1.size, p2.size, t);
            return sample;
        }

        public Vector3 EvaluatePosition(double percent)
        {
            int n = points.Length;
            if (n == 0) return Vector3.zero;
            if (n == 1) return points[0].position;
            int i = SegmentOf(Clamp01(percent), out float t);
            Vector3 p1 = points[i].position, p2 = points[i + 1].position;
            switch (type)
            {
                case Type.Linear:
                    return Vector3.LerpUnclamped(p1, p2, t);
                case Type.Bezier:
                {
                    float u = 1f - t;
                    return u * u * u * p1 + 3f * u * u * t * points[i].tangent2 + 3f * u * t * t * points[i + 1].tangent + t * t * t * p2;
                }
                case Type.BSpline:
                {
                    Vector3 p0 = Control(i - 1), p3 = Control(i + 2);
                    float t2 = t * t, t3 = t2 * t;
                    return ((1f - 3f * t + 3f * t2 - t3) * p0 + (4f - 6f * t2 + 3f * t3) * p1 + (1f + 3f * t + 3f * t2 - 3f * t3) * p2 + t3 * p3) / 6f;
                }
                default:
                {
                    Vector3 p0 = Control(i - 1), p3 = Control(i + 2);
                    float t2 = t * t, t3 = t2 * t;
                    return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
                }
            }
        }

        /// <summary>Where the curve ends (percent 1).</summary>
        public Vector3 EvaluateEndPosition() => EvaluatePosition(1.0);

        /// <summary>Length of the curve between two percents, measured over sampleRate * resolution steps per segment.</summary>
        public float CalculateLength(double from = 0.0, double to = 1.0, double resolution = 1.0)
        {
            if (points.Length < 2) return 0f;
            from = Clamp01(from);
            to = Clamp01(to);
            if (to < from) { var x = from; from = to; to = x; }
            int steps = Math.Max(1, (int)Math.Ceiling((points.Length - 1) * Math.Max(1, sampleRate) * resolution * (to - from)));
            float length = 0f;
            Vector3 prev = EvaluatePosition(from);
            for (int s = 1; s <= steps; s++)
            {
                Vector3 p = EvaluatePosition(from + (to - from) * s / steps);
                length += Vector3.Distance(prev, p);
                prev = p;
            }
            return length;
        }

        /// <summary>Moves the points so that they lie at equal distances along the current curve (the ends stay).</summary>
        public void MakeUniform()
        {
            int n = points.Length;
            if (n < 3) return;
            int steps = (n - 1) * Math.Max(1, sampleRate) * 4;
            var pos = new Vector3[steps + 1];
            var len = new float[steps + 1];
            for (int s = 0; s <= steps; s++)
            {
                pos[s] = EvaluatePosition((double)s / steps);
                if (s > 0) len[s] = len[s - 1] + Vector3.Distance(pos[s - 1], pos[s]);
            }
            float total = len[steps];
            if (total <= 0f) return;
            var result = (SplinePoint[])points.Clone();
            int k = 1;
            for (int i = 1; i < n - 1; i++)
            {
                float d = total * i / (n - 1);
                while (k < steps && len[k] < d) k++;
                float seg = len[k] - len[k - 1];
                float f = seg > 0f ? (d - len[k - 1]) / seg : 0f;
                Vector3 offset = Vector3.LerpUnclamped(pos[k - 1], pos[k], f) - result[i].position;
                result[i].position += offset;
                result[i].tangent += offset;
                result[i].tangent2 += offset;
            }
            points = result;
        }

        int SegmentOf(double percent, out float t)
        {
            // Only open splines are handled here: segments run from the first point to the last,
            // while a Dreamteck Spline can also be closed so that the last point joins back to the
            // first.
            int segs = Math.Max(1, points.Length - 1);
            double f = percent * segs;
            int i = Math.Min((int)Math.Floor(f), segs - 1);
            t = (float)(f - i);
            return i;
        }

        // A control point, reflected past either end so that the curve starts and ends on the end points.
        Vector3 Control(int i)
        {
            int n = points.Length;
            if (i < 0) return 2f * points[0].position - points[1].position;
            if (i >= n) return 2f * points[n - 1].position - points[n - 2].position;
            return points[i].position;
        }

        static double Clamp01(double v) => v < 0.0 ? 0.0 : v > 1.0 ? 1.0 : v;
    }
}
