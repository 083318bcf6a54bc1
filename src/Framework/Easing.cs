using UnityEngine;

namespace Framework
{
    public enum EasingType
    {
        Uniform,
        EaseInOut,
        EaseOutQuad,
        EaseOutCubic,
        CubicIn,
        InOutCubic,
        SineInOut,
    }

    public static class Easing
    {
        /// <summary>
        /// Goes from <paramref name="from"/> to <paramref name="to"/> as t goes from 0 to 1, along
        /// the curve of the easing type. t is clamped to 0..1.
        /// </summary>
        public static float Ease(float from, float to, float t, EasingType easing = EasingType.Uniform)
        {
            return from + (to - from) * Evaluate(Mathf.Clamp01(t), easing);
        }

        private static float Evaluate(float t, EasingType easing)
        {
            switch (easing)
            {
                case EasingType.EaseInOut:
                    // Smoothstep: zero slope at both ends.
                    return t * t * (3f - 2f * t);
                case EasingType.EaseOutQuad:
                    return 1f - (1f - t) * (1f - t);
                case EasingType.EaseOutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case EasingType.CubicIn:
                    return t * t * t;
                case EasingType.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) * 0.5f;
                case EasingType.SineInOut:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
                default:
                    return t;
            }
        }
    }
}
