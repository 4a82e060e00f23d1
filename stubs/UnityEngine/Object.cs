// Stand-in for the Unity engine: Object (destroyed reads as null), Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        internal bool Destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";

        internal static bool IsNull(Object o) => o is null || o.Destroyed;
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent is null) go.KeepOnLoad = true;
            else Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.Scene)
            {
                if (go.Destroyed || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.Components)
                    if (c is T t && !c.Destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        // Deep copy of a GameObject tree (or the tree of a component), as the engine's Instantiate does.
        static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                // Any other object is copied shallowly, so its array, list and class fields stay
                // shared with the original; Unity's Instantiate of such an object copies its
                // serialized data instead.
                Object copy = (Object)original.MemberwiseClone();
                copy.Destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<Component>();
            Engine.Suspend();
            try
            {
                GameObject root = CopyTree(source, map, pairs);
                foreach (Component c in pairs) Serializer.CopyFields(c, map[c], map);
                root.name = source.name + "(Clone)";
                if (!IsNull(parent)) root.transform.SetParent(parent, false);
                if (place) root.transform.SetPositionAndRotation(position, rotation);
                return map[original];
            }
            finally
            {
                Engine.Resume();
            }
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<Component> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActiveRaw(source.activeSelf);
            map[source] = go;
            foreach (Component c in source.Components)
            {
                if (c.Destroyed) continue;
                map[c] = c is Transform ? go.transform : go.AddComponentInternal(c.GetType(), false);
                pairs.Add(c);
            }
            foreach (Transform child in source.transform.Children)
                CopyTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }
    }

    // Copies serialized fields (public or [SerializeField]; not static, readonly or [NonSerialized]) the engine's way.
    internal static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        f.SetValue(target, Copy(f.GetValue(source), map));
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            bool system = t.Namespace != null && t.Namespace.StartsWith("System");
            return !system && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field of a [Serializable] class type stays null in a copy here; Unity's
                // serializer keeps no null for such fields and gives a new default instance
                // instead.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return value;
                case UnityEventBase e: return e.CloneWith(map);
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(Copy(item, map));
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))) return value;
            object clone = Activator.CreateInstance(t, true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
