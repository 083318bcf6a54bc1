// Stand-in for the engine's main-thread SynchronizationContext: continuations of the game's async methods are queued
// and run on the frame loop's thread once per frame (EngineLoop.Step, after Update), as in the engine.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        static readonly MainThreadContext s_Instance = new MainThreadContext();
        readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> m_Queue = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();
        int m_ThreadId = -1;

        // Installed on the calling thread unless that thread already has another context (e.g. a test runner's).
        internal static void Install()
        {
            var current = Current;
            if (current == s_Instance || current != null) return;
            s_Instance.m_ThreadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(s_Instance);
        }

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue(Tuple.Create(d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_ThreadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs what was queued before this call; what those callbacks queue runs next frame.
        internal static void Pump()
        {
            int n = s_Instance.m_Queue.Count;
            while (n-- > 0 && s_Instance.m_Queue.TryDequeue(out var item))
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
