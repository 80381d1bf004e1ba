/*
 * Keeps the game's mutator switches and the current game mode in static tables that survive scene
 * loads, and answers whether a mutator is on in the current context. InitializeMods builds
 * parallel tables from one registration list: defaults, Break the Targets values, online values
 * and chaos chances, plus an online ban list, with the local table starting as a copy of the
 * defaults. ModActive chooses which table to read from the game mode and network state, and
 * helpers such as StockModeActive or TeamsActive combine that read with the mode. The one kept
 * instance applies gravity and camera changes, saves and loads presets in SaveData slots,
 * randomizes mutators group by group and draws crate mutators by weight. The tables must be built
 * through Start, ModsReady or SetModDict before they are read or written.
 */
using System.Collections.Generic;
using UnityEngine;
using Tools.Neural;
using System;
using System.Linq;

public class ModManager : MonoBehaviour {

    public enum Mod {
        TestMod, NormalGrav, LowGrav, ZeroGrav, NoShells, NoBounces, BouncyShells, BouncierShells, SlowReload,
        NormalReload, FastReload, Suicides,
        ShotPredict, FriendlyFire, CoughShot, Rubberbanding, NoShields, BalanceShields, AllShields,
        Drinking, BombTimer, AlwaysSlipping,
        SlowTime, NormalTime, FastTime, DeathTargets, FatClouds, DeadEngine, Jetpack, SlideBoost, SlowShells,
        SpookyShells, Lobbers, BigTanks, LittleTanks, NormalTanks, Grapple, Australia, SizeBalance, HomingShells,
        BigShells, FastTanks, StickyShells, NormalEngine, Shatters, Chaos, Snipers, Invisible, DoubleShot,
        SuicidePenalty, SplashDamage, InfiniteJumps, NormalJumps, CurveShells, Crates, LowCrates, MediumCrates,
        /// <summary>
        /// Members before PhantomShells count up from 0, so FreezeTag is 64; PhantomShells is
        /// pinned to 69 and the members after it follow as 70 to 73, leaving 65 to 68 with no
        /// member. These integers are what GetModsString writes and what GetModObject(int) casts
        /// back.
        /// </summary>
        HighCrates, AccumulateCrates, BadCrates, ShieldPickup, Airstrike, POW, Jingus, FreezeTag, PhantomShells = 69, DeathmatchStocks,
        DeathmatchTimer, DeathmatchTeams, NONE
    }
    public enum GameMode { Survivor, Headhunter, TeamAttack, Tutorial, BreakTheTargets, Deathmatch, Infection, Ratstrats }

    /// <summary>
    /// Local mutator choices, read by ModActive when not online and not in a mode with a fixed
    /// table; SetMutator writes this table to SaveData.
    /// </summary>
    private static Dictionary<Mod, bool> mods;
    /// <summary>
    /// Values given at registration; ModActive reads them in Tutorial and during matchmaking, and
    /// ModdedGame compares against them.
    /// </summary>
    private static Dictionary<Mod, bool> defaultMods;
    private static Dictionary<Mod, bool> targetMods;
    /// <summary>
    /// Online choices, seeded from the same defaults but edited separately, so online changes leave
    /// the local table and its saved copy untouched.
    /// </summary>
    private static Dictionary<Mod, bool> onlineMods;
    private static Dictionary<Mod, float> randomPercentages;
    private static List<Mod> bannedOnlineMods;

    /// <summary>
    /// Set by LoadDevMods or TestForDevSettings; -1 means no dev preset is recognized.
    /// </summary>
    public static int presetIndex = -1;

    public static Mod[] settings = { Mod.BombTimer, Mod.ShotPredict, Mod.Shatters, Mod.Suicides, Mod.FriendlyFire, Mod.SuicidePenalty};

    public float defaultGrav, lowGrav, highGrav;
    public float defaultReload, slowReload, fastReload;
    public float slowTime, fastTime;

    private static GameMode currentMode;
    public static GameMode lastMode;

