// Stand-in for the engine's player loop: the host's handle (scenes, resources, frames) and the bookkeeping behind objects and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // ================= the host's handle =================

        /// <summary>Set by Application.Quit.</summary>
        public static bool quitRequested;

        /// <summary>Raised at the end of Reset, so other stand-ins can clear their own state.</summary>
        public static event Action onReset;

        /// <summary>SceneManager.LoadScene(name) runs <paramref name="build"/>, which creates the objects the scene would hold.
        /// Build indexes follow the order of registration. The name may be a path ("Assets/Scenes/X.unity"): it is matched by its bare file name.</summary>
        public static void RegisterScene(string name, Action build)
        {
            string bare = SceneManager.BareName(name);
            var e = s_Scenes.FirstOrDefault(s => s.name == bare);
            if (e != null) { e.build = build; if (name.Contains("/")) e.path = name; return; }
            s_Scenes.Add(new SceneEntry { name = bare, path = name.Contains("/") ? name : "Assets/Scenes/" + bare + ".unity", build = build, buildIndex = s_Scenes.Count });
        }

        /// <summary>Resources.Load(path) returns <paramref name="asset"/>. A GameObject given here becomes a prefab (an asset: no messages, not found by Find).</summary>
        public static void RegisterResource(string path, Object asset)
        {
            if (asset is GameObject go) MakeAsset(go);
            s_Resources[Resources.Normalize(path)] = asset;
        }

        /// <summary>A new, empty prefab (asset) object: components added to it, or to objects parented under it, get no messages until it is instantiated.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        /// <summary>Presses a key (UnityEngine.Input) for the next frame.</summary>
        public static void PressKey(KeyCode key) => Input.s_Pressed.Add(key);

        /// <summary>One frame: Start for new components, FixedUpdate steps, Update, coroutines, Invokes, LateUpdate,
        /// end-of-frame coroutines, end-of-frame destroys, scene loads requested during the frame.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            if (s_InFrame) throw new InvalidOperationException("RunFrame called from inside a frame");
            s_InFrame = true;
            try
            {
                Input.BeginFrame();
                Time.BeginFrame(Math.Max(0f, deltaTime));
                RunStarts();
                if (Time.timeScale > 0f && Time.fixedDeltaTime > 0f)
                {
                    while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-7)
                    {
                        Time.s_FixedTime += Time.fixedDeltaTime;
                        Time.s_InFixed = true;
                        try
                        {
                            RunStarts();
                            CallAll("FixedUpdate");
                            s_Pass++;
                            Resume(Coroutine.Wait.Fixed);
                        }
                        finally { Time.s_InFixed = false; }
                    }
                }
                RunStarts();
                CallAll("Update");
                s_Pass++;
                Resume(Coroutine.Wait.Frame);
                RunInvokes();
                RunStarts();
                CallAll("LateUpdate");
                s_Pass++;
                Resume(Coroutine.Wait.EndOfFrame);
                RunDestroys();
                Compact();
            }
            finally { s_InFrame = false; }
            RunLoads();
        }

        /// <summary>Destroys everything (without sending messages), clears scenes, resources, Time, Random, input and quitRequested.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray()) MarkDestroyed(go);
            foreach (var a in s_Resources.Values) if (a is GameObject g) MarkDestroyed(g);
            s_Objects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroys.Clear();
            s_Deferred.Clear(); s_Defer = 0; s_Loads.Clear(); s_Loading = false; s_InFrame = false; s_Pass = 0;
            s_Scenes.Clear(); s_Resources.Clear(); Resources.s_Placeholders.Clear();
            SceneManager.ResetState();
            Time.ResetState();
            Input.s_Pressed.Clear(); Input.s_Down.Clear();
            // Unity seeds Random differently on each run, while Reset here always seeds it with 0.
            Random.InitState(0);
            quitRequested = false;
            Application.ResetState();
            onReset?.Invoke();
        }

        // ================= bookkeeping =================

        internal class SceneEntry { public string name, path; public int buildIndex; public Action build; }
        internal static readonly List<SceneEntry> s_Scenes = new List<SceneEntry>();
        internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> s_Destroys = new List<(Object, double)>();
        static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
        internal static long s_Pass;
        internal static bool s_InFrame;
        static int s_Defer;

        internal static void RegisterObject(GameObject go) => s_Objects.Add(go);
        internal static IEnumerable<GameObject> ActiveObjects() => s_Objects.Where(g => !g.m_Destroyed && g.activeInHierarchy).ToArray();
        internal static IEnumerable<GameObject> Roots() => s_Objects.Where(g => !g.m_Destroyed && g.m_Transform.m_Parent == null);
        internal static int RootIndex(GameObject go) => Roots().ToList().IndexOf(go);

        internal static IEnumerable<Object> FindObjects(Type t)
        {
            if (t == typeof(GameObject)) return ActiveObjects().ToArray();
            return ActiveObjects().SelectMany(g => g.m_Components).Where(c => !c.m_Destroyed && t.IsInstanceOfType(c)).ToArray();
        }

        internal static GameObject FindByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var g in ActiveObjects())
            {
                var t = g.m_Transform;
                int i = parts.Length - 1;
                for (; i >= 0 && t != null; i--, t = t.m_Parent)
                    if (t.name != parts[i]) break;
                if (i < 0 && (!rooted || t == null)) return g;
            }
            return null;
        }

        // ---- activation: Awake, OnEnable, OnDisable ----
        internal static void BeginDefer() => s_Defer++;
        internal static void EndDefer()
        {
            if (--s_Defer > 0) return;
            var list = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (var mb in list) DoRefresh(mb);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) { s_Behaviours.Add(mb); Refresh(mb); }
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            if (s_Defer > 0) { s_Deferred.Add(mb); return; }
            DoRefresh(mb);
        }

        static void DoRefresh(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_GameObject == null) return;
            bool active = mb.m_GameObject.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.CallLifecycle(mb, "Awake");
                if (mb.m_Destroyed) return;
                active = mb.m_GameObject.activeInHierarchy;
            }
            bool want = active && mb.m_Enabled && mb.m_Awoken;
            if (want && !mb.m_EnabledState)
            {
                mb.m_EnabledState = true;
                Messages.CallLifecycle(mb, "OnEnable");
            }
            else if (!want && mb.m_EnabledState)
            {
                mb.m_EnabledState = false;
                Messages.CallLifecycle(mb, "OnDisable");
            }
            if (!mb.m_Destroyed && !mb.m_GameObject.activeInHierarchy) StopCoroutines(mb);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants(true).ToArray())
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Refresh(mb);
        }

        internal static void ParentChanged(GameObject go)
        {
            var p = go.m_Transform.m_Parent;
            bool asset = p != null && p.m_GameObject.m_IsAsset;
            if (asset != go.m_IsAsset)
                foreach (var g in go.SelfAndDescendants(true).ToArray())
                {
                    g.m_IsAsset = asset;
                    if (asset) s_Objects.Remove(g); else if (!s_Objects.Contains(g)) s_Objects.Add(g);
                }
            RefreshTree(go);
        }

        static void MakeAsset(GameObject go)
        {
            if (go.m_IsAsset) return;
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            foreach (var g in go.SelfAndDescendants(true).ToArray())
            {
                g.m_IsAsset = true;
                s_Objects.Remove(g);
                foreach (var c in g.m_Components) if (c is MonoBehaviour mb) { mb.m_EnabledState = false; StopCoroutines(mb); }
            }
        }

        // ---- the loop stages ----
        static void RunStarts()
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n && i < s_Behaviours.Count; i++)
            {
                var mb = s_Behaviours[i];
                if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledState) continue;
                mb.m_Started = true;
                Messages.CallLifecycle(mb, "Start");
            }
        }

        static void CallAll(string message)
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n && i < s_Behaviours.Count; i++)
            {
                var mb = s_Behaviours[i];
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledState) continue;
                if (Messages.Lifecycle(mb.GetType(), message) == null) continue;
                Messages.CallLifecycle(mb, message);
            }
        }

        // ---- coroutines ----
        internal static void AddCoroutine(Coroutine c) => s_Coroutines.Add(c);
        internal static Coroutine[] CoroutinesOf(MonoBehaviour mb) => s_Coroutines.Where(c => !c.m_Done && ReferenceEquals(c.m_Owner, mb)).ToArray();
        static void StopCoroutines(MonoBehaviour mb) { foreach (var c in CoroutinesOf(mb)) c.Stop(); }
        static void Resume(Coroutine.Wait stage)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!Object.IsAlive(c.m_Owner) || !c.m_Owner.m_GameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready(stage)) c.Step();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Invoke ----
        class Invocation { public MonoBehaviour owner; public string name; public double at; public float rate; public long pass; public bool cancelled; }
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
            => s_Invokes.Add(new Invocation { owner = mb, name = name, at = Time.s_Time + Math.Max(0f, time), rate = rate, pass = s_Pass });
        internal static void CancelInvokes(MonoBehaviour mb, string name)
        {
            foreach (var i in s_Invokes) if (ReferenceEquals(i.owner, mb) && (name == null || i.name == name)) i.cancelled = true;
            s_Invokes.RemoveAll(i => i.cancelled);
        }
        internal static bool IsInvoking(MonoBehaviour mb, string name) => s_Invokes.Any(i => !i.cancelled && ReferenceEquals(i.owner, mb) && (name == null || i.name == name));
        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.cancelled) continue;
                if (!Object.IsAlive(inv.owner)) { inv.cancelled = true; continue; }
                if (inv.pass >= s_Pass || Time.s_Time < inv.at) continue;
                if (inv.rate > 0f) { inv.at += inv.rate; inv.pass = s_Pass; }
                else inv.cancelled = true;
                if (!Messages.CallLifecycle(inv.owner, inv.name))
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.name + " couldn't be called.");
            }
            s_Invokes.RemoveAll(i => i.cancelled);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float delay) => s_Destroys.Add((obj, Time.s_Time + Math.Max(0f, delay)));
        static void RunDestroys()
        {
            var due = s_Destroys.Where(d => d.at <= Time.s_Time + 1e-9).ToArray();
            s_Destroys.RemoveAll(d => d.at <= Time.s_Time + 1e-9 || d.obj.m_Destroyed);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                // Unity refuses to destroy a Transform and logs an error, but here destroying the
                // Transform destroys its whole GameObject.
                case Component c when c is Transform: DestroyGameObject(c.m_GameObject); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    Messages.CallLifecycle(so, "OnDisable");
                    Messages.CallLifecycle(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default: obj.m_Destroyed = true; break;
            }
        }

        static readonly HashSet<GameObject> s_Destroying = new HashSet<GameObject>();
        static void DestroyGameObject(GameObject go)
        {
            if (!s_Destroying.Add(go)) return;
            try
            {
                var tree = go.SelfAndDescendants(true).ToArray();
                foreach (var g in tree)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_EnabledState && !mb.m_Destroyed) { mb.m_EnabledState = false; Messages.CallLifecycle(mb, "OnDisable"); }
                foreach (var g in tree)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_OnDestroyCalled && !mb.m_Destroyed) { mb.m_OnDestroyCalled = true; Messages.CallLifecycle(mb, "OnDestroy"); }
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                MarkDestroyed(go);
            }
            finally { s_Destroying.Remove(go); }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants(true).ToArray())
            {
                foreach (var c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour mb) { mb.m_EnabledState = false; StopCoroutines(mb); }
                }
                g.m_Destroyed = true;
                s_Objects.Remove(g);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_EnabledState) { mb.m_EnabledState = false; Messages.CallLifecycle(mb, "OnDisable"); }
                if (mb.m_Awoken && !mb.m_OnDestroyCalled) { mb.m_OnDestroyCalled = true; Messages.CallLifecycle(mb, "OnDestroy"); }
                StopCoroutines(mb);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        static void Compact()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Invokes.RemoveAll(i => i.cancelled || !Object.IsAlive(i.owner));
        }

        // ---- scene loading ----
        class Load { public SceneEntry scene; public LoadSceneMode mode; public AsyncOperation op; public int frame; }
        static readonly List<Load> s_Loads = new List<Load>();
        static bool s_Loading;

        internal static SceneEntry FindScene(string nameOrPath)
        {
            string bare = SceneManager.BareName(nameOrPath ?? "");
            return s_Scenes.FirstOrDefault(s => s.name == bare);
        }

        internal static void RequestLoad(SceneEntry e, LoadSceneMode mode, AsyncOperation op)
        {
            // Unity's LoadScene never loads at once, only in the next frame. Here a plain load
            // asked for outside a frame runs immediately, followed by any queued loads already
            // due. Unity finishes an async load when loading is done, while here it always
            // completes at the end of the following frame.
            if (op == null && !s_InFrame && !s_Loading) { DoLoad(e, mode, null); RunLoads(); return; }
            // a load asked for during a frame (or during a load) runs at the end of it; an async one at the end of the next frame
            s_Loads.Add(new Load { scene = e, mode = mode, op = op, frame = op != null ? Time.frameCount + 1 : Time.frameCount });
        }

        static void RunLoads()
        {
            while (true)
            {
                var next = s_Loads.FirstOrDefault(l => l.frame <= Time.frameCount);
                if (next == null) return;
                s_Loads.Remove(next);
                DoLoad(next.scene, next.mode, next.op);
            }
        }

        static void DoLoad(SceneEntry e, LoadSceneMode mode, AsyncOperation op)
        {
            bool outer = !s_Loading;
            s_Loading = true;
            try
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var g in Roots().ToArray())
                        if (!g.m_DontDestroy && !g.m_Destroyed) DestroyGameObject(g);
                    s_Destroys.RemoveAll(d => d.obj.m_Destroyed);
                }
                var scene = new Scene(e);
                if (mode == LoadSceneMode.Single) SceneManager.s_Active = scene;
                BeginDefer();
                try { e.build?.Invoke(); }
                catch (Exception ex) { Debug.LogException(ex); }
                finally { EndDefer(); }
                op?.Complete();
                SceneManager.RaiseLoaded(scene, mode);
                foreach (var mb in s_Behaviours.ToArray())
                    if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy)
                        Messages.CallWith(mb, "OnLevelWasLoaded", e.buildIndex);
            }
            finally { if (outer) s_Loading = false; }
        }

        internal static void SendToAll(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Messages.CallLifecycle(mb, message);
        }
    }
}
