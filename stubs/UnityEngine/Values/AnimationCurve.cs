// Stand-in for UnityEngine.AnimationCurve and Keyframe: a key list evaluated by cubic Hermite interpolation of the key tangents.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// In Unity, keys is a property whose getter returns a copy and whose setter takes the
        /// array as given; here it is a public field, so writing keys[i] changes the curve
        /// directly.
        /// </summary>
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        [JsonIgnore] public int length => keys.Length;

        public float Evaluate(float time)
        {
            Keyframe[] k = keys;
            if (k == null || k.Length == 0) return 0f;
            if (k.Length == 1 || time <= k[0].time) return k[0].value;
            Keyframe last = k[k.Length - 1];
            if (time >= last.time) return last.value;

            int i = 0;
            while (i < k.Length - 2 && time >= k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value; // stepped key

            float s = (time - a.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * a.outTangent * dt + h01 * b.value + h11 * b.inTangent * dt;
        }

        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index < 0) return index;
            // The new key gets a smooth tangent: the slope between its neighbours, flat at the ends.
            if (index > 0 && index < keys.Length - 1)
            {
                Keyframe prev = keys[index - 1], next = keys[index + 1];
                float slope = (next.value - prev.value) / (next.time - prev.time);
                keys[index].inTangent = slope;
                keys[index].outTangent = slope;
            }
            return index;
        }

        public int AddKey(Keyframe key)
        {
            var list = new List<Keyframe>(keys ?? new Keyframe[0]);
            int index = 0;
            while (index < list.Count && list[index].time < key.time) index++;
            if (index < list.Count && list[index].time == key.time) return -1;
            list.Insert(index, key);
            keys = list.ToArray();
            return index;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }
}
