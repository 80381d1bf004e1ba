// Stand-in for Rewired's controllers (Controller, Keyboard, Joystick) and its small enums: devices that hold what the host set.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }

    public enum Pole { Positive = 0, Negative = 1 }

    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }

    public partial class Controller
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public ControllerType type { get; internal set; }

        internal Controller(int id, string name, ControllerType type)
        {
            this.id = id;
            this.name = name;
            this.type = type;
        }

        public override string ToString() { return name; }
    }

    /// <summary>The one keyboard. Its keys are pressed by InputHost.PressKey/ReleaseKey/TapKey.</summary>
    public sealed partial class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) { }

        /// <summary>
        /// Unlike Rewired, which reads the physical keyboard, this stub sees only keys held through
        /// InputHost, as snapshotted by InputHost.Sync at the first read in each engine frame.
        /// </summary>
        public bool GetKey(KeyCode key)
        {
            InputHost.Sync();
            return InputHost.keysNow.Contains(key);
        }

        public bool GetKeyDown(KeyCode key)
        {
            InputHost.Sync();
            return InputHost.keysNow.Contains(key) && !InputHost.keysPrev.Contains(key);
        }
    }

    /// <summary>A pad that the host connected with InputHost.AddJoystick. Keeps its motor levels.</summary>
    public sealed partial class Joystick : Controller
    {
        internal readonly float[] motorLevel = new float[2];
        internal readonly float[] motorUntil = new float[2];

        internal Joystick(int id, string name) : base(id, name, ControllerType.Joystick) { }

        internal void SetVibration(int motor, float level, float duration)
        {
            if (motor < 0 || motor >= motorLevel.Length) return;
            motorLevel[motor] = Mathf.Clamp01(level);
            motorUntil[motor] = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity;
        }

        internal float GetVibration(int motor)
        {
            if (motor < 0 || motor >= motorLevel.Length) return 0f;
            return Time.unscaledTime < motorUntil[motor] ? motorLevel[motor] : 0f;
        }

        internal void StopVibration()
        {
            for (int i = 0; i < motorLevel.Length; i++) { motorLevel[i] = 0f; motorUntil[i] = 0f; }
        }
    }
}
