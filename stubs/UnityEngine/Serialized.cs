// Stand-in for the Unity engine's serialization (no public class in Unity): what Instantiate copies, the defaults
// a new component's serialized fields get, and ScriptableObjects read from JSON (Resources).
// Fields of the game's classes are serialized as the engine does: public (not readonly, not [NonSerialized]) or
// [SerializeField], of a serializable type (primitives, enums, strings, engine objects, [Serializable] classes and
// structs, arrays and List<T> of those). Fields declared by the stand-in components themselves (this assembly) are
// all copied except [NonSerialized] ones, since the engine serializes its built-in components' state.
// When copied: references to objects inside the copied tree point at the copies; others are kept; delegates
// (runtime listeners) are not copied; nested objects, arrays, lists and dictionaries are copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serialized
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The fields a copy carries over, base classes included; the engine's own bookkeeping in Object,
        /// Component, Behaviour, MonoBehaviour, ScriptableObject and Transform is not among them.</summary>
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found)) return found;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object)
                 && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                 && t != typeof(ScriptableObject) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (t.Assembly == engine) { list.Add(f); continue; }
                    bool marked = f.IsPublic ? !f.IsInitOnly : f.IsDefined(typeof(SerializeField), false);
                    if (marked && IsSerializable(f.FieldType)) list.Add(f);
                }
            }
            found = list.ToArray();
            fieldCache[type] = found;
            return found;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        static bool IsElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsSealed && t.Assembly != engine) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            return IsSerializableClass(t);
        }

        /// <summary>[Serializable] types of the game (not the library's own, such as Dictionary), and the engine's.</summary>
        static bool IsSerializableClass(Type t)
        {
            if (t.Assembly == engine) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        // ---- Instantiate ----

        internal static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject root = CopyObject(source, null, map, pairs);
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, map, 0);
            return root;
        }

        static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject g = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            g.tag = source.tag;
            g.layer = source.layer;
            if (!source.activeSelf) g.SetActive(false);
            map[source] = g;
            map[source.transform] = g.transform;
            g.transform.CopyLocal(source.transform);
            pairs.Add((source.transform, g.transform));
            if (parent != null) g.transform.SetParent(parent, false);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component copy = g.AddRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children) CopyObject(child.gameObject, g.transform, map, pairs);
            return g;
        }

        /// <summary>A copy of an asset that is not a GameObject (Material, ScriptableObject ...).</summary>
        internal static Object CopyAsset(Object source)
        {
            if (source is ScriptableObject) return ScriptableObject.Create(source.GetType(), so => CopyFields(source, so, null, 0));
            Object copy = (Object)New(source.GetType());
            CopyFields(source, copy, null, 0);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (v is Delegate) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || depth > 10) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in list)
                {
                    if (!(e is Delegate)) nl.Add(CopyValue(e, map, depth + 1));
                }
                return nl;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return nd;
            }
            if (t.IsValueType)
            {
                CopyFields(v, v, map, depth + 1);   // v is already a boxed copy
                return v;
            }
            if (IsSerializableClass(t))
            {
                object copy = New(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            // another library's class (HashSet, Queue ...): a copy through its copying constructor, if it has one
            ConstructorInfo ctor = t.GetConstructor(new[] { t });
            foreach (ConstructorInfo ci in t.GetConstructors())
            {
                ParameterInfo[] ps = ci.GetParameters();
                if (ctor == null && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(t) && ps[0].ParameterType != typeof(object)) ctor = ci;
            }
            return ctor != null ? ctor.Invoke(new[] { v }) : v;
        }

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- defaults ----

        /// <summary>As the engine does for scene objects: a null serialized string becomes "", a null array or list
        /// an empty one, a null serializable class a new instance (to 7 levels, the engine's limit).</summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == engine || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    v = Activator.CreateInstance(t, true);
                    if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(List<>)) FillDefaults(v, depth + 1);
                }
                if (v != null) f.SetValue(target, v);
            }
        }

        // ---- JSON ----

        /// <summary>Sets target's members from a JSON object: public fields and properties with setters, and
        /// [SerializeField] fields (base classes included); names matched exactly, then ignoring case.</summary>
        internal static void Populate(object target, JsonElement json)
        {
            if (json.ValueKind != JsonValueKind.Object) return;
            Type type = target.GetType();
            foreach (JsonProperty p in json.EnumerateObject())
            {
                MemberInfo m = Member(type, p.Name, false) ?? Member(type, p.Name, true);
                if (m is FieldInfo f) f.SetValue(target, FromJson(p.Value, f.FieldType));
                else if (m is PropertyInfo pi) pi.SetValue(target, FromJson(p.Value, pi.PropertyType));
            }
        }

        static MemberInfo Member(Type type, string name, bool ignoreCase)
        {
            StringComparison cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (string.Equals(f.Name, name, cmp) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return f;
                }
                foreach (PropertyInfo p in t.GetProperties(Declared))
                {
                    if (string.Equals(p.Name, name, cmp) && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0) return p;
                }
            }
            return null;
        }

        internal static object FromJson(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t.IsEnum)
            {
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            }
            if (t == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.String) return bool.Parse(e.GetString());
                return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                object n = e.ValueKind == JsonValueKind.String ? e.GetString() : e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                return Convert.ChangeType(n, t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return e.ValueKind == JsonValueKind.String ? Resources.Load(e.GetString(), t) : null;
            }
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                Array a = Array.CreateInstance(et, e.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray()) a.SetValue(FromJson(item, et), i++);
                return a;
            }
            if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
            {
                Type et = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in e.EnumerateArray()) list.Add(FromJson(item, et));
                return list;
            }
            object obj = New(t);
            FillDefaults(obj);
            Populate(obj, e);
            return obj;
        }
    }
}
