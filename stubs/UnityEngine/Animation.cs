// Stand-in for UnityEngine's Animator (parameters and a current state that Play sets), AnimatorStateInfo and the legacy Animation: no clips are played.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        string state = "";
        float stateTime;
        public float speed = 1f;

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
        public void SetInteger(string name, int value) => ints[name] = value;
        /// <summary>A trigger is a bool that stays set until a transition uses it; with no controller, until reset.</summary>
        public void SetTrigger(string name) => bools[name] = true;

        /// <summary>Makes stateName the current state (a "Layer.State" path keeps its last part as the short name).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName ?? "";
            stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state, stateTime);
    }

    public partial struct AnimatorStateInfo
    {
        readonly string path;
        readonly float time;
        internal AnimatorStateInfo(string path, float time) { this.path = path ?? ""; this.time = time; }
        public float normalizedTime => time;

        /// <summary>True for the state's short name or its full "Layer.State" path.</summary>
        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(path)) return false;
            if (path == name || "Base Layer." + path == name) return true;
            int dot = path.LastIndexOf('.');
            return dot >= 0 && path.Substring(dot + 1) == name;
        }
    }

    public partial class Animation : Behaviour
    {
        public bool playAutomatically = true;
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
        public void Stop() => isPlaying = false;
    }
}
