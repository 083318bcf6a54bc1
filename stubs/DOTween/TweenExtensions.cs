// Stand-in for DOTween's tween settings and controls (SetEase, SetDelay, OnComplete, Kill, Pause, Goto...): chained calls on a tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null) { t.ease = ease; t.overshoot = overshoot; }
            return t;
        }

        /// <summary>With true the tween runs on real time, also while the game's time is stopped.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null) t.unscaledTime = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null) t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null) t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t != null) t.relative = isRelative;
            return t;
        }

        /// <summary>Path tweens: the target looks at the point lookAhead (0..1 of the path) further on.</summary>
        public static Tweener SetLookAt(this Tweener t, float lookAhead, bool? stableZRotation = null)
        {
            // stableZRotation is ignored in this stub; in DOTween, true keeps the target from
            // rotating around its Z axis while it looks ahead.
            if (t != null) t.lookAhead = lookAhead < 0.0001f ? 0.0001f : lookAhead;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onKill = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            if (!t.active) return;
            t.active = false;
            t.playing = false;
            TweenManager.Remove(t);
            if (t is Sequence s) s.KillChildren();
            t.onKill?.Invoke();
        }

        /// <summary>Jumps to the end (not for infinite loops); internal sequence callbacks fire only withCallbacks.</summary>
        public static void Complete(this Tween t, bool withCallbacks = false)
        {
            if (t == null || !t.active || t.complete || t.loops < 0) return;
            t.elapsedDelay = t.delay;
            t.Begin();
            t.GotoFull(t.FullDuration - t.delay, withCallbacks);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null) t.playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = true;
            return t;
        }

        /// <summary>
        /// Restart is internal in this stub, while DOTween's Restart is public and also takes a
        /// changeDelayTo argument that sets a new delay.
        /// </summary>
        internal static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active) return;
            t.Rewind();
            t.elapsedDelay = includeDelay ? 0f : t.delay;
            t.playing = true;
        }

        /// <summary>Sends the tween to a time (after its delay); internal sequence callbacks are skipped.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active) return;
            t.elapsedDelay = t.delay;
            t.Begin();
            if (to < t.FullPosition) t.Rewind();
            t.GotoFull(to, false);
            if (t.active) t.playing = andPlay;
        }

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.complete;
    }
}
