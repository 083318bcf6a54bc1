// Stand-in for the engine's SceneManager: scenes are made by loaders the host registers by name (SceneManager.RegisterLoader).
// A load runs at the start of the next EngineLoop.Step: single mode destroys every object outside DontDestroyOnLoad first.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.SceneData Data => SceneManager.Data(m_Handle);

        public string name => Data?.Name;
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data?.Loaded ?? false;

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            // On a scene that is not loaded this returns an empty array, since Unload destroyed
            // its objects; Unity throws an ArgumentException for such a scene.
            return World.Objects.Where(g => !g.m_Destroyed && g.m_Transform.m_Parent == null && g.m_Scene.m_Handle == h).ToArray();
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public string Name; public int BuildIndex; public bool Loaded; }

        sealed class Pending { public string Name; public LoadSceneMode Mode; public AsyncOperation Op; }

        static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        static readonly List<string> s_BuildOrder = new List<string>();
        static readonly Dictionary<string, Action> s_Loaders = new Dictionary<string, Action>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        static readonly Dictionary<int, List<Transform>> s_RootOrder = new Dictionary<int, List<Transform>>();
        static int s_NextHandle;
        static Scene s_Active, s_Loading, s_DontDestroy;
        static bool s_Inited;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Host side: registers the code that builds the scene called <paramref name="name"/> (its root objects and
        /// their components). Its build index is the order of registration, starting at 0.</summary>
        public static void RegisterLoader(string name, Action loader)
        {
            if (!s_BuildOrder.Contains(name)) s_BuildOrder.Add(name);
            s_Loaders[name] = loader;
        }

        internal static SceneData Data(int handle) => s_Scenes.TryGetValue(handle, out var d) ? d : null;

        static void Init()
        {
            if (s_Inited) return;
            s_Inited = true;
            s_Active = NewScene("", -1);
            s_DontDestroy = NewScene("DontDestroyOnLoad", -1);
        }

        static Scene NewScene(string name, int buildIndex)
        {
            int h = ++s_NextHandle;
            s_Scenes[h] = new SceneData { Name = name, BuildIndex = buildIndex, Loaded = true };
            return new Scene(h);
        }

        // The scene that new objects go into: the one being loaded, else the active one.
        internal static Scene TargetScene { get { Init(); return s_Loading.m_Handle != 0 ? s_Loading : s_Active; } }
        internal static Scene DontDestroyScene { get { Init(); return s_DontDestroy; } }

        public static Scene GetActiveScene() { Init(); return s_Active; }

        static void SetActive(Scene scene)
        {
            var old = s_Active;
            s_Active = scene;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
        }

        static Scene GetSceneByName(string name)
        {
            foreach (var kv in s_Scenes) if (kv.Value.Loaded && kv.Value.Name == name) return new Scene(kv.Key);
            return default;
        }

        /// <summary>
        /// An index outside the registered loaders throws an ArgumentException here, before
        /// anything is queued; Unity logs an error instead, and its LoadSceneAsync returns null.
        /// </summary>
        static string NameOf(int buildIndex) =>
            buildIndex >= 0 && buildIndex < s_BuildOrder.Count ? s_BuildOrder[buildIndex] : throw new ArgumentException($"Scene with build index {buildIndex} is not registered.");

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Enqueue(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Enqueue(sceneName, mode);

        static AsyncOperation Enqueue(string name, LoadSceneMode mode)
        {
            Init();
            if (!s_Loaders.ContainsKey(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings (no loader registered).");
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add(new Pending { Name = name, Mode = mode, Op = op });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            Init();
            // This unloads at once and completes the operation before returning, and it accepts
            // the last loaded scene too, leaving it as the active scene when no other loaded scene
            // exists; Unity unloads over later frames and refuses to unload the last loaded scene.
            if (!scene.isLoaded || scene == s_DontDestroy) return null;
            var op = new AsyncOperation();
            Unload(scene);
            if (scene == s_Active)
            {
                var next = s_Scenes.Where(kv => kv.Value.Loaded && kv.Key != s_DontDestroy.m_Handle).Select(kv => new Scene(kv.Key)).FirstOrDefault();
                if (next.m_Handle != 0) SetActive(next);
            }
            op.Complete();
            return op;
        }

        static void Unload(Scene scene)
        {
            World.DestroyScene(scene);
            s_Scenes[scene.m_Handle].Loaded = false;
            s_RootOrder.Remove(scene.m_Handle);
            sceneUnloaded?.Invoke(scene);
        }

        // Runs the loads asked for since the last frame (called by EngineLoop.Step).
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                if (!p.Op.allowSceneActivation) { p.Op.m_Progress = 0.9f; return; }
                s_Pending.RemoveAt(0);
                Load(p.Name, p.Mode);
                p.Op.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var h in s_Scenes.Where(kv => kv.Value.Loaded && kv.Key != s_DontDestroy.m_Handle).Select(kv => kv.Key).ToList())
                    Unload(new Scene(h));
            }
            var scene = NewScene(name, s_BuildOrder.IndexOf(name));
            var oldActive = s_Active;
            if (mode == LoadSceneMode.Single) { s_Active = scene; Time.s_LevelLoadTime = Time.s_Time; }
            s_Loading = scene;
            World.Suspend();
            try { s_Loaders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_Loading = default;
                World.Resume();
            }
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(oldActive, scene);
        }

        // Sibling order of root objects, per scene.
        static List<Transform> Roots(Transform t)
        {
            int h = t.m_GameObject.m_Scene.m_Handle;
            if (!s_RootOrder.TryGetValue(h, out var list)) s_RootOrder[h] = list = new List<Transform>();
            list.RemoveAll(r => r.m_Destroyed || r.m_Parent != null || r.m_GameObject.m_Scene.m_Handle != h);
            foreach (var g in World.Objects)
                if (g.m_Transform.m_Parent == null && g.m_Scene.m_Handle == h && !g.m_Destroyed && !list.Contains(g.m_Transform)) list.Add(g.m_Transform);
            return list;
        }

        internal static int RootIndex(Transform t) => Roots(t).IndexOf(t);

        internal static void SetRootIndex(Transform t, int index)
        {
            var list = Roots(t);
            list.Remove(t);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), t);
        }

        internal static void Reset()
        {
            s_Pending.Clear();
            s_Scenes.Clear();
            s_RootOrder.Clear();
            s_Loading = default;
            s_Inited = false;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; // a new process: the last run's listeners are gone
            Init();
        }
    }
}
