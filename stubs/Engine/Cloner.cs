// Engine stand-in (not Unity): Instantiate's deep copy. The hierarchy and its components are copied;
// a script's serialized fields (public or [SerializeField]) are copied, with references into the
// copied hierarchy pointed at the copies, and its other fields keep their initial values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // An original that is neither a GameObject nor a Component, such as a
            // ScriptableObject, comes back as a fresh instance with only its name copied, whereas
            // Unity's Instantiate also copies its serialized fields.
            if (src == null) { var o = (Object)Activator.CreateInstance(original.GetType()); o.name = original.name; return o; }
            var map = new Dictionary<object, object>();
            bool was = Runtime.building;
            Runtime.building = true;
            GameObject copy;
            try
            {
                copy = CopyTree(src, map);
                copy.name = src.name + "(Clone)";
                foreach (var pair in map.ToList()) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, worldStays);
            }
            finally { Runtime.building = was; }
            if (!was && copy.activeInHierarchy) Runtime.WakeTree(copy);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, placeholder = src.placeholder, activeSelfFlag = src.activeSelfFlag };
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AddComponentInstance(n);
                Runtime.Created(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children.ToList())
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        /// <summary>
        /// As Unity's serializer leaves a new script: serialized arrays and lists empty rather than
        /// null, and serializable class fields made.
        /// </summary>
        internal static void SerializedDefaults(Component c)
        {
            if (c.GetType().Assembly == typeof(Object).Assembly) return;
            for (var t = c.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) != null || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    Type ft = f.FieldType;
                    if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft) && ft != typeof(string) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            for (var t = from.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engine) continue;
                    bool serialized = engine || (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), true);
                    if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) continue;
                    f.SetValue(to, Map(f.GetValue(from), map));
                }
        }

        static object Map(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                // Every UnityEvent field comes back as a new empty event, so listeners set in the
                // Inspector are lost, whereas Unity's Instantiate copies an event's persistent
                // listeners.
                case UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(Map(na.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var i in l) nl.Add(Map(i, map));
                    return nl;
                case IDictionary d:
                    var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry i in d) nd[i.Key] = i.Value;
                    return nd;
                default:
                    var t = v.GetType();
                    if (t.IsClass && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate)) return CopySerializable(v, map);
                    return v;
            }
        }

        /// <summary>A [Serializable] class is copied with its serialized fields, as Unity's serializer would.</summary>
        static object CopySerializable(object v, Dictionary<object, object> map)
        {
            var copy = Activator.CreateInstance(v.GetType(), true);
            for (var t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false))
                        f.SetValue(copy, Map(f.GetValue(v), map));
            return copy;
        }
    }
}
