// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and AsyncOperation: scenes are builders the host registers.
using System;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        internal void Complete() { isDone = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public partial struct Scene : IEquatable<Scene>
    {
        readonly EngineHost.SceneEntry m_Entry;
        internal Scene(EngineHost.SceneEntry e) { m_Entry = e; }
        public string name => m_Entry?.name;
        public string path => m_Entry?.path;
        public int buildIndex => m_Entry?.buildIndex ?? -1;
        public bool IsValid() => m_Entry != null;
        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.m_Entry, b.m_Entry);
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public bool Equals(Scene o) => this == o;
        public override bool Equals(object o) => o is Scene s && this == s;
        public override int GetHashCode() => m_Entry?.GetHashCode() ?? 0;
    }

    public static partial class SceneManager
    {
        internal static Scene s_Active;

        /// <summary>Raised after a scene's objects are built and awake.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(EngineHost.FindScene(sceneName), sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(ByIndex(sceneBuildIndex), "#" + sceneBuildIndex, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(EngineHost.FindScene(sceneName), sceneName, mode, new AsyncOperation());
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(ByIndex(sceneBuildIndex), "#" + sceneBuildIndex, mode, new AsyncOperation());

        static EngineHost.SceneEntry ByIndex(int i) => i >= 0 && i < EngineHost.s_Scenes.Count ? EngineHost.s_Scenes[i] : null;

        static AsyncOperation Request(EngineHost.SceneEntry e, string asked, LoadSceneMode mode, AsyncOperation op)
        {
            if (e == null)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            EngineHost.RequestLoad(e, mode, op);
            return op;
        }

        internal static string BareName(string nameOrPath)
        {
            string n = nameOrPath.Replace('\\', '/');
            int s = n.LastIndexOf('/');
            if (s >= 0) n = n.Substring(s + 1);
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            return n;
        }

        internal static void RaiseLoaded(Scene s, LoadSceneMode mode)
        {
            var h = sceneLoaded;
            if (h == null) return;
            foreach (Action<Scene, LoadSceneMode> d in h.GetInvocationList())
            {
                try { d(s, mode); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        internal static void ResetState() { s_Active = default; sceneLoaded = null; }
    }
}
