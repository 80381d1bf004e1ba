// Stand-in for Rewired.Player: one player's controllers, keyboard maps and action states, read from what InputHost set.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public partial class Player
    {
        // A button is "pressed" while its action value is at least this far from zero.
        const float ButtonThreshold = 0.5f;
        // GetButtonShortPress: held at least this long. GetButtonRepeating: true on the press, then
        // after RepeatDelay and every RepeatInterval while held (unscaled seconds).
        const float ShortPressTime = 0.25f, RepeatDelay = 0.5f, RepeatInterval = 0.1f;

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        internal readonly float[] value, prevValue;
        internal readonly bool[] pos, prevPos, neg, prevNeg;
        internal readonly float[] posStart, negStart;

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            int n = InputHost.ActionCount;
            value = new float[n]; prevValue = new float[n];
            pos = new bool[n]; prevPos = new bool[n]; neg = new bool[n]; prevNeg = new bool[n];
            posStart = new float[n]; negStart = new float[n];
            controllers = new ControllerHelper(this);
        }

        internal bool isSystem { get { return id == ReInput.SystemPlayerId; } }

        /// <summary>Back to the start: default keyboard maps, no press, the keyboard for players 0, 1 and System.</summary>
        internal void ResetState()
        {
            System.Array.Clear(value, 0, value.Length); System.Array.Clear(prevValue, 0, prevValue.Length);
            System.Array.Clear(pos, 0, pos.Length); System.Array.Clear(prevPos, 0, prevPos.Length);
            System.Array.Clear(neg, 0, neg.Length); System.Array.Clear(prevNeg, 0, prevNeg.Length);
            controllers.list.Clear();
            if (id == 0 || id == 1 || isSystem) controllers.list.Add(ReInput.controllers.Keyboard);
            controllers.maps.keyboardMaps.Clear();
            controllers.maps.keyboardMaps.AddRange(DefaultMaps.For(id));
        }

        /// <summary>One input frame: the values become the sum of the host's presses this player sees and of the held keys its enabled maps bind.</summary>
        internal void Advance(float now)
        {
            System.Array.Copy(value, prevValue, value.Length);
            System.Array.Copy(pos, prevPos, pos.Length);
            System.Array.Copy(neg, prevNeg, neg.Length);
            System.Array.Clear(value, 0, value.Length);
            foreach (InputHost.HeldAction h in InputHost.held)
            {
                if (h.source == null || !controllers.list.Contains(h.source)) continue;
                if (h.player == this || isSystem) value[h.actionId] += h.value;
            }
            if (controllers.list.Contains(ReInput.controllers.Keyboard))
            {
                foreach (ControllerMap map in controllers.maps.keyboardMaps)
                {
                    if (!map.enabled) continue;
                    foreach (ActionElementMap m in map.elements)
                        if (m.actionId >= 0 && m.actionId < value.Length && InputHost.keysNow.Contains(m.keyCode))
                            value[m.actionId] += m.axisContribution == Pole.Negative ? -1f : 1f;
                }
            }
            for (int a = 0; a < value.Length; a++)
            {
                value[a] = Mathf.Clamp(value[a], -1f, 1f);
                pos[a] = value[a] >= ButtonThreshold;
                neg[a] = value[a] <= -ButtonThreshold;
                if (pos[a] && !prevPos[a]) posStart[a] = now;
                if (neg[a] && !prevNeg[a]) negStart[a] = now;
            }
        }

        int Action(string actionName)
        {
            InputHost.Sync();
            int a = InputHost.ActionId(actionName);
            if (a < 0) Debug.LogError("Rewired: no action named \"" + actionName + "\"");
            return a;
        }

        /// <summary>
        /// The repeat delay, the repeat interval and the short-press time are fixed constants in
        /// this stub, whereas Rewired takes them from each action's input behavior settings.
        /// </summary>
        static bool Repeating(bool held, bool down, float start)
        {
            if (!held) return false;
            if (down) return true;
            float hNow = InputHost.timeNow - start, hPrev = InputHost.timePrev - start;
            if (hNow < RepeatDelay) return false;
            float lastTick = RepeatDelay + Mathf.Floor((hNow - RepeatDelay) / RepeatInterval) * RepeatInterval;
            return lastTick > hPrev;
        }

        public bool GetButton(string actionName) { int a = Action(actionName); return a >= 0 && pos[a]; }
        public bool GetButtonDown(string actionName) { int a = Action(actionName); return a >= 0 && pos[a] && !prevPos[a]; }
        public bool GetNegativeButtonDown(string actionName) { int a = Action(actionName); return a >= 0 && neg[a] && !prevNeg[a]; }

        public bool GetButtonRepeating(string actionName)
        {
            int a = Action(actionName);
            return a >= 0 && Repeating(pos[a], !prevPos[a], posStart[a]);
        }

        public bool GetNegativeButtonRepeating(string actionName)
        {
            int a = Action(actionName);
            return a >= 0 && Repeating(neg[a], !prevNeg[a], negStart[a]);
        }

        public bool GetButtonShortPress(string actionName)
        {
            int a = Action(actionName);
            return a >= 0 && pos[a] && InputHost.timeNow - posStart[a] >= ShortPressTime;
        }

        public bool GetNegativeButtonShortPress(string actionName)
        {
            int a = Action(actionName);
            return a >= 0 && neg[a] && InputHost.timeNow - negStart[a] >= ShortPressTime;
        }

        public float GetAxisRaw(string actionName) { int a = Action(actionName); return a >= 0 ? value[a] : 0f; }

        /// <summary>Runs the motor of every pad this player holds (duration 0 = until stopped).</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            foreach (Joystick j in controllers.Joysticks) j.SetVibration(motorIndex, motorLevel, duration);
        }

        public void StopVibration()
        {
            foreach (Joystick j in controllers.Joysticks) j.StopVibration();
        }

        public override string ToString() { return name; }

        public sealed partial class ControllerHelper
        {
            readonly Player owner;
            internal readonly List<Controller> list = new List<Controller>();
            public MapHelper maps { get; }

            internal ControllerHelper(Player owner)
            {
                this.owner = owner;
                maps = new MapHelper(owner);
            }

            public IEnumerable<Controller> Controllers { get { return list.ToArray(); } }

            public IList<Joystick> Joysticks
            {
                get
                {
                    List<Joystick> js = new List<Joystick>();
                    foreach (Controller c in list) if (c is Joystick j) js.Add(j);
                    return js;
                }
            }

            public bool ContainsController(Controller controller)
            {
                return controller != null && list.Contains(controller);
            }

            /// <summary>Gives the controller to this player; with removeFromOtherPlayers it leaves the other players (System keeps it).</summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null) return;
                if (removeFromOtherPlayers)
                    foreach (Player p in ReInput.players.Players)
                        if (p != owner) p.controllers.list.Remove(controller);
                if (!list.Contains(controller)) list.Add(controller);
            }

            public void ClearAllControllers() { list.Clear(); }
        }

        public sealed partial class MapHelper
        {
            readonly Player owner;
            internal readonly List<ControllerMap> keyboardMaps = new List<ControllerMap>();

            internal MapHelper(Player owner) { this.owner = owner; }

            /// <summary>The keyboard map (controller id 0) of that category and layout, or null if the player has none.</summary>
            public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
            {
                // Only keyboard maps exist in this stub, so any other controller type or a
                // controller id other than 0 gives null, while Rewired also keeps joystick and
                // mouse maps.
                if (controllerType != ControllerType.Keyboard || controllerId != 0) return null;
                foreach (ControllerMap m in keyboardMaps)
                    if (m.categoryId == categoryId && m.layoutId == layoutId) return m;
                return null;
            }

            /// <summary>Turns the matching maps on or off; answers how many maps matched.</summary>
            public int SetMapsEnabled(bool state, ControllerType controllerType, int categoryId, int layoutId)
            {
                // A non-keyboard type matches nothing and returns 0 here, because this stub holds
                // only keyboard maps, where Rewired would also switch joystick and mouse maps.
                if (controllerType != ControllerType.Keyboard) return 0;
                int n = 0;
                foreach (ControllerMap m in keyboardMaps)
                {
                    if (m.categoryId != categoryId || m.layoutId != layoutId) continue;
                    m.enabled = state;
                    n++;
                }
                return n;
            }

            /// <summary>Puts back the default keyboard maps (keys and enabled state) of this player.</summary>
            public void LoadDefaultMaps(ControllerType controllerType)
            {
                // Any other controller type is ignored here because this stub keeps only keyboard
                // maps, unlike Rewired, which also loads joystick and mouse defaults.
                if (controllerType != ControllerType.Keyboard) return;
                keyboardMaps.Clear();
                keyboardMaps.AddRange(DefaultMaps.For(owner.id));
            }
        }
    }
}
