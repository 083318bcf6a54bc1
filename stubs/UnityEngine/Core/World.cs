// Stand-in for the engine's object registry and message dispatch: tracks live objects, runs Awake/OnEnable/Start/OnDisable/OnDestroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
        static int s_Suspend;
        static readonly List<GameObject> s_Deferred = new List<GameObject>();

        // ---- message lookup ----
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, OnDisable, OnDestroy, OnApplicationQuit;
            public MethodInfo Update, LateUpdate, FixedUpdate;
        }
        static readonly Dictionary<Type, Messages> s_MessageCache = new Dictionary<Type, Messages>();

        internal static Messages MessagesOf(Type type)
        {
            if (s_MessageCache.TryGetValue(type, out var m)) return m;
            m = new Messages
            {
                Awake = FindMethod(type, "Awake", 0), OnEnable = FindMethod(type, "OnEnable", 0), Start = FindMethod(type, "Start", 0),
                OnDisable = FindMethod(type, "OnDisable", 0), OnDestroy = FindMethod(type, "OnDestroy", 0),
                OnApplicationQuit = FindMethod(type, "OnApplicationQuit", 0),
                Update = FindMethod(type, "Update", 0), LateUpdate = FindMethod(type, "LateUpdate", 0), FixedUpdate = FindMethod(type, "FixedUpdate", 0),
            };
            s_MessageCache[type] = m;
            return m;
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == argCount && !mi.IsGenericMethodDefinition);
                if (m != null) return m;
            }
            return null;
        }

        internal static object Call(object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        static void CallStart(MonoBehaviour mb)
        {
            var m = mb.m_Messages.Start;
            if (m == null) return;
            if (Call(mb, m) is IEnumerator routine && mb.isActiveAndEnabled)
                Scheduler.Start(mb, routine, null);
        }

        // ---- registration ----
        internal static void Register(GameObject go)
        {
            MainThreadContext.Install();
            go.m_Scene = SceneManager.TargetScene;
            Objects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.m_Messages = MessagesOf(mb.GetType());
                Behaviours.Add(mb);
            }
        }

        internal static Object FindByInstanceID(int id, Type type)
        {
            foreach (var g in Objects)
            {
                if (g.GetInstanceID() == id) return type.IsInstanceOfType(g) ? g : null;
                foreach (var c in g.m_Components) if (c.GetInstanceID() == id) return type.IsInstanceOfType(c) ? c : null;
            }
            return null;
        }

        internal static IEnumerable<GameObject> ActiveObjects() => Objects.Where(g => !g.m_Destroyed && g.activeInHierarchy).ToList();

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            // Lazy: a single find stops at the first match (the callers copy the results before the world changes).
            // Not the objects marked DontSave (here: also what they hold, as the host keeps its prefab templates, assets to
            // the engine, under such a holder).
            var gos = Objects.Where(g => !g.m_Destroyed && (includeInactive || g.activeInHierarchy) && (g.transform.root.gameObject.hideFlags & HideFlags.DontSave) != HideFlags.DontSave);
            if (type.IsAssignableFrom(typeof(GameObject))) return gos.Cast<Object>();
            return gos.SelectMany(g => g.Live(type)).Cast<Object>();
        }

        // ---- life cycle ----
        internal static void Refresh(GameObject go, bool recurse = true)
        {
            if (go.m_Destroyed || go.m_Transform == null) return;
            if (s_Suspend > 0) { if (!s_Deferred.Contains(go)) s_Deferred.Add(go); return; }
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                bool active = go.activeInHierarchy;
                if (active && !mb.m_Awoken)
                {
                    mb.m_Awoken = true;
                    Call(mb, mb.m_Messages.Awake);
                    if (mb.m_Destroyed) continue;
                    active = go.activeInHierarchy;
                }
                bool should = active && mb.m_Enabled;
                if (should && !mb.m_EnabledCalled)
                {
                    mb.m_EnabledCalled = true;
                    Call(mb, mb.m_Messages.OnEnable);
                    if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; s_StartQueue.Add(mb); }
                }
                else if (!should && mb.m_EnabledCalled)
                {
                    mb.m_EnabledCalled = false;
                    Call(mb, mb.m_Messages.OnDisable);
                }
                if (!active) Scheduler.Stop(mb, r => true);
            }
            if (recurse)
                foreach (var child in go.m_Transform.m_Children.ToArray())
                    Refresh(child.m_GameObject, true);
        }

        // Holds back Awake/OnEnable while a whole scene (or clone) is being put together, as the engine does.
        internal static void Suspend() => s_Suspend++;
        internal static void Resume()
        {
            if (--s_Suspend > 0) return;
            var list = s_Deferred.ToList();
            s_Deferred.Clear();
            foreach (var go in list) Refresh(go, true);
        }

        internal static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    CallStart(mb);
                }
            }
        }

        internal static void RunMessage(Func<World.Messages, MethodInfo> pick)
        {
            // Behaviours get each message in the order they were registered; Unity's Script
            // Execution Order settings are not applied here.
            foreach (var mb in Behaviours.ToArray())
            {
                var m = pick(mb.m_Messages);
                if (m == null || !mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled || mb.m_DestroyQueued || Going(mb.m_GameObject)) continue; // destroyed this frame: no more messages
                Call(mb, m);
            }
        }

        // The object or one above it is to be destroyed at the end of this frame, which takes the object with it.
        static bool Going(GameObject go)
        {
            for (var t = go.m_Transform; t != null; t = t.m_Parent)
                if (t.m_GameObject.m_DestroyQueued) return true;
            return false;
        }

        internal static void SendApplicationQuit()
        {
            foreach (var mb in Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Messages.OnApplicationQuit != null) Call(mb, mb.m_Messages.OnApplicationQuit);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f) { s_TimedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); return; }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void ProcessDestroyQueue()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
                if (s_TimedDestroy[i].Value <= Time.time)
                {
                    QueueDestroy(s_TimedDestroy[i].Key, 0f);
                    s_TimedDestroy.RemoveAt(i);
                }
            if (s_DestroyQueue.Count == 0) return;
            // The destroyed leave the object lists in one sweep (a removal each took over half of a rainy frame).
            s_Sweep = true;
            while (s_DestroyQueue.Count > 0)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            s_Sweep = false;
            Objects.RemoveAll(g => g.m_Destroyed);
            Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static bool s_Sweep;

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.m_GameObject?.m_Components.Remove(c);
                    break;
                case ScriptableObject so:
                    var m = MessagesOf(so.GetType());
                    Call(so, m.OnDisable);
                    Call(so, m.OnDestroy);
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_EnabledCalled) { mb.m_EnabledCalled = false; Call(mb, mb.m_Messages.OnDisable); }
                if (mb.m_Awoken) Call(mb, mb.m_Messages.OnDestroy);
                Scheduler.Stop(mb, r => true);
                Scheduler.CancelInvoke(mb, null);
                if (!s_Sweep) Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_EnabledCalled) { mb.m_EnabledCalled = false; Call(mb, mb.m_Messages.OnDisable); }
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToArray()) DestroyComponent(c);
                g.m_Destroyed = true;
                if (!s_Sweep) Objects.Remove(g);
            }
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var c in go.m_Transform.m_Children) Collect(c.m_GameObject, into);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (var g in all) g.m_Scene = SceneManager.DontDestroyScene;
        }

        internal static void SetSceneRecursive(GameObject root, Scene scene)
        {
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (var g in all) g.m_Scene = scene;
        }

        // Destroys at once every object of the given scene (scene unload) — or every object when scene is null.
        internal static void DestroyScene(Scene? scene)
        {
            // The roots go last made first, so a scene's later objects (the HUD) go before the controllers they unsubscribe from.
            foreach (var go in Objects.Where(g => g.m_Transform.m_Parent == null && (scene == null || g.m_Scene == scene.Value)).Reverse().ToList())
                DestroyNow(go);
        }

        internal static void Reset()
        {
            s_Suspend = 0;
            s_Deferred.Clear();
            DestroyScene(null);
            Objects.Clear();
            Behaviours.Clear();
            s_StartQueue.Clear();
            s_DestroyQueue.Clear();
            s_TimedDestroy.Clear();
        }
    }
}
