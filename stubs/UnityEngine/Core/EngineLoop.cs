// Stand-in for the engine's player loop: the one entry (Step) that the host and the tests call to run a frame, and Reset.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Set once the game called Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Called every frame after the scripts' Update (other stand-ins, e.g. tweens, hook in here).</summary>
        public static event Action OnUpdate;
        /// <summary>Called every frame after the scripts' LateUpdate.</summary>
        public static event Action OnLateUpdate;

        /// <summary>
        /// Runs one frame of <paramref name="deltaSeconds"/> real seconds, in the engine's order: pending scene loads,
        /// Start, FixedUpdate (as many fixed steps as the scaled time allows), Update, queued async continuations, OnUpdate hooks, Invoke timers,
        /// coroutines, LateUpdate, OnLateUpdate hooks, end-of-frame coroutines, then the objects destroyed this frame.
        /// </summary>
        public static void Step(float deltaSeconds)
        {
            if (deltaSeconds < 0f) deltaSeconds = 0f;
            MainThreadContext.Install();
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = deltaSeconds;
            Time.s_UnscaledTime += deltaSeconds;
            Time.s_Realtime += deltaSeconds;
            Time.s_DeltaTime = deltaSeconds * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;

            SceneManager.ProcessPending();
            World.RunStarts();

            Time.s_InFixedStep = true;
            try
            {
                while (Time.fixedDeltaTime > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    World.RunMessage(m => m.FixedUpdate);
                    Scheduler.ResumeFixed();
                }
            }
            finally { Time.s_InFixedStep = false; }

            World.RunStarts();
            World.RunMessage(m => m.Update);
            MainThreadContext.Pump();
            Invoke(OnUpdate);
            Scheduler.RunInvokes();
            Scheduler.ResumeUpdate();
            World.RunStarts();
            World.RunMessage(m => m.LateUpdate);
            Invoke(OnLateUpdate);
            Scheduler.ResumeEndOfFrame();
            World.ProcessDestroyQueue();
        }

        static void Invoke(Action hooks)
        {
            if (hooks == null) return;
            foreach (Action h in hooks.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Empties the world for a fresh start: destroys every object (OnDisable/OnDestroy run), stops coroutines
        /// and timers, zeroes the clocks, unloads every scene and forgets the loaded Resources. Registered scene loaders and hooks are kept.</summary>
        public static void Reset()
        {
            World.Reset();
            Scheduler.Reset();
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            QuitRequested = false;
        }
    }
}
