// Stand-in for the engine's coroutine scheduler and yield instructions: runs IEnumerator routines on the frame loop, plus Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float WaitUntilTime;
        internal int LastFrame;
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
        public override void Reset() { m_Until = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress => m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            m_Progress = 1f;
            m_IsDone = true;
            var c = m_Completed;
            m_Completed = null;
            c?.Invoke(this);
        }
    }

    internal static class Scheduler
    {
        enum Phase { Update, Fixed, EndOfFrame }

        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        sealed class InvokeEntry { public MonoBehaviour Owner; public string Name; public float Due; public float Rate; }
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { Owner = owner, Root = routine, MethodName = methodName, LastFrame = Time.frameCount };
            c.Stack.Push(routine);
            s_Running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_Running.ToArray())
                if (c.Owner == (object)owner && !c.Done && match(c)) { c.Done = true; s_Running.Remove(c); }
        }

        static void Advance(Coroutine c)
        {
            c.Waiting = null;
            while (!c.Done)
            {
                if (c.Stack.Count == 0) { Finish(c); return; }
                var top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.Done) return;
                if (!moved) { c.Stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case null: return;
                    case WaitForSeconds w: c.Waiting = w; c.WaitUntilTime = Time.time + w.m_Seconds; return;
                    case Coroutine _:
                    case AsyncOperation _:
                    case WaitForEndOfFrame _:
                    case WaitForFixedUpdate _:
                        c.Waiting = y; return;
                    case IEnumerator nested:
                        c.Stack.Push(nested);
                        continue;
                    default: return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.Done = true;
            s_Running.Remove(c);
        }

        static void Resume(Phase phase)
        {
            foreach (var c in s_Running.ToArray())
            {
                if (c.Done) continue;
                if (!Object.IsAlive(c.Owner) || !c.Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                bool ready;
                switch (c.Waiting)
                {
                    case WaitForEndOfFrame _: ready = phase == Phase.EndOfFrame; break;
                    case WaitForFixedUpdate _: ready = phase == Phase.Fixed; break;
                    case WaitForSeconds _: ready = phase == Phase.Update && c.LastFrame < Time.frameCount && Time.time >= c.WaitUntilTime; break;
                    case Coroutine other: ready = phase == Phase.Update && other.Done; break;
                    case AsyncOperation op: ready = phase == Phase.Update && op.isDone; break;
                    default: ready = phase == Phase.Update && c.LastFrame < Time.frameCount; break;
                }
                if (!ready) continue;
                c.LastFrame = Time.frameCount;
                Advance(c);
            }
        }

        internal static void ResumeUpdate() => Resume(Phase.Update);
        internal static void ResumeFixed() => Resume(Phase.Fixed);
        internal static void ResumeEndOfFrame() => Resume(Phase.EndOfFrame);

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Name = name, Due = Time.time + time, Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name) =>
            s_Invokes.RemoveAll(e => e.Owner == (object)owner && (name == null || e.Name == name));

        internal static bool IsInvoking(MonoBehaviour owner, string name) =>
            s_Invokes.Any(e => e.Owner == (object)owner && (name == null || e.Name == name));

        internal static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (!Object.IsAlive(e.Owner)) { s_Invokes.Remove(e); continue; }
                if (e.Due > Time.time) continue;
                if (e.Rate > 0f) e.Due += e.Rate; else s_Invokes.Remove(e);
                var m = World.FindMethod(e.Owner.GetType(), e.Name, 0);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {e.Owner.GetType().Name}.{e.Name} couldn't be called."); continue; }
                World.Call(e.Owner, m);
            }
        }

        internal static void Reset()
        {
            s_Running.Clear();
            s_Invokes.Clear();
        }
    }
}
