// Stand-in for DOTween's entry points (DOTween, DOVirtual, Ease): creates tweens and updates them once per frame on the engine loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        OutQuint,
        OutExpo,
        OutElastic,
        InBack, OutBack, InOutBack,
        OutBounce, InOutBounce,
    }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static class DOTween
    {
        /// <summary>When on, a tween whose target object was destroyed is killed instead of updated.</summary>
        internal static bool useSafeMode = true;
        internal static LogBehaviour logBehaviour = LogBehaviour.Default;
        public static bool debugMode;
        public static bool debugStoreTargetId;

        sealed class InitSettings : IDOTweenInit
        {
            // Capacities only pre-size pools in the plug-in; nothing is pooled here.
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) => this;
        }

        /// <summary>
        /// recycleAllByDefault is ignored here; in DOTween it sends killed tweens back to a pool
        /// for reuse.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            return new InitSettings();
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            var t = new Tweener { duration = duration };
            t.startup = () => start = getter();
            t.apply = e => setter(start + (endValue - start) * e);
            return t;
        }

        /// <summary>Kills every tween whose id or target is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
            {
                if (!t.active || !Matches(t, targetOrId)) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        /// <summary>True when a tween with the given id or target is alive and playing.</summary>
        public static bool IsTweening(object targetOrId)
        {
            // Here only a playing tween counts. DOTween's IsTweening, by default, counts any
            // active tween, paused ones included, unless alsoCheckIfIsPlaying is passed as true.
            foreach (var t in TweenManager.Snapshot())
                if (t.active && t.playing && !t.complete && Matches(t, targetOrId)) return true;
            return false;
        }

        internal static bool Matches(Tween t, object targetOrId)
            => targetOrId != null && (ReferenceEquals(t.target, targetOrId) || ReferenceEquals(t.id, targetOrId) || Equals(t.id, targetOrId));
    }

    public static class DOVirtual
    {
        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
            => from + (to - from) * EaseMath.Evaluate(easeType, lifetimePercentage, 1.70158f);

        /// <summary>Calls back after the delay (real time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = new Sequence();
            s.AppendInterval(delay);
            s.unscaledTime = ignoreTimeScale;
            s.onComplete = callback;
            return s;
        }
    }

    /// <summary>Keeps the playing top-level tweens and advances them after the scripts' Update of every frame.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static bool s_Hooked;

        internal static void Add(Tween t)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineLoop.OnUpdate += Update;
            }
            s_Tweens.Add(t);
        }

        internal static void Remove(Tween t) => s_Tweens.Remove(t);

        internal static List<Tween> Snapshot() => new List<Tween>(s_Tweens);

        static void Update()
        {
            int frame = Time.frameCount;
            foreach (var t in Snapshot())
            {
                // A tween starts on the frame after the one it was made in.
                if (t.createdFrame == frame || t.parent != null) continue;
                t.Step(t.unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }

    internal static class EaseMath
    {
        const float HalfPi = (float)(Math.PI / 2);
        const float Pi = (float)Math.PI;

        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (t <= 0f) t = 0f;
            if (t >= 1f) t = 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case Ease.OutQuint: { float u = 1f - t; return 1f - u * u * u * u * u; }
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3))) + 1f;
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u; }
                case Ease.InOutBack:
                {
                    float s = overshoot * 1.525f;
                    if (t < 0.5f) { float a = 2f * t; return 0.5f * a * a * ((s + 1f) * a - s); }
                    float b = 2f * t - 2f;
                    return 0.5f * (b * b * ((s + 1f) * b + s) + 2f);
                }
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * (1f + Bounce(2f * t - 1f));
                default: return t;
            }
        }

        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