    /// <summary>
    /// DontDestroyOnLoad runs before the duplicate check, so a second copy is marked persistent and
    /// then destroyed in the same call; only the first instance sets the starting mode to
    /// Headhunter.
    /// </summary>
    void Awake() {
        DontDestroyOnLoad(gameObject);
        if (DestroyIfCopy()){
            return;
        }
        currentMode = GameMode.Headhunter;
        lastMode = currentMode;
    }

    void Start() {
        // The tables may already exist if ModsReady or SetModDict ran first, and rebuilding them
        // here would wipe those choices.
        if (mods == null) {
            InitializeMods(ref mods);
        }
    }

    public static ModManager instance;

    void Update() {
        // Copies the static mode into an instance field each frame so it can be seen on the
        // component.
        modeExposed = currentMode;
    }

    public GameMode modeExposed;

    public List<ModObject> modObjects;
    public List<ModObject> matchmakingMods;
    public ModGroup[] groups;

    /// <summary>
    /// Linear search that returns the first entry with a matching type, or null when none matches.
    /// </summary>
    public ModObject GetModObject(Mod m){
        for (int i = 0; i < modObjects.Count; i++) {
            if (modObjects[i].type == m) {
                return modObjects[i];
            }
        }
        return null;
    }

    public ModObject GetModObject(int index) {
        // The cast does not check the range, so an integer with no enum member simply finds no
        // entry and yields null.
        return GetModObject((Mod)index);
    }

    /// <summary>
    /// The spawn ranges below are in whatever time unit the crate spawner uses; each Min and Max
    /// pair feeds UnityEngine.Random.Range.
    /// </summary>
    [Range(0, 1)]
    public float lowCrateSpawnChance;
    public float lowCrateSpawnTimeMin;
    public float lowCrateSpawnTimeMax;
    public float medCrateSpawnTimeMin;
    public float medCrateSpawnTimeMax;
    public float highCrateSpawnTimeMin;
    public float highCrateSpawnTimeMax;
    public float crateInitialDelayMin;
    public float crateInitialDelayMax;

    public float GetCrateSpawnTime(bool init) {
        // Reseeds Unity's shared generator from the tick count on every call, which also affects
        // any other code drawing from UnityEngine.Random afterwards.
        UnityEngine.Random.InitState(Environment.TickCount);
        if (init) {
            return UnityEngine.Random.Range(crateInitialDelayMin, crateInitialDelayMax);
        } else {
            // LowCrates wins over MediumCrates; when neither is on, including when HighCrates is
            // off too, the high range is used.
            if (ModActive(Mod.LowCrates)) {
                return UnityEngine.Random.Range(lowCrateSpawnTimeMin, lowCrateSpawnTimeMax);
            } else if (ModActive(Mod.MediumCrates)) {
                return UnityEngine.Random.Range(medCrateSpawnTimeMin, medCrateSpawnTimeMax);
            }
            return UnityEngine.Random.Range(highCrateSpawnTimeMin, highCrateSpawnTimeMax);
        }
        
    }

    public ItemCrateSettings crateSettings;

    /// <summary>
    /// Builds defaultMods first, then mods only if still missing; when both are null the
    /// registration list runs twice and the second run's copy becomes mods.
    /// </summary>
    public static bool ModsReady() {
        if (defaultMods == null) {
            InitializeMods(ref defaultMods);
        }
        if (mods == null) {
            InitializeMods(ref mods);
        }
        return (mods != null);
    }

    public static bool Banned(Mod m) {
        // The ban list only matters online or in an online lobby; offline every mutator is
        // allowed.
        return (GameManager.InOnlineLobby() || NetworkManager.Online()) && bannedOnlineMods.Contains(m);
    }

    /// <summary>
    /// Registers one mutator in every shared table at once; unless given, it is off by default, off
    /// in Break the Targets, allowed online and has a 0.01 chaos chance.
    /// </summary>
    static void Add(Mod mod, bool activeDefault = false, bool activeTarget = false, bool bannedOnline = false, float chaosChance = 0.01f) {
        defaultMods.Add(mod, activeDefault);
        onlineMods.Add(mod, activeDefault);
        targetMods.Add(mod, activeTarget);
        randomPercentages.Add(mod, chaosChance);
        if (bannedOnline) {
            bannedOnlineMods.Add(mod);
        }
    }

