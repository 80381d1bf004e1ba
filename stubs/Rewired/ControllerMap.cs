// Stand-in for Rewired's controller maps (ControllerMap, ActionElementMap, ElementAssignment): keyboard key ↔ action bindings, with the default keys.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>One key bound to one action (with the side of the axis it drives).</summary>
    public partial class ActionElementMap
    {
        static int nextId = 1;

        public int id { get; }
        public int actionId { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public KeyCode keyboardKeyCode { get { return keyCode; } }
        public Pole axisContribution { get; internal set; }

        internal ActionElementMap(int actionId, KeyCode key, Pole pole)
        {
            id = nextId++;
            this.actionId = actionId;
            keyCode = key;
            axisContribution = pole;
        }
    }

    /// <summary>What ControllerMap.ReplaceElementMap writes into the element map whose id is elementMapId.</summary>
    public partial struct ElementAssignment
    {
        public int elementMapId;
        public int actionId;
        public KeyCode keyboardKey;
        public Pole axisContribution;
    }

    /// <summary>A player's keyboard map for one category and layout; disabled maps give no input.</summary>
    public partial class ControllerMap
    {
        internal readonly List<ActionElementMap> elements = new List<ActionElementMap>();

        public int categoryId { get; }
        public int layoutId { get; }
        public bool enabled { get; internal set; }
        public ControllerType controllerType { get; }
        public int controllerId { get; }

        internal ControllerMap(ControllerType type, int controllerId, int categoryId, int layoutId, bool enabled)
        {
            controllerType = type;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
            this.enabled = enabled;
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
        {
            List<ActionElementMap> found = new List<ActionElementMap>();
            foreach (ActionElementMap m in elements)
                if (m.actionId == actionId) found.Add(m);
            return found;
        }

        /// <summary>Rewrites the element map with the assignment's elementMapId; false if the map holds none.</summary>
        public bool ReplaceElementMap(ElementAssignment assignment)
        {
            foreach (ActionElementMap m in elements)
            {
                if (m.id != assignment.elementMapId) continue;
                m.actionId = assignment.actionId;
                m.keyCode = assignment.keyboardKey;
                m.axisContribution = assignment.axisContribution;
                return true;
            }
            return false;
        }

        internal ActionElementMap Add(int actionId, KeyCode key, Pole pole)
        {
            ActionElementMap m = new ActionElementMap(actionId, key, pole);
            elements.Add(m);
            return m;
        }
    }

    /// <summary>
    /// The default keyboard maps, loaded at start, by InputHost.Clear and by LoadDefaultMaps:
    /// players 0 and 1 play on one keyboard, category 2 holds their actions.
    ///   player 0: layout 0 = left half, layout 1 = left half, layout 2 = right half (0 and 2 are the solo extras
    ///             that the game turns off while player 1 plays);
    ///   player 1: layout 0 = right half, layout 1 = left half (the game turns it off while player 0 plays).
    ///   System:   category 0 layout 0 = menu keys (arrows, Return, Escape…), category 1 layout 7 = WASD menu keys.
    /// Left half:  W/S/A/D move, Space fire/confirm/drop-in, F jump, G slide, Q honk, E emote, Tab cancel,
    ///             Escape pause, Z/X/C context actions 1/2/4, Alpha1 start, Alpha2 skip.
    /// Right half: arrows move, Return fire/confirm/drop-in, Slash jump, Period slide, Quote honk, Semicolon emote,
    ///             Backspace cancel, P pause, K/L/O context actions 1/2/4, Equals start, Minus skip.
    /// </summary>
    internal static class DefaultMaps
    {
        struct Bind
        {
            public string action; public KeyCode key; public Pole pole;
            public Bind(string a, KeyCode k, Pole p = Pole.Positive) { action = a; key = k; pole = p; }
        }

        static Bind[] Axes(KeyCode right, KeyCode left, KeyCode up, KeyCode down)
        {
            return new[]
            {
                new Bind("MoveHorizontal", right), new Bind("MoveHorizontal", left, Pole.Negative),
                new Bind("MoveVertical", up), new Bind("MoveVertical", down, Pole.Negative),
                new Bind("UIHorizontal", right), new Bind("UIHorizontal", left, Pole.Negative),
                new Bind("UIVertical", up), new Bind("UIVertical", down, Pole.Negative),
            };
        }

        static Bind[] Left()
        {
            List<Bind> b = new List<Bind>(Axes(KeyCode.D, KeyCode.A, KeyCode.W, KeyCode.S));
            b.AddRange(new[]
            {
                new Bind("Fire", KeyCode.Space), new Bind("Jump", KeyCode.F), new Bind("Slide", KeyCode.G),
                new Bind("Honk", KeyCode.Q), new Bind("Emote", KeyCode.E), new Bind("Confirm", KeyCode.Space),
                new Bind("Cancel", KeyCode.Tab), new Bind("DropIn", KeyCode.Space), new Bind("Pause", KeyCode.Escape),
                new Bind("Start", KeyCode.Alpha1), new Bind("Skip", KeyCode.Alpha2),
                new Bind("ContextAction1", KeyCode.Z), new Bind("ContextAction2", KeyCode.X), new Bind("ContextAction4", KeyCode.C),
            });
            return b.ToArray();
        }

        static Bind[] Right()
        {
            List<Bind> b = new List<Bind>(Axes(KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.DownArrow));
            b.AddRange(new[]
            {
                new Bind("Fire", KeyCode.Return), new Bind("Jump", KeyCode.Slash), new Bind("Slide", KeyCode.Period),
                new Bind("Honk", KeyCode.Quote), new Bind("Emote", KeyCode.Semicolon), new Bind("Confirm", KeyCode.Return),
                new Bind("Cancel", KeyCode.Backspace), new Bind("DropIn", KeyCode.Return), new Bind("Pause", KeyCode.P),
                new Bind("Start", KeyCode.Equals), new Bind("Skip", KeyCode.Minus),
                new Bind("ContextAction1", KeyCode.K), new Bind("ContextAction2", KeyCode.L), new Bind("ContextAction4", KeyCode.O),
            });
            return b.ToArray();
        }

        static Bind[] SystemMenu()
        {
            return new[]
            {
                new Bind("UIHorizontal", KeyCode.RightArrow), new Bind("UIHorizontal", KeyCode.LeftArrow, Pole.Negative),
                new Bind("UIVertical", KeyCode.UpArrow), new Bind("UIVertical", KeyCode.DownArrow, Pole.Negative),
                new Bind("Confirm", KeyCode.Return), new Bind("Cancel", KeyCode.Escape), new Bind("Pause", KeyCode.Escape),
                new Bind("Start", KeyCode.Return), new Bind("Skip", KeyCode.Space),
                new Bind("ContextAction1", KeyCode.Z), new Bind("ContextAction2", KeyCode.X), new Bind("ContextAction4", KeyCode.C),
            };
        }

        static Bind[] SystemWasd()
        {
            return new[]
            {
                new Bind("UIHorizontal", KeyCode.D), new Bind("UIHorizontal", KeyCode.A, Pole.Negative),
                new Bind("UIVertical", KeyCode.W), new Bind("UIVertical", KeyCode.S, Pole.Negative),
                new Bind("Confirm", KeyCode.Space),
            };
        }

        static ControllerMap Make(int category, int layout, Bind[] binds)
        {
            ControllerMap map = new ControllerMap(ControllerType.Keyboard, 0, category, layout, true);
            foreach (Bind b in binds) map.Add(InputHost.ActionId(b.action), b.key, b.pole);
            return map;
        }

        /// <summary>The default keyboard maps of a player (none for players 2 and up, who play on pads).</summary>
        internal static List<ControllerMap> For(int playerId)
        {
            List<ControllerMap> maps = new List<ControllerMap>();
            if (playerId == 0)
            {
                maps.Add(Make(2, 0, Left()));
                maps.Add(Make(2, 1, Left()));
                maps.Add(Make(2, 2, Right()));
            }
            else if (playerId == 1)
            {
                maps.Add(Make(2, 0, Right()));
                maps.Add(Make(2, 1, Left()));
            }
            else if (playerId == ReInput.SystemPlayerId)
            {
                maps.Add(Make(0, 0, SystemMenu()));
                maps.Add(Make(1, 7, SystemWasd()));
            }
            return maps;
        }
    }
}
