// Stand-in for DOTween's Tween/Tweener/Sequence: timed values that advance on the engine loop with delay, ease, loops and callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only the Default value exists here; DOTween's LogBehaviour also has Verbose and ErrorsOnly.
    /// </summary>
    public enum LogBehaviour { Default }

    /// <summary>
    /// DOTween's PathType also has CubicBezier, which this stub lacks.
    /// </summary>
    public enum PathType { Linear, CatmullRom }

    /// <summary>
    /// DOTween's PathMode also has Ignore, TopDown2D and Sidescroller2D; only Full3D exists here.
    /// </summary>
    public enum PathMode { Full3D }

    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd and LocalAxisAdd, which this stub lacks.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        /// <summary>Multiplies the time this tween advances by.</summary>
        public float timeScale = 1f;

        internal object id;
        internal object target;
        internal float delay, elapsedDelay;
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.Unset;
        internal float overshoot = 1.70158f;
        internal bool relative;
        internal bool unscaledTime;
        internal TweenCallback onStart, onUpdate, onComplete, onKill, onStepComplete;
        internal bool active = true, playing = true, started, complete;
        internal Sequence parent;
        internal int createdFrame;
        internal int completedLoops;
        float _position;

        /// <summary>Time within the current loop (after the delay).</summary>
        public float position => _position;

        internal float FullPosition => completedLoops * duration + _position;
        internal float FullDuration => delay + (loops < 0 ? float.PositiveInfinity : duration * loops);

        protected Tween()
        {
            createdFrame = UnityEngine.Time.frameCount;
            TweenManager.Add(this);
        }

        internal virtual void Startup() { }
        internal abstract void Render(float pos, bool callbacks);
        internal virtual void RewindChildren() { }
        internal virtual void RenderStart() { }

        internal void Begin()
        {
            if (started) return;
            started = true;
            Startup();
            onStart?.Invoke();
        }

        /// <summary>One frame of a top-level tween.</summary>
        internal void Step(float dt)
        {
            if (!active || !playing || complete) return;
            if (DOTween.useSafeMode && target is UnityEngine.Object uo && uo == null) { this.Kill(); return; }
            dt *= timeScale;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            Begin();
            GotoFull(FullPosition + dt, true);
        }

        /// <summary>Moves to a time after the delay (loops included), going only forward.</summary>
        internal void GotoFull(float full, bool callbacks)
        {
            if (!active) return;
            if (full < 0f) full = 0f;
            if (duration <= 0f || (loops >= 0 && full >= duration * loops))
            {
                int total = loops < 0 ? 1 : Math.Max(loops, 1);
                while (completedLoops < total - 1)
                {
                    Render(duration, callbacks);
                    onStepComplete?.Invoke();
                    completedLoops++;
                    RewindChildren();
                }
                _position = duration;
                Render(duration, callbacks);
                onUpdate?.Invoke();
                onStepComplete?.Invoke();
                complete = true;
                onComplete?.Invoke();
                if (parent == null && active)
                {
                    playing = false;
                    this.Kill();
                }
                return;
            }
            int targetLoop = (int)(full / duration);
            while (completedLoops < targetLoop)
            {
                Render(duration, callbacks);
                onStepComplete?.Invoke();
                completedLoops++;
                RewindChildren();
            }
            _position = full - completedLoops * duration;
            Render(_position, callbacks);
            onUpdate?.Invoke();
        }

        /// <summary>Back to the start: values of started tweens return to their start values.</summary>
        internal void Rewind()
        {
            complete = false;
            completedLoops = 0;
            _position = 0f;
            RewindChildren();
            if (started) RenderStart();
        }
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;
        internal float lookAhead = -1f;

        internal Tweener() { }

        internal override void Startup() => startup?.Invoke();

        internal override void RenderStart() => Render(0f, false);

        internal override void Render(float pos, bool callbacks)
        {
            float t = duration > 0f ? pos / duration : 1f;
            // An unset ease always becomes OutQuad here, while DOTween uses
            // DOTween.defaultEaseType, which starts as OutQuad but can be changed.
            apply?.Invoke(EaseMath.Evaluate(ease == Ease.Unset ? Ease.OutQuad : ease, t, overshoot));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> _items = new List<Item>();
        float _lastInsertTime;

        internal Sequence() { }

        void AddTween(float time, Tween t)
        {
            if (t == null) return;
            TweenManager.Remove(t);
            t.parent = this;
            _items.Add(new Item { time = time, tween = t });
            _lastInsertTime = time;
            duration = Math.Max(duration, time + t.FullDuration);
        }

        public Sequence Append(Tween t) { AddTween(duration, t); return this; }

        public Sequence Join(Tween t) { AddTween(_lastInsertTime, t); return this; }

        public Sequence Insert(float atPosition, Tween t) { AddTween(atPosition, t); return this; }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add(new Item { time = duration, callback = callback });
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Render(float pos, bool callbacks)
        {
            float p = pos;
            if (ease != Ease.Unset && ease != Ease.Linear && duration > 0f)
                p = EaseMath.Evaluate(ease, pos / duration, overshoot) * duration;
            // Items run in the order of their start times; items added at the same time keep their order.
            foreach (var item in Ordered())
            {
                if (p < item.time) continue;
                if (item.callback != null)
                {
                    if (item.fired) continue;
                    item.fired = true;
                    if (callbacks) item.callback();
                }
                else
                {
                    var c = item.tween;
                    if (c.complete || !c.active) continue;
                    float local = p - item.time;
                    // At the sequence's end every child reaches its own end: (time + length) - time can fall short in floats.
                    if (pos >= duration && c.loops >= 0) local = c.FullDuration;
                    if (local < c.delay) continue;
                    c.Begin();
                    c.GotoFull(Math.Min(local - c.delay, c.FullDuration - c.delay), callbacks);
                }
            }
        }

        internal override void RewindChildren()
        {
            var ordered = Ordered();
            for (int i = ordered.Count - 1; i >= 0; i--)
            {
                var item = ordered[i];
                item.fired = false;
                item.tween?.Rewind();
            }
        }

        List<Item> Ordered()
        {
            var list = new List<Item>(_items);
            // Stable sort by start time.
            for (int i = 1; i < list.Count; i++)
            {
                var x = list[i];
                int j = i - 1;
                while (j >= 0 && list[j].time > x.time) { list[j + 1] = list[j]; j--; }
                list[j + 1] = x;
            }
            return list;
        }

        internal void KillChildren()
        {
            foreach (var item in _items)
                if (item.tween != null && item.tween.active) item.tween.Kill();
        }
    }
}