    /// <summary>
    /// Replaces every shared table, including onlineMods and targetMods, so calling it discards
    /// online edits as well as the table passed by ref. When defaultMods itself is passed, it ends
    /// up as a fresh copy of the rebuilt defaults.
    /// </summary>
    static void InitializeMods(ref Dictionary<Mod, bool> newMods) {
        defaultMods = new Dictionary<Mod, bool>();
        targetMods = new Dictionary<Mod, bool>();
        onlineMods = new Dictionary<Mod, bool>();
        randomPercentages = new Dictionary<Mod, float>();
        bannedOnlineMods = new List<Mod>();
        try {
            //GRAV
            Add(Mod.LowGrav);
            Add(Mod.ZeroGrav);
            Add(Mod.NormalGrav, true, true);
            //SHELLS
            Add(Mod.NoShells);
            Add(Mod.NoBounces, true, true);
            Add(Mod.BouncyShells, false, false, true);
            Add(Mod.BouncierShells, false, false, true);
            //RELOAD
            Add(Mod.SlowReload);
            Add(Mod.NormalReload, true, true);
            Add(Mod.FastReload, false, false, true);
            //SUICIDE
            Add(Mod.Suicides, true, true);
            Add(Mod.SuicidePenalty);
            //SHOOTERS
            Add(Mod.ShotPredict, true, true);
            Add(Mod.SplashDamage, true, true);
            Add(Mod.FriendlyFire);
            Add(Mod.Rubberbanding);
            Add(Mod.NoShields, false, true);
            Add(Mod.BalanceShields, true);
            Add(Mod.AllShields);
            //JUMPS
            Add(Mod.InfiniteJumps);
            Add(Mod.NormalJumps, true, true);
            //BALANCE
            Add(Mod.CoughShot);
            Add(Mod.Shatters, true, true);
            Add(Mod.Drinking, false, false, true);
            Add(Mod.BombTimer, true, false, true);
            Add(Mod.AlwaysSlipping);
            //TIME
            Add(Mod.SlowTime);
            Add(Mod.NormalTime, true, true, true);
            Add(Mod.FastTime);
            //SCOREBOARD
            Add(Mod.DeathTargets, true);
            Add(Mod.FatClouds);
            //TANKS
            Add(Mod.DeadEngine);
            Add(Mod.FastTanks);
            Add(Mod.NormalEngine, true, true, true);
            Add(Mod.Jetpack);
            Add(Mod.SlideBoost);
            Add(Mod.SlowShells);
            Add(Mod.SpookyShells, false, false, true);
            Add(Mod.Lobbers, false, false, true);

            Add(Mod.BigTanks);
            Add(Mod.LittleTanks);
            Add(Mod.NormalTanks, true, true);
            Add(Mod.SizeBalance);
            Add(Mod.Grapple, false, false, true);
            // Australia is the only entry with a raised chaos chance, 0.25 instead of 0.01.
            Add(Mod.Australia, false, false, false, 0.25f);
            Add(Mod.HomingShells, false, false, true);
            Add(Mod.BigShells);
            Add(Mod.StickyShells, false, false, true);

            //INSANE
            Add(Mod.Chaos, false, false, true);
            Add(Mod.Snipers);
            Add(Mod.Invisible);
            Add(Mod.DoubleShot);

            Add(Mod.CurveShells, true, true);
            Add(Mod.Crates, true);
            Add(Mod.FreezeTag);
            Add(Mod.LowCrates);
            Add(Mod.MediumCrates, true);
            Add(Mod.HighCrates);
            Add(Mod.AccumulateCrates);
            Add(Mod.BadCrates, true);

            Add(Mod.DeathmatchStocks, true);
            Add(Mod.DeathmatchTimer);
            Add(Mod.DeathmatchTeams);

        } catch (ArgumentException) {
        }
        // The local table is a copy, so later edits to it never change the defaults.
        newMods = new Dictionary<Mod, bool>(defaultMods);
    }

