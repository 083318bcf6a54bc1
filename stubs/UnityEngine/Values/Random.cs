// Stand-in for UnityEngine.Random: a static, seedable xorshift128 generator (int Range excludes max, float Range includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            /// <summary>
            /// These four words are public in this stub, so callers can read or change them one at
            /// a time. In Unity they are private serialized fields, and a State can only be copied
            /// whole.
            /// </summary>
            public int s0;
            public int s1;
            public int s2;
            public int s3;
        }

        private static uint _s0, _s1, _s2, _s3;

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            // Expand the seed into four non-zero words with a multiplicative scramble.
            uint s = (uint)seed;
            _s0 = s;
            _s1 = _s0 * 1812433253u + 1u;
            _s2 = _s1 * 1812433253u + 1u;
            _s3 = _s2 * 1812433253u + 1u;
            if ((_s0 | _s1 | _s2 | _s3) == 0) _s3 = 1u;
        }

        public static State state
        {
            get => new State { s0 = (int)_s0, s1 = (int)_s1, s2 = (int)_s2, s3 = (int)_s3 };
            set
            {
                _s0 = (uint)value.s0;
                _s1 = (uint)value.s1;
                _s2 = (uint)value.s2;
                _s3 = (uint)value.s3;
                if ((_s0 | _s1 | _s2 | _s3) == 0) _s3 = 1u;
            }
        }

        private static uint NextUInt()
        {
            uint t = _s0 ^ (_s0 << 11);
            _s0 = _s1;
            _s1 = _s2;
            _s2 = _s3;
            _s3 = _s3 ^ (_s3 >> 19) ^ t ^ (t >> 8);
            return _s3;
        }

        // Uniform in [0, 1], both ends included.
        private static float NextFloat01() => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float value => NextFloat01();

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat01();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive)
                return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(NextFloat01());
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                float r = (float)Math.Pow(NextFloat01(), 1.0 / 3.0);
                return onUnitSphere * r;
            }
        }

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);

        /// <summary>
        /// This eight-argument overload is private here, and only the no-argument ColorHSV()
        /// reaches it. Unity makes it public and also offers public two-, four- and six-argument
        /// overloads.
        /// </summary>
        private static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, NextFloat01());
            float s = Mathf.Lerp(saturationMin, saturationMax, NextFloat01());
            float v = Mathf.Lerp(valueMin, valueMax, NextFloat01());
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, NextFloat01());
            return c;
        }
    }
}
