// Stand-in for UnityEngine's MonoBehaviour: messages found by name (private too), Invoke, coroutines, SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        // lifecycle state kept by the engine loop
        internal bool m_Awoken, m_Started, m_EnabledState, m_OnDestroyCalled;

        public static void print(object message) => Debug.Log(message);

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // A rate above zero but not above 0.00001 logs an error and returns in this stub,
            // while Unity throws a UnityException with the same message.
            if (repeatRate <= 0.00001f && repeatRate != 0f) { Debug.LogError("Invoke repeat rate has to be larger than 0.00001F"); return; }
            EngineHost.AddInvoke(this, methodName, time, repeatRate);
        }
        public void CancelInvoke() => EngineHost.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => EngineHost.CancelInvokes(this, methodName);
        public bool IsInvoking() => EngineHost.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineHost.IsInvoking(this, methodName);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine logs an error and returns null in this stub, while Unity throws a
            // NullReferenceException.
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            return Coroutine.Start(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, value, typeof(IEnumerator));
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            IEnumerator e;
            try { e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
            if (e == null) return null;
            return Coroutine.Start(this, e, methodName);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var c in EngineHost.CoroutinesOf(this)) if (ReferenceEquals(c.m_Root, routine)) c.Stop();
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, this)) routine.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in EngineHost.CoroutinesOf(this)) if (c.m_MethodName == methodName) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost.CoroutinesOf(this)) c.Stop();
        }
    }

    // Finds and calls the engine's messages by name, as the engine does (any visibility, base classes included).
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo[] All(Type t, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((t, name), out var r)) return r;
                var list = new List<MethodInfo>();
                for (var bt = t; bt != null && bt != typeof(MonoBehaviour) && bt != typeof(Behaviour) && bt != typeof(Component) && bt != typeof(ScriptableObject) && bt != typeof(Object) && bt != typeof(object); bt = bt.BaseType)
                    foreach (var m in bt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition() || SameSig(x, m)))
                            list.Add(m);
                return cache[(t, name)] = list.ToArray();
            }
        }
        static bool SameSig(MethodInfo a, MethodInfo b) => a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));

        // a method taking nothing, or one parameter that can take the value
        internal static MethodInfo Find(Type t, string name, object value, Type returns = null)
        {
            MethodInfo none = null;
            foreach (var m in All(t, name))
            {
                if (returns != null && !returns.IsAssignableFrom(m.ReturnType)) continue;
                var ps = m.GetParameters();
                if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                if (ps.Length == 0 && none == null) none = m;
            }
            return none;
        }

        internal static MethodInfo Lifecycle(Type t, string name) => All(t, name).FirstOrDefault(m => m.GetParameters().Length == 0);

        static object Call(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target); }
            catch (ArgumentException ex) { Debug.LogException(ex, target); }
            return null;
        }

        // Awake/Start/Update...: a parameterless method; an IEnumerator result runs as a coroutine.
        internal static bool CallLifecycle(Object target, string name)
        {
            var m = Lifecycle(target.GetType(), name);
            if (m == null) return false;
            var r = Call(target, m, null);
            if (r is IEnumerator e && target is MonoBehaviour mb && Object.IsAlive(mb)) mb.StartCoroutine(e);
            return true;
        }

        internal static bool CallWith(Object target, string name, object value)
        {
            var m = Find(target.GetType(), name, value);
            if (m == null) return false;
            var r = Call(target, m, m.GetParameters().Length == 0 ? null : new[] { value });
            if (r is IEnumerator e && target is MonoBehaviour mb && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            return true;
        }

        static bool SendTo(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && Object.IsAlive(mb)) any |= CallWith(mb, name, value);
            return any;
        }

        internal static void Send(GameObject go, string name, object value, SendMessageOptions options, bool _)
        {
            if (!Object.IsAlive(go)) return;
            if (!SendTo(go, name, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }
        internal static void Broadcast(GameObject go, string name, object value, SendMessageOptions options)
        {
            if (!Object.IsAlive(go)) return;
            bool any = false;
            foreach (var g in go.SelfAndDescendants(false).ToArray()) any |= SendTo(g, name, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + name + " has no receiver!");
        }
        internal static void Upwards(GameObject go, string name, object value, SendMessageOptions options)
        {
            if (!Object.IsAlive(go)) return;
            bool any = false;
            foreach (var g in go.SelfAndAncestors(true).ToArray()) any |= SendTo(g, name, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }
}
