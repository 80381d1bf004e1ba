// Stand-in only (not a Rewired type): the host's hand on the input device — it presses actions and keys, connects pads.
//
// How input frames work: the state the game reads (GetButton*, GetAxisRaw, Keyboard.GetKey*) is a snapshot
// taken once per engine frame, at the first read during that frame (a new UnityEngine.Time.frameCount).
// So the host sets input BETWEEN frames and then runs a frame:
//     InputHost.Tap(0, "Confirm");   EngineHost.RunFrame();   // GetButtonDown("Confirm") true in this frame only
//     InputHost.Press(0, "MoveVertical", -1f); EngineHost.RunFrame(); EngineHost.RunFrame(); // held: down in the 1st frame
//     InputHost.Release(0, "MoveVertical");    EngineHost.RunFrame();  // released from this frame on
// Press = down from the next frame, held until Release. Tap = down in the next frame, up in the one after.
// A press on a player comes from that player's first pad if it holds one, else from its keyboard; a player
// that holds no controller gets nothing. The System player also sees every press whose controller it holds
// (it holds the keyboard from the start; the game's UIControls gives it every controller each frame).
// Keys (PressKey/ReleaseKey/TapKey) go through the keyboard maps (see DefaultMaps in ControllerMap.cs) of every
// player holding the keyboard, to Keyboard.GetKey(Down), to a listening InputMapper (first key down wins), and
// (through EngineHost.PressKey) to UnityEngine.Input.GetKeyDown for the next frame. EngineHost.PressKey alone does not reach Rewired.
// Players: ids 0..7 ("Player0".."Player7") and System (ReInput.players.SystemPlayer); 0 and 1 hold the keyboard.
// A frame in which nothing reads input is not an input frame (the snapshot is taken at the first read).
// EngineHost.Reset() calls InputHost.Clear() (no press, no key, no pad, default maps; forgets the last frame number).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static partial class InputHost
    {
        // The game's actions, by id (the index). RebindControlOption.actionID / RebindableInputPrompt.rebindIndex use these ids.
        static readonly string[] actions =
        {
            "MoveHorizontal", "MoveVertical", "Fire", "Jump", "Slide", "Honk", "Emote",
            "UIHorizontal", "UIVertical", "Confirm", "Cancel", "Pause", "Start", "Skip", "DropIn",
            "ContextAction1", "ContextAction2", "ContextAction4",
        };

        internal static int ActionCount { get { return actions.Length; } }

        /// <summary>The id of an action name, -1 if the game has no such action.</summary>
        public static int ActionId(string action) { return Array.IndexOf(actions, action); }


        internal sealed class HeldAction
        {
            public Player player; public int actionId; public float value; public Controller source; public bool tap;
        }

        internal static readonly List<HeldAction> held = new List<HeldAction>();
        static readonly List<KeyCode> heldKeys = new List<KeyCode>();      // in press order
        static readonly HashSet<KeyCode> tappedKeys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysNow = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>();
        internal static readonly List<InputMapper> listening = new List<InputMapper>();
        internal static float timeNow, timePrev;
        static Controller pendingActive;
        static int frame = int.MinValue;
        static int nextJoystickId;

        // ---- actions ----

        /// <summary>Holds an action for a player from the next frame on (value: 1 = positive button, -1 = negative side of an axis).</summary>
        public static void Press(int playerId, string action, float value = 1f) { Hold(playerId, action, value, false); }

        /// <summary>Down in the next frame only (up in the frame after).</summary>
        public static void Tap(int playerId, string action, float value = 1f) { Hold(playerId, action, value, true); }

        /// <summary>Sets an axis action (0 releases it).</summary>
        public static void SetAxis(int playerId, string action, float value)
        {
            if (value == 0f) Release(playerId, action); else Hold(playerId, action, value, false);
        }

        public static void Release(int playerId, string action)
        {
            Player p = PlayerOf(playerId);
            int a = ActionOf(action);
            held.RemoveAll(h => h.player == p && h.actionId == a);
        }

        static void Hold(int playerId, string action, float value, bool tap)
        {
            Player p = PlayerOf(playerId);
            int a = ActionOf(action);
            held.RemoveAll(h => h.player == p && h.actionId == a);
            Controller source = null;
            foreach (Controller c in p.controllers.list) if (c is Joystick) { source = c; break; }
            if (source == null && p.controllers.list.Contains(ReInput.controllers.Keyboard)) source = ReInput.controllers.Keyboard;
            if (source == null && p.controllers.list.Count > 0) source = p.controllers.list[0];
            held.Add(new HeldAction { player = p, actionId = a, value = Mathf.Clamp(value, -1f, 1f), source = source, tap = tap });
            if (source != null) pendingActive = source;
        }

        static Player PlayerOf(int playerId)
        {
            Player p = ReInput.players.GetPlayer(playerId);
            if (p == null) throw new ArgumentException("Rewired stand-in: no player with id " + playerId);
            return p;
        }

        static int ActionOf(string action)
        {
            int a = ActionId(action);
            if (a < 0) throw new ArgumentException("Rewired stand-in: no action named \"" + action + "\"");
            return a;
        }

        // ---- keys ----

        /// <summary>Holds a keyboard key from the next frame on.</summary>
        public static void PressKey(KeyCode key)
        {
            _ = ReInput.controllers;
            if (!heldKeys.Contains(key)) { heldKeys.Add(key); EngineHost.PressKey(key); }
            tappedKeys.Remove(key);
            pendingActive = ReInput.controllers.Keyboard;
        }

        /// <summary>A key down in the next frame only.</summary>
        public static void TapKey(KeyCode key)
        {
            PressKey(key);
            tappedKeys.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            heldKeys.Remove(key);
            tappedKeys.Remove(key);
        }

        // ---- pads ----

        /// <summary>Connects a pad and gives it to the player (taken from the other players); playerId -1 leaves it unassigned.</summary>
        public static Joystick AddJoystick(int playerId, string name = "Xbox One Controller")
        {
            Joystick j = new Joystick(nextJoystickId++, name);
            ReInput.controllers.joysticks.Add(j);
            if (playerId != -1) PlayerOf(playerId).controllers.AddController(j, true);
            return j;
        }

        /// <summary>Disconnects a pad: it leaves every player (System too), and its presses end.</summary>
        public static void RemoveJoystick(Joystick joystick)
        {
            ReInput.controllers.joysticks.Remove(joystick);
            foreach (Player p in ReInput.players.AllPlayers) p.controllers.list.Remove(joystick);
            if (ReInput.controllers.lastActive == joystick) ReInput.controllers.lastActive = null;
        }

        /// <summary>Current level of a pad's motor (0 left, 1 right) as the game set it through Player.SetVibration.</summary>
        public static float GetVibration(Joystick joystick, int motorIndex) { return joystick.GetVibration(motorIndex); }

        // ---- reset ----

        /// <summary>Everything back to the start: no press, no key, no pad, default maps and controllers, no mapper listening.</summary>
        public static void Clear()
        {
            held.Clear(); heldKeys.Clear(); tappedKeys.Clear();
            keysNow = new HashSet<KeyCode>(); keysPrev = new HashSet<KeyCode>();
            listening.Clear();
            pendingActive = null;
            frame = int.MinValue;
            timeNow = timePrev = 0f;
            nextJoystickId = 0;
            ReInput.controllers.joysticks.Clear();
            ReInput.controllers.lastActive = null;
            foreach (Player p in ReInput.players.AllPlayers) p.ResetState();
        }

        // ---- frames ----

        /// <summary>Takes the frame's snapshot at the first read of a new engine frame.</summary>
        internal static void Sync()
        {
            _ = ReInput.players;
            int f = Time.frameCount;
            if (f == frame) return;
            frame = f;
            timePrev = timeNow;
            timeNow = Time.unscaledTime;

            List<KeyCode> order = new List<KeyCode>(heldKeys);
            keysPrev = keysNow;
            keysNow = new HashSet<KeyCode>(order);
            foreach (KeyCode k in tappedKeys) heldKeys.Remove(k);
            tappedKeys.Clear();

            if (pendingActive != null) { ReInput.controllers.lastActive = pendingActive; pendingActive = null; }

            foreach (Player p in ReInput.players.AllPlayers) p.Advance(timeNow);
            held.RemoveAll(h => h.tap);

            if (listening.Count > 0)
            {
                foreach (KeyCode k in order)
                {
                    if (keysPrev.Contains(k)) continue;
                    foreach (InputMapper m in listening.ToArray())
                        if (m.Offer(k)) break;
                }
            }
        }
    }
}
