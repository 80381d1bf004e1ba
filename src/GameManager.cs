/*
 * Runs a whole match from one persistent component. The first instance survives scene loads, and
 * every copy a later scene brings in destroys itself. Each scene load runs InitializeLevel, which
 * resets round state, syncs Photon peers, gathers PlayerData, applies modifiers, spawns players
 * and then marks the level initialized. Each frame, Update sets Time.timeScale and, once an arena
 * level is ready, starts CheckForGameEnd, which waits for the end condition, ends the round, shows
 * the scoreboard and moves the playlist on. Points pass through the pointsToAward and
 * pointsToCancel queues, and most queries read the shared activePlayers list, which GatherData
 * rebuilds from tagged objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine.UI;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using UnityEngine.PostProcessing;
using UnityEngine.Analytics;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using TANKS;

/// <summary>
/// Other scripts reach the live instance through the static instance field. Most player queries
/// walk activePlayers, so they see whatever the last GatherData, Update cleanup or direct edit left
/// in it.
/// </summary>
public class GameManager : MonoBehaviour {
    public bool showReplays = true;
    public Character[] characters;//SET IN INSPECTOR ONLY
    public List<PlayerData> activePlayers; //SET IN GAMEMANAGER
    public bool paused; //SET IN GAMEMANAGER
    public bool levelInitialized; //SET IN GAMEMANAGER
    /// <summary>
    /// Seconds waited after the end condition first holds in non-deathmatch modes. After the wait
    /// the condition is checked again, so a change during the replay window can keep the round
    /// going.
    /// </summary>
    public float endGameDelay;
    /// <summary>
    /// Seconds between locking the scoreboard and calling EndRound. While the scoreboard is locked,
    /// KillConfirmed and PenaltyConfirmed no longer change scores.
    /// </summary>
    public float scoreLockDelay;
    public float itemSpawnTimeMin;
    public float itemSpawnTimeMax;
    /// <summary>
    /// Pause after each crate is requested before SpawnCrates checks the crate count again.
    /// </summary>
    public float itemSpawnTimeYield;
    public float deathmatchRespawnTime;

    //DEATHMATCH SETTINGS
    public int deathmatchTime; //timer mode
    /// <summary>
    /// InitializeDeathmatch overwrites this with scoreToWin. In timer deathmatch it is the number
    /// of rounds that must be played before FinalWinner or SuddenDeath can end the match.
    /// </summary>
    public int deathmatchRounds; //classic mode
    /// <summary>
    /// Number of stocks InitializeDeathmatch gives each player when stock mode is on.
    /// </summary>
    public int deathmatchStocks; //stock mode
    [HideInInspector]
    public int roundsPlayed;

    //VARIABLES NOT INITIALIZED BY INSPECTOR
    //the bullet time factor
    private float slowMo = 1;
    /// <summary>
    /// Awake copies this into the static currentTimeScale.
    /// </summary>
    public float defaultTimeScale;
    public int maxCharacters;//SET IN GAMEMANAGER
    /// <summary>
    /// Set on the master in StartNewGame from GetScoreToWin. A player at or above this score, with
    /// no tie at the top, wins the match.
    /// </summary>
    public int scoreToWin; //SET IN GAMEMANAGER
    /// <summary>
    /// WaitForClients keeps waiting until at least this many non-miniMe players have been gathered.
    /// StartNewGame and EndRound refresh it from the current player list.
    /// </summary>
    public int numPlayers; //SET IN GAMEMANAGER
    /// <summary>
    /// Indexed by player count minus two and capped at index 2. Two players read entry 0, three
    /// read entry 1, and four or more read entry 2.
    /// </summary>
    [SerializeField]
    int[] scoresToWinSurvivor; //SET IN INSPECTOR ONLY
    /// <summary>
    /// Same indexing as scoresToWinSurvivor, used when the mode is Headhunter.
    /// </summary>
    [SerializeField]
    int[] scoresToWinHeadHunter;
    /// <summary>
    /// GetPlaylist and the medley music code index this by map zone minus one, so zone values are
    /// expected to start at 1.
    /// </summary>
    public Playlist[] playlists; //SET IN PLAYLISTS PREFAB ONLY
    public Playlist testPlaylist;
	//The scene names for the levels
	public const string lobby = "Lobby";
	public const string onlineLobby = "LobbyOnline";
    public const string tutorial = "Tutorial";
    const string winner = "Winner";
    const string credits = "Credits";
    /// <summary>
    /// ResetGame clears this unless it is reloading the scene. NextLevel reloads the active scene
    /// when it is null.
    /// </summary>
    public static Playlist currentPlaylist;
    static string currentLevel; //current level in progress
    /// <summary>
    /// Playlist index of the last song loaded by the medley routine. A value of -1 makes the next
    /// medley swap always load.
    /// </summary>
    private int oldSelect = -1;
    //an array of the characters currently in play, in order of player num
    //SET IN LOBBY MANAGER ONLY
    public GameObject[] defaultPlayers;
    public GameObject playerDataPrefab;
    /// <summary>
    /// Claimed by the first GameManager in DestroyIfCopy. Later copies compare against it and
    /// destroy themselves.
    /// </summary>
    public static GameManager instance; //SET IN AWAKE
    public Character testChar; //SET IN INSPECTOR ONLY

	/// <summary>
	/// During a round this holds one player number per point earned. After ConsolidatePoints it
	/// holds four per-player counts in player order instead.
	/// </summary>
	public Queue<int> pointsToAward;
    /// <summary>
    /// One player number for each point taken back by a Headhunter penalty. ConsolidatePoints
    /// subtracts these from the award counts.
    /// </summary>
    public Queue<int> pointsToCancel;
    public BombTimer bombs;
    public TeamManager teams;
    public SpawnManager spawner;
	/// <summary>
	/// Indexed by activePlayers.Count minus two. A player trailing the leader by at least this many
	/// points gets a shield under BalanceShields.
	/// </summary>
	public int[] shieldMargins;
	public float deadZone;
    public float deadZoneUI;
    public float timeOutTime;
    /// <summary>
    /// Passed to the test player in AddTestPlayer. ResetGame clears it except in target mode, so
    /// Break the Targets keeps the same controller between runs.
    /// </summary>
    public Rewired.Player singlePlayerController;
    /// <summary>
    /// Unscaled seconds spent in an arena since StartNewGame set this to zero. Slow motion and
    /// pauses with timeScale 0 do not shorten it.
    /// </summary>
    public static float playingTime;
    public static float rounds;
    public static float modifierRounds;
    [HideInInspector]
    public bool roundInProgress; //SET IN INSPECTOR HIDDEN
    /// <summary>
    /// Created in Awake. RandomFloat, RandomRange, CoinFlip, Coinflip, LaunchRandomMap and crate
    /// and character picks all draw from it.
    /// </summary>
    public System.Random random; //SET IN AWAKE
    /// <summary>
    /// Bloom intensity put back when a slow-motion effect finishes.
    /// </summary>
    const float bloomIntensity = 0.15f;
    /// <summary>
    /// Cached end-of-round flag. Only UpdateGameOver changes it and InitializeLevel clears it, so
    /// GameOver() can be read cheaply every frame.
    /// </summary>
    bool gameOver;
    public BotHelper botHelper;
    [HideInInspector]
    public List<ShellScript> shellList;

    /// <summary>
    /// Sets the cursor, then creates the point queues and shell list before the duplicate check, so
    /// they exist even on a copy that is about to be destroyed.
    /// </summary>
    private void Awake() {
        // The cursor is hidden only in standalone non-debug builds. The editor and debug builds
        // keep it visible.
        if (!Application.isEditor && !Debug.isDebugBuild)
            Cursor.visible = false;
        else
            Cursor.visible = true;

        pointsToAward = new Queue<int>();
        pointsToCancel = new Queue<int>();
        shellList = new List<ShellScript>();
        // A duplicate stops here, so the save loading and analytics below run only on the
        // surviving instance.
        if (DestroyIfCopy())
            return;

        activePlayers = new List<PlayerData>();
        events = GetComponent<EventManager>();
        gold = GetComponent<GoldRoomManager>();
        // Saves are loaded only when none are in memory yet. This sends the GameLoaded event with
        // the stored games-played count once per run rather than on every scene.
        if (SaveData.current == null) {
            SaveLoad.Load();
            InitializeLanguage();
            string eventName = "GameLoaded";

            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add("gamesPlayed", SaveData.GetInt("gamesPlayed"));

            AnalyticsEvent(eventName, dict);

        }
        // Also sets currentTimeScale from the inspector default here.
        botHelper = GetComponent<BotHelper>();
        random = new System.Random();
        currentTimeScale = defaultTimeScale;
    }

    /// <summary>
    /// Unscaled time at which InitializeLevel finished; sceneRuntime measures from it.
    /// </summary>
    private float sceneLoadedTime;
    /// <summary>
    /// When positive, and the network mode is not Matchmaking, GetScoreToWin returns this value
    /// instead of the per-mode tables.
    /// </summary>
    public static int roundLengthOverride;
    public static int queuedExp;
    public GameObject networkManager;
    public GameObject airStrikeTarget;

    public static EventManager events;
    /// <summary>
    /// True from StartNewGame until ResetGame.
    /// </summary>
    public static bool matchActive;

    public GoldRoomManager gold;
    [HideInInspector]
    public bool returningFromGame;

    public GameObject itemCrate;
    /// <summary>
    /// Layers that block a crate or airstrike spot. SpawnCrate also needs the downward ray to hit
    /// one of these layers, so a crate always has ground below it.
    /// </summary>
    public LayerMask crateSpawnBlockerLayers;
    public bool spawnCratesOnClick;
    /// <summary>
    /// Greatest drop allowed between a crate spawn point and the surface under it.
    /// </summary>
    public float maxCrateSpawnHeight;

    /// <summary>
    /// OnDisable removes the same handler, so a disabled manager does not start crate spawning on
    /// round start.
    /// </summary>
    void OnEnable() {
        EventManager.OnRoundStarted += StartCrateSpawning;
    }

    void OnDisable() {
        EventManager.OnRoundStarted -= StartCrateSpawning;
    }

    /// <summary>
    /// Start handles only the first scene. After that, OnLevelWasLoaded starts InitializeLevel.
    /// DontDestroyOnLoad keeps this object, and its running coroutines, alive through scene
    /// changes.
    /// </summary>
    void Start() {
        InitializeOptions();

        DontDestroyOnLoad(gameObject);
        if (!LobbyActive()) {

            // With no lobby manager in the starting scene, Photon runs in offline mode, so network
            // calls work locally without a server.
            PhotonNetwork.offlineMode = true;
        }
        StartCoroutine(InitializeLevel());
    }

    public static void AnalyticsEvent(string name) { AnalyticsEvent(name, new Dictionary<string, object>()); }

    /// <summary>
    /// Events are sent only in built players. In the editor the call does nothing.
    /// </summary>
    public static void AnalyticsEvent(string name, Dictionary<string, object> dict) {
        if (!Application.isEditor) {
            Analytics.CustomEvent(name, dict);
        }
    }

    /// <summary>
    /// A missing setting, or a stored -1, means follow the system language. Any other value is used
    /// as the language index directly.
    /// </summary>
    public static void InitializeLanguage() {
        if (!SettingsData.HasInt("languageSetting") || SettingsData.GetInt("languageSetting") == -1) {
            LocalizedText.SetLanguageToSystemLanguage();
        }
        else {
            LocalizedText.currentLanguageIndex = SettingsData.GetInt("languageSetting");
        }
    }

    /// <summary>
    /// Applies the saved settings before the first level runs. The saved name is pushed to
    /// GameSparksManager only when it differs from the name it already has.
    /// </summary>
    void InitializeOptions() {
        string username = SaveData.GetString("username");
        if (!username.Equals(GameSparksManager.GetName())) {
            GameSparksManager.instance.ChangeUsername(username);
        }
        MusicManager.disableSurround = !SettingsData.GetBool("surroundSetting");
        Application.targetFrameRate = SettingsData.GetInt("frameCapSetting");
        Shader.globalMaximumLOD = SettingsData.GetBool("grassSetting") ? AnimatedGrassOption.highLOD : AnimatedGrassOption.lowLOD;
        // Stored volumes are percentages. For example, a saved 75 sets the bus volume to 0.75.
        int vol = 100;
        vol = SettingsData.GetInt("masterVolSetting");
        MusicManager.instance.masterBus.setVolume((float)vol / 100f);
        vol = SettingsData.GetInt("musicVolSetting");
        MusicManager.instance.musicBus.setVolume((float)vol / 100f);
        vol = SettingsData.GetInt("ambientVolSetting");
        MusicManager.instance.ambienceBus.setVolume((float)vol / 100f);
        vol = SettingsData.GetInt("sfxVolSetting");
        MusicManager.instance.sfxBus.setVolume((float)vol / 100f);
        ShakeManager.shakeEnabled = SettingsData.GetBool("shakeSetting");
        Player.rumblerEnabled = SettingsData.GetBool("rumbleSetting");
        CameraController.horizontalSizeOffsetVal = SettingsData.GetFloat("cameraZoomOffset");
    }

    /// <summary>
    /// The effective time scale is GetTimeScale() times slowMo. For example, a modifier time of 1
    /// during slow motion gives 1 × 0.2 = 0.2. At 0, which happens when paused offline or when an
    /// error is shown, the frame stops here, so play time, the round-start check and the null
    /// cleanup are all skipped.
    /// </summary>
    void Update() {
        Time.timeScale = GetTimeScale() * slowMo;
        if (Time.timeScale == 0)
            return;
        // Keeps a pending quit from being stuck behind a pause.
        if (quitting) {
            paused = false;
        }

        UpdatePlayTime();

        TestRoundStart();
        // Removes PlayerData objects that were destroyed, which Unity's overloaded == reports as
        // null. Stepping i back after RemoveAt makes sure the element that moved into slot i is
        // still checked.
        for (int i = 0; i < activePlayers.Count; i++) {
            if (activePlayers[i] == null) {
                activePlayers.RemoveAt(i);
                i--;
            }
        }
    }

    public float RandomFloat() {
        return (float)random.NextDouble();
    }

    /// <summary>
    /// Returns min + (max − min) × r with r in [0, 1), so max itself is never returned. For
    /// example, min 2, max 5 and r 0.5 give 3.5.
    /// </summary>
    public float RandomRange(float min, float max) {
        float range = max - min;

        float fract = range * RandomFloat();

        return min + fract;

    }

    /// <summary>
    /// True when the drawn double is at least 0.5.
    /// </summary>
    public bool CoinFlip() {
        return random.NextDouble() >= 0.5;
    }
    /// <summary>
    /// The first instance claims the static slot and returns false. A different instance destroys
    /// its GameObject and returns true. Destroy takes effect at the end of the frame, so callers
    /// must return at once when this is true.
    /// </summary>
    bool DestroyIfCopy() {
        if (instance == null) {
            instance = this;
            return false;
        }
        else if (instance != this) {
            Destroy(gameObject);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs after each scene load. The persistent instance reinitializes, and a GameManager that
    /// came with the new scene removes itself here.
    /// </summary>
    void OnLevelWasLoaded(int level) {
        if (DestroyIfCopy())
            return;
        StartCoroutine(InitializeLevel());
    }

    /// <summary>
    /// Slow motion runs only inside an arena, while no scene is loading and while the scoreboard is
    /// hidden.
    /// </summary>
    public void SlowMo(bool returnToNormal = true) {
        if (instance.PlayingInArena() && !SceneLoader.loading && !GUIManager.instance.displayingScoreboard) {
            StartCoroutine(SlowMoRoutine(returnToNormal));
        }
    }

    /// <summary>
    /// Drops the game to one fifth speed for one second of real time. Bloom falls as (1.4 −
    /// 1.4·t)/2, starting at 0.7; for example, t = 0.5 gives 0.35. Unscaled delta time is used
    /// because scaled time runs slowly here. Afterwards, bloom goes back to bloomIntensity and
    /// speed goes back to normal.
    /// </summary>
    IEnumerator SlowMoRoutine(bool returnToNormal = true) {
        slowMo = .2f;
        float yieldTime = 1f; //real time, not scaled
        PostProcessingBehaviour ppb = CameraController.GetCamera().GetComponent<PostProcessingBehaviour>();
        BloomModel.Settings bloomSettings = ppb.profile.bloom.settings;
        float initialIntensity = bloomIntensity;
        float t = 0;
        while(t < yieldTime) {
            bloomSettings.bloom.intensity = (1.4f-(1.4f*(t/yieldTime)))/2f;
            // The edited settings are written back to the profile each frame, and that assignment
            // is what applies the new intensity.
            ppb.profile.bloom.settings = bloomSettings;
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        bloomSettings.bloom.intensity = initialIntensity;
        ppb.profile.bloom.settings = bloomSettings;
        slowMo = 1;
    }

    /// <summary>
    /// Runs on every scene load. The order matters. Round state is reset first. Network sync and
    /// player gathering come before modifiers are applied. Modifiers come before deathmatch setup
    /// and player spawning. The scoreboard is created before players spawn. Only then is
    /// levelInitialized set, which lets TestRoundStart begin checking for the round end.
    /// </summary>
    IEnumerator InitializeLevel() {
        levelInitialized = false;
        pointsToAward.Clear();
        pointsToCancel.Clear();
        // Emptied so that no PlayerData reference from the old scene survives until GatherData
        // refills the list.
        activePlayers.Clear();
        slowMo = 1;
        
        Camera c = CameraController.GetCamera();
        if(c != null) {
            PostProcessingBehaviour ppb = c.GetComponent<PostProcessingBehaviour>();
            if (ppb) {
                BloomModel.Settings bloomSettings = ppb.profile.bloom.settings;
                bloomSettings.bloom.intensity = bloomIntensity;
            }
        }        
		// With gameOver and roundInProgress both false, TestRoundStart can start a fresh end check
		// once this level is ready.
		gameOver = false;
		StopCoroutine ("CheckForGameEnd");
        roundInProgress = false;
        
        // Checked after the reset so a duplicate stops before it touches the network or spawns
        // anything.
        if (DestroyIfCopy())
            yield break;

        // Break the Targets skips all client syncing and the ClientsHaveConnected event.
        if (!IsTargetMode()) {
            if (NetworkManager.Online()) {
                // The master transfers ownership of every physics object to itself before
                // spawning, then waits until clients report that they have loaded.
                if (PhotonNetwork.isMasterClient) { //SPAWN PHYSICS OBJECTS FIRST BY SETTING LOCAL OWNER FIRST
                    SyncPhysicsObjects();
                    if (!InOnlineLobby()) {
                        NetworkManager.Spawn();
                    }
                    yield return StartCoroutine(WaitForClients());
                }
                else {
                    // Clients take the playlist index the master stored in the room's custom
                    // properties, and fall back to playlist 0.
                    if (PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsKey("playlist")) {
                        SetPlaylist((int)PhotonNetwork.room.CustomProperties["playlist"]);
                    }
                    else {
                        SetPlaylist(0);
                    }
                }
            }

            EventManager.ClientsHaveConnected();
        }

		// Only the master pushes stats and modifiers and spawns its network objects, and never
		// while in the online lobby.
		if (NetworkManager.Online () && PhotonNetwork.isMasterClient && !InOnlineLobby()) {
            NetworkManager.instance.SyncStats();
            NetworkManager.instance.SyncMods();
			NetworkManager.Spawn ();
		}
		GatherData ();

        if (NetworkManager.instance && PhotonNetwork.isMasterClient  && ModManager.TeamsActive()) {
            NetworkManager.instance.SyncTeams();

        }
        // An arena with no players, such as a scene started on its own, gets a single test player.
        // Camera tracking is turned off unless this is the tutorial mode or scene.
        if (PlayingInArena() && activePlayers.Count == 0) {
            if (ModManager.GetCurrentMode() != ModManager.GameMode.Tutorial && !IsInTutorial()) {
                CameraController.instance.noTracking = true;
            }
            AddTestPlayer();
        }
        // Blocks until ModManager reports that it is ready, so the Chaos randomizing and
        // activation below see settled modifier state.
        yield return StartCoroutine(WaitForMods());
        if(PlayingInArena()) {
            if(ModManager.ModActive(ModManager.Mod.Chaos)) {
                ModManager.Randomize(true);
            }
        }
        InitializeMods();
        if(ModManager.DeathmatchActive() && PlayingInArena()) {
            InitializeDeathmatch();
        }
		//spawn the scoreboard first
        GUIManager.instance.InitializeScoreboard ();
		//then spawn all the players
        if (!NetworkManager.Online() || PhotonNetwork.isMasterClient) {
            // Players are spawned only by the master, or when offline, and never when a lobby
            // manager exists, which handles its own players.
            if (!LobbyManager.instance) {
                spawner.SpawnPlayers(PlayingInArena());
                if (PlayingInArena()) {
                    GUIManager.instance.StartLevel();
                }
            }
        }

        if (NetworkManager.Online()) {
            // An online arena player with no local data, who is not a spectator, gets the error
            // screen. The coroutine ends here with levelInitialized still false.
            if(PlayingInArena() && !NetworkManager.LocalDataExists() && !NetworkManager.isSpectator) {
                GUIManager.instance.error.GTFO(0, true);
                yield break;
            }
            PhotonPlayer player = PhotonNetwork.player;
            Hashtable hash = new Hashtable();
            // The master's WaitForClients polls this flag, and EndRound sets it back to false when
            // a round ends.
            hash.Add("loaded", true);
            player.SetCustomProperties(hash);
        }
        Debug.Log("Game Manager initialized.");
        levelInitialized = true;
        sceneLoadedTime = Time.unscaledTime;
		EventManager.InitializeLevel ();
        // Gathered again after the InitializeLevel event, so activePlayers includes objects that
        // were created during setup.
        GatherData();
        // Player modifiers are kept between levels only while the AccumulateCrates modifier is on.
        if (!ModManager.ModActive(ModManager.Mod.AccumulateCrates)) {
            ResetPlayerMods();
        }

        if (NetworkManager.Online() && PhotonNetwork.isMasterClient) {
            SyncPhysicsObjects();
        }
        // Waiting one frame before saving lets the newly loaded scene settle after a return from a
        // match.
        if (returningFromGame) {
            yield return null;
            SaveLoad.Save();
            returningFromGame = false;
        }
    }

    /// <summary>
    /// The master takes ownership of every physics sync view. This happens before spawning and
    /// again at the end of InitializeLevel, so objects spawned in between are covered too.
    /// </summary>
    void SyncPhysicsObjects() {
        if (PhotonNetwork.isMasterClient) {
            foreach(PhysicsObjectSync syncComponent in FindObjectsOfType<PhysicsObjectSync>()) {
                syncComponent.photonView.TransferOwnership(PhotonNetwork.player);
            }
        }
    }

    IEnumerator WaitForMods() {
        while(!ModManager.ModsReady()) {
            yield return null;
        }
    }
    /// <summary>
    /// Loops once per frame while fewer than numPlayers non-miniMe players are gathered, or while
    /// any non-master peer has "loaded" set to false. Peers without the key count as ready. After
    /// timeOutTime real seconds it gives up and initialization continues anyway.
    /// </summary>
    IEnumerator WaitForClients() {
        GatherData();
        float timeWaited = 0;
        bool ready = false;
        while (GetActivePlayers(true).Count < numPlayers || !ready) {
            timeWaited += Time.unscaledDeltaTime;
            GatherData();
            ready = true;
            foreach (PhotonPlayer p in PhotonNetwork.playerList) {
               
                // Only an explicit false blocks here. A peer whose properties have no "loaded"
                // entry does not hold up the wait.
                if (p.CustomProperties.ContainsKey("loaded") && !(bool)p.CustomProperties["loaded"] && !p.IsMasterClient) {
                    ready = false;
                }
            }
            if (timeWaited > timeOutTime) {
                print("Network Manager timed out. Proceeding...");
                yield break;
            }
            yield return null;
        }
        Debug.Log("Players ready.");
    }
    IEnumerator WaitForMaster() {
        if (PhotonNetwork.isMasterClient)
            yield break;
        float timeWaited = 0;
        while ((PhotonNetwork.inRoom && PhotonNetwork.masterClient.CustomProperties.ContainsKey("loaded") && !(bool)PhotonNetwork.masterClient.CustomProperties["loaded"])) {
            timeWaited += Time.unscaledDeltaTime;
            if (timeWaited > timeOutTime) {
                GUIManager.instance.error.GTFO(0, true);
                yield break;
                
            }
            yield return null;
        }
    }

    /// <summary>
    /// Unscaled seconds since the level finished initializing, or 0 while it is still loading.
    /// </summary>
    public float sceneRuntime {
        get {
            if (levelInitialized)
                return Time.unscaledTime - sceneLoadedTime;
            return 0;
        }
    }
    public void SetScoreToWin(int score) {
        scoreToWin = score;
    }

    /// <summary>
    /// Fewer than two distinct player numbers gives a fixed 5. Otherwise an active override wins,
    /// and then the mode's table is used. For example, three players in Survivor read
    /// scoresToWinSurvivor[min(1, 2)] = entry 1, and six players read entry 2.
    /// </summary>
    public int GetScoreToWin() {
        if (NumPlayers() < 2) return 5;
        print(NumPlayers());
        ModManager.GameMode mode = ModManager.GetCurrentMode();
        if(roundLengthOverride > 0 && NetworkManager.currentMode != NetworkManager.Mode.Matchmaking) {
            return roundLengthOverride;
        }
        if(mode == ModManager.GameMode.Headhunter)
            return scoresToWinHeadHunter[Mathf.Min(NumPlayers() - 2, 2)];
        return scoresToWinSurvivor[Mathf.Min(NumPlayers() - 2, 2)];
    }
    /// <summary>
    /// Called every unpaused frame. CheckForGameEnd runs synchronously up to its first yield and
    /// sets roundInProgress then, so this condition is false again by the next frame.
    /// </summary>
    void TestRoundStart() {
        //See if it's time to. Start!
        if (levelInitialized && !roundInProgress && PlayingInArena() && !GameOver()) {
            StopCoroutine(CheckForGameEnd());
            StartCoroutine(CheckForGameEnd());
        }
    }

    /// <summary>
    /// Rebuilds activePlayers from every object tagged PlayerData, including miniMe entries, then
    /// sorts them by player number.
    /// </summary>
    public void GatherData() {
        activePlayers.Clear();
        foreach(GameObject g in GameObject.FindGameObjectsWithTag("PlayerData")) {
            activePlayers.Add(g.GetComponent<PlayerData>());
        }
        SortData();
    }
    /// <summary>
    /// Returns the first non-miniMe entry with the given number. A negative or unknown number gives
    /// null.
    /// </summary>
    public PlayerData GetPlayer(int i) {
        //gets the player data you're looking for
        if (i >= 0) {
            foreach (PlayerData d in activePlayers) {
                if (d.playerNum == i && !d.miniMe) {
                    return d;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// gets the # of players who beat you
    /// </summary>
    public int GetRank(int i) {
        // With teams, the winning side's players rank 0 and everyone else ranks 3.
        if(ModManager.TeamsActive()) {
            PlayerData p = GetPlayer(i);
            if (p.IsWinner()) {
                return 0;
            }
            else {
                return 3;
            }
        }
        int rank = 0;
        int lastScoreCount = -1;
        PlayerData player = GetPlayer(i);
        // Counts players who scored more than this one. A player whose score equals the score
        // counted just before is skipped, so equal scores next to each other in player order count
        // once. For example, others on 5 and 5 give rank 1 to a player on 3.
        foreach (PlayerData d in GetActivePlayers()) {
            if (d.playerNum != i && d.score > player.score && d.score != lastScoreCount) {
                rank++;
                lastScoreCount = d.score;
            }
        }
        Debug.Log("Rank is " + rank);
        return rank;
    }
    /// <summary>
    /// The loop waits until gameOver is set by UpdateGameOver. Deathmatch then ends the round at
    /// once. Other modes wait endGameDelay and check again, and carry on if the condition no longer
    /// holds. After that, except in Break the Targets, it locks scores, waits for the replay, ends
    /// the round, waits for the network scores, shows the scoreboard and loads the next level.
    /// </summary>
    IEnumerator CheckForGameEnd() {

        if (!PlayingInArena()) {
            yield break;
        }
        roundInProgress = true;
        //Wait for game to be over.
        if (PlayingInArena()) {
            while (true) {
                if (!PlayingInArena()) {
                    yield break;
                }
                if (GameOver()) {
                    if (ModManager.DeathmatchActive()) {
                        //deathmatches are kill based, game ends automatically
                        break;
                    }
                    else {
                        //after scoring a kill, there is a *really* long wait to allow for replays
                        yield return new WaitForSeconds(endGameDelay);
                    }
                    // Checks the condition again after the replay delay, so a kill that no longer
                    // counts can cancel the end of the round.
                    UpdateGameOver();
                    if(GameOver()) {
                        break;
                    }
                }
                yield return null;
            }
            // In Break the Targets nothing more happens here. gameOver stays true, so
            // TestRoundStart does not start another check.
            roundInProgress = false;
			//end of round actions
            if (ModManager.GetCurrentMode() != ModManager.GameMode.BreakTheTargets) {
                // Locking first stops further kills or penalties from changing scores during the
                // replay delay.
                GUIManager.instance.scoreLocked = true;
                //This is the possible replay(in seconds)
                yield return new WaitForSeconds(scoreLockDelay);
                EndRound();
                if (NetworkManager.Online()) {

                    // Online, every peer waits for the score message. Clients then take the
                    // master's award and cancel queues in place of their own.
                    while (!GUIManager.instance.scoreRecieved) {
                        yield return null;
                    }
                    if (!PhotonNetwork.isMasterClient) {
                        pointsToAward = NetworkManager.instance.recievedScores;
                        pointsToCancel = NetworkManager.instance.recievedPenalties;

                    }


                }
                // Started by name on GUIManager. The loop below waits until the scoreboard has
                // finished before moving on.
                GUIManager.instance.StartCoroutine("DisplayScoreboard");

                while (GUIManager.instance.displayingScoreboard) {
                    yield return null;
                }
                if (!ModManager.ModActive(ModManager.Mod.AccumulateCrates)) {
                    ResetPlayerMods();
                }
                NextLevel();
        }


		}


	}

    /// <summary>
    /// Turns the per-event queues into four counts indexed by player number, so player numbers must
    /// be 0 to 3. Cancels are applied after all awards and cannot go below 0. For example, awards
    /// 1, 1, 2 with one cancel for 1 leave the queue as 0, 1, 1, 0.
    /// </summary>
    public void ConsolidatePoints() {
        int[] consolidation = new int[4];
        while (pointsToAward.Count > 0) {
            consolidation[pointsToAward.Dequeue()]++;
        }
        while (pointsToCancel.Count > 0) {
            int c = pointsToCancel.Dequeue();
            consolidation[c] = Mathf.Max(0, consolidation[c] - 1);
        }
        for (int i = 0; i <= 3; i++) {
            print("POINT QUEUED (CONSOLIDATED): " + consolidation[i]);
            pointsToAward.Enqueue(consolidation[i]);
        }
    }

    /// <summary>
    /// Counts the round, stops bombs and crate spawning, and runs the achievement checks, whose
    /// exceptions are only logged. Then the round winner's point is queued according to the mode.
    /// Headhunter queues nothing here because KillConfirmed already queued its points during play.
    /// </summary>
    public void EndRound() {
        roundsPlayed++;
        bombs.Deactivate();
        StopCrateSpawning();
        try {
            AchievementManager.instance.RoundEndAchievementChecks();
        }
        catch(Exception e) {
            Debug.Log(e.ToString());
        }
        ModManager.GameMode mode = ModManager.GetCurrentMode();
        PlayerData winner = DecideWinner();
        if (winner != null) {
            if (ModManager.TeamsActive()) {
                // With teams, the point goes to the captain of the winning team, not to the player
                // who survived.
                pointsToAward.Enqueue(teams.GetCaptain(winner.team).playerNum);
                print("POINT QUEUED (TEAMS): " + teams.GetCaptain(winner.team).playerNum);
                teams.GetCaptain(winner.team).AddScore(1);
            }
            else {
                switch (mode) {
                    case ModManager.GameMode.Survivor:
                        pointsToAward.Enqueue(winner.playerNum);
                        print("POINT QUEUED (SURVIVOR): " + winner.playerNum);
                        winner.AddScore(1);
                        // Runs after AddScore, so the winner's new score counts when comeback
                        // flags are set.
                        MarkComeback();
                        break;
                    default:
                        if (ModManager.StockModeActive()) {
                            pointsToAward.Enqueue(winner.playerNum);
                            print("POINT QUEUED (BLITZ STOCKS): " + winner.playerNum);
                            winner.AddScore(1);
                            MarkComeback();
                        }
                        else if (ModManager.GetCurrentMode() == ModManager.GameMode.Headhunter) {
                            MarkComeback();
                            MarkHattricks();
                        }
                        break;
                }
            }

        }

        if (NetworkManager.Online()) {
            if (PhotonNetwork.isMasterClient) {
                Debug.Log("Pushing Score");
                NetworkManager.SyncScore();
                NetworkManager.instance.SyncStats();
                NetworkManager.instance.PushScoreMaster();
            }
            // Every peer marks itself as not loaded, so the master's next WaitForClients waits for
            // each client to finish its own load.
            PhotonPlayer player = PhotonNetwork.player;
            Hashtable hash = new Hashtable();
            hash.Add("loaded", false);
            player.SetCustomProperties(hash);
            numPlayers = GetActivePlayers().Count;
        }


    }

    /// <summary>
    /// Always returns a new list. With excludeJingus true, which is the default, miniMe entries are
    /// left out. With false, it is a plain copy.
    /// </summary>
    public List<PlayerData> GetActivePlayers(bool excludeJingus = true) {
        List<PlayerData> allNonJingus = new List<PlayerData>();
        foreach (PlayerData data in activePlayers) {
            if(!data.miniMe || !excludeJingus)
                allNonJingus.Add(data);
        }
        return allNonJingus;
    }

    public void ResetPlayerMods() {
        foreach (PlayerData p in activePlayers) {
            p.ClearMods();
        }
    }

    private void TestSlowMo() {
    }

    public bool ReplaySkipped() {
        return false;
    }

    public bool SkipWasPressed() {
        return false;
    }

    /// <summary>
    /// False when no GameManager exists. A controller held by a bot counts only when includeBots is
    /// true.
    /// </summary>
    static public bool ControllerInUse(Rewired.Player p, bool includeBots = false) {
        if(!instance) {
            return false;
        }
        foreach (PlayerData pd in instance.activePlayers) {
            if(pd.controller == p) {
                if(!pd.bot || includeBots) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True in any scene without a lobby manager, without an endgame manager and not the credits
    /// scene, so the tutorial counts as an arena.
    /// </summary>
    public bool PlayingInArena() {        
        return !IsOnWinScreen() && !LobbyActive() && !IsInCredits();
        
    }

    public bool KeyboardInUse() {
        foreach (PlayerData pd in activePlayers) {
            if(pd && pd.IsKeyboard()) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Matches on controller id and counts human players only.
    /// </summary>
    public bool ControllerInUse(int i) {
        foreach (PlayerData pd in activePlayers) {
            if (pd && pd.controller != null && pd.controller.id == i && !pd.bot) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Same id match as ControllerInUse(int), but reads the controller through GetController and
    /// returns the player that holds it.
    /// </summary>
    public PlayerData ControllerIDInUse(int i) {
        foreach (PlayerData pd in activePlayers) {
            if(pd) {
                Controller control = pd.GetController();
                if(control != null && (control.id == i) && !pd.bot) {
                    return pd;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Full only when controller ids 0 and 1 are both held by humans.
    /// </summary>
    public bool KeyboardFull() {
        if (!ControllerInUse(0) || !ControllerInUse(1))
            return false;
        return true;
    }
    /// <summary>
    /// The order is ascending playerNum. OrderBy is a stable sort, so entries with equal numbers
    /// keep their earlier order.
    /// </summary>
    public void SortData() {
		//can only sort lists! that means that data on the network needs to be sorted before it's put into activeplayers!
		activePlayers = activePlayers.OrderBy(o => o.playerNum).ToList();
    }

    /// <summary>
    /// Players are numbered first, then the playlist is set and music starts unless the playlist is
    /// a medley. Analytics failures are only logged. Online, a peer with no local player that is
    /// not a spectator leaves with the error screen. Only the master fixes the score target, syncs
    /// settings, shuffles the playlist and loads the first level.
    /// </summary>
    public void StartNewGame(Playlist p) {
        Debug.Log("Starting game.");
        AssignPlayerNums();
        playingTime = 0;
        SetPlaylist(p);
        if (!p.medley)
            MusicManager.instance.Play();
        SortData();

            try { StartGameAnalytics(p); } catch { print("ANALYTICS FAILED."); }


        if (NetworkManager.Online()) {
            NetworkManager.GatherClients();
            NetworkManager.numClients = NetworkManager.clientList.Count;
            if(!NetworkManager.LocalPlayerExists() && !NetworkManager.isSpectator) {
                GUIManager.instance.error.GTFO(0, true);
                return;
            }
            if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom) {
                Room r = PhotonNetwork.room;
                Hashtable hash = new Hashtable();
                // Clients read this room property in InitializeLevel to pick the same playlist.
                hash.Add("playlist", p.num);
                r.SetCustomProperties(hash);
            }
        }
        else {
            NetworkManager.currentMode = NetworkManager.Mode.None;
        }
        matchActive = true;

        numPlayers = GetActivePlayers().Count;




        if (NetworkManager.IsMaster()) {
            SetScoreToWin(GetScoreToWin());
            MutatorMenu.UpdateAutoMode();
            LockInSettings();
            currentPlaylist.Scramble();

            NextLevel();
        }
    }

    /// <summary>
    /// Online, nothing is sent from the crapshoot lobby, and only the master sends. Each map is
    /// reported as a "map" + number key holding its enabled status from mapStatuses[zone − 1, map
    /// number]. The online branch skips repeated map numbers. In the offline branch a repeated
    /// number makes Add throw, and the catch in StartNewGame turns that into a log line.
    /// </summary>
    private void StartGameAnalytics(Playlist p) {
        if (NetworkManager.Online()) {
            if (NetworkManager.InCrapshootLobby()) {
                return;
            }
  
            if (NetworkManager.IsMaster()) {
                Dictionary<string, object> dict;

                string eventNamePO = "GameStartedPrivateOnline";

                dict = new Dictionary<string, object>();

                dict.Add("playlist", p.listName);
                dict.Add("lobbyTime", MainMenuManager.instance.lobbyTime);
                AnalyticsEvent(eventNamePO, dict);

                Dictionary<string, object> dict2 = new Dictionary<string, object>();

                for (int i = 0; i < p.maps.Count; i++) {
                    int mapNum = p.maps[i].GetMapNumber();
                    if (!dict2.ContainsKey("map" + mapNum)) {
                        dict2.Add("map" + mapNum, SaveData.mapStatuses[(int)(p.maps[i].zone) - 1, mapNum].enabled);

                    }
                }
                AnalyticsEvent("PrivateOnlineMaster" + p.listName, dict2);
            }


        }
        else {
            if (!p.medley) {

                string eventName = "GameStarted";

                Dictionary<string, object> dict = new Dictionary<string, object>();

                dict.Add("playlist", p.listName);
                dict.Add("lobbyTime", MainMenuManager.instance.lobbyTime);
                dict.Add("mutatorTime", MainMenuManager.instance.mutatorTime);

                AnalyticsEvent(eventName, dict);

                Dictionary<string, object> dict2 = new Dictionary<string, object>();
                for (int i = 0; i < p.maps.Count; i++) {
                    int mapNum = p.maps[i].GetMapNumber();

                    dict2.Add("map" + mapNum, SaveData.mapStatuses[(int)(p.maps[i].zone) - 1, mapNum].enabled);

                }

                AnalyticsEvent(p.listName, dict2);
            }

        }
            
    }


    /// <summary>
    /// Counts distinct player numbers, including miniMe entries. For example, numbers 0, 0 and 1
    /// give 2.
    /// </summary>
    public int NumPlayers() {
        List<int> nums = new List<int>();
        for (int i = 0; i < activePlayers.Count; i++) {
            if (!nums.Contains(activePlayers[i].playerNum))
                nums.Add(activePlayers[i].playerNum);
        }
        return nums.Count;
    }

    /// <summary>
    /// The test player always gets number 0. It uses the remembered single-player controller when
    /// one is set, and the character chosen in the single-player panel unless this is the tutorial
    /// mode or the menu was never initialized.
    /// </summary>
    public void AddTestPlayer() {
        Debug.Log("spawning test player");
        PlayerData p = PlayerData.NewData(true);
        if (singlePlayerController == null) {
            Debug.Log("initializing global controller");
            p.Initialize();
        }
        else {
            Debug.Log("Initializing with controller " + singlePlayerController.name);
            p.Initialize(singlePlayerController);
        }

        p.playerNum = 0;

        if (ModManager.GetCurrentMode() != ModManager.GameMode.Tutorial && MainMenuManager.initialized)
            p.AssignCharacter(characters[SinglePlayerPanel.singlePlayerChar]);
        else
            p.AssignCharacter(testChar);
    }

    /// <summary>
    /// Online, each PlayerData drops out through its own call. Offline, its GameObject is
    /// destroyed.
    /// </summary>
    public void ClearPlayers() {
        activePlayers.Clear();

        GameObject[] array = GameObject.FindGameObjectsWithTag("PlayerData");

        for (int i = 0; i < array.Length; i++)
        {
            if (NetworkManager.Online())
                array[i].GetComponent<PlayerData>().DropOut(true);
            else
                Destroy(array[i]);
        }
    }

    /// <summary>
    /// Only players with a spawned tank are enabled. In an arena outside the tutorial, each one
    /// starts invincibility decay by coroutine name.
    /// </summary>
    public void ActivatePlayers() {
        foreach(PlayerData p in activePlayers) {
            if(p.player != null) {
                p.player.SetActive(true);
                if (PlayingInArena ()) {
                    if(ModManager.GetCurrentMode() != ModManager.GameMode.Tutorial)
                        p.player.StartCoroutine("DecayInvincibility");
                }
            }
            
        }
    }

    /// <summary>
    /// True when some human, other than the given player, is not friendly to that player.
    /// </summary>
    public bool EnemyHumanExists(PlayerData friend) {
        foreach(PlayerData p in activePlayers) {
            if(p != friend && !p.bot && !p.IsFriendly(friend)) {
                return true;
            }
        }
        return false;
    }
    public bool HumanPlayerExists() {
        foreach(PlayerData p in activePlayers) {
            if(!p.bot) {
                return true;
            }
        }
        return false;
    }

    public void DeactivatePlayers() {
        foreach (PlayerData p in activePlayers) {
            if (p.player != null) {
                p.player.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Only removes test players from the list and leaves their GameObjects in place. Stepping i
    /// back keeps the next entry from being skipped.
    /// </summary>
    public static void ClearTestPlayers() {
        for (int i = 0; i < instance.activePlayers.Count; i++)
            if (instance.activePlayers[i].testPlayer) {
                instance.activePlayers.RemoveAt(i);
                i--;
            }
    }

    /// <summary>
    /// Returns the cached value from the last UpdateGameOver, not a fresh check.
    /// </summary>
    public bool GameOver() {
		return gameOver;
    }

	public void UpdateGameOver() {
		gameOver = CheckGameOver (false);
	}

    /// <summary>
    /// Team 0 and team 1 each start as dead. A non-miniMe member clears that with stocks left in
    /// stock mode, or with a tank that is not dead otherwise. The result is true when either team
    /// has no such member, including a team with no members at all.
    /// </summary>
    public bool TeamDead() {
        bool[] teamsDead = new bool[] { true, true };
        for (int i = 0; i <= 1; i++) {
            foreach (PlayerData p in activePlayers) {
                if (p.team == i && !p.miniMe) {
                    if (ModManager.StockModeActive()) {
                        
                        if (p.stocks > 0) {
                            teamsDead[i] = false;
                        }
                    }
                    else if (p.player && !p.player.dead) {
                        teamsDead[i] = false;
                    }
                    
                    
                }
            }
        }
        return teamsDead[0] || teamsDead[1];
    }

	/// <summary>
	/// The checks run in a fixed order, and the first one that applies decides the result. Break
	/// the Targets ends when no targets remain. One or fewer players never ends a round. Then the
	/// timer, teams, stocks and last-man-standing rules are tried in turn. Any other mode returns
	/// false.
	/// </summary>
	protected bool CheckGameOver(bool print = false) {
        ModManager.GameMode currentMode = ModManager.GetCurrentMode();
        if (currentMode == ModManager.GameMode.BreakTheTargets) {
            return TargetManager.instance.targets <= 0;
        }
        if (activePlayers.Count <=  1) {
			return false;
		}
        if (ModManager.DeathmatchTimerActive(false)) {
            
            return GUIManager.instance.TimerEnded();
        }
        if (ModManager.TeamsActive()) {
            return TeamDead();
        }
        if (ModManager.StockModeActive()) {

            return PlayersWithStocks() <= 1;
        }
        if (lastManStanding) {
            List<int> teamFound = new List<int>();
            foreach (PlayerData p in activePlayers) {
                if (p.player != null && !p.player.dead && !p.miniMe) {
                    // teamFound stores player numbers. Every living non-miniMe tank must share one
                    // number. For example, living numbers 2 and 2 give true, 2 and 3 give false,
                    // and no one living gives true.
                    if (teamFound.Count > 0) {//make sure nobody is on a different team
                        if (!teamFound.Contains(p.playerNum)) {
                            return false;
                        }

                    }
                    teamFound.Add(p.playerNum);
                }
            }
            return true;
        }
        return false;
    }

    
    /// <summary>
    /// The last-man-standing rule applies in Headhunter, in Survivor, and in timer deathmatch once
    /// it reaches sudden death.
    /// </summary>
    bool lastManStanding {
        get {
            ModManager.GameMode currentMode = ModManager.GetCurrentMode();
            if (currentMode == ModManager.GameMode.Headhunter || currentMode == ModManager.GameMode.Survivor) {
                return true;
            }
            if(ModManager.DeathmatchTimerActive(true) && SuddenDeath()) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Stock mode refills each player's stocks and clears round kills before the stock display is
    /// built. Timer mode clears round kills only. In both, the round count becomes scoreToWin.
    /// </summary>
    void InitializeDeathmatch() {
        if(ModManager.StockModeActive()) {
            foreach (PlayerData p in activePlayers) {
                p.stocks = deathmatchStocks;
                p.roundKills = 0;
            }
            GUIManager.instance.InitializeStocks();
        }
        if (ModManager.DeathmatchTimerActive(false)) {
            foreach (PlayerData p in activePlayers) {
                p.roundKills = 0;
            }
        }
        deathmatchRounds = scoreToWin;
    }



    /// <summary>
    /// Counts every entry with stocks left, miniMe entries included.
    /// </summary>
    int PlayersWithStocks() {
        int ret = 0;
        foreach(PlayerData p in activePlayers) {
            if(p.stocks > 0) {
                ret++;
            }
        }
        return ret;
    }

    void HaltPhysics() {
        Rigidbody2D[] arr = FindObjectsOfType<Rigidbody2D>();
        foreach (Rigidbody2D r in arr) {
            r.constraints = RigidbodyConstraints2D.FreezeAll;
        }
    }

    void ReloadLevel() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Flags every player behind the leader only when the leader is one point from winning. For
    /// example, with scoreToWin 5 and scores 4, 4 and 2, only the player on 2 is flagged.
    /// </summary>
    void MarkComeback() {
        int maxScore = GetMaxScore();
        foreach(PlayerData p in activePlayers) {
            if(maxScore == scoreToWin - 1 && p.score < maxScore) {
                p.comeback = true;
            }
        }
    }

    void MarkHattricks() {

    }



    /// <summary>
    /// Zone values start at 1, so zone 1 maps to playlists[0].
    /// </summary>
    public static Playlist GetPlaylist(Map.Zone zone) {
        return instance.playlists[(int)zone-1];
    }

	/// <summary>
	/// Matches on list name and returns 0 when nothing matches.
	/// </summary>
	public static int GetPlaylistIndex(){
		for (int i = 0; i < instance.playlists.Length; i++) {
			Playlist p = instance.playlists [i];
			if (p.listName.Equals (currentPlaylist.listName)) {
				return i;
			}
		}
		return 0;
	}

    /// <summary>
    /// Both overloads shuffle the playlist as they set it.
    /// </summary>
    public void SetPlaylist(int i) {
        currentPlaylist = playlists[i];
        currentPlaylist.Scramble();
    }

    public void SetPlaylist(Playlist p) {
        currentPlaylist = p;
        currentPlaylist.Scramble();
    }

    /// <summary>
    /// -1 picks a random index from 0 to 3. Online, the choice goes to all peers as a LaunchMap RPC
    /// through NetworkManager's view, so every peer uses the same index.
    /// </summary>
    public void LaunchRandomMap(int m = -1) {

        int map = m;
        if (map == -1)
            map = random.Next(0, 4);
        if (NetworkManager.Online()) {
            Debug.Log("Calling music RPC...");
            NetworkManager.instance.photonView.RPC("LaunchMap", PhotonTargets.All, map);
        }
        else {
            Debug.Log("Calling music locally...");
            LaunchMap(map);
        }
        

        

    }

    /// <summary>
    /// An out-of-range index falls back to playlist 0. A medley playlist keeps the current music,
    /// and its songs change per map in NextLevel.
    /// </summary>
    public void LaunchMap(int select) {
        Debug.Log("playing music");
        if (select >= playlists.Length || select < 0) {
            select = 0;
        }
        if (!playlists[select].medley) {
            SwapSong(select);
        }

        
        StartNewGame(playlists[select]);
        

    }

    /// <summary>
    /// Resetting oldSelect makes the next medley swap load its song even if the index matches.
    /// Ambience is not loaded in the gold room.
    /// </summary>
    private void SwapSong(int select) {
        oldSelect = -1;
        MusicManager.instance.startFadeOut(MusicManager.instance.masteri, MusicManager.FadeOutType.song, false);

        MusicManager.instance.loadSong(playlists[select].soundtrackPath, true);
        MusicManager.instance.loadMagic(playlists[select].ambiencePath);
        if (!NetworkManager.inGoldRoom)
        MusicManager.instance.loadAmbience(playlists[select].ambiencePath);
    }

    /// <summary>
    /// Waits one scaled second, then loads the zone's song only when the index differs from the
    /// last one loaded, so consecutive maps in one zone keep their music.
    /// </summary>
    private IEnumerator SwapSongMedleyRoutine(int select) {
        yield return new WaitForSeconds(1f);
        if (select != oldSelect) {
            oldSelect = select;
            MusicManager.instance.startFadeOut(MusicManager.instance.masteri, MusicManager.FadeOutType.song, false);
            MusicManager.instance.loadSong(playlists[select].soundtrackPath, true, 0, true);
            MusicManager.instance.loadMagic(playlists[select].ambiencePath);
            if (!NetworkManager.inGoldRoom)
                MusicManager.instance.loadAmbience(playlists[select].ambiencePath);
        }
    }

    /// <summary>
    /// Passing RPC false forces a local swap, which an incoming RPC needs so it does not send the
    /// swap on again.
    /// </summary>
    public void SwapSongMedley(int select, bool RPC = true) {
        if (NetworkManager.Online() && RPC != false) {
            NetworkManager.instance.photonView.RPC("SwapSongMedley", PhotonTargets.All, select);
        }
        else {
            StartCoroutine(SwapSongMedleyRoutine(select));
        }
    }

	/// <summary>
	/// Does nothing while a scene is loading. Only the master advances. With no final winner it
	/// loads the playlist's next map, and a medley switches music to that map's zone. With a winner
	/// it ends the playlist, and a medley ends the playlist of the current map's zone instead. With
	/// no playlist it reloads the active scene. Online, the map is then synced.
	/// </summary>
	public void NextLevel(){
        if(!SceneLoader.loading) {
            levelInitialized = false;
            paused = false;
            if (GUIManager.instance != null)
                GUIManager.instance.StopCoroutine("DisplayScoreboard");

            if (NetworkManager.IsMaster()) {

                if (currentPlaylist) {
                    if (FinalWinner() == -1) {
                        Map m = currentPlaylist.NextLevel(); //returns a level
                        if (currentPlaylist.medley) {
                            SwapSongMedley((int)m.zone - 1);
                        }
                    }
                    else {
                        if (currentPlaylist.medley) {
                            playlists[(int)currentPlaylist.GetCurrentLevel().zone - 1].End();
                        }
                        else {
                            currentPlaylist.End();
                        }
                    }
                }
                else
                    SceneLoader.LoadSceneByPath(SceneManager.GetActiveScene().name, true);
                if (NetworkManager.Online())
                    NetworkManager.instance.SyncMap();

            }
            return;
        }
        return;
		
	}

    /// <summary>
    /// Collects character ids from 0 to maxCharacters − 1 that no player holds and that are
    /// unlocked, then picks one at random. The index (int)(r × count) stays within 0 to count − 1;
    /// for example, r = 0.7 with 3 choices picks index 2. With no choice left it returns testChar.
    /// </summary>
    public Character GetFreeCharacter() {
        List<Character> closetSimp = new List<Character>();
        for(int i = 0; i < maxCharacters; i++) {
            bool found = false;
            foreach(PlayerData d in activePlayers) {
                if(d.character && d.character.characterID == i) {
                    found = true;
                }
            }
            if(!found && !characters[i].IsLocked()) {
                closetSimp.Add(characters[i]);
            }
        }
        if (closetSimp.Count > 0) {
            return closetSimp[(int)(instance.RandomFloat() * closetSimp.Count)];
        }
        return testChar;
    }

    /// <summary>
    /// True when any player number is above 3 or appears twice.
    /// </summary>
    public bool IllegalPlayerNums() {
        List<int> numsFound = new List<int>();
        foreach (PlayerData p in activePlayers) {
            if (p.playerNum > 3) {
                return true;
            }
            if (numsFound.Contains(p.playerNum)) {
                return true;
            }
            numsFound.Add(p.playerNum);
        }
        return false;
    }

    /// <summary>
    /// More than four distinct players only logs an error. Otherwise, when numbers are bad, players
    /// are renumbered from 0 in photon view id order, skipping view id 0. The buffered RPC also
    /// reaches peers that join later. For example, view ids 2001 and 1001 become 1 and 0.
    /// </summary>
    public void CorrectPlayerNums() {
        GatherData();
        if(NumPlayers() > 4) {
            Debug.LogError("HELP ME THERE ARE TOO MANY TANKS");
            return;
        }
        if (IllegalPlayerNums()) {
            activePlayers = activePlayers.OrderBy(o => o.photonView.viewID).ToList();
            byte num = 0;
            for (int i = 0; i < activePlayers.Count; i ++) {
                if(activePlayers[i].photonView.viewID != 0) {
                    activePlayers[i].photonView.RPC("SetPlayerNum", PhotonTargets.AllBuffered, num);
                    num++;
                }
            }
        }
    }
    

    public static bool quitting;

    /// <summary>
    /// Sets quitting, which Update uses to clear a pause while the application shuts down.
    /// </summary>
    void OnApplicationQuit() {
        StopAllCoroutines();
        quitting = true;
    }

    /// <summary>
    /// Survivor and TeamAttack pick the first living non-miniMe player in list order. Stock mode
    /// picks the first entry with stocks left. Timer deathmatch picks the most round kills. Other
    /// modes, Headhunter among them, return null.
    /// </summary>
    public PlayerData DecideWinner() {

        ModManager.GameMode mode = ModManager.GetCurrentMode();
        if (mode == ModManager.GameMode.Survivor || ModManager.GetCurrentMode() == ModManager.GameMode.TeamAttack) {
            foreach(PlayerData d in GetActivePlayers()) {
                if(d.player != null && !d.player.dead) {
                    return d;
                }
            }
        }
        else if (ModManager.StockModeActive()) {
            return GetPlayerWithStocksRemaining();
        }
        else if(ModManager.DeathmatchTimerActive(false)) {
            return GetPlayerWithMostRoundKills();
        }
        return null;
    }

    public PlayerData GetPlayerWithStocksRemaining() {
        foreach(PlayerData p in activePlayers) {
            if(p.stocks > 0) {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// OrderByDescending is stable, so a tie for most kills goes to the earlier entry in
    /// activePlayers.
    /// </summary>
    public PlayerData GetPlayerWithMostRoundKills() {
        List<PlayerData> orderedPlayers = GetActivePlayers().OrderByDescending(d => d.roundKills).ToList();
        if(orderedPlayers.Count > 0) {
            return orderedPlayers[0];
        }
        return null;
    }

    /// <summary>
    /// Returns the winning player number, or -1 while the match continues. Timer deathmatch needs
    /// deathmatchRounds rounds played and a single top score. Other modes need a score of at least
    /// scoreToWin that is also the top score and not tied. For example, with a target of 5, scores
    /// 5 and 3 return the first player, and 5 and 5 return -1.
    /// </summary>
    public int FinalWinner() {
        if (ModManager.DeathmatchTimerActive(true)) {
            if(roundsPlayed >= deathmatchRounds) {
                for (int i = 0; i < activePlayers.Count; i++) {
                    if (activePlayers[i].score == GetMaxScore() && !SuddenDeath()) {
                        return activePlayers[i].playerNum;
                    }
                }
            }
        }
        else {
            for (int i = 0; i < activePlayers.Count; i++) {
                if (activePlayers[i].score >= scoreToWin && activePlayers[i].score == GetMaxScore() && !SuddenDeath()) {
                    return activePlayers[i].playerNum;
                }
            }
        }
       
       

        return -1;
        
    }

    public Color[] GetColors() {
        Color[] c = new Color[activePlayers.Count];
        for (int i = 0; i < activePlayers.Count; i++) {
            c[i] = activePlayers[i].GetColor();
        }
        return c;
    }

	public static float currentTimeScale = 1;

    /// <summary>
    /// Gets the time scale to pause the game.
    /// </summary>
    /// <returns>The time scale.</returns>
    float GetTimeScale() {
        // While a scene loads, time runs at normal speed even if the game is paused.
        if(SceneLoader.loading) {
            return 1;
        }
        
        // && binds tighter than ||, so this reads as (paused and offline) or an error is showing.
        // A pause online does not freeze time.
        if (paused && !NetworkManager.Online() || GUIManager.errorActive)
            return 0;
        // In target mode the target manager's time scale wins over the modifier time scale.
        if(IsTargetMode() && TargetManager.instance) {
            return TargetManager.instance.timeScale;
        }
        if(ModManager.instance) {
            return ModManager.instance.GetTime();
        }
        return 1;
    }

    public static bool LobbyActive() {
        return LobbyManager.instance != null;
    }

	public void TogglePause() {
		paused = !paused;
	}

    public static bool IsOnWinScreen() {
        return EndgameManager.instance != null;
    }

    public static bool IsInTutorial() {
        string n = SceneManager.GetActiveScene().name;
        return n == tutorial;
    }

    public static bool IsInCredits() {
        string n = SceneManager.GetActiveScene().name;
        return n == credits;
    }

    public static bool IsTargetMode() {
        return ModManager.GetCurrentMode() == ModManager.GameMode.BreakTheTargets;
    }

    /// <summary>
    /// True only inside an initialized level that is not a lobby or win screen and whose round has
    /// not ended.
    /// </summary>
    public bool GamePlaying() {
        return !LobbyActive() && !IsOnWinScreen() && !GameOver() && levelInitialized;
    }

    /// <summary>
    /// Sums GetScore over all entries and divides by their count. With no players this is 0/0,
    /// which gives NaN in float arithmetic.
    /// </summary>
    public float GetAverageScore() {
        float average = 0;
        foreach (PlayerData d in activePlayers)
            average += d.GetScore();
        average /= activePlayers.Count;
        return average;
    }

    /// <summary>
    /// Numbers only players with a spawned tank, from 0 in list order. Offline the number is set
    /// directly. Online only the master sends it by RPC to all peers. Players without a tank keep
    /// their old number.
    /// </summary>
    public void AssignPlayerNums() {
        byte num = 0;
        List<PlayerData> livingPlayers = GetLivingPlayers();
        for(int i = 0; i < livingPlayers.Count; i ++) {
            if (!NetworkManager.Online())
                livingPlayers[i].playerNum = num;
            else {
                if (PhotonNetwork.isMasterClient) {
                    livingPlayers[i].photonView.RPC("SetPlayerNum", PhotonTargets.All, num);
                }
            }
            num++;
        }
    }

    public void LockInSettings() {
        if (NetworkManager.Online() && PhotonNetwork.isMasterClient) {
            NetworkManager.instance.SyncMods();
        }
    }

    /// <summary>
    /// ResetGame runs before the scene load. Online, the match's randomly joined players are
    /// dropped, non-master peers disconnect, and every peer loads the online lobby scene.
    /// </summary>
    public void ReturnToLobby() {
        returningFromGame = true;
        ResetGame();
        MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
        if(!NetworkManager.Online()) {
            SceneLoader.LoadSceneByName(lobby);
        }
        else {
            NetworkManager.DropOutRandos();
            if(!PhotonNetwork.isMasterClient) {
                PhotonNetwork.Disconnect();
                
            }
            SceneLoader.LoadSceneByName(onlineLobby);
        }
        
    }

    /// <summary>
    /// Golden-god players go to the gold room and everyone else goes to the online lobby. Ambience
    /// fades out first.
    /// </summary>
    public void ReturnToOnlineLobby() {
        Debug.Log("Returning to lobby.");
        returningFromGame = true;
        
        ResetGame();
        MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
        MusicManager.instance.startFadeOut(MusicManager.instance.ambienceMaster, MusicManager.FadeOutType.ambience, false);
        NetworkManager.DropOutRandos();
        if(NetworkManager.isGoldenGod) {
            SceneLoader.LoadGoldRoom();
        }
        else {
            SceneLoader.LoadOnlineLobby();
        }

    }

    /// <summary>
    /// Online peers drop the randomly joined players and disconnect before the offline lobby scene
    /// loads.
    /// </summary>
    public void ReturnToTitle() {
        Debug.Log("Returning to title.");
        returningFromGame = true;
        ResetGame();
        MainMenuManager.startingScreen = MainMenuManager.Screens.title;
        MusicManager.instance.startFadeOut(MusicManager.instance.ambienceMaster, MusicManager.FadeOutType.ambience, false);

        if (NetworkManager.Online()) {
            NetworkManager.DropOutRandos();
            PhotonNetwork.Disconnect();
        }
        SceneLoader.LoadSceneByName(lobby);
    }

    public void ReturnToBreakTheTargets() {
        returningFromGame = true;
        ResetGame();
        MainMenuManager.startingScreen = MainMenuManager.Screens.breakTheTargets;
        MusicManager.instance.startFadeOut(MusicManager.instance.ambienceMaster, MusicManager.FadeOutType.ambience, false);

        // Starts the Break the Targets loop before the lobby scene loads.
        MusicManager.instance.loadSong("event:/Break_the_Targets_Loop");

        SceneLoader.LoadSceneByName(lobby);
    }

    /// <summary>
    /// reload true keeps the current playlist and mode and only resets scores and per-round state.
    /// </summary>
    public void ReloadScene() {
        ResetGame(true);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// StopAllCoroutines also cancels the end check, crate spawning, airstrikes and any slow
    /// motion, which is why slowMo is reset here by hand. The single-player controller is kept in
    /// target mode.
    /// </summary>
    public void ResetGame(bool reload = false){
        StopAllCoroutines();

        if (!reload) {
            currentPlaylist = null;
            ModManager.PreviousMode();
        }
        ResetScores();//Scores seem to be getting left out of certain cases
        ResetPlayerMods();
        slowMo = 1;
        numPlayers = 0;
        roundsPlayed = 0;
        oldSelect = -1;
        currentTimeScale = 1;
        if (!IsTargetMode()) {
            singlePlayerController = null;
        }
		matchActive = false;
    }

    /// <summary>
    /// Offline, scores are reset locally. Online, and only inside a room, the room's score array
    /// becomes four zeros and every peer is told by RPC to reset.
    /// </summary>
    public void ResetScores() {
        if (!NetworkManager.Online())
            ResetScoresPrivate();
        else if(PhotonNetwork.inRoom) {
            Room r = PhotonNetwork.room;
            Hashtable hash = new Hashtable();
            hash.Add("scores", new byte[] { 0, 0, 0, 0 });
            r.SetCustomProperties(hash);
            NetworkManager.instance.photonView.RPC("ResetScores", PhotonTargets.All);
        }
        
    }
    //Reset the score manually, don't do this at any point after the game has started!
    public void ResetScoresPrivate() {
        // Besides zeroing the score, each player's stats are reinitialized.
        foreach (PlayerData pData in instance.activePlayers) {
            pData.score = 0;
            pData.InitStats();
        }
    }

    /// <summary>
    /// Timer deathmatch adds a round kill. Headhunter, or timer sudden death, adds a point and
    /// queues it. Both are ignored outside an arena or while the scoreboard is locked. The local
    /// kills stat goes up for an owned player in every case.
    /// </summary>
    public void KillConfirmed(int player) {
        PlayerData p = GetPlayer(player);
        if (ModManager.DeathmatchTimerActive(false)) {
            if (p && PlayingInArena() && GUIManager.instance != null && !GUIManager.instance.scoreLocked) {
                p.AddDeathmatchKill();
            }
        }
        else if (ModManager.GetCurrentMode() == ModManager.GameMode.Headhunter || ModManager.DeathmatchTimerSuddenDeath()) {
            if (PlayingInArena() && GUIManager.instance != null && !GUIManager.instance.scoreLocked && p) {
                p.AddScore(1);
                print("POINT QUEUED (HEADHUNTER): " + player);
                pointsToAward.Enqueue(player);
            }
        }
        if(p && p.mine) {
            SaveData.ChangeValue("kills", 1);
        }
    }

    /// <summary>
    /// In deathmatch, a self-destruct removes a kill, except for miniMe entries. In Headhunter it
    /// lowers the score, not below 0, and queues a cancel even when the score was already 0, which
    /// ConsolidatePoints also floors.
    /// </summary>
    public void PenaltyConfirmed(int player) {
        PlayerData p = GetPlayer(player);
        if (ModManager.DeathmatchActive()) {
            if (p && PlayingInArena() && GUIManager.instance != null && !GUIManager.instance.scoreLocked && !p.miniMe) {
                p.SubtractDeathmatchKill();
                SaveData.ChangeValue("selfDestructs", 1);
            }
        }
        else {
            if (ModManager.GetCurrentMode() == ModManager.GameMode.Headhunter && PlayingInArena() && GUIManager.instance != null && !GUIManager.instance.scoreLocked && p) {
                p.score = Mathf.Max(p.score - 1, 0);
                pointsToCancel.Enqueue(player);
                SaveData.ChangeValue("selfDestructs", 1);
            }
        }
    }

    /// <summary>
    /// In deathmatch the round-length override follows deathmatchRounds, and otherwise the override
    /// is cleared. An online master then pushes the game info.
    /// </summary>
    public void SetRoundLengthDefault() {
        if(ModManager.DeathmatchActive()) {
            roundLengthOverride = deathmatchRounds;
        }
        else {
            roundLengthOverride = 0;
        }
        if(NetworkManager.Online() && NetworkManager.IsMaster()) {
            NetworkManager.instance.PushGameInfo();
        }
    }

    /// <summary>
    /// A tie at the top once the target is reached: timer deathmatch needs the full rounds played,
    /// and other modes need the top score to reach scoreToWin. For example, with a target of 5,
    /// scores 5, 5 and 2 are sudden death, and 5, 4 and 2 are not.
    /// </summary>
    public bool SuddenDeath() {
        int count = 0;
        if (ModManager.DeathmatchTimerActive(true)) {
            if (roundsPlayed < deathmatchRounds) {
                return false;
            }
        }
        else if (GetMaxScore() < scoreToWin) {
            return false;
        }
        foreach(PlayerData d in GetActivePlayers()) {
            if(d.score == GetMaxScore()) {
                count++;
            }
        }
        return count > 1;
    }
    /// <summary>
    /// Starts at 0, so an empty list or all-negative scores return 0. miniMe entries are left out.
    /// </summary>
    public int GetMaxScore() {
        int max = 0;
        foreach (PlayerData d in GetActivePlayers()) {
            if (d.score > max) {
                max = d.score;
            }
        }
        return max;
    }
    /// <summary>
    /// Starts at 99, so an empty list returns 99.
    /// </summary>
    public int GetMinScore() {
        int min = 99;
        foreach (PlayerData d in GetActivePlayers()) {
            if(d.score < min) {
                min = d.score;
            }
        }
        return min;
    }
    /// <summary>
    /// With teams, every non-miniMe player is in sudden death. Otherwise players are looked up by
    /// number from 0 to count − 1, which relies on player numbers being contiguous from 0, and only
    /// those tied at the top score are returned.
    /// </summary>
    public List<PlayerData> SuddenDeathList() {
        if (ModManager.TeamsActive()) {
            return GetActivePlayers();
        }
        List<PlayerData> data = new List<PlayerData>();
        for(int i = 0; i < GetActivePlayers().Count; i++) {
            PlayerData d = GetPlayer(i);
            if(d && d.score == GetMaxScore()) {
                data.Add(d);
            }
        }
        return data;
    }

    /// <summary>
    /// Does nothing without a ModManager. The win screen and the tutorial use the default
    /// modifiers, target mode uses its own set, and other scenes activate the chosen modifiers.
    /// </summary>
    void InitializeMods() {
        if(ModManager.instance == null) {
            return;
        }
        if (IsOnWinScreen() || IsInTutorial()) {
            ModManager.instance.ActivateModsDefault();
        }
        else if(IsTargetMode()) {
            ModManager.instance.ActivateModsTargets();
        }
        else {
            ModManager.instance.ActivateMods();
        }
    }

    /// <summary>
    /// spawns airstrike
    /// </summary>
    /// <param name="d">PlayerData of the player who summoned</param>
    /// <param name="numBombs">airstrike size (number of bombs)</param>
    /// <param name="delay">time in seconds inbetween bomb drops</param>
    public void AirStrike(PlayerData d, int numBombs, float delay) {
        StartCoroutine(AirStrikeRoutine(d, numBombs, delay));
    }

    /// <summary>
    /// Airstrikes stop once the scene leaves the arena, during the countdown or while a scene is
    /// loading.
    /// </summary>
    bool CanSpawnAirStrike() {
        return PlayingInArena() && !GUIManager.instance.countdownActive && !SceneLoader.loading;
    }

    /// <summary>
    /// Every peer plays the sound, but only the summoner's owner places targets. Random spots are
    /// retried each frame until a radius-1 circle is clear. When fewer than half the bombs remain,
    /// every opponent is targeted once, and again after the last random bomb. For example, with 6
    /// bombs: 4 random, targeted, 2 random, targeted.
    /// </summary>
    IEnumerator AirStrikeRoutine(PlayerData summoner, int numBombs, float delay) {
        yield return new WaitForSeconds(delay);
        int n = numBombs;
        bool launchedTargetedStrikes = false;
        FMODUnity.RuntimeManager.PlayOneShot("event:/Crate_Airstrike");
        if (!summoner.mine) {
            yield break;
        }
        while (n > 0) {
            if (!launchedTargetedStrikes) {
                if (n < numBombs / 2) {
                    yield return StartCoroutine(TargetedStrikes(summoner, delay));
                    launchedTargetedStrikes = true;
                }
            }
            if(!CanSpawnAirStrike()) {
                yield break;
            }
            Vector3 spot = Vector3.zero;
            while (true) {
                if(!CanSpawnAirStrike()) {
                    yield break;
                }
                spot = TerrainManager.RandomSpot();
                RaycastHit2D hit = Physics2D.CircleCast(spot, 1, Vector2.up, 0, crateSpawnBlockerLayers);
                if (hit.collider == null) {
                    break;
                }
                else {
                    yield return null;
                }
            }
            BombTarget t;
            if (NetworkManager.Online()) {
                // The instantiation data carries the summoner's number so other peers can link the
                // target to that player.
                t = PhotonNetwork.Instantiate("PlayerBombTarget", spot, Quaternion.identity, 0, new object[] { true, summoner.playerNum }).GetComponent<BombTarget>();
            }
            else {
                t = GameObject.Instantiate(airStrikeTarget, spot, Quaternion.identity).GetComponent<BombTarget>();
            }
            
            t.daddy = summoner;
            t.playerSpawned = true;

            n--;
            yield return new WaitForSeconds(delay);
        }
        yield return StartCoroutine(TargetedStrikes(summoner, delay));
    }

    /// <summary>
    /// Places one target at each other player's current tank position, in list order, with the
    /// delay in between. An entry without a tank gets no target but still takes up one delay.
    /// </summary>
    IEnumerator TargetedStrikes(PlayerData summoner, float delay) {
        List<PlayerData> targets = new List<PlayerData>();
        foreach (PlayerData p in instance.activePlayers) {
            if (p.playerNum != summoner.playerNum) {
                targets.Add(p);
            }
        }
        while (targets.Count > 0) {
            if(!PlayingInArena()) {
                yield break;
            }
            PlayerData guy = targets[0];
            if (guy.player) {
                BombTarget target;
                if (NetworkManager.Online()) {
                    target = PhotonNetwork.Instantiate("PlayerBombTarget", targets[0].player.transform.position, Quaternion.identity, 0, new object[] { true, summoner.playerNum }).GetComponent<BombTarget>();
                }
                else {
                    target = GameObject.Instantiate(airStrikeTarget, targets[0].player.transform.position, Quaternion.identity).GetComponent<BombTarget>();
                }

                target.daddy = summoner;
                target.playerSpawned = true;
            }
            
            targets.RemoveAt(0);
            yield return new WaitForSeconds(delay);
        }
    }

    /// <summary>
    /// Adds unscaled time to both the saved play-time stat and playingTime, and only while in an
    /// arena.
    /// </summary>
    private void UpdatePlayTime() {
        if (PlayingInArena()) {
            SaveData.ChangeValue("playTime", Time.unscaledDeltaTime);
            playingTime += Time.unscaledDeltaTime;
        }
    }

    /* Helper function to award shields depending on the shield mod */
    public void AwardShields() {
        // Needs at least two players. The ShieldPickup modifier on a player takes precedence over
        // the rest. Next, BalanceShields without teams shields anyone trailing by the margin; for
        // example, with three players and a margin of 2, a leader on 4 shields anyone at 2 or
        // below. Otherwise AllShields shields everyone with a tank.
        if (activePlayers.Count < 2) {
            return;
        }
        foreach (PlayerData p in activePlayers) {
            if (p.player != null) {
                if (p.ModActive(ModManager.Mod.ShieldPickup)) {
                    p.player.GiveShield();
                    continue;
                }

                if (ModManager.ModActive(ModManager.Mod.BalanceShields) && !ModManager.TeamsActive()) {
                    if (p.score <= GetMaxScore() - shieldMargins[activePlayers.Count - 2])
                        p.player.GiveShield();
                    continue;
                }

                if (ModManager.ModActive(ModManager.Mod.AllShields)) {
                    p.player.GiveShield();
                }

            }
        }
    }

	/* Helper function to remove shields at the beginning of a mode */
	public void RemoveShields(){
		// Applies the same BalanceShields and AllShields rules as AwardShields, without the
		// per-player ShieldPickup check, and the matching players are given shields.
		if (activePlayers.Count < 2) {
			return;
		}
		foreach (PlayerData p in activePlayers) {
			if(ModManager.ModActive(ModManager.Mod.BalanceShields)){
					if(p.player != null && p.score <= GetMaxScore() - shieldMargins[activePlayers.Count - 2])
						p.player.GiveShield();
				continue;
			}

			if(ModManager.ModActive(ModManager.Mod.AllShields)){
				if(p.player != null)
					p.player.GiveShield();
			}
		}
	}
	
    /// <summary>
    /// Living here means the player has a tank object. The tank's dead flag is not checked.
    /// </summary>
    public List<PlayerData> GetLivingPlayers() {
        List<PlayerData> living = new List<PlayerData>();
        foreach (PlayerData p in activePlayers) {
            if (p.player != null ) {
                living.Add(p);
			}
        }
        return living;
    }

    /// <summary>
    /// The complement of GetLivingPlayers: players with no tank object.
    /// </summary>
    public List<PlayerData> GetDeadPlayers() {
        List<PlayerData> dead = new List<PlayerData>();
        foreach (PlayerData p in activePlayers) {
            if (p.player == null) {
                dead.Add(p);
            }
        }
        return dead;
    }

    /// <summary>
    /// Players with both a controller and a controls mapping.
    /// </summary>
    public List<PlayerData> GetControlledPlayers() {
        List<PlayerData> controlled = new List<PlayerData>();
        foreach (PlayerData p in activePlayers) {
            if(p.controller != null && p.controls != null) {
                controlled.Add(p);
            }
        }
        return controlled;
    }
    /// <summary>
    /// The gold room scene also counts as the online lobby.
    /// </summary>
    public static bool InOnlineLobby() {
        return SceneManager.GetActiveScene().name == onlineLobby || SceneManager.GetActiveScene().name == "GOLDROOM";
    }
    public static bool InOfflineLobby() {
        return SceneManager.GetActiveScene().name == lobby;
    }

    /// <summary>
    /// With teams, every player is passed a false flag. Without teams, the flag is true for players
    /// that have a tank object and false for those without one.
    /// </summary>
    public List<Drinker> GetDrinkers() {
        List<Drinker> drinks = new List<Drinker>();
        if(ModManager.TeamsActive()) {//team adaptation

            foreach (PlayerData p in activePlayers) {
                bool isDead = false;
                drinks.Add(new Drinker(p.playerNum, isDead, p.drinkEvents, p.team));
            }
        }
        else {
            foreach (PlayerData p in activePlayers) {
                List<PlayerData> living = GetLivingPlayers();
                bool isDead = true;
                if (!living.Contains(p)) {
                    isDead = false;
                }
                drinks.Add(new Drinker(p.playerNum, isDead, p.drinkEvents, p.team));
            }
        }
        
        return drinks;
    }

    /// <summary>
    /// Draws 0 or 1 and returns true on 0.
    /// </summary>
    public bool Coinflip() {
        return random.Next(0, 2) == 0;
    }

    /// <summary>
    /// Runs on each round-start event. Spawning is restarted by name so a single loop runs per
    /// round.
    /// </summary>
    void StartCrateSpawning() {
        StopCoroutine("SpawnCrates");
        StopCoroutine("SpawnCrates");
        StopCoroutine("SpawnCrates");
        StartCoroutine("SpawnCrates");
    }
    void StopCrateSpawning() {
        StopCoroutine("SpawnCrates");
        StopCoroutine("SpawnCrates");
        StopCoroutine("SpawnCrates");
    }

    /// <summary>
    /// Crates spawn only on the master, in an arena outside target mode and the tutorial, while the
    /// round is still going.
    /// </summary>
    bool canSpawnCrates {
        get {
            return PlayingInArena() && !IsTargetMode() && !IsInTutorial() && !GameOver() && NetworkManager.IsMaster();
        }
    }

    /// <summary>
    /// Waits until no crate exists, or at most one with HighCrates. The loop ends for the round if
    /// the Crates modifier is off, or if the LowCrates chance roll comes in under
    /// lowCrateSpawnChance. Otherwise it waits the modifier's spawn time, checks the conditions
    /// again, and then starts a separate placement coroutine.
    /// </summary>
    IEnumerator SpawnCrates() {
        while(canSpawnCrates) {
            bool firstSpawn = true;
            while (ItemCrate.crateList.Count > 0 && !ModManager.ModActive(ModManager.Mod.HighCrates)) {
                yield return null;
            }
            while(ItemCrate.crateList.Count > 1 && ModManager.ModActive(ModManager.Mod.HighCrates)) {
                yield return null;
            }

            if(!ModManager.ModActive(ModManager.Mod.Crates)) {
                yield break;
            }
            if (ModManager.ModActive(ModManager.Mod.LowCrates)) {
                if (RandomFloat() < ModManager.instance.lowCrateSpawnChance) {
                    yield break;
                }
            }

            float time = ModManager.instance.GetCrateSpawnTime(firstSpawn);
            yield return new WaitForSeconds(time);
            if(canSpawnCrates) {
                firstSpawn = false;
                StartCoroutine(SpawnCrate());
            }
            else {
                yield break;
            }
            yield return new WaitForSeconds(itemSpawnTimeYield);
        }
    }

    /// <summary>
    /// Tries one random spot per frame until a 3 × 3 box there is clear and a blocking surface lies
    /// within maxCrateSpawnHeight below it. There is no retry limit.
    /// </summary>
    IEnumerator SpawnCrate() {
        while (true) {

            Vector2 randPos = TerrainManager.RandomSpot();
            RaycastHit2D hit = Physics2D.BoxCast(randPos, new Vector2(3f, 3f), 0f, Vector2.up, 0f, crateSpawnBlockerLayers);
 
            if(hit.collider == null) {
                if(Physics2D.Raycast(randPos, Vector2.down, maxCrateSpawnHeight, crateSpawnBlockerLayers).collider != null) {
                    //found a spot
                    CreateCrate(randPos);
                    break;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Only the master creates crates. The crate is good unless BadCrates is on and the roll is at
    /// most badCrateChance; for example, a chance of 0.3 and a roll of 0.2 gives a bad crate.
    /// Online, the modifier index and good flag travel in the instantiation data for other peers.
    /// </summary>
    void CreateCrate(Vector3 pos) {
        if(!ModManager.instance) {
            return;
        }
		if(NetworkManager.IsMaster()) {
            //The master user has more control over this, which is necessary for cleaning up the bug
            bool goodCrate = !ModManager.ModActive(ModManager.Mod.BadCrates) || RandomFloat() > ModManager.instance.crateSettings.badCrateChance; //Whether it is a bad crate or a good crate
			int mod = ModManager.instance.GenerateCrateModIndex(true, false); //Which crate will spawn
            if (NetworkManager.Online()) {
   			GameObject crate = PhotonNetwork.Instantiate("ItemCrate", pos, Quaternion.identity, 0, new object[]{mod, goodCrate});
            crate.GetComponent<ItemCrate>().good = goodCrate;
            }
            else {
                ItemCrate temp = GameObject.Instantiate(itemCrate, pos, Quaternion.identity).GetComponentInChildren<ItemCrate>();
                temp.SetMod(mod);
                temp.good = goodCrate;
            }
		}
	}

    /// <summary>
    /// True when no entry is a human non-miniMe player, which includes an empty list.
    /// </summary>
    public bool AllBots() {
        for(int i = 0; i < activePlayers.Count; i++) {
            if (!activePlayers[i].bot && !activePlayers[i].miniMe) {
                return false;
            }
        }
        return true;
    }
}
