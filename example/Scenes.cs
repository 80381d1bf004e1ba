// The host's part of the engine: the objects each scene and prefab would hold (engine scenes are not written),
// built in code and registered with the engine stand-in. The tests reuse these builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static class Scenes
{
    public const string Boot = "Boot", Lobby = "Lobby", Credits = "Credits", Tutorial = "Tutorial";

    /// <summary>Seconds the boot screen waits before it goes on to "Lobby" (the scene's inspector value).</summary>
    public static float bootWaitTime = 0.5f;

    /// <summary>Seconds the credits roll before their animation returns to the title.</summary>
    public static float creditsLength = 3f;

    // ---- assets made by RegisterAll (read back by the tests) ----
    public static Palette[] palettes;
    public static TANKS.Character[] characters;
    public static Playlist[] playlists;
    public static List<Map> maps;
    public static List<ModObject> modObjects;

    // ---- prefabs made by RegisterAll ----
    public static GameObject gameManagerPrefab, guiManagerPrefab, particleManagerPrefab, musicManagerPrefab,
        sceneLoaderPrefab, gameSparksManagerPrefab, steamManagerPrefab, achievementManagerPrefab,
        playerDataPrefab, scoreboardPrefab, countdownPrefab;

    /// <summary>Makes the assets and prefabs and registers every scene builder. Call again after EngineHost.Reset.</summary>
    public static void RegisterAll()
    {
        MakeAssets();
        MakePrefabs();
        EngineHost.RegisterScene(Boot, BuildBoot);
        EngineHost.RegisterScene(Lobby, BuildLobby);
        EngineHost.RegisterScene(Credits, BuildCredits);
        EngineHost.RegisterScene(Tutorial, BuildTutorial);
        foreach (Map m in maps) EngineHost.RegisterScene(m.scenePath, BuildArena);
    }

    // =====================================================================================
    // helpers: a GameObject with a RectTransform, components with the serializer's defaults
    // =====================================================================================

    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Add<T>(Obj(name, parent, active));
    }

    /// <summary>Adds a component and gives it what the engine's serializer gives every scene component:
    /// empty strings, arrays and lists, curves and plain serializable objects instead of nulls.</summary>
    public static T Add<T>(GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        if (c == null || typeof(T) != c.GetType()) c = go.AddComponent<T>();
        SerializedDefaults(c, 0);
        return c;
    }

    static void SerializedDefaults(object o, int depth)
    {
        if (o == null || depth > 3) return;
        for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                if (f.GetValue(o) != null) continue;
                Type ft = f.FieldType;
                object v = null;
                if (ft == typeof(string)) v = "";
                else if (ft.IsArray && ft.GetArrayRank() == 1 && Serializable(ft.GetElementType())) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && Serializable(ft.GetGenericArguments()[0])) v = Activator.CreateInstance(ft);
                else if (ft == typeof(AnimationCurve)) v = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
                else if (ft == typeof(Gradient)) v = new Gradient();
                else if (ft.IsClass && !ft.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
                         && !ft.Namespace?.StartsWith("System") == true && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    v = Activator.CreateInstance(ft);
                    SerializedDefaults(v, depth + 1);
                }
                if (v != null) f.SetValue(o, v);
            }
        }
    }

    static bool Serializable(Type t)
    {
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(UnityEngine.Object).IsAssignableFrom(t)
            || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false));
    }

    /// <summary>An asset (ScriptableObject) with the serializer's defaults.</summary>
    public static T Asset<T>(string name) where T : ScriptableObject
    {
        T a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        SerializedDefaults(a, 0);
        return a;
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text = "", bool localized = false)
    {
        var t = Make<TextMeshProUGUI>(name, parent);
        t.text = text;
        if (localized) Add<LocalizedText>(t.gameObject).doNotAutoSet = true;
        return t;
    }

    public static Image Img(string name, Transform parent, bool active = true) => Make<Image>(name, parent, active);

    static Material Mat(string name) => new Material((Shader)null) { name = name };

    /// <summary>An Animator whose current state is <paramref name="state"/> (no controller runs here).</summary>
    public static Animator Anim(GameObject go, string state = "")
    {
        var a = Add<Animator>(go);
        if (state != "") a.Play(state);
        return a;
    }

    /// <summary>A controller prompt (glyph image, key labels), as the game's prompt prefab holds it.</summary>
    public static InputPrompt Prompt(string name, Transform parent, InputPrompt.Prompt prompt, bool dropIn = false)
    {
        var p = Make<InputPrompt>(name, parent);
        p.adaptive = true;
        p.keyboardAllowed = true;
        p.currentPrompt = prompt;
        p.dropInPrompt = dropIn;
        p.controllerImg = Img("Glyph", p.transform);
        p.keyboardShort = Obj("KeyShort", p.transform);
        p.keyboardTextShort = Label("Text", p.keyboardShort.transform);
        p.keyboardLong = Obj("KeyLong", p.transform);
        p.keyboardTextLong = Label("Text", p.keyboardLong.transform);
        p.controlStickText = Make<Text>("Stick", p.transform);
        int n = Enum.GetValues(typeof(InputPrompt.Prompt)).Length;
        p.XboxPrompts = Sprites("Xbox", n);
        p.PlaystationPrompts = Sprites("PS", n);
        p.KeyboardPrompts = Sprites("Key", n);
        p.SteamPrompts = Sprites("Steam", n);
        p.KeyboardKey = new[] { "I", "L", "K", "J", "WASD", "Mouse", "Enter", "Q", "E", "A", "D", "Esc", "Q", "E" };
        p.KeyboardKey2 = new[] { "8", "6", "5", "4", "Arrows", "Mouse", "Enter", "7", "9", "Left", "Right", "Esc", "7", "9" };
        return p;
    }

    static Sprite[] Sprites(string prefix, int n)
    {
        var s = new Sprite[n];
        for (int i = 0; i < n; i++) s[i] = new Sprite { name = prefix + i };
        return s;
    }

    static T Option<T>(string name, Transform parent, string label = null) where T : MenuOption
    {
        var o = Make<T>(name, parent);
        o.invertSelectedColor = true;
        o.selectedSize = 1.1f;
        Label("Label", o.transform, label ?? name);
        return o;
    }

    /// <summary>An option with a value label holding a LocalizedText (the options that set a text column).</summary>
    static T ValueOption<T>(string name, Transform parent, out TextMeshProUGUI value) where T : MenuOption
    {
        var o = Option<T>(name, parent);
        value = Label("Value", o.transform, "", localized: true);
        return o;
    }

    static T Menu<T>(string name, Transform parent, MainMenuManager.Screens screen, MainMenuManager.Screens previous, bool active = true) where T : BasicMenu
    {
        var m = Make<T>(name, parent, active);
        m.activeScreen = screen;
        m.previousScreen = previous;
        m.contextScreen = screen;
        m.pointer = Obj("Pointer", m.transform);
        m.localPointer = true;
        return m;
    }

    // =====================================================================================
    // assets
    // =====================================================================================

    static void MakeAssets()
    {
        palettes = new Palette[12];
        for (int i = 0; i < palettes.Length; i++)
        {
            palettes[i] = Asset<Palette>("Palette" + i);
            float h = i / 12f;
            palettes[i].topColor = Color.HSVToRGB(h, 0.4f, 1f);
            palettes[i].midColor = Color.HSVToRGB(h, 0.6f, 0.8f);
            palettes[i].baseColor = Color.HSVToRGB(h, 0.8f, 0.5f);
        }

        string[] names = { "Nalani", "Rohan", "Momo", "Wagner", "Santi", "Golden" };
        int[] unlock = { 0, 0, 0, 0, 10, 999 };
        characters = new TANKS.Character[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            var c = Asset<TANKS.Character>(names[i]);
            c.characterName = names[i].ToUpperInvariant();
            c.botName = "CPU " + names[i].ToUpperInvariant();
            c.characterID = i;
            c.unlockedAtLevel = unlock[i];
            c.color = Color.HSVToRGB(i / 6f, 0.7f, 0.9f);
            c.lockedColor = Color.gray;
            c.camoPalette = palettes[i];
            c.lockedPalette = palettes[11];
            c.camoTexture = new Texture2D(4, 4) { name = names[i] + "Camo" };
            c.portrait = new Sprite { name = names[i] + "Portrait" };
            c.portraitSmall = c.portraitSmallLose = c.shadowPortrait = c.portrait;
            characters[i] = c;
        }

        maps = new List<Map>();
        string[] zones = { "RustValley", "Dreamland" };
        playlists = new Playlist[zones.Length];
        for (int z = 0; z < zones.Length; z++)
        {
            var p = Asset<Playlist>(zones[z]);
            p.listName = zones[z];
            p.num = z;
            p.soundtrackPath = "event:/" + zones[z] + "_Loop";
            p.ambiencePath = "event:/" + zones[z] + "_Ambience";
            for (int n = 1; n <= 2; n++)
            {
                var m = Asset<Map>(zones[z] + "_" + n);
                m.scenePath = "Assets/Scenes/" + zones[z] + "_" + n + ".unity";
                m.mapName = m.displayName = zones[z] + " " + n;
                m.zone = (Map.Zone)(z + 1);
                p.maps.Add(m);
                maps.Add(m);
            }
            playlists[z] = p;
        }

        modObjects = new List<ModObject>();
        foreach (ModManager.Mod mod in Enum.GetValues(typeof(ModManager.Mod)))
        {
            var o = Asset<ModObject>(mod.ToString());
            o.type = mod;
            o.icon = new Sprite { name = mod + "Icon" };
            o.crateWeight = 1f;
            modObjects.Add(o);
        }
    }

    // =====================================================================================
    // prefabs: the managers (each holds the game's own component and the children it reads)
    // =====================================================================================

    static void MakePrefabs()
    {
        playerDataPrefab = EngineHost.CreatePrefab("PlayerData");
        playerDataPrefab.tag = "PlayerData";
        Add<PhotonView>(playerDataPrefab);
        Add<PlayerData>(playerDataPrefab);

        // GameManager with the helpers it finds on its own object
        gameManagerPrefab = EngineHost.CreatePrefab("GameManager");
        var gm = Add<GameManager>(gameManagerPrefab);
        Add<EventManager>(gameManagerPrefab);
        Add<GoldRoomManager>(gameManagerPrefab);
        Add<BotHelper>(gameManagerPrefab);
        gm.spawner = Add<SpawnManager>(gameManagerPrefab);
        gm.teams = Add<TeamManager>(gameManagerPrefab);
        gm.bombs = Add<BombTimer>(gameManagerPrefab);
        gm.characters = characters;
        gm.testChar = characters[0];
        gm.maxCharacters = 5;
        gm.playlists = playlists;
        gm.playerDataPrefab = playerDataPrefab;
        gm.defaultTimeScale = 1f;
        gm.endGameDelay = 1f;
        gm.scoreLockDelay = 0.5f;
        gm.deathmatchTime = 120;
        gm.deathmatchRounds = 3;
        gm.deathmatchStocks = 3;
        gm.deadZone = 0.3f;
        gm.deadZoneUI = 0.5f;
        gm.timeOutTime = 10f;
        gm.shieldMargins = new[] { 2, 2, 2 };
        SetField(gm, "scoresToWinSurvivor", new[] { 5, 5, 5 });
        SetField(gm, "scoresToWinHeadHunter", new[] { 5, 7, 9 });

        particleManagerPrefab = EngineHost.CreatePrefab("ParticleManager");
        var pm = Add<ParticleManager>(particleManagerPrefab);
        pm.smokeMat = Mat("Smoke");
        pm.bumpSparks = Make<ParticleSystem>("BumpSparks", particleManagerPrefab.transform);
        Make<ParticleSystem>("Circle", pm.bumpSparks.transform);

        musicManagerPrefab = EngineHost.CreatePrefab("MusicManager");
        Add<MusicManager>(musicManagerPrefab).voices = true;

        sceneLoaderPrefab = EngineHost.CreatePrefab("SceneLoader");
        Add<SceneLoader>(sceneLoaderPrefab);

        gameSparksManagerPrefab = EngineHost.CreatePrefab("GameSparksManager");
        Add<GameSparksManager>(gameSparksManagerPrefab);

        steamManagerPrefab = EngineHost.CreatePrefab("SteamManager");
        Add<SteamManager>(steamManagerPrefab);

        achievementManagerPrefab = EngineHost.CreatePrefab("AchievementManager");
        Add<AchievementManager>(achievementManagerPrefab);

        scoreboardPrefab = MakeScoreboardPrefab();
        countdownPrefab = EngineHost.CreatePrefab("CountdownNum");
        Add<CountdownTextScript>(countdownPrefab);
        Add<TextMeshProUGUI>(countdownPrefab);

        guiManagerPrefab = MakeGUIManagerPrefab();
    }

    static void SetField(object o, string field, object value)
    {
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);
    }

    static GameObject MakeScoreboardPrefab()
    {
        GameObject go = EngineHost.CreatePrefab("Scoreboard");
        go.AddComponent<RectTransform>();
        var sb = Add<Scoreboard>(go);
        sb.movementLerp = 8f;
        sb.littleBoard = (RectTransform)Obj("LittleBoard", go.transform).transform;
        sb.prompts = (RectTransform)Obj("Prompts", go.transform).transform;
        sb.line = Make<LineRenderer>("Line", go.transform);
        sb.dotMatrix = Make<LineRenderer>("DotMatrix", go.transform);
        sb.poof = Make<ParticleSystem>("Poof", go.transform);
        sb.name = Obj("Name", go.transform);
        sb.rows = new ScoreRow[4];
        sb.rowNames = new TextMeshProUGUI[4];
        for (int i = 0; i < 4; i++)
        {
            sb.rows[i] = Make<ScoreRow>("Row" + i, sb.littleBoard);
            sb.rows[i].playerNum = i;
            sb.rowNames[i] = Label("RowName" + i, sb.littleBoard);
        }
        return go;
    }

    static GameObject MakeGUIManagerPrefab()
    {
        GameObject go = EngineHost.CreatePrefab("GUIManager");
        go.AddComponent<RectTransform>();
        var gui = Add<GUIManager>(go);
        Add<PhotonView>(go);
        gui.countdownNum = countdownPrefab;
        gui.scoreboardPrefab = scoreboardPrefab;
        gui.countdownMidDelay = 0.6f;
        gui.nextLevelDelay = 1f;
        gui.fadeAmount = 0.6f;

        gui.stdCanvasObj = Obj("StdCanvas", go.transform);
        Add<UnityEngine.Canvas>(gui.stdCanvasObj);
        Add<global::Canvas>(gui.stdCanvasObj);
        Add<FindGUICamera>(gui.stdCanvasObj);
        Transform canvas = gui.stdCanvasObj.transform;
        gui.fade = Img("Fade", canvas).gameObject;
        gui.fade.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        gui.replayPrompts = Obj("ReplayPrompts", canvas);
        gui.stocksObj = Obj("Stocks", canvas);
        gui.timeUI = Label("Time", canvas);
        gui.chatBox = Obj("ChatBox", canvas, false);
        gui.chatText = Label("ChatText", gui.chatBox.transform);
        gui.youreWatchingGoldRoom = Obj("WatchingGoldRoom", canvas, false);
        gui.timerPlusMinus = Obj("TimerPlusMinus", canvas, false);

        var save = Obj("SaveIcon", canvas);
        gui.saveAnim = Anim(save);
        Add<UnityEngine.Canvas>(Obj("Canvas", save.transform));
        Img("Icon", save.transform);

        gui.error = MakeErrorPanel(canvas);
        gui.pauseMenu = MakePauseMenu(canvas);
        return go;
    }

    static ErrorPanel MakeErrorPanel(Transform parent)
    {
        var e = Menu<ErrorPanel>("ErrorPanel", parent, MainMenuManager.Screens.title, MainMenuManager.Screens.title);
        e.headerText = Label("Header", e.transform);
        e.descriptionText = Label("Description", e.transform);
        e.timerText = Label("Timer", e.transform);
        e.standardObj = Obj("Standard", e.transform);
        e.goldObj = Obj("Gold", e.transform, false);
        e.goldClosedObj = Obj("GoldClosed", e.transform, false);
        e.goldKickObj = Obj("GoldKick", e.transform, false);
        e.backOutTime = 10;
        e.hiddenPos = new Vector3(0f, 1200f, 0f);
        return e;
    }

    /// <summary>The pause menu with its options screen: the title's "options" screen is this one (PauseMenu.GoToOptionsFromTitle).</summary>
    static PauseMenu MakePauseMenu(Transform parent)
    {
        var pause = Make<PauseMenu>("PauseMenu", parent);
        pause.centerPos = Vector2.zero;
        pause.startPos = new Vector2(0f, 1200f);
        pause.panel = Obj("Panel", pause.transform, false);
        pause.pointer = Obj("Pointer", pause.transform);
        pause.pausedText = Make<Text>("Paused", pause.transform);

        pause.mainMenu = Obj("MainMenu", pause.transform);
        Transform main = pause.mainMenu.transform;
        var optionsOption = Option<OptionsOption>("Options", main);
        optionsOption.pauseMenu = pause;
        var lobby = Option<LobbyOption>("Lobby", main);
        lobby.text = lobby.GetComponentInChildren<TextMeshProUGUI>();
        lobby.localizedText = Add<LocalizedText>(lobby.text.gameObject);
        lobby.localizedText.doNotAutoSet = true;
        pause.options = new GameObject[]
        {
            Option<ResumeOption>("Resume", main).gameObject,
            Option<RestartOption>("Restart", main).gameObject,
            optionsOption.gameObject,
            lobby.gameObject,
            Option<QuitOption>("Quit", main).gameObject,
        };

        pause.optionsMenu = MakeOptionsScreen(pause.transform);

        var reconnect = Make<ReconnectPlayerPanel>("ReconnectPanel", pause.transform, false);
        pause.reconnectPanel = reconnect.gameObject;
        reconnect.dropInText = Label("DropIn", reconnect.transform);
        reconnect.inputPrompt = Prompt("Prompt", reconnect.transform, InputPrompt.Prompt.BottomButton);
        reconnect.playerIcons = new GameObject[4];
        for (int i = 0; i < 4; i++) { reconnect.playerIcons[i] = Obj("Icon" + i, reconnect.transform); Add<Image>(reconnect.playerIcons[i]); }
        return pause;
    }

    /// <summary>The options screen: a TabbedMenu whose tab OptionsMenu lists the settings.</summary>
    static GameObject MakeOptionsScreen(Transform parent)
    {
        var tabs = Make<TabbedMenu>("OptionsScreen", parent);
        var menu = Menu<OptionsMenu>("Settings", tabs.transform, MainMenuManager.Screens.options, MainMenuManager.Screens.title);
        menu.isOptions = true;
        menu.menu = tabs;
        Transform t = menu.transform;
        var list = new List<MenuOption>();
        TextMeshProUGUI value;
        foreach (VolumeOption.VolumeType type in Enum.GetValues(typeof(VolumeOption.VolumeType)))
        {
            var v = Option<VolumeOption>(type + "Volume", t);
            v.type = type;
            v.text = Label("Value", v.transform);
            list.Add(v);
        }
        var frameCap = Option<FrameCapOption>("FrameCap", t);
        frameCap.text = Label("Value", frameCap.transform);
        frameCap.localizedNoneIndex = 17;
        list.Add(frameCap);
        list.Add(ValueOption<AntialiasingOption>("Antialiasing", t, out value)); ((AntialiasingOption)list[list.Count - 1]).text = value;
        list.Add(ValueOption<AnimatedGrassOption>("AnimatedGrass", t, out value)); ((AnimatedGrassOption)list[list.Count - 1]).text = value;
        var foliage = Option<FoliageOption>("Foliage", t);
        foliage.text = Label("Value", foliage.transform);
        foliage.defaultText = "FOLIAGE: ";
        list.Add(foliage);
        list.Add(ValueOption<MonoOption>("Surround", t, out value)); ((MonoOption)list[list.Count - 1]).text = value;
        list.Add(ValueOption<OnlineEmoteTextOption>("OnlineEmoteText", t, out value)); ((OnlineEmoteTextOption)list[list.Count - 1]).text = value;
        var username = Option<UsernameOption>("Username", t);
        Add<TMP_InputField>(username.gameObject);
        username.menu = menu;
        menu.usernameOption = username;
        list.Add(username);
        menu.options = list.ToArray();
        SetTabs(tabs, menu);
        return tabs.gameObject;
    }

    static void SetTabs(TabbedMenu tabs, MenuTab first)
    {
        tabs.tabs = new MenuTab[] { first };
    }

    // =====================================================================================
    // scenes
    // =====================================================================================

    /// <summary>The boot screen: the controller advice, which loads the save and goes on to "Lobby".</summary>
    public static void BuildBoot()
    {
        Camera("Main Camera", null);
        var next = Make<ControllerGoToNextScreen>("NextScreen");
        next.waitTime = bootWaitTime;
        next.corruptText = Make<TextMeshPro>("CorruptText", next.transform);
        var advised = Make<ControllerAdvisedScreen>("ControllerAdvisedScreen");
        advised.nextScreen = next;
        advised.anim = Anim(advised.gameObject);
    }

    /// <summary>The managers every playable scene holds: ManagerManager makes each one only when it is missing.</summary>
    public static ManagerManager Managers()
    {
        var mm = Make<ManagerManager>("ManagerManager");
        mm.gameManager = gameManagerPrefab;
        mm.guiManager = guiManagerPrefab;
        mm.particleManager = particleManagerPrefab;
        mm.musicManager = musicManagerPrefab;
        mm.sceneLoader = sceneLoaderPrefab;
        mm.gameSparksManager = gameSparksManagerPrefab;
        mm.steamManager = steamManagerPrefab;
        mm.achievementManager = achievementManagerPrefab;
        return mm;
    }

    /// <summary>A scene camera with the parts the game reads from it (fit, post-processing, shake) and a GUI camera.</summary>
    public static CameraController Camera(string name, CameraSettings settings)
    {
        var go = Obj(name);
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0f, 0f, -40f);
        var cam = Add<UnityEngine.Camera>(go);
        cam.orthographic = true;
        cam.orthographicSize = 14f;
        Add<PostProcessingBehaviour>(go).profile = Asset<PostProcessingProfile>("Profile");
        Add<CameraFit>(go);
        CameraController cc = null;
        if (settings != null)
        {
            cc = Add<CameraController>(go);
            cc.settings = settings;
            cc.arenaSettings = settings;
            cc.regularPostProcessing = go.GetComponent<PostProcessingBehaviour>().profile;
            cc.deepFriedPostProcessing = Asset<PostProcessingProfile>("DeepFried");
        }
        Add<ShakeManager>(go);

        var gui = Obj("GUI Camera");
        Add<UnityEngine.Camera>(gui).orthographic = true;
        Add<PostProcessingBehaviour>(gui).profile = Asset<PostProcessingProfile>("GUIProfile");
        Add<GUICameraScript>(gui);
        return cc;
    }

    static CameraSettings CamSettings(bool noTracking)
    {
        var s = Asset<CameraSettings>("CameraSettings");
        s.noTracking = noTracking;
        s.scrollCoefX = s.scrollCoefY = s.scrollCoefZ = 4f;
        s.zoomCoef = 1f;
        s.minZoom = 10f;
        s.margin = 1f;
        s.playerMarginX = s.playerMarginY = 3f;
        return s;
    }

    /// <summary>The objects the main menu scene's jobs read: title, start menu, extras, the lobby with its panels,
    /// the map selector and the modifiers manager.</summary>
    public static void BuildLobby()
    {
        Managers();
        Camera("Main Camera", CamSettings(true));
        Make<UIControls>("UIControls");
        Make<PromptManager>("PromptManager").cycleDelay = 1f;
        Make<Fade>("Fade").color = new Color(0f, 0f, 0f, 0.5f);
        MakeModManager();

        var mmm = Make<MainMenuManager>("MainMenuManager");
        mmm.startScreen = MainMenuManager.Screens.title;
        mmm.titlePos = new Vector3(0f, 0f, -20f);
        mmm.optionsPos = new Vector3(0f, -30f, -20f);
        mmm.onlineOptionsPos = new Vector3(30f, -30f, -20f);
        mmm.lobbyPos = new Vector3(0f, 30f, -20f);
        mmm.controlsPos = new Vector3(-30f, 30f, -20f);
        mmm.mapsDelay = 0.2f;
        mmm.mapsExitDelay = 0.2f;
        mmm.waitForDoor = 0.5f;
        mmm.longWaitForDoor = 1f;
        mmm.anim = Anim(mmm.gameObject);
        mmm.doorAnimator = Anim(Obj("Door", mmm.transform));
        mmm.behindTheDoor = Obj("BehindTheDoor", mmm.transform);
        mmm.camo = MakeCamo(mmm.transform);
        mmm.camo.active = true;

        // the title: a prompt, and the start menu it opens
        var title = Make<TitleScreenManager>("TitleScreen");
        title.prompt = Obj("PressAnyKey", title.transform);
        var start = Menu<StartMenu>("StartMenu", title.transform, MainMenuManager.Screens.title, MainMenuManager.Screens.title, active: false);
        title.menu = start.gameObject;
        start.camo = mmm.camo;
        start.pointerSprite = Add<Image>(start.pointer);
        start.options = new MenuOption[]
        {
            Option<MultiplayerOption>("LocalPlay", start.transform, "LOCAL PLAY"),
            Option<OnlineOption>("Online", start.transform, "ONLINE"),
            Option<SingleplayerOption>("BreakTheTargets", start.transform, "BREAK THE TARGETS"),
            Option<OptionsOptionMain>("Options", start.transform, "OPTIONS"),
            Option<ExtrasOption>("Extras", start.transform, "EXTRAS"),
            Option<QuitOption>("Quit", start.transform, "QUIT"),
        };

        var extras = Menu<BasicMenu>("ExtrasMenu", null, MainMenuManager.Screens.extras, MainMenuManager.Screens.title);
        extras.options = new MenuOption[]
        {
            Option<TutorialOption>("Tutorial", extras.transform, "TUTORIAL"),
            Option<CreditsOption>("Credits", extras.transform, "CREDITS"),
            Option<DiscordOption>("Discord", extras.transform, "DISCORD"),
        };

        MakeLobbyManager();
        mmm.mapSelect = MakeMapSelector();
    }

    static Camouflage MakeCamo(Transform parent)
    {
        var camo = Make<Camouflage>("Camouflage", parent);
        camo.palette = palettes;
        camo.black = Asset<Palette>("Black");
        camo.black.topColor = camo.black.midColor = camo.black.baseColor = Color.black;
        camo.top = Make<SpriteRenderer>("Top", camo.transform);
        camo.mid = Make<SpriteRenderer>("Mid", camo.transform);
        camo.bottom = Make<SpriteRenderer>("Bottom", camo.transform);
        foreach (var r in new[] { camo.top, camo.mid, camo.bottom })
        {
            var m = Mat("Camo");
            m.SetFloat("_Step", 0.5f);
            r.sharedMaterial = m;
        }
        return camo;
    }

    static ModManager MakeModManager()
    {
        var mods = Make<ModManager>("ModManager");
        mods.modObjects = new List<ModObject>(modObjects);
        mods.matchmakingMods = new List<ModObject>();
        mods.defaultGrav = 1f; mods.lowGrav = 0.5f; mods.highGrav = 2f;
        mods.defaultReload = 1f; mods.slowReload = 1.5f; mods.fastReload = 0.5f;
        mods.slowTime = 0.75f; mods.fastTime = 1.25f;
        mods.lowCrateSpawnChance = 0.5f;
        mods.lowCrateSpawnTimeMin = 8f; mods.lowCrateSpawnTimeMax = 12f;
        mods.medCrateSpawnTimeMin = 5f; mods.medCrateSpawnTimeMax = 8f;
        mods.highCrateSpawnTimeMin = 2f; mods.highCrateSpawnTimeMax = 4f;
        mods.crateInitialDelayMin = 2f; mods.crateInitialDelayMax = 4f;
        return mods;
    }

    static void MakeLobbyManager()
    {
        var lm = Make<LobbyManager>("LobbyManager");
        Add<PhotonView>(lm.gameObject);
        var panels = new LobbyPanel[4];
        for (int i = 0; i < 4; i++)
        {
            panels[i] = MakeLobbyPanel(i, lm);
        }
        lm.panels = panels;
    }

    static LobbyPanel MakeLobbyPanel(int i, LobbyManager manager)
    {
        var go = Obj("LobbyPanel" + i);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(-450f + 300f * i, 0f);
        Add<PhotonView>(go);
        Add<LobbyPanelSync>(go);
        Anim(go);
        var p = Add<LobbyPanel>(go);
        Transform t = go.transform;
        p.manager = manager;
        p.num = i;
        p.playerID = i;
        p.tank = Obj("Tank", t);
        p.spawnPoint = Obj("SpawnPoint", t).transform;
        p.spawnPoint.position = new Vector3(-15f + 10f * i, 5f, 0f);
        p.hull = Img("Hull", t);
        p.readyText = Label("Ready", t).gameObject;
        p.usernameBar = Obj("UsernameBar", t);
        p.userName = Label("UserName", p.usernameBar.transform);
        p.dropInPrompt = Label("DropIn", t, "DROP IN", localized: true);
        p.playerName = Label("PlayerName", t);
        p.confirmPrompt = Prompt("ConfirmPrompt", t, InputPrompt.Prompt.BottomButton, dropIn: true).gameObject;
        p.botSwapPrompt = Obj("BotSwap", t);
        Prompt("Prompt", p.botSwapPrompt.transform, InputPrompt.Prompt.TopButton);
        p.left = Arrow("Left", t, -1, false);
        p.right = Arrow("Right", t, 1, false);
        p.portraitHolder1 = Obj("Holder1", t).transform;
        p.portraitHolder2 = Obj("Holder2", t).transform;
        p.portraitMask = Obj("PortraitMask", t).transform;
        p.shadowMask = Obj("ShadowMask", t).transform;
        p.portrait = Img("Portrait", p.portraitHolder1);
        p.portraitShadow = Img("PortraitShadow", p.shadowMask);
        p.portrait2 = Img("Portrait2", p.portraitHolder2);
        p.portraitShadow2 = Img("PortraitShadow2", p.shadowMask);
        p.camoBack = Img("CamoBack", t);
        p.camoMid = Make<RawImage>("CamoMid", t);
        p.camoTop = Make<RawImage>("CamoTop", t);
        p.background = Make<RawImage>("Background", t);
        p.emptyPalette = palettes[11];
        p.botPalette = palettes[10];
        p.netFlexGO = Obj("NetFlex", t, false);
        p.netFlexColor = Img("Color", p.netFlexGO.transform);
        p.netFlexText = Label("Wins", p.netFlexGO.transform);
        p.botIcon = Obj("BotIcon", t);
        p.humanIcon = Obj("HumanIcon", t);
        p.difficulty = Obj("Difficulty", t, false);
        p.difficultyUpArrow = Arrow("Up", p.difficulty.transform, 1, true);
        p.difficultyDownArrow = Arrow("Down", p.difficulty.transform, -1, true);
        p.difficultyNum = Label("Num", p.difficulty.transform);
        return p;
    }

    static LobbyArrow Arrow(string name, Transform parent, int dir, bool vertical)
    {
        var a = Make<LobbyArrow>(name, parent);
        Add<MeshRenderer>(a.gameObject);
        a.dir = dir;
        a.vertical = vertical;
        a.blepDistance = 10f;
        a.blepColor = Color.yellow;
        a.lockIcon = Obj("Lock", a.transform, false).transform;
        return a;
    }

    static MapSelector MakeMapSelector()
    {
        int n = playlists.Length;
        var ms = Make<MapSelector>("MapSelector");
        Transform t = ms.transform;
        ms.diorama = Obj("Diorama").transform;
        ms.playlistPositions = new Vector3[n];
        ms.dioramaPositions = new Vector3[n];
        ms.leftArrow = new GameObject[n];
        ms.rightArrow = new GameObject[n];
        for (int i = 0; i < n; i++)
        {
            ms.playlistPositions[i] = new Vector3(40f * i, 60f, -20f);
            ms.dioramaPositions[i] = new Vector3(-40f * i, 60f, 0f);
            ms.leftArrow[i] = Arrow("Left" + i, t, -1, false).gameObject;
            ms.rightArrow[i] = Arrow("Right" + i, t, 1, false).gameObject;
        }
        ms.dioramaLerpSpeed = 10f;
        ms.dioramaTargetSpeed = 100f;
        ms.movementLerp = 8f;
        ms.playlistName = Label("PlaylistName", t);
        ms.stars = new[] { Img("Star0", t), Img("Star1", t), Img("Star2", t) };
        ms.startPrompt = Obj("StartPrompt", t);
        ms.titles = Obj("Titles", t);
        ms.dashedLineMaterial = Mat("DashedLine");
        ms.hiddenPos = new Vector3(0f, -1200f, 0f);
        return ms;
    }

    /// <summary>The credits: the managers and the object that returns to the title.</summary>
    public static void BuildCredits()
    {
        Managers();
        Camera("Main Camera", CamSettings(true));
        Make<UIControls>("UIControls");
        Make<creditsMusicPlayer>("CreditsMusic");
        // the credits roll is an animation whose last frame calls ReturnToTitle (an animation event)
        var roll = Make<ClipEvent>("CreditsRoll");
        Add<CreditsReturnToTitle>(roll.gameObject);
        roll.time = creditsLength;
        roll.message = "ReturnToTitle";
    }

    public static void BuildTutorial()
    {
        BuildArena();
    }

    /// <summary>A map: the managers, a tracking camera, terrain bounds and four spawn points.</summary>
    public static void BuildArena()
    {
        Managers();
        Camera("Main Camera", CamSettings(false));
        Make<UIControls>("UIControls");
    }
}

/// <summary>Host side (not a game class): what an animation clip's event does in the engine, the message sent
/// to the object's components once the clip has played for <see cref="time"/> seconds.</summary>
public class ClipEvent : MonoBehaviour
{
    public float time;
    public string message;
    float elapsed;
    bool sent;

    void Update()
    {
        elapsed += Time.deltaTime;
        if (!sent && elapsed >= time)
        {
            sent = true;
            SendMessage(message);
        }
    }
}
