// Stand-in for Rewired.ReInput: the players (0..7 and System) and the connected controllers (one keyboard, the host's pads).
using System.Collections.Generic;

namespace Rewired
{
    public static partial class ReInput
    {
        internal const int SystemPlayerId = 9999999;
        internal const int PlayerCount = 8;

        public static PlayerHelper players { get; }
        public static ControllerHelper controllers { get; }

        static ReInput()
        {
            controllers = new ControllerHelper();
            players = new PlayerHelper();
            InputHost.Clear();
            UnityEngine.EngineHost.onReset += InputHost.Clear;
        }

        public sealed partial class PlayerHelper
        {
            internal readonly List<Player> list = new List<Player>();
            internal readonly Player system = new Player(SystemPlayerId, "System");

            internal PlayerHelper()
            {
                for (int i = 0; i < PlayerCount; i++) list.Add(new Player(i, "Player" + i));
            }

            /// <summary>Player by id (System's id included); null for an unknown id.</summary>
            public Player GetPlayer(int playerId)
            {
                if (playerId == SystemPlayerId) return system;
                return playerId >= 0 && playerId < list.Count ? list[playerId] : null;
            }

            public Player SystemPlayer { get { return system; } }

            /// <summary>The players without System.</summary>
            public IList<Player> Players { get { return list.AsReadOnly(); } }

            /// <summary>System first, then the players.</summary>
            public IList<Player> AllPlayers
            {
                get
                {
                    List<Player> all = new List<Player> { system };
                    all.AddRange(list);
                    return all.AsReadOnly();
                }
            }
        }

        public sealed partial class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal Controller lastActive;

            public Keyboard Keyboard { get; } = new Keyboard();

            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }

            /// <summary>The keyboard, then the pads.</summary>
            public IEnumerable<Controller> Controllers
            {
                get
                {
                    List<Controller> all = new List<Controller> { Keyboard };
                    all.AddRange(joysticks);
                    return all;
                }
            }

            /// <summary>The controller of the latest press (action or key); null before any.</summary>
            public Controller GetLastActiveController()
            {
                InputHost.Sync();
                return lastActive;
            }
        }
    }
}
