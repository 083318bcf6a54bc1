// Stand-in for the engine's JsonUtility, handed on to Newtonsoft.Json with the engine's rules: public and [SerializeField]
// fields (not [NonSerialized], static or readonly), no properties, no dictionaries, enums as numbers, [FormerlySerializedAs]
// names accepted on reading. A field holding an engine object is written as {"instanceID": n}; on reading, a string is taken
// as a Resources path (so JSON assets under Resources can point at one another) and an instanceID as a live object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;

namespace UnityEngine
{
    /// <summary>Called by JsonUtility, Resources and Instantiate around (de)serializing an object's fields.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
        };

        // Resources assets are read with the asset serializer's wider rules: also the fields that the Odin plug-in stores
        // ([OdinSerialize] ones of any type, dictionaries included), and "$type" names (full name, no assembly) on nested objects.
        static readonly JsonSerializerSettings s_AssetSettings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(true),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new TypeNameBinder(),
        };

        internal static void OverwriteAsset(string json, object target)
        {
            JsonConvert.PopulateObject(json, target, s_AssetSettings);
            FillAssetDefaults(target, 0);
        }

        // Like the engine's asset loading: a serialized string, array, list or serializable class that the data leaves out
        // is never null (strings empty, collections empty, classes made), to the engine's nesting depth.
        static void FillAssetDefaults(object target, int depth)
        {
            if (target == null || depth > 7) return;
            for (var t = target.GetType(); t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f, false)) continue;
                    var ft = f.FieldType;
                    var value = f.GetValue(target);
                    if (value == null)
                    {
                        if (ft == typeof(string)) value = "";
                        else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                        else if (IsPlainSerializable(ft) && !ft.IsValueType)
                            value = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                                ? Activator.CreateInstance(ft, true) : FormatterServices.GetUninitializedObject(ft);
                        else continue;
                        f.SetValue(target, value);
                    }
                    if (IsPlainSerializable(ft))
                    {
                        FillAssetDefaults(value, depth + 1);
                        if (ft.IsValueType) f.SetValue(target, value);
                    }
                    else if (value is System.Collections.IList list && ft != typeof(string))
                    {
                        var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : null;
                        if (et == null || !IsPlainSerializable(et)) continue;
                        for (int i = 0; i < list.Count; i++)
                        {
                            var item = list[i];
                            if (item == null) continue;
                            FillAssetDefaults(item, depth + 1);
                            if (et.IsValueType) list[i] = item;
                        }
                    }
                }
            }
        }

        static bool IsPlainSerializable(Type t) =>
            t.IsSerializable && !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsAbstract && !t.IsInterface && t != typeof(string)
            && !typeof(Object).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"))
            && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        sealed class TypeNameBinder : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName) =>
                (assemblyName == null ? null : Type.GetType(typeName + ", " + assemblyName)) ?? Resources.FindType(typeName)
                ?? throw new JsonSerializationException($"Type '{typeName}' not found.");
            public void BindToName(Type serializedType, out string assemblyName, out string typeName) { assemblyName = null; typeName = serializedType.FullName; }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Any value goes through Newtonsoft as is, so a top-level array or primitive comes out
            // as JSON, while Unity gives "{}" for these. A null string or serializable class field
            // is written as null here, while Unity writes "" or an instance with default fields.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsValueType) return JsonConvert.DeserializeObject(json, type, s_Settings);
            // A MonoBehaviour or ScriptableObject type is simply created and filled here, while
            // Unity's FromJson rejects these types and needs FromJsonOverwrite instead.
            var obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            JsonConvert.PopulateObject(json, obj, s_Settings);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }

        // ---- rules ----
        internal static bool IsSerializedField(FieldInfo f, bool asset)
        {
            if (f.IsStatic || f.IsLiteral) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (asset && f.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute")) return true;
            if (f.IsNotSerialized || f.IsInitOnly) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !f.IsDefined(typeof(SerializeReference), true)) return false;
            var t = f.FieldType;
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(Dictionary<,>) || def == typeof(HashSet<>) || def == typeof(Queue<>) || def == typeof(Stack<>)) return false;
            }
            if (t.IsArray && t.GetArrayRank() > 1) return false;
            // A field whose class lacks [Serializable] still passes here, and so do nested lists
            // and jagged arrays, while Unity's serializer skips all of these.
            return true;
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        sealed class EngineContractResolver : DefaultContractResolver
        {
            readonly bool m_Asset;
            public EngineContractResolver(bool asset = false) { m_Asset = asset; }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
                    if (t.Namespace == null || !t.Namespace.StartsWith("System")) chain.Insert(0, t);
                return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => IsSerializedField(f, m_Asset)).Cast<MemberInfo>().ToList();
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var props = new List<JsonProperty>();
                foreach (var m in GetSerializableMembers(type))
                {
                    var p = CreateProperty(m, memberSerialization);
                    props.Add(p);
                    foreach (FormerlySerializedAsAttribute old in m.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), true))
                    {
                        if (props.Any(x => x.PropertyName == old.oldName)) continue;
                        var alias = CreateProperty(m, memberSerialization);
                        alias.PropertyName = old.oldName;
                        alias.Readable = false;
                        props.Add(alias);
                    }
                }
                return props;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                var t = ((FieldInfo)member).FieldType;
                if (typeof(Object).IsAssignableFrom(t)) p.Converter = ObjectReferenceConverter.Instance;
                else if (t.IsArray && typeof(Object).IsAssignableFrom(t.GetElementType())) p.ItemConverter = ObjectReferenceConverter.Instance;
                else if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                         && typeof(Object).IsAssignableFrom(t.GetGenericArguments().Last()))
                    p.ItemConverter = ObjectReferenceConverter.Instance;
                return p;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Engine objects and the game's serializable classes are plain field bags, whatever interfaces they implement.
                JsonContract contract;
                if (!objectType.IsPrimitive && !objectType.IsArray && !objectType.IsEnum && objectType != typeof(string)
                    && (typeof(Object).IsAssignableFrom(objectType) || (objectType.IsSerializable && (objectType.Namespace == null || !objectType.Namespace.StartsWith("System")))))
                {
                    var oc = CreateObjectContract(objectType);
                    // Like the engine, an object whose class has no parameterless constructor is made without one.
                    if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(Type.EmptyTypes) == null)
                    {
                        var hidden = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                        oc.DefaultCreator = hidden != null ? () => hidden.Invoke(null) : () => FormatterServices.GetUninitializedObject(objectType);
                        oc.DefaultCreatorNonPublic = false;
                    }
                    contract = oc;
                }
                else
                    contract = base.CreateContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }
        }

        sealed class ObjectReferenceConverter : JsonConverter
        {
            public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.String) return Resources.Load((string)token, objectType);
                if (token.Type == JTokenType.Object && token["instanceID"] != null)
                {
                    int id = (int)token["instanceID"];
                    return id == 0 ? null : World.FindByInstanceID(id, objectType) ?? Resources.FindLoaded(id);
                }
                return null;
            }
        }
    }
}