    public static void SetMutator(Mod type, bool active) {
        // Online the change goes to onlineMods, otherwise to mods; the indexer adds a key that was
        // not registered, and the catch covers a table that has not been built yet.
        if (GameManager.InOnlineLobby() || NetworkManager.Online()) {
            try {
                onlineMods[type] = active;
            } catch (NullReferenceException) {
            }         
        } else {
            try {
                mods[type] = active;
            } catch (NullReferenceException) {
            }
            
        }
        // Only the local table is saved, even when the change went to the online table.
        SaveData.Set("currentMods", mods);
    }

    public static bool ModActive(Mod type) {
        // TestMod has value 0 and is always reported off, which lets it serve as the no pick
        // result of PickRandomModFromGroup.
        if (mods != null && type != 0) {
            if (mods.ContainsKey(type)) {
                // Order of precedence: Tutorial reads defaults, Break the Targets reads the target
                // table, matchmaking reads defaults, then online or lobby play reads onlineMods,
                // and anything else reads the local table.
                if (currentMode == GameMode.Tutorial) {
                    return defaultMods[type];
                } else if (currentMode == GameMode.BreakTheTargets) {
                    return targetMods[type];
                } else if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking) {
                    return defaultMods[type];
                }
                else {
                    if (GameManager.InOnlineLobby() || NetworkManager.Online()) {
                        return onlineMods[type];                  
                    } else {
                        return mods[type];
                    }
                }
            }
        }
        return false;
    }

    public static bool FreezeTagActive() {
        // Freeze tag only counts in TeamAttack, whatever the switch says in other modes.
        return ModActive(Mod.FreezeTag) && currentMode == GameMode.TeamAttack;
    }

    public static bool DeathmatchActive() {
        return GetCurrentMode() == GameMode.Deathmatch;
    }

    public static bool StockModeActive() {
        return DeathmatchActive() && ModActive(Mod.DeathmatchStocks);
    }

    public static bool DeathmatchTimerActive(bool ignoreSuddenDeath = false) {
        // By default sudden death turns the timer off; ignoreSuddenDeath lets a caller ask about
        // the timer setting alone.
        if (!ignoreSuddenDeath) {
            if (GameManager.instance.SuddenDeath()) {
                return false;
            }
        }
        return DeathmatchActive() && ModActive(Mod.DeathmatchTimer);
    }

    public static bool DeathmatchTimerSuddenDeath() {
        return DeathmatchActive() && ModActive(Mod.DeathmatchTimer) && GameManager.instance.SuddenDeath();
    }

    public static bool BombTimerActive() {
        return ModActive(Mod.BombTimer) && !DeathmatchActive();
    }

    public static bool AllowedToSpawnDeathTarget(PlayerData d) {
        if (DeathmatchActive()) {
            // In deathmatch a death target needs stock mode and a player with no stocks left, for
            // example stocks 0 passes and stocks 1 does not.
            return ModActive(Mod.DeathTargets) && StockModeActive() && d.stocks <= 0;
        } else {
            return ModActive(Mod.DeathTargets);
        }
    }

    public static bool TeamsActive() {
        if (GetCurrentMode() == GameMode.TeamAttack) {
            return true;
        }
        if (GetCurrentMode() == GameMode.Deathmatch && ModActive(Mod.DeathmatchTeams)) {
            return true;
        }
        return false;
    }

    public void ActivateMods() {
        // Gravity is set before the Australia flip, so the flip always negates a freshly computed
        // value and repeated calls do not cancel each other out.
        UpdateGravity();
        foreach (PlayerData p in GameManager.instance.activePlayers) {
            if (p.player != null) {
                p.player.ActivateMods(true);
            }
        }
        if (ModActive(Mod.Australia) && !GameManager.LobbyActive()) {
            // Rotating both the main camera and the GUI camera by 180 degrees turns the view
            // upside down, and negating gravity makes bodies fall toward the new bottom.
            CameraController.GetCamera().transform.rotation = Quaternion.Euler(0, 0, 180);
            CameraController.GetCamera().GetComponent<CameraController>().GUICam.transform.localRotation = Quaternion.Euler(0, 0, 180);
            Physics2D.gravity = -Physics2D.gravity;
        }

        // Dev preset detection depends on the mutator menu being present; without it presetIndex
        // is left as it was.
        if (MutatorMenu.instance) {
            TestForDevSettings();
        }
    }

    public void ActivateModsDefault() {
        
        // Swaps the defaults in as the local table while ActivateMods runs, then restores a copy
        // of the previous choices; only ModActive's local table branch sees the swap, so online
        // play still reads onlineMods.
        Dictionary<Mod, bool> temp = new Dictionary<Mod, bool>(mods);
        mods = defaultMods;
        ActivateMods();       
        mods = new Dictionary<Mod, bool>(temp);
        Debug.Log("ActivateDefault");
    }

    public void ActivateModsTargets() {
        Debug.LogError("ACTIVATING TARGET MODS");
        // Same swap as ActivateModsDefault but with the Break the Targets table.
        Dictionary<Mod, bool> temp = new Dictionary<Mod, bool>(mods);
        mods = targetMods;
        ActivateMods();
        mods = new Dictionary<Mod, bool>(temp);
    }

    void UpdateGravity() {
        // LowGrav is checked before ZeroGrav, so with both on the low setting wins; the inspector
        // values are magnitudes applied downward.
        if (ModActive(Mod.LowGrav)) {
            Physics2D.gravity = Vector2.down * lowGrav;
        } else if (ModActive(Mod.ZeroGrav)) {
            Physics2D.gravity = Vector2.zero;
        } else {
            Physics2D.gravity = Vector2.down * defaultGrav;
        }
    }

    bool DestroyIfCopy() {
        // The first instance claims the static slot; a later one destroys its own GameObject and
        // tells Awake to stop.
        if (instance == null) {
            instance = this;
            return false;
        }
        if (instance != this) {
            Destroy(gameObject);
            return true;
        }
        return false;
    }

    //All The Time Mods

    public float GetChaosChance(Mod m) {
        // Throws for a mutator that was never registered; registered ones give 0.01 unless set
        // otherwise, such as 0.25 for Australia.
        return randomPercentages[m];
    }
    

    public float GetReloadSpeed(PlayerData d) {
        // Reads the player's own mutator state, with fast reload taking precedence when both are
        // on.
        if (d.ModActive(Mod.FastReload)) {
            return fastReload;
        }
        if (d.ModActive(Mod.SlowReload)) {
            return slowReload;
        }
        return defaultReload;
    }

    public float GetTime() {      
        // FastTime wins over SlowTime; with neither on, the game's current time scale is passed
        // through.
        if (ModActive(Mod.FastTime)) {
            return fastTime;
        }
        if (ModActive(Mod.SlowTime)) {
            return slowTime;
        }
        return GameManager.currentTimeScale;
    }
    //END

    public static void SetGameMode(GameMode mode) {
        // Teams are removed when leaving TeamAttack and rebuilt when entering it, except in
        // matchmaking where teams are not rebuilt here.
        if (LobbyManager.instance) {
            if (currentMode == GameMode.TeamAttack && mode != GameMode.TeamAttack) {
                LobbyManager.instance.RemoveTeams();
            } else if (currentMode != GameMode.TeamAttack && mode == GameMode.TeamAttack && NetworkManager.currentMode != NetworkManager.Mode.Matchmaking) {
                LobbyManager.instance.UpdateTeams();
            }
        }

        currentMode = mode;
        // Tutorial and Break the Targets are never stored as lastMode, so PreviousMode and saved
        // presets fall back to the last regular mode.
        if (mode != GameMode.BreakTheTargets && mode!=GameMode.Tutorial) {
            lastMode = mode;
        }

    }

    public static bool IsMultiplayerMode() {
        // Checked mode by mode: Headhunter, Survivor, TeamAttack and Deathmatch give true, while
        // Tutorial, BreakTheTargets, Infection and Ratstrats give false.
        if (GetCurrentMode() == GameMode.Headhunter || GetCurrentMode() == GameMode.Survivor || TeamsActive()) {
            return true;
        }
        if (DeathmatchActive()) {
            return true;
        }
        return false;
    }

    

    public static GameMode GetCurrentMode() {
        return currentMode;
    }

    public string GetModsString() {
        // Lists the numeric values of local mutators that are on, separated by single spaces; with
        // only NormalGrav and NoBounces on, the result holds 1 and 5 with one space between them.
        string output = string.Empty;
        foreach (Mod key in mods.Keys) {
            if (mods[key]) {
                if (output.Length > 0) {
                    output += " ";
                }
                output += (int)key;
            }
        }
        return output;
    }

    public bool ModdedGame() {
        // Uses ModActive rather than the raw table, so the answer depends on mode and network
        // state; the first mismatch with the defaults returns true.
        foreach (Mod key in mods.Keys) {
            if (defaultMods.ContainsKey(key) && ModActive(key) != defaultMods[key]) {
                return true;
            }
        }
        return false;
    }

    public static void PreviousMode() {
        currentMode = lastMode;
    }

    public bool IsSinglePlayer() {
        return currentMode == GameMode.Tutorial;
    }

    public static void SetModDict(Dictionary<Mod, bool> dict, bool online = false) {
        // Rebuilds every table first, so online or offline, the other table returns to defaults;
        // only keys that are already registered are copied from dict, and the rest are ignored.
        InitializeMods(ref defaultMods);
        InitializeMods(ref mods);
        // The online flag can force the online table but cannot force the local one while actually
        // online or in an online lobby.
        if (NetworkManager.Online() || GameManager.InOnlineLobby() || online) {
            foreach (Mod key in dict.Keys) {
                if (onlineMods.ContainsKey(key)) {
                    onlineMods[key] = dict[key];
                }
            }
        } else {
            foreach (Mod key in dict.Keys) {
                if (mods.ContainsKey(key)) {
                    mods[key] = dict[key];
                }
            }
        }
    }

    public static void SetModDict(List<ModObject> list, bool online = false) {
        if (instance == null) {
            return;
        }
        Dictionary<Mod, bool> activeDict;
        if (NetworkManager.Online() || GameManager.InOnlineLobby() || online) {
            activeDict = onlineMods;
        } else {
            activeDict = mods;
        }
        // Each entry in modObjects is set on or off according to whether list holds it; registered
        // mutators without an entry keep their current value.
        foreach (ModObject m in instance.modObjects) {
            if (list.Contains(m)) {
                activeDict[m.type] = true;
            } else {
                activeDict[m.type] = false;
            }
        }
    }

    /// <summary>
    /// Returns the live table rather than a copy, so callers such as LoadRandomMods and LoadMods
    /// change the settings directly.
    /// </summary>
    public static Dictionary<Mod, bool> GetModDict(bool online = false) {
        if (NetworkManager.Online() || GameManager.InOnlineLobby() || online) {
            return onlineMods;
        }
        return mods;
    }

    void HandleAddingSaveSlots(int x) {
        // Growth is to a fixed 11 slots, so x must be below 11, and the existing array no longer
        // than 11, for the copy and the index that follow to succeed.
        if (x >= SaveData.savedMods.Length) {
            SavedMods[] s = new SavedMods[11];
            SaveData.savedMods.CopyTo(s, 0);
            for (int i = SaveData.savedMods.Length; i < s.Length; i++) {
                s[i] = new SavedMods();
            }

            SaveData.savedMods = s;
        }
        if (SaveData.savedMods[x] == null) {
            SaveData.savedMods[x] = new SavedMods();
        }
    } 

    public void SaveMods(int x) {
        HandleAddingSaveSlots(x);
        // Saves a snapshot copy so later edits to the live table do not change the slot;
        // GetModDict(false) still gives the online table when online.
        Dictionary<Mod, bool> dict = new Dictionary<Mod, bool>();
        Dictionary<Mod, bool> active = GetModDict(false);
        int i;
        foreach (Mod key in active.Keys) {
            i = (int)key;
            dict.Add((Mod)i, active[(Mod)i]);
        }
        SaveData.savedMods[x].savedModArray = dict;
        SaveData.savedMods[x].roundLength = GameManager.roundLengthOverride;
        // Stores lastMode rather than the current mode, so saving from Tutorial or Break the
        // Targets records the last regular mode.
        SaveData.savedMods[x].savedGameMode = lastMode;
    }

    public void LoadMods(int x) {
        Dictionary<Mod, bool> active = GetModDict(false);
        HandleAddingSaveSlots(x);
        Debug.Log(active.ToStringFull());
        Debug.Log(SaveData.savedMods[x].savedModArray.ToStringFull());
        int i;
        // Copies saved values into the live table one key at a time; online, banned mutators keep
        // their current value, and a key that fails is logged and skipped.
        foreach (Mod key in SaveData.savedMods[x].savedModArray.Keys) {
            i = (int)key;
            Debug.Log(((Mod)i).ToString());
            try {
                if (!Banned((Mod)i)) {
                    active[(Mod)i] = SaveData.savedMods[x].savedModArray[(Mod)i];
                }
            } catch {
                Debug.Log("failed to load mod.");
            }
        }
        GameManager.roundLengthOverride = SaveData.savedMods[x].roundLength;
        // Goes through SetGameMode so team setup in the lobby follows the loaded mode.
        SetGameMode(SaveData.savedMods[x].savedGameMode);
        Debug.Log(active.ToStringFull());
    }

    public void LoadDevMods(Mod[] modArray, int index) {
        // Clears every mutator through SetModDict before switching on the preset's list with
        // SetMutator, so the result holds exactly modArray plus nothing left over.
        Dictionary<Mod, bool> active = new Dictionary<Mod, bool>();
        int i;
        foreach (Mod key in mods.Keys) {
            i = (int)key;
            active.Add((Mod)i, false);
        }
        SetModDict(active);
        for(int j = 0; j < modArray.Length; j++) {
            SetMutator(modArray[j], true);
        }
        presetIndex = index;
    }

    public void TestForDevSettings() {
        MenuOption[] opts = MutatorMenu.instance.devSaves.options;
        // The foreach casts each MenuOption to MutatorOption, so every entry must be one; the
        // first option whose preset is active sets presetIndex, and none found gives -1.
        foreach (MutatorOption o in opts) {
            DevSaveModifiersOption d = o.gameObject.GetComponent<DevSaveModifiersOption>();
            if (d && d.PresetActive()) {
                presetIndex = d.mutatorNameIndex;
                return;
            }
        }

        presetIndex = -1;
        return;
    }

    public static bool PlayingAstronauts() {
        // Compares the recorded dev preset with one fixed index.
        return presetIndex == 160;
    }

    public static void Randomize(bool chaos = false) {
        if (instance) {
            instance.LoadRandomMods(chaos);
        } else {
            Debug.LogError("Failed to randomize mods: ModManager instance does not exist.");
        }
    }

    public ModGroup GetGroup(ModObject m) {
        // Returns the first group containing the object, or null when it belongs to none, which
        // LoadRandomMods treats as a lone mutator.
        foreach (ModGroup g in groups) {
            if (g.mods.Contains(m)) {
                return g;
            }
        }
        return null;
    }

    public static Mod PickRandomModFromGroup(ModGroup group, bool chaos) {
        List<Mod> validMods = new List<Mod>();
        foreach (ModObject m in group.mods) {
            bool shouldExclude;
            // Random and chaos picks use separate exclusion flags on each mutator.
            if (!chaos) {
                shouldExclude = m.excludeFromRandom;
            } else {
                shouldExclude = m.excludeFromChaos;
            }
            
            if (!Banned(m.type) && !shouldExclude && m.currentlyAllowed) {
                validMods.Add(m.type);
                // A default mutator is entered three times; for a group where NormalGrav, LowGrav
                // and ZeroGrav are eligible and only NormalGrav is default, the list has five
                // entries, giving NormalGrav 3 in 5 and each other 1 in 5.
                if (m.enabledByDefault) { //weight defaults harder and prevent picking *nothing* at least ONE other group will be picked
                    validMods.Add(m.type);
                    validMods.Add(m.type);
                }
            }
        }
        if (validMods.Count == 0) {
            // TestMod stands for no eligible choice; callers leave the whole group off in that
            // case.
            return Mod.TestMod;
        }
        return validMods[GameManager.instance.random.Next(0, validMods.Count)];
    }

    public void LoadRandomMods(bool chaos) {
        Dictionary<Mod, bool> dict = GetModDict(false);
        //First we sort out everything with a group
        for (int i = 0; i < groups.Length; i++) {
            ModGroup g = groups[i];
            // Groups with a single mutator are left as they are; larger groups are cleared and
            // then at most one member is switched on.
            if (g.mods.Length > 1) {
                Mod togo = PickRandomModFromGroup(g, chaos);
                for (int j = 0; j < g.mods.Length; j++) {
                    dict[g.mods[j].type] = false;
                }
                if (togo != Mod.TestMod) {
                    dict[togo] = true;
                }
            }
        }
        //Now for every lone mod, add a small chance for it to appear
        if (!instance) {
            return;
        }
        for (int i = 0; i < instance.modObjects.Count; i++) {
            bool shouldExclude;
            if (!chaos) {
                shouldExclude = instance.modObjects[i].excludeFromRandom;
            } else {
                shouldExclude = instance.modObjects[i].excludeFromChaos;
            }
            // Mutators in no group that are allowed and not excluded each get their own
            // independent 15 percent chance of being on.
            if (!shouldExclude && instance.GetGroup(instance.modObjects[i]) == null && instance.modObjects[i].currentlyAllowed) {
                bool active = GameManager.instance.RandomFloat() < 0.15f;
                dict[modObjects[i].type] = active;
            }
        }
    }

    public bool HasMods(int x) {
        HandleAddingSaveSlots(x);
        // Adds the slot first, so the index check mainly guards x of 11 or more; a slot counts as
        // filled only when its saved table has at least one entry.
        return (x < SaveData.savedMods.Length && (SaveData.savedMods[x] != null) && SaveData.savedMods[x].savedModArray.Count > 0);
    }

    public static bool PenaltiesEnabled() {
        if (ModActive(Mod.SuicidePenalty)) {
            // Penalties apply in Headhunter, or in a deathmatch whose timer runs and is not in
            // sudden death.
            return currentMode == GameMode.Headhunter || DeathmatchTimerActive();
        }
        return false;
    }

    public int GenerateCrateModIndex(bool good, bool chaos = false) {
        // This local list hides the static table only as a name; ModActive still reads the static
        // settings.
        List<ModObject> mods = new List<ModObject>(crateSettings.crateMods);
        int i;
        for (i = 0; i < mods.Count; i++) {
            if (mods[i].locked || mods[i].banned || ModActive(mods[i].type)) {
                mods.RemoveAt(i);
                // Stepping back after RemoveAt keeps the loop on the element that shifted into the
                // removed slot.
                i--;
            }
        }
        float[] spawnProbabilities = new float[mods.Count];
        float modSum = 0;
        foreach (ModObject m in mods) {
            modSum += m.crateWeight;
        }
        for (int j = 0; j < mods.Count; j++) {
            // Weights are divided by their sum, so weights 1 and 3 become 0.25 and 0.75.
            spawnProbabilities[j] = mods[j].crateWeight / modSum;
         
        }
        int t = TensorUtils.SampleMultinomial(spawnProbabilities);

        // The sampled position indexes the filtered list, and the mutator's enum value is returned
        // as an int.
        return (int)mods[t].type;
    }



}
