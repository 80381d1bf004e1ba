// Stand-in for Rewired.InputMapper: listens for the next key the host presses and binds it to the context's action.
using System;
using UnityEngine;

namespace Rewired
{
    public partial class InputMapper
    {
        public enum Status { Idle = 0, Listening = 1 }

        /// <summary>Which action (and side of it) to bind in which map, replacing which element map (null = add one).</summary>
        public sealed partial class Context
        {
            public int actionId { get; set; }
            public ControllerMap controllerMap { get; set; }
            public AxisRange actionRange { get; set; }
            public ActionElementMap actionElementMapToReplace { get; set; }
        }

        public sealed partial class InputMappedEventData
        {
            public InputMapper inputMapper { get; internal set; }
            public ActionElementMap actionElementMap { get; internal set; }
        }

        static InputMapper defaultMapper;
        public static InputMapper Default { get { return defaultMapper ?? (defaultMapper = new InputMapper()); } }

        Context context;

        public Status status { get; private set; }

        /// <summary>Raised when a key has been bound.</summary>
        public event Action<InputMappedEventData> InputMappedEvent;

        /// <summary>Starts listening; false if the context has no keyboard map to write into.</summary>
        public bool Start(Context mappingContext)
        {
            if (mappingContext == null || mappingContext.controllerMap == null) return false;
            if (mappingContext.controllerMap.controllerType != ControllerType.Keyboard) return false;
            Stop();
            context = mappingContext;
            status = Status.Listening;
            InputHost.listening.Add(this);
            return true;
        }

        public void Stop()
        {
            InputHost.listening.Remove(this);
            context = null;
            status = Status.Idle;
        }

        // Modifier keys alone are not taken (the game binds Shift itself).
        static bool IsModifier(KeyCode k)
        {
            return k == KeyCode.LeftShift || k == KeyCode.RightShift || k == KeyCode.LeftControl
                || k == KeyCode.RightControl || k == KeyCode.LeftAlt || k == KeyCode.RightAlt;
        }

        /// <summary>Called by InputHost once per input frame with a key that went down; true if it was taken.</summary>
        internal bool Offer(KeyCode key)
        {
            if (status != Status.Listening || IsModifier(key)) return false;
            Context c = context;
            ControllerMap map = c.controllerMap;
            Pole pole = c.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            ActionElementMap target = c.actionElementMapToReplace;
            if (target != null && map.elements.Contains(target))
            {
                target.actionId = c.actionId;
                target.keyCode = key;
                target.axisContribution = pole;
            }
            else
            {
                target = map.Add(c.actionId, key, pole);
            }
            Stop();
            InputMappedEvent?.Invoke(new InputMappedEventData { inputMapper = this, actionElementMap = target });
            return true;
        }
    }
}
