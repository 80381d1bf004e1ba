// Stand-in for the engine's Instantiate: copies an object tree with its components and serialized field values, references into the tree remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly StubAssembly = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject rootSrc = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (rootSrc == null)
            {
                var copy = (Object)CreateInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            EngineHost.BeginDefer();
            try
            {
                var pairs = new List<(Component src, Component dst)>();
                var root = CloneTree(rootSrc, null, map, pairs);
                root.name = rootSrc.name + "(Clone)";
                foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
                var rt = root.m_Transform;
                bool srcNested = rootSrc.m_Transform.m_Parent != null;
                if (position != null)
                {
                    if (parent != null) rt.SetParent(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (parent == null || worldStays)
                {
                    // the clone starts where the original is in the world
                    if (srcNested) { rt.position = rootSrc.m_Transform.position; rt.rotation = rootSrc.m_Transform.rotation; rt.localScale = rootSrc.m_Transform.lossyScale; }
                    if (parent != null) rt.SetParent(parent, true);
                }
                else rt.SetParent(parent, false);
                EngineHost.RefreshTree(root);
            }
            finally { EngineHost.EndDefer(); }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, false, src.m_Transform is RectTransform);
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            var t = go.m_Transform;
            t.m_LocalPosition = src.m_Transform.m_LocalPosition;
            t.m_LocalRotation = src.m_Transform.m_LocalRotation;
            t.m_LocalScale = src.m_Transform.m_LocalScale;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            map[src.m_Transform] = t;
            if (src.m_Transform is RectTransform) pairs.Add((src.m_Transform, t));
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component.s_PendingOwner = go;
                var n = (Component)CreateInstance(c.GetType());
                Component.s_PendingOwner = null;
                n.m_GameObject = go;
                go.m_Components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
                EngineHost.ComponentAdded(n);
            }
            foreach (var ch in src.m_Transform.m_Children)
                if (!ch.m_Destroyed) CloneTree(ch.m_GameObject, t, map, pairs);
            return go;
        }

        static object CreateInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // Game types: the fields the engine serializes (public or [SerializeField], not [NonSerialized], of a serializable type).
        // The stand-ins' own types: all their fields, since they stand for the engine's native state.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Transform) || t == typeof(MonoBehaviour)) continue;
                bool stub = t.Assembly == StubAssembly;
                foreach (var f in t.GetFields(Fields))
                {
                    if (t == typeof(Behaviour) && f.Name != "m_Enabled") continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!stub && !Serialized(f)) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map, depth + 1));
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return SerializableType(f.FieldType);
        }

        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();
        static bool SerializableType(Type t)
        {
            lock (s_Serializable)
            {
                if (s_Serializable.TryGetValue(t, out var r)) return r;
                s_Serializable[t] = false;
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) r = true;
                else if (typeof(Object).IsAssignableFrom(t)) r = true;
                else if (t.IsArray) r = t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) r = SerializableType(t.GetGenericArguments()[0]);
                else if (t.IsInterface || t.IsAbstract || t == typeof(object) || typeof(Delegate).IsAssignableFrom(t)) r = false;
                else if (t.Assembly == StubAssembly) r = true;
                else r = t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t));
                return s_Serializable[t] = r;
            }
        }

        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();
        static bool PlainValue(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            lock (s_Plain)
            {
                if (s_Plain.TryGetValue(t, out var r)) return r;
                s_Plain[t] = true;
                r = true;
                for (var bt = t; bt != null && bt != typeof(ValueType); bt = bt.BaseType)
                    foreach (var f in bt.GetFields(Fields))
                        if (!PlainValue(f.FieldType) && !(f.FieldType.IsValueType && PlainValue(f.FieldType))) { r = false; break; }
                return s_Plain[t] = r;
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Delegate d:
                    if (d.Target is Object target && map.TryGetValue(target, out var mt) && d.GetInvocationList().Length == 1)
                        return Delegate.CreateDelegate(d.GetType(), mt, d.Method, false) ?? d;
                    return d;
            }
            var t = v.GetType();
            if (t.IsValueType && PlainValue(t)) return v;
            if (depth > 8) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) nl.Add(Copy(x, map, depth + 1));
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) nd[Copy(e.Key, map, depth + 1)] = Copy(e.Value, map, depth + 1);
                return nd;
            }
            if (t.IsValueType || SerializableType(t) && !t.IsAbstract)
            {
                object n = t.IsValueType ? v : CreateInstance(t);
                if (t.IsValueType) { CopyFieldsBoxed(v, ref n, map, depth); return n; }
                CopyFields(v, n, map, depth);
                return n;
            }
            return v;
        }

        static void CopyFieldsBoxed(object src, ref object boxed, Dictionary<Object, Object> map, int depth)
        {
            var t = src.GetType();
            bool stub = t.Assembly == StubAssembly;
            foreach (var f in t.GetFields(Fields))
            {
                if (!stub && !Serialized(f) && !f.FieldType.IsValueType) continue;
                f.SetValue(boxed, Copy(f.GetValue(src), map, depth + 1));
            }
        }
    }
}
