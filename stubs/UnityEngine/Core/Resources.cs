// Stand-in for the engine's Resources, reading the folder "Resources" beside the running assembly (src/Resources is copied there).
// Convention: a path names a file without its extension, relative to that folder ('/' separated, case-insensitive).
//  - X.json holding {"$type": "Full.Type.Name", ...serialized fields...} is a ScriptableObject (or other engine object) of that
//    type, filled with JsonUtility's rules; without "$type" the asked-for type is used. A field that holds an engine object
//    may name another asset by its Resources path as a JSON string.
//  - .txt .tsv .csv .bytes .json .xml .html .yaml files load as TextAsset (a .json only when a TextAsset is asked for, or it has no "$type").
// An asset is loaded once; later loads return the same object (UnloadUnusedAssets keeps them: the game may still hold them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".tsv", ".csv", ".bytes", ".json", ".xml", ".html", ".htm", ".yaml" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static string s_Root;

        static string Root
        {
            get
            {
                if (s_Root != null) return s_Root;
                var dir = Path.GetDirectoryName(typeof(Resources).Assembly.Location);
                if (string.IsNullOrEmpty(dir)) dir = AppContext.BaseDirectory;
                var root = Path.Combine(dir, "Resources");
                if (!Directory.Exists(root)) root = Path.Combine(AppContext.BaseDirectory, "Resources");
                return s_Root = root;
            }
        }

        static IEnumerable<string> AllFiles() =>
            Directory.Exists(Root) ? Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")) : Enumerable.Empty<string>();

        static string KeyOf(string file) =>
            Path.ChangeExtension(Path.GetRelativePath(Root, file), null).Replace('\\', '/');

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = Normalize(path);
            foreach (var file in AllFiles().Where(f => string.Equals(KeyOf(f), key, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f))
            {
                var asset = LoadFile(file, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var key = Normalize(path);
            return AllFiles()
                .Where(f => key.Length == 0 || KeyOf(f).StartsWith(key + "/", StringComparison.OrdinalIgnoreCase) || string.Equals(KeyOf(f), key, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => KeyOf(f), StringComparer.OrdinalIgnoreCase)
                .Select(f => LoadFile(f, systemTypeInstance)).Where(a => a != null).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            r.Complete();
            return r;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void Reset() => s_Loaded.Clear();

        internal static Object FindLoaded(int instanceId) => s_Loaded.Values.FirstOrDefault(o => o.GetInstanceID() == instanceId);

        static Object LoadFile(string file, Type wanted)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string cacheKey = file + "|" + (wanted == typeof(TextAsset) ? "text" : "asset");
            if (s_Loaded.TryGetValue(cacheKey, out var cached)) return Object.IsAlive(cached) && wanted.IsInstanceOfType(cached) ? cached : null;

            Object result = null;
            bool typed = false;
            if (ext == ".json" && wanted != typeof(TextAsset)) result = LoadJsonAsset(file, wanted, out typed);
            if (result == null && !typed && s_TextExtensions.Contains(ext) && wanted.IsAssignableFrom(typeof(TextAsset)))
                result = new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            if (result != null) s_Loaded[cacheKey] = result;
            return result;
        }

        static Object LoadJsonAsset(string file, Type wanted, out bool typed)
        {
            typed = false;
            JObject json;
            try { json = JObject.Parse(File.ReadAllText(file)); }
            catch (Exception) { return null; }
            Type type = wanted;
            var typeName = (string)json["$type"];
            if (typeName != null)
            {
                typed = true;
                type = wanted.FullName == typeName ? wanted : FindType(typeName);
                if (type == null) { Debug.LogError($"Resources: type '{typeName}' of {file} not found."); return null; }
                json.Remove("$type");
            }
            else if (wanted == typeof(Object) || wanted.IsAbstract) return null;
            if (!wanted.IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;

            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(file);
            s_Loaded[file + "|asset"] = asset;   // lets assets that point at each other resolve
            JsonUtility.OverwriteAsset(json.ToString(), asset);
            if (asset is ScriptableObject so) so.Wake();
            return asset;
        }

        // Looks in the loaded assemblies, then in the ones they reference, then in the program's folder (the game's assembly may not be loaded yet).
        internal static Type FindType(string fullName)
        {
            var seen = new HashSet<string>();
            var queue = new Queue<System.Reflection.Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            for (int pass = 0; pass < 2; pass++)
            {
                while (queue.Count > 0)
                {
                    var asm = queue.Dequeue();
                    if (!seen.Add(asm.FullName)) continue;
                    var t = asm.GetType(fullName, false);
                    if (t != null) return t;
                    foreach (var r in asm.GetReferencedAssemblies())
                    {
                        if (seen.Contains(r.FullName)) continue;
                        try { queue.Enqueue(System.Reflection.Assembly.Load(r)); } catch (Exception) { seen.Add(r.FullName); }
                    }
                }
                foreach (var dll in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
                    try { queue.Enqueue(System.Reflection.Assembly.LoadFrom(dll)); } catch (Exception) { }
            }
            return null;
        }
    }
}
