using UnityEngine;
using Rewired;

/// <summary>
/// The manager of a lobby scene (local lobby, online lobby, gold room). It takes drop-ins: a DropIn
/// press from a Rewired player whose controller no human player holds goes to the first free panel.
/// It also answers whether every player has locked in, which characters are free, and keeps the
/// online slot list. instance is null outside a lobby.
/// </summary>
public class LobbyManager : Photon.PunBehaviour
{
    public static LobbyManager instance;

    /// <summary>
    /// Indexed by panel number: ChangeCharacter and the room properties of LobbyPanelSync use it.
    /// </summary>
    public LobbyPanel[] panels;

    /// <summary>
    /// True while the lobby screen is showing and no level-up plays. Drop-ins, pad disconnects and
    /// the back arrow only count while it is set.
    /// </summary>
    [HideInInspector]
    public bool active;

    /// <summary>
    /// Set by a panel when its player spawns; read once by Update, when the lobby is active (after a
    /// level-up card, for the players back from a match), to open the map screen when that spawn
    /// made the lobby ready.
    /// </summary>
    [HideInInspector]
    public bool justSpawned;

    /// <summary>
    /// Unscaled seconds after a spawn during which no drop-in is taken, so the press that spawned a
    /// player (and freed its controller, for a bot) does not also drop in.
    /// </summary>
    public float dropInLockTime = 0.1f;

    /// <summary>
    /// A match needs two players to end, so the lobby is ready with two locked-in players.
    /// </summary>
    public int minReadyPlayers = 2;

    /// <summary>
    /// One entry per online slot (four), null where nobody is; null outside an online lobby.
    /// </summary>
    public PlayerInfo[] infoList;

    private const int infoSlots = 4;
    private const string dropInAction = "DropIn";
    private const string controlsAction = "ContextAction2";

    private float dropInsLockedUntil = -1f;
    private int teamPlayers = -1;
    private int dropInFrame = -1;

    /// <summary>
    /// What the online lobby screen shows for one player.
    /// </summary>
    public class PlayerInfo
    {
        public NetworkedClient.LobbyStatus status;
        public string name;
        public TANKS.Character character;
        public bool master;
        public int ping;
        public string country;
        public int goldRoomWins;
    }

