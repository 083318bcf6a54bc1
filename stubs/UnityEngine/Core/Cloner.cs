// Stand-in for the engine's Instantiate: copies a GameObject hierarchy and its components the way the engine's serializer does.
// Game scripts: a fresh instance (constructor and field initialisers run) gets the serialized fields (public or [SerializeField]/
// [SerializeReference]/[OdinSerialize], not [NonSerialized], not readonly) of the original. Engine and plug-in stand-ins: every field.
// References to objects inside the copied hierarchy are pointed at their copies; arrays, lists, dictionaries and
// [Serializable] classes are copied (up to 10 levels), UnityEvents keep only their persistent listeners (retargeted into the clone), delegates are not copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var created = new List<GameObject>();
            var root = CloneTree(srcGo, map, pairs, created);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            root.m_Name = srcGo.m_Name + "(Clone)";

            Transform rt = root.m_Transform, st = srcGo.m_Transform;
            Vector3 wp = st.position; Quaternion wr = st.rotation;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
            }
            foreach (var g in created)
            {
                World.Objects.Add(g);
                g.m_Scene = parent != null ? parent.m_GameObject.m_Scene : SceneManagement.SceneManager.TargetScene;
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                rt.position = wp;
                rt.rotation = wr;
            }
            World.Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs, List<GameObject> created)
        {
            var go = new GameObject(src.m_Name, src.m_Transform is RectTransform, false);
            created.Add(go);
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Transform.CopyLocalFrom(src.m_Transform);
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var cc = (Component)NewInstance(c.GetType());
                cc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(cc);
                World.RegisterComponent(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                var cg = CloneTree(child.m_GameObject, map, pairs, created);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)NewInstance(original.GetType());
            CopyFields(original, copy, new Dictionary<Object, Object> { [original] = copy });
            copy.m_Name = original.m_Name + "(Clone)";
            if (copy is ScriptableObject so) so.Wake();
            return copy;
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return FormatterServices.GetUninitializedObject(t);
            return Activator.CreateInstance(t, true);
        }

        static bool IsBaseType(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject);

        static FieldInfo[] CopiedFields(Type type)
        {
            if (s_FieldCache.TryGetValue(type, out var list)) return list;
            var result = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsBaseType(t) || (t.Namespace != null && t.Namespace.StartsWith("System"))) continue;
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (var f in t.GetFields(Fields))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !IsSerialized(f)) continue;
                    result.Add(f);
                }
            }
            return s_FieldCache[type] = result.ToArray();
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            bool odin = f.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute");
            bool reference = f.IsDefined(typeof(SerializeReference), true);
            if (!f.IsPublic && !odin && !reference && !f.IsDefined(typeof(SerializeField), true)) return false;
            return odin || reference || IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            // Jagged arrays and lists of lists pass this test, so they are copied into the clone.
            // Unity's serializer skips such nested containers, so in Unity the clone would keep
            // the field's initial value.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Assembly == s_EngineAssembly) return t.IsValueType || t.IsSerializable;
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in CopiedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the clone. Unity instead gives a null field of a
            // [Serializable] class type that lacks [SerializeReference] a new default instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type) return v;
            if (v is UnityEventBase ev) return ev.CloneFor(map);
            if (depth >= 10) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var src = (IDictionary)v;
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in src) nd[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return nd;
            }
            if (t.Assembly == s_EngineAssembly && t.IsValueType) return v;
            if (t.IsSerializable && (t.Namespace == null || !t.Namespace.StartsWith("System")))
            {
                // The copy takes the value's runtime type, and each occurrence is copied on its
                // own. A subclass instance in a plain field stays a subclass here, where Unity's
                // serializer rebuilds it as the declared field type. Two [SerializeReference]
                // fields that share one object get separate copies here, where Unity keeps them
                // shared.
                var copy = NewInstance(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}