    void Awake()
    {
        instance = this;

        if (panels == null || panels.Length == 0)
        {
            panels = FindObjectsOfType<LobbyPanel>();
        }

        // Panel numbers follow the array, so the RPC and room-property slots match on every client.
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].num = i;
            if (panels[i].manager == null)
            {
                panels[i].manager = this;
            }
        }
    }

    /// <summary>
    /// Players back from a match keep their PlayerData (it outlives the scene): each takes the next
    /// panel again, in player order, with its character and CPU difficulty, and its tank spawns on
    /// it without the lock-in chirp. Going back to the title, the menu has dropped them already.
    /// </summary>
    void Start()
    {
        if (NetworkManager.Online() || GameManager.instance == null)
        {
            return;
        }

        int next = 0;
        foreach (PlayerData d in GameManager.instance.activePlayers.ToArray())
        {
            if (d == null || d.miniMe || d.character == null || d.panel != null || next >= panels.Length)
            {
                continue;
            }

            LobbyPanel panel = panels[next++];
            panel.Assign(d);
            panel.Spawn(null, false);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        // The lobby's context action shows the controls screen, which backs out to the lobby again
        // on Cancel or the same action (the mods button takes a held ContextAction1 here). It reads
        // last frame's active, so the press that backed out of the controls screen does not reopen it.
        if (active && !SceneLoader.loading && UIControls.instance != null && UIControls.instance.controls.GetButtonDown(controlsAction))
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.controls);
        }

        active = MainMenuManager.currentScreen == MainMenuManager.Screens.lobby && !ExpMenu.LevellingUp;

        if (NetworkManager.Online() && PhotonNetwork.isMasterClient)
        {
            InitializeRoomSlots();
        }

        SplitKeyboard();
        TestDropIn(false);

        // Blitz teams come on with a mod, not a mode (SetGameMode builds TeamAttack's): the lobby
        // builds the teams and their captains when teams turn on or a player comes or goes while
        // they are on, and clears them when they go. Matchmaking's teams are its parties'
        // (NetworkManager.AssignTeams).
        int players = ModManager.TeamsActive() ? GameManager.instance.activePlayers.Count : -1;
        if (players != teamPlayers && !NetworkManager.InCrapshootLobby())
        {
            if (players == -1)
            {
                RemoveTeams();
            }
            else
            {
                UpdateTeams();
            }
        }
        teamPlayers = players;

        if (justSpawned && active)
        {
            justSpawned = false;
            if (ShouldOpenMaps())
            {
                MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.maps);
            }
        }

        UpdateInfoList();
    }

    #region drop-ins

    /// <summary>
    /// True when a DropIn press this frame is (or already was) taken as a drop-in. With test set it
    /// only answers; otherwise it assigns each such press to the first free panel. A panel asks
    /// this before locking in, so a press shared with a joining player does not also lock it in.
    /// </summary>
    public bool TestDropIn(bool test)
    {
        if (dropInFrame == Time.frameCount)
        {
            return true;
        }

        if (!CanDropIn())
        {
            return false;
        }

        bool droppedIn = false;
        bool keyboardTaken = false;
        foreach (Rewired.Player p in ReInput.players.Players)
        {
            if (!p.GetButtonDown(dropInAction) || GameManager.ControllerInUse(p))
            {
                continue;
            }

            // Both keyboard slots can read the same key; one key press brings in one player.
            bool keyboard = IsKeyboardSlot(p);
            if (keyboard && keyboardTaken)
            {
                continue;
            }

            if (test)
            {
                return true;
            }

            LobbyPanel panel = GetFreePanel();
            if (panel == null)
            {
                break;
            }

            DropIn(panel, p);
            droppedIn = true;
            keyboardTaken |= keyboard;
        }

        if (droppedIn)
        {
            dropInFrame = Time.frameCount;
        }
        return droppedIn;
    }

    public void LockDropIns()
    {
        dropInsLockedUntil = Time.unscaledTime + dropInLockTime;
    }

    private bool CanDropIn()
    {
        if (!active || Time.unscaledTime < dropInsLockedUntil || SceneLoader.loading || GUIManager.errorActive || NetworkManager.connecting || InputPoller.Polling())
        {
            return false;
        }

        // Spectators never play. In the gold room each client brings one player only.
        if (NetworkManager.Online() && (NetworkManager.isSpectator || (NetworkManager.inGoldRoom && NetworkManager.LocalDataExists())))
        {
            return false;
        }

        return GetFreePanel() != null;
    }

    private void DropIn(LobbyPanel panel, Rewired.Player p)
    {
        // Every device the lobby sees belongs to a Rewired player of its own (the two keyboard halves
        // are players 0 and 1), so the panel always takes the press as a controller.
        InputEvent input = new InputEvent();
        input.keyboard = false;
        input.keyboardNum = IsKeyboardSlot(p) ? p.id : -1;
        input.controller = p;

        if (NetworkManager.Online() && panel.sync != null)
        {
            // The room property claims the slot; LobbyPanelSync then takes over the panel's view.
            panel.sync.SetOwner(PhotonNetwork.player.ID);
            panel.playerID = PhotonNetwork.player.ID;
        }

        Debug.Log("Drop in: " + p.name + " takes panel " + panel.num + ".");
        panel.Assign(input);
        panel.Assign();
    }

    /// <summary>
    /// The first panel nobody holds, here or (online) in the room; null when all are taken.
    /// </summary>
    private LobbyPanel GetFreePanel()
    {
        foreach (LobbyPanel panel in panels)
        {
            if (panel == null || panel.assigned || panel.data != null)
            {
                continue;
            }

            if (NetworkManager.Online() && panel.sync != null && panel.sync.GetNetworkedOwner() != -1)
            {
                continue;
            }

            return panel;
        }
        return null;
    }

    /// <summary>
    /// Rewired players 0 and 1 are the two halves of the keyboard (as PlayerData.IsKeyboard).
    /// </summary>
    private static bool IsKeyboardSlot(Rewired.Player p)
    {
        return p.id == 0 || p.id == 1;
    }

    /// <summary>
    /// A free keyboard slot gets the same maps its PlayerData would give it
    /// (PlayerData.UpdateKeyboardControls): while the other half plays, it only reads its own keys,
    /// so a key of the playing half never drops in the free one.
    /// </summary>
    private void SplitKeyboard()
    {
        GameManager game = GameManager.instance;
        if (game == null)
        {
            return;
        }

        if (!game.ControllerInUse(0))
        {
            bool alone = !game.ControllerInUse(1);
            Rewired.Player first = ReInput.players.GetPlayer(0);
            first.controllers.maps.SetMapsEnabled(alone, ControllerType.Keyboard, 2, 0);
            first.controllers.maps.SetMapsEnabled(alone, ControllerType.Keyboard, 2, 2);
        }

        if (!game.ControllerInUse(1))
        {
            ReInput.players.GetPlayer(1).controllers.maps.SetMapsEnabled(!game.ControllerInUse(0), ControllerType.Keyboard, 2, 1);
        }
    }

    #endregion

    #region readiness

    /// <summary>
    /// True when every assigned panel has its player spawned and at least minReadyPlayers have.
    /// Without includeSpectators, the panels of spectating clients are left out.
    /// </summary>
    public bool Ready(bool includeSpectators = false)
    {
        int lockedIn = 0;
        foreach (LobbyPanel panel in panels)
        {
            if (panel == null || !panel.assigned)
            {
                continue;
            }

            if (!includeSpectators && SpectatorPanel(panel))
            {
                continue;
            }

            if (!LockedIn(panel))
            {
                return false;
            }
            lockedIn++;
        }
        return lockedIn >= minReadyPlayers;
    }

    private static bool LockedIn(LobbyPanel panel)
    {
        // Another client's panel has no player object here; its sync says whether it spawned.
        if (panel.mine)
        {
            return panel.player != null;
        }
        return panel.sync != null && panel.sync.droppedIn;
    }

    private static bool SpectatorPanel(LobbyPanel panel)
    {
        if (!NetworkManager.Online() || panel.sync == null)
        {
            return false;
        }
        NetworkedClient client = NetworkedClient.GetClientByID(panel.sync.owner);
        return client != null && client.spectator;
    }

    /// <summary>
    /// Bots play offline and in private online rooms, never in matchmaking or the gold room.
    /// </summary>
    public static bool CanSpawnBot()
    {
        return !NetworkManager.Online() || (NetworkManager.InPrivateLobby() && !NetworkManager.inGoldRoom);
    }

    /// <summary>
    /// The map screen opens when a spawn makes the lobby ready; the host picks the map online, the
    /// gold room starts by itself and matchmaking searches instead.
    /// </summary>
    private bool ShouldOpenMaps()
    {
        return active && MainMenuManager.instance != null && MapSelector.instance != null && NetworkManager.IsMaster()
            && !NetworkManager.InCrapshootLobby() && !NetworkManager.inGoldRoom && Ready(true);
    }

    #endregion

    #region characters

    /// <summary>
    /// The first character no panel shows, unlocked ones first.
    /// </summary>
    public int GetFreeCharacter()
    {
        int lockedFree = -1;
        for (int c = 0; c < GameManager.instance.maxCharacters; c++)
        {
            if (PanelHolds(c))
            {
                continue;
            }

            if (!GameManager.instance.characters[c].IsLocked())
            {
                return c;
            }

            if (lockedFree == -1)
            {
                lockedFree = c;
            }
        }
        return lockedFree != -1 ? lockedFree : 0;
    }

    /// <summary>
    /// The first character no active player holds.
    /// </summary>
    public int GetFreeCharacterData()
    {
        for (int c = 0; c < GameManager.instance.maxCharacters; c++)
        {
            bool held = false;
            foreach (PlayerData d in GameManager.instance.activePlayers)
            {
                if (d != null && d.character != null && d.character.characterID == c)
                {
                    held = true;
                    break;
                }
            }

            if (!held)
            {
                return c;
            }
        }
        return 0;
    }

    private bool PanelHolds(int character)
    {
        foreach (LobbyPanel panel in panels)
        {
            if (panel != null && panel.charNum == character)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sent by a panel online (AllViaServer), so every copy of that panel steps together.
    /// </summary>
    [PunRPC]
    public void ChangeCharacter(int panel, int dir)
    {
        if (panel >= 0 && panel < panels.Length)
        {
            panels[panel].ChangeCharacter(dir);
        }
    }

    #endregion

    #region panels and teams

    public void UnassignAllPanels(bool effects)
    {
        foreach (LobbyPanel panel in panels)
        {
            if (panel != null && (panel.assigned || panel.data != null))
            {
                panel.Unassign(effects);
            }
        }
    }

    /// <summary>
    /// Splits the players into two teams, alternating in join order, and picks the captains. Online
    /// the master decides and sends the teams.
    /// </summary>
    public void UpdateTeams()
    {
        if (!NetworkManager.IsMaster())
        {
            return;
        }

        int count = 0;
        foreach (PlayerData d in GameManager.instance.activePlayers)
        {
            if (d != null && !d.miniMe)
            {
                d.team = count % 2;
                count++;
            }
        }

        TeamManager.captains[0] = null;
        TeamManager.captains[1] = null;
        TeamManager.UpdateCaptains(false);

        foreach (PlayerData d in GameManager.instance.activePlayers)
        {
            if (d != null && d.player != null)
            {
                d.player.SetTeamColor(d.team);
            }
        }

        if (NetworkManager.Online() && NetworkManager.instance)
        {
            NetworkManager.instance.SyncTeams();
        }
    }

    /// <summary>
    /// Clears the captains and gives every spawned tank its own colours back.
    /// </summary>
    public void RemoveTeams()
    {
        TeamManager.captains[0] = null;
        TeamManager.captains[1] = null;

        foreach (PlayerData d in GameManager.instance.activePlayers)
        {
            if (d != null && d.player != null && d.player.viewUtil != null)
            {
                d.player.viewUtil.RemoveTeamColor();
            }
        }
    }

    /// <summary>
    /// Leaves the lobby: the local lobby to the title with every player dropped, an online lobby
    /// (also one whose search was backed out of, offline by then) out of the room and back to the
    /// online menu of the main lobby.
    /// </summary>
    public void BackOut()
    {
        Debug.Log("Leaving the lobby.");
        if (!GameManager.InOnlineLobby())
        {
            UnassignAllPanels(false);
            GameManager.instance.ClearPlayers();
            if (MainMenuManager.instance != null)
            {
                MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.title);
            }
        }
        else
        {
            PhotonNetwork.Disconnect();
            GameManager.instance.ClearPlayers();
            GameManager.instance.ResetGame();
            MainMenuManager.startingScreen = MainMenuManager.Screens.onlineOptions;
            MainMenuManager.currentScreen = MainMenuManager.Screens.onlineOptions;
            SceneLoader.LoadSceneByName(GameManager.lobby);
        }
    }

    #endregion

    #region online

    /// <summary>
    /// The master opens each panel's pair of room properties (-1: no owner, no character), which
    /// LobbyPanelSync reads and claims.
    /// </summary>
    private void InitializeRoomSlots()
    {
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        foreach (LobbyPanel panel in panels)
        {
            if (panel == null || panel.sync == null)
            {
                continue;
            }

            if (!PhotonNetwork.room.CustomProperties.ContainsKey(panel.sync.networkedOwnerString))
            {
                props[panel.sync.networkedOwnerString] = -1;
            }
            if (!PhotonNetwork.room.CustomProperties.ContainsKey(panel.sync.networkedCharString))
            {
                props[panel.sync.networkedCharString] = -1;
            }
        }

        if (props.Count > 0)
        {
            PhotonNetwork.room.SetCustomProperties(props, null, false);
        }
    }

    /// <summary>
    /// One entry per player of each client, in client order, as NetworkedClient reports them
    /// (statuses and characters per local player, names numbered as UpdateOnlineNames does).
    /// </summary>
    private void UpdateInfoList()
    {
        if (!NetworkManager.Online() || NetworkManager.clientList == null)
        {
            infoList = null;
            return;
        }

        PlayerInfo[] list = new PlayerInfo[infoSlots];
        int slot = 0;
        foreach (NetworkedClient client in NetworkManager.clientList)
        {
            if (client == null || client.statuses == null)
            {
                continue;
            }

            for (int i = 0; i < client.statuses.Length && slot < list.Length; i++)
            {
                PlayerInfo info = new PlayerInfo();
                info.status = (NetworkedClient.LobbyStatus)client.statuses[i];
                info.name = i == 0 ? client.steamName : client.steamName + " (" + i + ")";
                int character = client.characters != null && i < client.characters.Length ? client.characters[i] : 0;
                info.character = character < GameManager.instance.characters.Length ? GameManager.instance.characters[character] : null;
                info.master = i == 0 && client.photonView != null && client.photonView.owner != null && client.photonView.owner.IsMasterClient;
                info.ping = Mathf.RoundToInt(client.ping * 1000f);
                info.country = client.country;
                info.goldRoomWins = client.goldRoomWins;
                list[slot++] = info;
            }
        }
        infoList = list;
    }

    #endregion
}
