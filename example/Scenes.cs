// The host's part of the engine: the objects each scene and prefab would hold (engine scenes are not written),
// built in code and registered with the engine stand-in. The tests reuse these builders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// RegisterAll pairs each of these names with its builder through EngineHost.RegisterScene. The
    /// win scene is registered under the literal "Winner" rather than a constant, and match and
    /// target scenes are registered under their maps' scene paths.
    /// </summary>
    public const string Boot = "Boot", Lobby = "Lobby", Credits = "Credits", Tutorial = "Tutorial";

    /// <summary>Seconds the boot screen waits before it goes on to "Lobby" (the scene's inspector value).</summary>
    public static float bootWaitTime = 0.5f;

    /// <summary>Seconds the credits roll before their animation returns to the title.</summary>
    public static float creditsLength = 3f;

    // ---- assets made by RegisterAll (read back by the tests) ----
    public static Palette[] palettes;
    /// <summary>
    /// MakeAssets fills this with one asset per name, and characterID equals the index. Index 4 is
    /// the only entry with unlock level 10, and the target menu's tank panel keeps it as its santi
    /// field.
    /// </summary>
    public static TANKS.Character[] characters;
    /// <summary>
    /// MakeAssets fills this with three playlists, RustValley, Dreamland and Tankyo, in that order,
    /// each holding two maps. GameManager and the map options menu both take this same array
    /// object.
    /// </summary>
    public static Playlist[] playlists;
    /// <summary>
    /// This holds all six playlist maps in playlist order, and each is also in its playlist's own
    /// list. RegisterAll registers BuildMatchMap under each map's scenePath, and RewardAt searches
    /// this list for unlock levels.
    /// </summary>
    public static List<Map> maps;
    /// <summary>
    /// This holds one ModObject per ModManager.Mod value, in enum order. MakeModManager hands
    /// ModManager a new List copied from this one, so adding to this list later does not reach a
    /// ModManager that is already built.
    /// </summary>
    public static List<ModObject> modObjects;
    /// <summary>Break the targets: the target maps (the last unlocks at level LockedTargetLevel, the reward of that level).</summary>
    public const int TargetMaps = 7, TargetsPerMap = 6, LockedTargetLevel = 1;
    /// <summary>
    /// This is kept apart from playlists. Its TargetMaps maps are registered with BuildTargetMap
    /// rather than BuildMatchMap, and BreakTheTargetsMenu reads it.
    /// </summary>
    public static Playlist targetPlaylist;
    /// <summary>The modifier locked until a level (the reward of that level).</summary>
    public const int JetpackLevel = 5;
    /// <summary>The last level the game counts to (SaveData.IncrementLevelTo30, the level achievements).</summary>
    public const int MaxLevel = 30;
    /// <summary>
    /// MakeAssets creates each profile once. Every Camera call points its PostProcessingBehaviour
    /// at one of these same two assets, so editing a profile changes every scene's main or GUI
    /// camera at once.
    /// </summary>
    public static PostProcessingProfile cameraProfile, guiCameraProfile;

    // ---- prefabs made by RegisterAll ----
    public static GameObject gameManagerPrefab, guiManagerPrefab, particleManagerPrefab, musicManagerPrefab,
        sceneLoaderPrefab, gameSparksManagerPrefab, steamManagerPrefab, achievementManagerPrefab,
        playerDataPrefab, emoteWheelPrefab, scoreboardPrefab, countdownPrefab,
        tankPrefab, tankViewPrefab, shellPrefab, explosionPrefab, afterlifePrefab, networkManagerPrefab, networkedClientPrefab;

    /// <summary>Makes the assets and prefabs and registers every scene builder. Call again after EngineHost.Reset.</summary>
    public static void RegisterAll()
    {
        // MakeAssets starts by building the tank prefabs, because each character copies tankPrefab
        // and tankViewPrefab. It also fills maps and targetPlaylist, which the registration loops
        // below walk.
        MakeAssets();
        // MakePrefabs must run after MakeAssets. It reads the tank's Player settings, the
        // afterlife prefab's bomb target and the characters array, and each of these is still null
        // before then.
        MakePrefabs();
        MakeMatchPrefabs();
        EngineHost.RegisterScene(Boot, BuildBoot);
        EngineHost.RegisterScene(Lobby, BuildLobby);
        EngineHost.RegisterScene(Credits, BuildCredits);
        EngineHost.RegisterScene(Tutorial, BuildTutorial);
        EngineHost.RegisterScene("Winner", BuildWinner);
        RegisterOnline();
        // Each playlist map's scene path, for example "Assets/Scenes/RustValley_1.unity", is
        // registered as a scene name, and all six share one builder.
        foreach (Map m in maps) EngineHost.RegisterScene(m.scenePath, BuildMatchMap);
        // The seven target scenes, "Assets/Scenes/Targets/Target_1.unity" to "Target_7.unity", all
        // share BuildTargetMap.
        foreach (Map m in targetPlaylist.maps) EngineHost.RegisterScene(m.scenePath, BuildTargetMap);
        // what PhotonNetwork.Instantiate makes by name
        EngineHost.RegisterResource("Player", tankPrefab);
        EngineHost.RegisterResource("PlayerData", playerDataPrefab);
        EngineHost.RegisterResource("PlayerShell", shellPrefab);
        EngineHost.RegisterResource("NetworkManager", networkManagerPrefab);
        EngineHost.RegisterResource("NetworkedClient", networkedClientPrefab);
        // The service set-up reads only Application.version and none of the assets above, so where
        // it runs in this order does not matter.
        RegisterServices();
    }

    /// <summary>The online service's set-up (the portal's): target times (best per player and map), online results
    /// (summed) and the newest version, this build's.</summary>
    public static void RegisterServices()
    {
        GameSparksHost.DefineLeaderboard("leBoTest", "LeaderEvent", "Time", true, GameSparksHost.Aggregate.Best, "Map");
        GameSparksHost.DefineLeaderboard("onlineBoard", "onlineGameComplete", "gameWin", false, GameSparksHost.Aggregate.Sum);
        GameSparksHost.SetProperty("newestVersion", new Dictionary<string, object> { { "versionNumber", Application.version } });
    }

    // =====================================================================================
    // helpers: a GameObject with a RectTransform, components with the serializer's defaults
    // =====================================================================================

    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        // Every object made here gets a RectTransform instead of a plain Transform, world objects
        // included. That is why callers can cast any Obj's transform to RectTransform, as the
        // scoreboard and lobby panels do.
        var go = new GameObject(name, typeof(RectTransform));
        // With worldPositionStays false, the child keeps its local values under the parent, so it
        // starts at the parent's origin and not at the world origin.
        if (parent != null) go.transform.SetParent(parent, false);
        // The object is deactivated after it is parented, so it starts inactive even under an
        // active parent. Components added to it afterwards wait for activation before Unity runs
        // their Awake.
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        // With active false, Add receives an object that is already inactive, so the new
        // component's Awake is held back until something activates it.
        return Add<T>(Obj(name, parent, active));
    }

    /// <summary>Adds a component and gives it what the engine's serializer gives every scene component:
    /// empty strings, arrays and lists, curves and plain serializable objects instead of nulls.</summary>
    public static T Add<T>(GameObject go) where T : Component
    {
        // GetComponent<T> also returns a component whose type only derives from T, so the next
        // check compares exact types.
        T c = go.GetComponent<T>();
        // Only an exact match is reused. If the object holds a subclass of T, a second, plain T is
        // added beside it. Calling Add<PhotonView> twice on one object returns the same PhotonView
        // both times.
        if (c == null || typeof(T) != c.GetType()) c = go.AddComponent<T>();
        // The defaults run on reused components too. They only replace fields that are still null,
        // so values a caller set before a second Add survive it.
        SerializedDefaults(c, 0);
        return c;
    }

    static void SerializedDefaults(object o, int depth)
    {
        // The top call has depth 0, so nested serializable objects get filled down to depth 3. An
        // object created while depth is 3 is made, but its own fields stay null, because its call
        // gets depth 4 and returns at once.
        if (o == null || depth > 3) return;
        // The loop walks the declared fields of the runtime type and then each base class. It
        // stops at MonoBehaviour, ScriptableObject or object, so engine base classes such as
        // Behaviour are never changed.
        for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Readonly fields and fields marked [NonSerialized] are skipped, because the
                // serializer would not write them either.
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                // Public fields always count. A private or protected field counts only when it
                // carries [SerializeField], checked with inheritance.
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                // A value that is already set is kept. This covers field initializers, earlier
                // assignments and an earlier Add on the same component.
                if (f.GetValue(o) != null) continue;
                // For example, a null string field becomes "", a null int[] becomes int[0], and a
                // null List<Sprite> becomes an empty list. A null Dictionary or interface field
                // matches no branch and stays null.
                Type ft = f.FieldType;
                object v = null;
                if (ft == typeof(string)) v = "";
                else if (ft.IsArray && ft.GetArrayRank() == 1 && Serializable(ft.GetElementType())) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && Serializable(ft.GetGenericArguments()[0])) v = Activator.CreateInstance(ft);
                else if (ft == typeof(AnimationCurve)) v = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
                else if (ft == typeof(Gradient)) v = new Gradient();
                else if (ft.IsClass && !ft.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
                         && (ft.Assembly == typeof(GameManager).Assembly || ft.Namespace == "UnityEngine.Events") && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    // Only a non-abstract class gets an instance here. It must not be an engine
                    // object, must carry [Serializable], must come from the game's assembly or
                    // UnityEngine.Events (which covers UnityEvent), and must have a parameterless
                    // constructor. Fields typed as engine objects, such as GameObject or Sprite,
                    // always stay null.
                    v = Activator.CreateInstance(ft);
                    // The new object's own fields are filled in turn, one level deeper.
                    SerializedDefaults(v, depth + 1);
                }
                // v is still null for any type that matched no branch, so that field keeps its
                // null.
                if (v != null) f.SetValue(o, v);
            }
        }
    }

    static bool Serializable(Type t)
    {
        // These are the element types allowed for an empty array or list: value types (which
        // includes primitives and enums), strings, engine objects and [Serializable] classes. A
        // List of an unmarked class is left null by SerializedDefaults.
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(UnityEngine.Object).IsAssignableFrom(t)
            || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false));
    }

    /// <summary>Fills each empty engine-part slot of a component (a Transform, renderer, collider, particle system,
    /// animator, UI element or plain GameObject field) with a blank child holding that part, as a prefab's inspector
    /// would point at its children. Fields of the game's own component types, and those named in skip, are left alone.</summary>
    public static void Parts(Component c, params string[] skip)
    {
        // This accepts any Component. The walk over declared fields stops below MonoBehaviour, so
        // for an engine component it goes on up to object.
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // This uses the same serialized-field rule as SerializedDefaults: public fields,
                // or private ones marked [SerializeField].
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                object v = f.GetValue(c);
                // A field is left alone if its name is in skip or it already holds a value. For
                // engine objects the test uses Unity's overloaded !=, so a destroyed reference
                // counts as empty and gets replaced.
                if (Array.IndexOf(skip, f.Name) >= 0 || (v is UnityEngine.Object o ? o != null : v != null)) continue;
                Type ft = f.FieldType;
                // A GameObject field gets a child named after the field. For example,
                // ShellScript's "dash" field becomes a child "dash" under the shell prefab, and
                // MakeTank then adds a SpriteRenderer to it.
                if (ft == typeof(GameObject)) { f.SetValue(c, Obj(f.Name, c.transform)); continue; }
                // Only engine component types go further. The game's own types (GameManager's
                // assembly) and this assembly's types, such as ClipEvent, are skipped. Arrays,
                // lists and non-component fields are skipped too.
                if (!typeof(Component).IsAssignableFrom(ft) || ft.Assembly == typeof(Scenes).Assembly || ft.Assembly == typeof(GameManager).Assembly) continue;
                // An abstract base type cannot be added, so a Renderer field gets a MeshRenderer
                // and a Collider2D field gets a BoxCollider2D.
                if (ft == typeof(Renderer)) ft = typeof(MeshRenderer);
                else if (ft == typeof(Collider2D)) ft = typeof(BoxCollider2D);
                // Any other abstract component type, such as a bare Behaviour, is left null.
                if (ft.IsAbstract) continue;
                GameObject child = Obj(f.Name, c.transform);
                // A Transform or RectTransform field takes the child's own transform, which is a
                // RectTransform because Obj made it. Other types are added with AddComponent
                // directly, so they do not get the defaults that Add gives.
                f.SetValue(c, ft == typeof(Transform) || ft == typeof(RectTransform) ? child.transform : child.AddComponent(ft));
            }
        }
    }

    /// <summary>An asset (ScriptableObject) with the serializer's defaults.</summary>
    public static T Asset<T>(string name) where T : ScriptableObject
    {
        // Nothing is cached, so every call makes a separate asset. Two calls with the same name
        // give two unrelated objects.
        T a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        // The same null-filling as Add is applied, so list fields such as Playlist.maps can be
        // appended to straight away.
        SerializedDefaults(a, 0);
        return a;
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text = "", bool localized = false)
    {
        var t = Make<TextMeshProUGUI>(name, parent);
        t.text = text;
        // With localized set, the LocalizedText gets doNotAutoSet. ValueOption instead adds a
        // LocalizedText and leaves that flag at its default.
        if (localized) Add<LocalizedText>(t.gameObject).doNotAutoSet = true;
        return t;
    }

    public static Image Img(string name, Transform parent, bool active = true) => Make<Image>(name, parent, active);

    /// <summary>
    /// The cast picks the Material constructor that takes a Shader. Each call returns a new
    /// Material, so no two callers share one.
    /// </summary>
    static Material Mat(string name) => new Material((Shader)null) { name = name };

    /// <summary>An Animator (no controller runs here: it keeps the parameters and the state the game sets).</summary>
    public static Animator Anim(GameObject go) => Add<Animator>(go);

    /// <summary>A controller prompt (glyph image, key labels), as the game's prompt prefab holds it.</summary>
    public static InputPrompt Prompt(string name, Transform parent, InputPrompt.Prompt prompt, bool dropIn = false)
    {
        var p = Make<InputPrompt>(name, parent);
        p.adaptive = true;
        p.keyboardAllowed = true;
        p.currentPrompt = prompt;
        p.dropInPrompt = dropIn;
        // The prompt's children are a glyph image, a short and a long key box each holding a
        // label, and a "Stick" text, all under the prompt object.
        p.controllerImg = Img("Glyph", p.transform);
        p.keyboardShort = Obj("KeyShort", p.transform);
        p.keyboardTextShort = Label("Text", p.keyboardShort.transform);
        p.keyboardLong = Obj("KeyLong", p.transform);
        p.keyboardTextLong = Label("Text", p.keyboardLong.transform);
        p.controlStickText = Make<Text>("Stick", p.transform);
        // There is one sprite per InputPrompt.Prompt value in each of the four sets, so every
        // prompt value is a valid index into all four arrays.
        int n = Enum.GetValues(typeof(InputPrompt.Prompt)).Length;
        p.XboxPrompts = Sprites("Xbox", n);
        p.PlaystationPrompts = Sprites("PS", n);
        p.KeyboardPrompts = Sprites("Key", n);
        p.SteamPrompts = Sprites("Steam", n);
        // Both key-name arrays have fourteen entries. Their length is fixed here and does not
        // follow n, unlike the four sprite arrays above.
        p.KeyboardKey = new[] { "I", "L", "K", "J", "WASD", "Mouse", "Enter", "Q", "E", "A", "D", "Esc", "Q", "E" };
        p.KeyboardKey2 = new[] { "8", "6", "5", "4", "Arrows", "Mouse", "Enter", "7", "9", "Left", "Right", "Esc", "7", "9" };
        return p;
    }

    static Sprite[] Sprites(string prefix, int n)
    {
        var s = new Sprite[n];
        // For example, Sprites("Bubble", 8) gives eight new, empty sprites named Bubble0 to
        // Bubble7.
        for (int i = 0; i < n; i++) s[i] = new Sprite { name = prefix + i };
        return s;
    }

    static T Option<T>(string name, Transform parent, string label = null) where T : MenuOption
    {
        var o = Make<T>(name, parent);
        // Every option shares these selection visuals: an inverted colour and a scale of 1.1 when
        // selected.
        o.invertSelectedColor = true;
        o.selectedSize = 1.1f;
        // The label child shows the given text, or the object's name when none is given. For
        // example, Option<ResumeOption>("Resume", main) shows "Resume".
        Label("Label", o.transform, label ?? name);
        return o;
    }

    /// <summary>An option with a value label holding a LocalizedText (the options that set a text column).</summary>
    static T ValueOption<T>(string name, Transform parent, out TextMeshProUGUI value) where T : MenuOption
    {
        var o = Option<T>(name, parent);
        // The value label is a second child, after the "Label" child that Option made. It reaches
        // the caller through out, and the caller stores it in the option's own text field.
        value = Label("Value", o.transform);
        // This LocalizedText keeps doNotAutoSet at its default, unlike the one Label adds when
        // localized is set.
        Add<LocalizedText>(value.gameObject);
        return o;
    }

    static T Menu<T>(string name, Transform parent, MainMenuManager.Screens screen, MainMenuManager.Screens previous, bool active = true) where T : BasicMenu
    {
        var m = Make<T>(name, parent, active);
        // screen fills both activeScreen and contextScreen. Callers such as MakeOnlineMenus
        // overwrite contextScreen afterwards when the context action goes somewhere else.
        m.activeScreen = screen;
        m.previousScreen = previous;
        m.contextScreen = screen;
        // Each menu gets its own "Pointer" child and is marked to use it locally, rather than
        // sharing one pointer object.
        m.pointer = Obj("Pointer", m.transform);
        m.localPointer = true;
        return m;
    }

    // =====================================================================================
    // assets
    // =====================================================================================

    static void MakeAssets()
    {
        // MakeTank must run first, because the character loop below copies tankPrefab and
        // tankViewPrefab into every character.
        MakeTank();
        palettes = new Palette[12];
        for (int i = 0; i < palettes.Length; i++)
        {
            palettes[i] = Asset<Palette>("Palette" + i);
            // Hues step by 1/12, so palette 3 has hue 0.25. Within a palette the top is the least
            // saturated and brightest, and the base the most saturated and darkest.
            float h = i / 12f;
            palettes[i].topColor = Color.HSVToRGB(h, 0.4f, 1f);
            palettes[i].midColor = Color.HSVToRGB(h, 0.6f, 0.8f);
            palettes[i].baseColor = Color.HSVToRGB(h, 0.8f, 0.5f);
        }

        string[] names = { "Nalani", "Rohan", "Momo", "Wagner", "Santi", "Golden" };
        // This array runs parallel to names. Santi unlocks at level 10. Golden's 999 is past
        // MaxLevel, so RewardAt, which only asks about levels 0 to 30, never finds it.
        int[] unlock = { 0, 0, 0, 0, 10, 999 };
        characters = new TANKS.Character[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            var c = Asset<TANKS.Character>(names[i]);
            // For example, "Momo" gets characterName "MOMO" and botName "CPU MOMO".
            c.characterName = names[i].ToUpperInvariant();
            c.botName = "CPU " + names[i].ToUpperInvariant();
            c.characterID = i;
            c.unlockedAtLevel = unlock[i];
            c.color = Color.HSVToRGB(i / 6f, 0.7f, 0.9f);
            c.lockedColor = Color.gray;
            // Character i uses palettes[i], so only palettes 0 to 5 are character camos. Palette
            // 11 is the shared locked look, and it is also the lobby panel's empty palette.
            c.camoPalette = palettes[i];
            c.lockedPalette = palettes[11];
            c.camoTexture = new Texture2D { name = names[i] + "Camo" };
            c.portrait = new Sprite { name = names[i] + "Portrait" };
            // portraitSmall and shadowPortrait point at the same Sprite object as portrait. Only
            // the losing portrait is a separate sprite.
            c.portraitSmall = c.shadowPortrait = c.portrait;
            c.portraitSmallLose = new Sprite { name = names[i] + "Lose" };
            // This is six zero vectors, so no team hue is shifted.
            c.teamHueShift = new Vector3[6];
            c.stampColor = c.color;
            c.slideSparkColor = Color.white;
            // Every character shares the same two tank prefabs. They must already exist at this
            // point, which is why MakeTank runs at the top of MakeAssets.
            c.tankPrefab = tankPrefab;
            c.viewPrefab = tankViewPrefab;
            c.gibMaterial = Mat(names[i] + "Gibs");
            // Each character gets its own score-icon prefab: a RectTransform object with an Image,
            // and a ScoreIcon whose portrait is a child Image.
            c.scoreIcon = EngineHost.CreatePrefab(names[i] + "ScoreIcon");
            c.scoreIcon.AddComponent<RectTransform>();
            Add<Image>(c.scoreIcon);
            Add<ScoreIcon>(c.scoreIcon).portrait = Img("Portrait", c.scoreIcon.transform);
            characters[i] = c;
        }

        maps = new List<Map>();
        // Tankyo's camera holds still (its maps do not track: Scenes.Match.cs)
        string[] zones = { "RustValley", "Dreamland", "Tankyo" };
        playlists = new Playlist[zones.Length];
        for (int z = 0; z < zones.Length; z++)
        {
            var p = Asset<Playlist>(zones[z]);
            p.listName = zones[z];
            p.num = z;
            // For example, Dreamland gets "event:/Dreamland_Loop" and "event:/Dreamland_Ambience".
            p.soundtrackPath = "event:/" + zones[z] + "_Loop";
            p.ambiencePath = "event:/" + zones[z] + "_Ambience";
            for (int n = 1; n <= 2; n++)
            {
                // There are two maps per zone. For example, "RustValley_2" gets scene path
                // "Assets/Scenes/RustValley_2.unity" and the name "RustValley 2".
                var m = Asset<Map>(zones[z] + "_" + n);
                m.scenePath = "Assets/Scenes/" + zones[z] + "_" + n + ".unity";
                m.mapName = m.displayName = zones[z] + " " + n;
                // Enum.Parse needs each zone string to match a Map.Zone member name exactly.
                // Otherwise it throws ArgumentException and RegisterAll stops here.
                m.zone = (Map.Zone)Enum.Parse(typeof(Map.Zone), zones[z]);
                // p.maps is a non-null list by this point. Either the field has its own
                // initializer, or Asset's defaults turned a null serialized list into an empty
                // one.
                p.maps.Add(m);
                maps.Add(m);
            }
            playlists[z] = p;
        }

        targetPlaylist = Asset<Playlist>("Targets");
        targetPlaylist.listName = "Targets";
        // i runs from 1 to TargetMaps inclusive, so the assets, names and scenes are numbered
        // Target_1 to Target_7, not from 0.
        for (int i = 1; i <= TargetMaps; i++)
        {
            Map m = Asset<Map>("Target_" + i);
            m.scenePath = "Assets/Scenes/Targets/Target_" + i + ".unity";
            m.mapName = m.displayName = "Target " + i;
            // Every target map is in the RustValley zone. BuildTargetMap's level reads the zone of
            // the current playlist's level through BuildArena.
            m.zone = Map.Zone.RustValley;
            m.targetMap = true;
            // Every target map gets the same four medal times, largest first.
            m.medalTimes = new[] { 2000, 1500, 1000, 800 };
            // Only the last map, Target_7, gets an unlock level, and it unlocks at level 1. The
            // other six keep their default.
            if (i == TargetMaps) m.unlockedAtLevel = LockedTargetLevel;
            targetPlaylist.maps.Add(m);
        }

        modObjects = new List<ModObject>();
        // Each mod takes two consecutive rows in enum order. The first mod's name is row 384 and
        // its description 385, and the second mod's are 386 and 387. OptionTextRow starts right
        // after the last pair.
        int row = ModTextRow;
        foreach (ModManager.Mod mod in Enum.GetValues(typeof(ModManager.Mod)))
        {
            var o = Asset<ModObject>(mod.ToString());
            o.type = mod;
            o.nameIndex = row++;
            o.descriptionIndex = row++;
            o.icon = new Sprite { name = mod + "Icon" };
            o.crateWeight = 1f;
            modObjects.Add(o);
        }
        // First throws InvalidOperationException if no ModObject has type Jetpack. The loop above
        // made one per Mod value, so it finds the Jetpack one.
        modObjects.First(o => o.type == ModManager.Mod.Jetpack).unlockedAtLevel = JetpackLevel;

        // the post-processing profiles, one asset each that every scene's camera (and every GUI camera) shares
        cameraProfile = Asset<PostProcessingProfile>("Profile");
        guiCameraProfile = Asset<PostProcessingProfile>("GUIProfile");
    }

    // =====================================================================================
    // the tank: the body the game drives (Player) and the view it puts on it (TankViewUtility)
    // =====================================================================================

    static void MakeTank()
    {
        // This is the set of seven layers a tank treats as solid. The same mask is reused for the
        // explosion's kill blocking, the player's terrain, grapple, laser and prediction masks,
        // and the ground detector.
        int terrain = LayerMask.GetMask("Terrain", "TerrainIsland", "TerrainNoTexture", "TerrainShellPassthrough", "KinematicCrate", "DynamicCrate", "CrateNoStick");

        // an explosion: pushes and kills in its radii
        explosionPrefab = EngineHost.CreatePrefab("Explosion");
        var boom = Add<ExplosionScript>(explosionPrefab);
        boom.boopRadius = 6f;
        boom.pushForce = 500f;
        boom.maxStunTime = 0.5f;
        // A blast pushes out to radius 6, twice the kill radius of 3. A tank between 3 and 6 units
        // from the centre is only pushed and stunned.
        boom.killRadius = 3f;
        // what a blast reaches: tank bodies (on layers 11 and 13 while they play), crates, props and destructible ground
        boom.boopLayers = LayerMask.GetMask("Default", "Parts", "DynamicCrate", "KinematicCrate", "TerrainIsland", "Terrain") | (1 << TankNoClipLayer) | (1 << TankClipLayer);
        // The kill-blocking mask is the same terrain mask the tank stands on.
        boom.killBlockLayers = terrain;
        // Parts runs after the tuning above and only fills engine-part fields that are still
        // empty. Fields that point at the game's own components are left alone.
        Parts(boom);

        // the shell a tank fires
        shellPrefab = EngineHost.CreatePrefab("Shell");
        shellPrefab.tag = "Shell";
        Add<Rigidbody2D>(shellPrefab);
        // The shell's collider is a circle of radius 0.3 on the same object as its Rigidbody2D,
        // PhotonView, ShellScript and ShellSync.
        Add<CircleCollider2D>(shellPrefab).radius = 0.3f;
        Add<PhotonView>(shellPrefab);
        var shell = Add<ShellScript>(shellPrefab);
        Add<ShellSync>(shellPrefab);
        // Parts gives every empty GameObject field of ShellScript a blank child. The next line
        // adds renderers to five of those children.
        Parts(shell);
        // outline, normalShadow, dash, lobber and stickyLobber are the children Parts just made,
        // each named after its field.
        foreach (GameObject part in new[] { shell.outline, shell.normalShadow, shell.dash, shell.lobber, shell.stickyLobber }) Add<SpriteRenderer>(part);
        // Each explosion array holds three entries, all the same explosion prefab.
        shell.defaultExplosions = new[] { explosionPrefab, explosionPrefab, explosionPrefab };
        shell.bigExplosions = new[] { explosionPrefab, explosionPrefab, explosionPrefab };

        // what a dead tank's player steers to call in bombs
        var bomb = EngineHost.CreatePrefab("BombTarget");
        var bombTarget = Add<BombTarget>(bomb);
        Add<PhotonView>(bomb);
        // The bomb uses the same explosion prefab as the shell.
        bombTarget.explosion = explosionPrefab;
        bombTarget.initDelay = 1f;
        bombTarget.quickDelay = 0.5f;
        bombTarget.spr = Make<SpriteRenderer>("Ring", bomb.transform);
        bombTarget.spr2 = Make<SpriteRenderer>("Ring2", bomb.transform);
        bombTarget.anim = Anim(bomb);
        // daddy and buddyTargetScript are named in skip, so Parts gives them no blank child and
        // leaves whatever the game sets there.
        Parts(bombTarget, "daddy", "buddyTargetScript");
        afterlifePrefab = EngineHost.CreatePrefab("AfterlifeTarget");
        Add<Rigidbody2D>(afterlifePrefab);
        var afterlife = Add<AfterlifeTarget>(afterlifePrefab);
        afterlife.moveForce = 100f;
        afterlife.rechargeDelay = 2f;
        // The bomb prefab is reached only through this field. MakePrefabs reads BombTimer's
        // bombTarget back from here, so the hurry-up bombs and the afterlife bombs are the same
        // prefab.
        afterlife.targetPrefab = bomb;
        afterlife.borderObject = Obj("Border", afterlifePrefab.transform);
        Add<SpriteRenderer>(afterlife.borderObject);
        afterlife.centerDot = Obj("Dot", afterlifePrefab.transform);
        // dotspr is the SpriteRenderer on centerDot itself, not on a further child.
        afterlife.dotspr = Add<SpriteRenderer>(afterlife.centerDot);

        // the view: renderers, wheels and the particles the view drives
        tankViewPrefab = EngineHost.CreatePrefab("TankView");
        var view = Add<TankViewUtility>(tankViewPrefab);
        view.cannon = Obj("Cannon", tankViewPrefab.transform);
        Anim(view.cannon);
        Anim(Obj("Body", tankViewPrefab.transform));
        // The shell spawn point is a child of the cannon, so it follows the cannon's transform.
        view.shellSpawn = Obj("ShellSpawn", view.cannon.transform).transform;
        view.predict = Make<LineRenderer>("Predict", tankViewPrefab.transform);
        view.mainRenderers = new[] { Make<MeshRenderer>("Hull", tankViewPrefab.transform) };
        view.secondaryRenderers = new[] { Make<MeshRenderer>("Trim", tankViewPrefab.transform) };
        // Both ammo markers are children of the cannon, and the arrays are typed Renderer while
        // holding MeshRenderers.
        view.ammoMarker = new Renderer[] { Make<MeshRenderer>("Ammo0", view.cannon.transform), Make<MeshRenderer>("Ammo1", view.cannon.transform) };
        // Each array has eight slots, and the loop below fills only slots 0 to 3. Slots 4 to 7
        // stay null.
        view.activeWheels = new Transform[8];
        view.activeAxles = new Transform[8];
        for (int i = 0; i < 4; i++)
        {
            view.activeWheels[i] = Obj("ViewWheel" + i, tankViewPrefab.transform).transform;
            view.activeAxles[i] = Obj("Axle" + i, tankViewPrefab.transform).transform;
        }
        // Skipping champagnePrefab keeps Parts from putting a blank child there. The real bottle
        // is assigned further down, once player.settings exists for the cork to share.
        Parts(view, "player", "particles", "champagne", "champagnePrefab");

        // the body
        tankPrefab = EngineHost.CreatePrefab("Tank");
        tankPrefab.tag = "Player";
        tankPrefab.layer = LayerMask.NameToLayer("Parts");
        var rb = Add<Rigidbody2D>(tankPrefab);
        rb.mass = 1f;
        Add<SpriteRenderer>(tankPrefab);
        Add<PhotonView>(tankPrefab);
        // the hull, in the tank's own units, at the scale the game's tanks have (Player.DEFAULT_SCALE, about 0.135)
        tankPrefab.transform.localScale = new Vector3(Player.DEFAULT_SCALE, Player.DEFAULT_SCALE, 1f);
        // The box is in the hull's own units. At DEFAULT_SCALE of about 0.135, the 12 by 6 box
        // covers roughly 1.6 by 0.8 world units.
        Add<BoxCollider2D>(tankPrefab).size = new Vector2(12f, 6f);
        var player = Add<Player>(tankPrefab);
        // its sync, with the body that plays a bump out
        var sync = Add<PlayerSync>(tankPrefab);
        // The bump predictor is its own prefab and holds only a Rigidbody2D.
        sync.predictorPrefab = EngineHost.CreatePrefab("BumpPredictor");
        Add<Rigidbody2D>(sync.predictorPrefab);
        sync.glompDelay = 0.1f;
        sync.desyncLerpStart = 2f;
        sync.desyncLerpEnd = 10f;
        sync.maxBumpLerpTime = 1f;
        // A single PlayerOptions asset is shared. The champagne cork and the PlayerData prefab
        // point at this same instance, so a change to it reaches all three.
        player.settings = Asset<PlayerOptions>("PlayerOptions");
        // a respawned tank stands with its pivot on the ground (no solver lifts it): the fail-safe only fires after its window
        player.settings.failSafeFrames = 20;
        // The fail-safe checks a radius of 0.05, small enough that a tank whose pivot rests on the
        // ground does not trip it.
        player.settings.failSafeCheckRadius = 0.05f;
        // This must come after the settings asset is created, because MakeChampagne hands those
        // settings to the cork.
        view.champagnePrefab = MakeChampagne(player.settings);
        // The chained assignments give all six masks across these two lines the same seven-layer
        // terrain mask.
        player.terrainLayer = player.staticTerrainLayer = player.grappleMask = terrain;
        player.laserLayer = player.shotPredictMask = player.shadowPredictMask = terrain;
        player.shell = shellPrefab;
        player.afterlifeTarget = afterlifePrefab;
        player.failSafeDistance = 500f;
        player._active = true;
        player.wheelsGO = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            player.wheelsGO[i] = Obj("Wheel" + i, tankPrefab.transform);
            // The wheels sit at local x -4.5, -1.5, 1.5 and 4.5, at y -3. With radius 1.5, their
            // lowest points are at y -4.5.
            player.wheelsGO[i].transform.localPosition = new Vector3(-4.5f + 3f * i, -3f, 0f);
            Add<CircleCollider2D>(player.wheelsGO[i]).radius = 1.5f;
        }
        var ground = Make<GroundDetector>("Ground", tankPrefab.transform);
        ground.transform.localPosition = new Vector3(0f, -5f, 0f);
        var groundTrigger = Add<BoxCollider2D>(ground.gameObject);
        groundTrigger.isTrigger = true;
        // The trigger is centred at local y -5 and is 10 by 2, so it spans y -6 to -4. It overlaps
        // the wheels' lowest point at -4.5 and reaches past it.
        groundTrigger.size = new Vector2(10f, 2f);
        ground.player = player;
        ground.mask = terrain;
        // The water mask is the "Water" layer, the one the prop pool sits on. The kinematic mask
        // is the windmill blade's "KinematicCrate" layer.
        ground.watermask = LayerMask.GetMask("Water");
        ground.kinematicMask = LayerMask.GetMask("KinematicCrate");
        player.ground = ground;
        player.top = Make<TopDetector>("Top", tankPrefab.transform);
        // The top detector sits at local y 4, just above the hull box's top edge at y 3.
        player.top.transform.localPosition = new Vector3(0f, 4f, 0f);
        Add<BoxCollider2D>(player.top.gameObject).isTrigger = true;
        player.squanchDetector = Make<SquanchDetector>("Squanch", tankPrefab.transform);
        player.squanchDetector.player = player;
        player.squanchDetector.minVelocity = 5f;
        // The squanch detector gets a trigger box of default size on its own child, separate from
        // the hull collider.
        Add<BoxCollider2D>(player.squanchDetector.gameObject).isTrigger = true;
        player.nameObject = Obj("Name", tankPrefab.transform);
        Make<TextMeshPro>("Text", player.nameObject.transform);
        player.littleTriangle = Make<SpriteRenderer>("Triangle", player.nameObject.transform);
        Make<LineRenderer>("Treads", tankPrefab.transform);
        player.offScreenBubble = Make<OffScreenBubble>("OffScreenBubble", tankPrefab.transform);
        Parts(player.offScreenBubble);
        // The off-screen bubble gets eight frames, Bubble0 to Bubble7.
        player.offScreenBubble.bubbleFrames = Sprites("Bubble", 8);
        player.offScreenBubble.textures = new RenderTexture[4];
        player.offScreenBubble.materials = new Material[4];
        for (int i = 0; i < 4; i++)
        {
            // Index i pairs render texture i with material i, four of each.
            player.offScreenBubble.textures[i] = new RenderTexture { name = "Bubble" + i };
            player.offScreenBubble.materials[i] = Mat("Bubble" + i);
        }
        player.offScreenBubble.blastZoneBlast = new GameObject[6];
        // The six blast-zone objects start inactive as children of the bubble.
        for (int i = 0; i < 6; i++) player.offScreenBubble.blastZoneBlast[i] = Obj("Blast" + i, player.offScreenBubble.transform, false);
        player.grappleLineRender = Make<GrappleLineRender>("Grapple", tankPrefab.transform);
        Add<LineRenderer>(player.grappleLineRender.gameObject);
        // The ice block starts inactive.
        player.iceBlock = Make<IceBlock>("Ice", tankPrefab.transform, false);
        // This Parts call runs after the tank's named parts are set, so only the remaining empty
        // engine-part fields get blank children. The listed fields, such as rb, view and shield,
        // are not filled by it.
        Parts(player, "data", "view", "viewUtil", "sync", "rb", "shield", "iceBlock");
        var particles = Make<PlayerParticles>("Particles", tankPrefab.transform);
        // Parts fills PlayerParticles' engine-part fields first. The next lines then add
        // components to two children it created, gibs and dizzy.
        Parts(particles);
        Add<ParticleSystem>(particles.gibs);
        Add<ParticleSystemRenderer>(particles.gibs);
        // The star goes under dizzy's transform, and its MeshRenderer is added to the LittleStar's
        // own object.
        Add<MeshRenderer>(Make<LittleStar>("Star", particles.dizzy.transform).gameObject);
    }

    /// <summary>The bottle a tank carries with the Drinking mod and on the win screen: its cork is fired once.</summary>
    static GameObject MakeChampagne(PlayerOptions settings)
    {
        GameObject go = EngineHost.CreatePrefab("Champagne");
        var bottle = Add<Champagne>(go);
        bottle.champyBurst = Make<ParticleSystem>("Burst", go.transform);
        bottle.champySpray = Make<ParticleSystem>("Spray", go.transform);
        bottle.cork = Make<Cork>("Cork", go.transform);
        bottle.corkTF = bottle.cork.transform;
        bottle.cork.corkRigid = Add<Rigidbody2D>(bottle.cork.gameObject);
        // The cork starts with physics off: its body is not simulated and its collider is
        // disabled.
        bottle.cork.corkRigid.simulated = false;
        Add<CircleCollider2D>(bottle.cork.gameObject).enabled = false;
        Make<MeshRenderer>("Mesh", bottle.cork.transform).sharedMaterial = Mat("Cork");
        Make<ParticleSystem>("Trail", bottle.cork.transform);
        // The cork shares the tank's PlayerOptions asset that MakeTank passed in.
        bottle.cork.settings = settings;
        bottle.cork.maxSkipAngle = 20f;
        bottle.cork.minSkipSpeed = 10f;
        return go;
    }

    // =====================================================================================
    // prefabs: the managers (each holds the game's own component and the children it reads)
    // =====================================================================================

    static void MakePrefabs()
    {
        // a player's data, and the emote wheel it makes for itself
        emoteWheelPrefab = EngineHost.CreatePrefab("EmoteWheel");
        var wheel = Add<EmoteWheel>(emoteWheelPrefab);
        wheel.radialMenu = Obj("RadialMenu", emoteWheelPrefab.transform, false);
        wheel.radialMenuSlices = new SpriteRenderer[8];
        wheel.radialMenuEmotes = new SpriteRenderer[8];
        // There are eight radial slices, and each has its emote sprite as a child, so slice i and
        // emote i move together.
        for (int i = 0; i < 8; i++)
        {
            wheel.radialMenuSlices[i] = Make<SpriteRenderer>("Slice" + i, wheel.radialMenu.transform);
            wheel.radialMenuEmotes[i] = Make<SpriteRenderer>("Emote" + i, wheel.radialMenuSlices[i].transform);
        }
        wheel.bloopAmount = 1.2f;
        wheel.playerOffset = 4f;
        wheel.multipleWheelSpacing = 6f;
        wheel.screenSpaceVerticalOffset = 0.3f;
        wheel.inputDelayFrames = 2;

        playerDataPrefab = EngineHost.CreatePrefab("PlayerData");
        playerDataPrefab.tag = "PlayerData";
        Add<PhotonView>(playerDataPrefab);
        var data = Add<PlayerData>(playerDataPrefab);
        data.emotePrefab = emoteWheelPrefab;
        data.settings = tankPrefab.GetComponent<Player>().settings;   // the shell tuning a champagne cork reads
        // a CPU player's brain per difficulty (1 to 3): slower and less precise at the easy end
        data.botBrains = new GameObject[3];
        // Brain i is for difficulty i+1. i=0 gives shot delay 0.6 to 1.2, aim delay 0.5 to 1.0 and
        // aim error up to 20. i=1 gives 0.4 to 0.9, 0.3 to 0.7 and 12. i=2 gives 0.2 to 0.6, 0.1
        // to 0.4 and 4.
        for (int i = 0; i < 3; i++)
        {
            data.botBrains[i] = EngineHost.CreatePrefab("BotBrain" + (i + 1));
            var brain = Add<TANKS.TorsaZo>(data.botBrains[i]);
            brain.shotDelayMin = 0.6f - 0.2f * i; brain.shotDelayMax = 1.2f - 0.3f * i;
            brain.aimDelayMin = 0.5f - 0.2f * i; brain.aimDelayMax = 1f - 0.3f * i;
            brain.aimErrorMax = 20f - 8f * i;
        }

        // GameManager with the helpers it finds on its own object
        gameManagerPrefab = EngineHost.CreatePrefab("GameManager");
        var gm = Add<GameManager>(gameManagerPrefab);
        Add<EventManager>(gameManagerPrefab);
        Add<GoldRoomManager>(gameManagerPrefab);
        Add<BotHelper>(gameManagerPrefab);
        // SpawnManager and TeamManager sit on the GameManager's own object and get a
        // back-reference to it through their game fields.
        gm.spawner = Add<SpawnManager>(gameManagerPrefab);
        gm.spawner.game = gm;
        // Spawn casts only hit "Terrain" and "TerrainIsland", not the wider set of seven layers
        // the tank stands on.
        gm.spawner.spawnCastMask = LayerMask.GetMask("Terrain", "TerrainIsland");
        gm.teams = Add<TeamManager>(gameManagerPrefab);
        gm.teams.game = gm;
        // the hurry-up: after bombTime, bombs fall on each tank (the afterlife's bomb target)
        gm.bombs = Add<BombTimer>(gameManagerPrefab);
        gm.bombs.bombTime = 30f;
        // Minimum and maximum target time are both 2, so the time to each bomb target never
        // varies.
        gm.bombs.minTargetTime = gm.bombs.maxTargetTime = 2f;
        gm.bombs.enabledModes = new List<ModManager.GameMode> { ModManager.GameMode.Survivor, ModManager.GameMode.Headhunter };
        // This reads the bomb prefab through the afterlife prefab that MakeTank built. It is null
        // unless MakeTank ran first.
        gm.bombs.bombTarget = afterlifePrefab.GetComponent<AfterlifeTarget>().targetPrefab;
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
        gm.deathmatchRespawnTime = 1f;
        gm.deadZone = 0.3f;
        gm.deadZoneUI = 0.5f;
        gm.timeOutTime = 10f;
        gm.shieldMargins = new[] { 2, 2, 2 };
        // These two fields are written by name through reflection, one value per array entry.
        // Survivor gets 5, 5, 5 and Headhunter gets 5, 7, 9.
        SetField(gm, "scoresToWinSurvivor", new[] { 5, 5, 5 });
        SetField(gm, "scoresToWinHeadHunter", new[] { 5, 7, 9 });

        particleManagerPrefab = EngineHost.CreatePrefab("ParticleManager");
        var pm = Add<ParticleManager>(particleManagerPrefab);
        pm.smokeMat = Mat("Smoke");
        pm.bumpSparks = Make<ParticleSystem>("BumpSparks", particleManagerPrefab.transform);
        Make<ParticleSystem>("Circle", pm.bumpSparks.transform);
        // Parts runs after bumpSparks is set, so that field keeps the system made above. The three
        // arrays below are filled afterwards by hand, because Parts never touches arrays.
        Parts(pm);
        pm.explosion = new ParticleSystem[6];
        pm.petals = new ParticleSystem[6];
        pm.spawnConfettis = new ParticleSystem[6];
        for (int i = 0; i < 6; i++)
        {
            pm.explosion[i] = Make<ParticleSystem>("Explosion" + i, pm.transform);
            pm.petals[i] = Make<ParticleSystem>("Petals" + i, pm.transform);
            pm.spawnConfettis[i] = Make<ParticleSystem>("Confetti" + i, pm.transform);
        }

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

        // The scoreboard and countdown prefabs must exist before MakeGUIManagerPrefab, which
        // stores both.
        scoreboardPrefab = MakeScoreboardPrefab();
        countdownPrefab = EngineHost.CreatePrefab("CountdownNum");
        var count = Add<CountdownTextScript>(countdownPrefab);
        // startColor and midColor are both white, and the end colour is fully transparent.
        count.startColor = count.midColor = Color.white;
        count.endColor = Color.clear;
        count.delay = 0.4f;
        count.scaleLerp = count.colorLerp = 10f;
        Add<TextMeshProUGUI>(countdownPrefab);

        guiManagerPrefab = MakeGUIManagerPrefab();

        networkManagerPrefab = EngineHost.CreatePrefab("NetworkManager");
        // SetUp is shared with the lobby scene's own NetworkManager, so the prefab and the scene
        // object get identical tuning.
        SetUp(Add<NetworkManager>(networkManagerPrefab));
        networkedClientPrefab = EngineHost.CreatePrefab("NetworkedClient");
        networkedClientPrefab.tag = "Client";
        Add<PhotonView>(networkedClientPrefab);
        Add<NetworkedClient>(networkedClientPrefab);
    }

    static NetworkManager SetUp(NetworkManager nm)
    {
        Add<PhotonView>(nm.gameObject);
        // Minimum and maximum are both 4.
        nm.minPlayers = 4;
        nm.maxPlayers = 4;
        nm.duelFallbackTime = 5f;
        nm.regionFallbackTime_min = nm.regionFallbackTime_max = 60f;
        // Each call makes a new list, so the prefab and the lobby's manager never share one kick
        // list.
        nm.kickedCodes = new List<string>();
        return nm;
    }

    static void SetField(object o, string field, object value)
    {
        // This finds public or private instance fields of the runtime type, but not private fields
        // declared only on a base class. A misspelt name makes GetField return null and the call
        // throw NullReferenceException.
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);
    }

    static GameObject MakeScoreboardPrefab()
    {
        GameObject go = EngineHost.CreatePrefab("Scoreboard");
        go.AddComponent<RectTransform>();
        var sb = Add<Scoreboard>(go);
        sb.movementLerp = 8f;
        // The cast works because Obj gives every object a RectTransform.
        sb.littleBoard = (RectTransform)Obj("LittleBoard", go.transform).transform;
        sb.prompts = (RectTransform)Obj("Prompts", go.transform).transform;
        sb.line = Make<LineRenderer>("Line", go.transform);
        sb.dotMatrix = Make<LineRenderer>("DotMatrix", go.transform);
        sb.poof = Make<ParticleSystem>("Poof", go.transform);
        sb.name = Obj("Name", go.transform);
        // a score stamp: its point image, the cumulative count and the cancel mark
        GameObject zone = EngineHost.CreatePrefab("ScoreZone");
        zone.AddComponent<RectTransform>();
        Add<Image>(zone);
        var z = Add<ScoreZone>(zone);
        // "point" is written by reflection. Its child is an Image object, and the field takes that
        // child's GameObject.
        SetField(z, "point", Img("Point", zone.transform).gameObject);
        Label("Count", zone.transform);
        // the X stamped over a point taken back: a marker of its own kind
        GameObject x = EngineHost.CreatePrefab("X");
        x.AddComponent<RectTransform>();
        Add<Image>(x);
        // The X is a second ScoreZone prefab, marked custom and starting red. It is linked into
        // the normal stamp through z.x.
        var mark = Add<ScoreZone>(x);
        mark.custom = true;
        mark.startingColor = Color.red;
        SetField(mark, "point", Img("Point", x.transform).gameObject);
        Label("Count", x.transform);
        z.x = x;
        z.startingColor = Color.gray;
        z.scaleLerp = z.colorLerp = 10f;
        z.crownScore = new Sprite { name = "Crown" };
        GameObject bkg = EngineHost.CreatePrefab("IconBkg");
        bkg.AddComponent<RectTransform>();
        Add<Image>(bkg);
        // the "sip" prompt a row shows beside a drinker: the sip, the count and a reason for each drink
        GameObject drink = EngineHost.CreatePrefab("DrinkPrompt");
        drink.AddComponent<RectTransform>();
        var prompt = Add<DrinkPrompt>(drink);
        prompt.sip = Label("Sip", drink.transform, "SIP");
        prompt.multiplier = Label("Multiplier", drink.transform);
        Anim(prompt.multiplier.gameObject);
        prompt.reasons = new[] { Label("Reason0", drink.transform, "CORKED"), Label("Reason1", drink.transform, "CORKED"), Label("Reason2", drink.transform, "CORKED") };
        // All three reasons, the sip and the multiplier start inactive.
        foreach (TextMeshProUGUI t in prompt.reasons.Concat(new[] { prompt.sip, prompt.multiplier })) t.gameObject.SetActive(false);

        sb.rows = new ScoreRow[4];
        sb.rowNames = new TextMeshProUGUI[4];
        for (int i = 0; i < 4; i++)
        {
            // each row is followed by its team name label (Scoreboard reads the next sibling)
            var row = Make<ScoreRow>("Row" + i, sb.littleBoard);
            Label("TeamName" + i, sb.littleBoard);
            // playerNum is the row index, 0 to 3.
            row.playerNum = i;
            row.zonePrefab = zone;
            row.bkgPrefab = bkg;
            row.iconBkg = Obj("IconBkg", row.transform);
            row.drinkPrompt = drink;
            row.bonus = Make<BonusPoint>("Bonus", row.transform);
            Add<Image>(row.bonus.gameObject);
            // Each row's bonus point gets three sprites, Bonus0 to Bonus2.
            row.bonus.imgs = Sprites("Bonus", 3);
            row.bonus.boopAmount = 1.5f;
            row.bonus.badBoopAmount = 0.7f;
            sb.rows[i] = row;
            // Under littleBoard the children run Row0, TeamName0, RowName0, Row1, and so on. The
            // RowName label comes after the TeamName label, so the sibling right after each row is
            // still its team name.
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
        Add<FindGUICamera>(gui.stdCanvasObj);
        Transform canvas = gui.stdCanvasObj.transform;
        gui.fade = Img("Fade", canvas).gameObject;
        // The fade image is black with zero alpha, so it starts invisible.
        gui.fade.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        gui.replayPrompts = Obj("ReplayPrompts", canvas);
        gui.stocksObj = Obj("Stocks", canvas);
        gui.timeUI = Label("Time", canvas);
        gui.chatBox = Obj("ChatBox", canvas, false);
        gui.chatText = Label("ChatText", gui.chatBox.transform);
        gui.youreWatchingGoldRoom = Obj("WatchingGoldRoom", canvas, false);
        // TimerPlusMinus is a separate prefab that the GUI manager references. It is not a child
        // of the canvas.
        gui.timerPlusMinus = EngineHost.CreatePrefab("TimerPlusMinus");
        gui.timerPlusMinus.AddComponent<RectTransform>();
        Add<TimerPlusMinus>(gui.timerPlusMinus);
        Label("Text", gui.timerPlusMinus.transform);
        for (int i = 0; i < 4; i++)
        {
            // the stock HUD: a portrait per player and the count of stocks left
            var stock = Make<StockPortrait>("Stock" + i, gui.stocksObj.transform);
            Add<Animation>(stock.gameObject);
            stock.background = Img("Background", stock.transform);
            stock.portrait = Img("Portrait", stock.transform);
            Make<Text>("Count", stock.transform);
            // gui.stockPortraits must already be a list here. Add's defaults replace a null
            // serialized list with an empty one, so the four Add calls land in it.
            gui.stockPortraits.Add(stock);
        }

        var save = Obj("SaveIcon", canvas);
        gui.saveAnim = Anim(save);
        // The save icon holds its own nested Canvas beside its Icon image.
        Add<UnityEngine.Canvas>(Obj("Canvas", save.transform));
        Img("Icon", save.transform);

        // The error panel and the pause menu are both created under the standard canvas.
        gui.error = MakeErrorPanel(canvas);
        gui.pauseMenu = MakePauseMenu(canvas);
        return go;
    }

    static ErrorPanel MakeErrorPanel(Transform parent)
    {
        // The error panel's screen and its previous screen are both the title.
        var e = Menu<ErrorPanel>("ErrorPanel", parent, MainMenuManager.Screens.title, MainMenuManager.Screens.title);
        e.headerText = Label("Header", e.transform);
        e.descriptionText = Label("Description", e.transform);
        e.timerText = Label("Timer", e.transform);
        e.standardObj = Obj("Standard", e.transform);
        // Of the four state objects, only "Standard" starts active.
        e.goldObj = Obj("Gold", e.transform, false);
        e.goldClosedObj = Obj("GoldClosed", e.transform, false);
        e.goldKickObj = Obj("GoldKick", e.transform, false);
        e.backOutTime = 10;
        // The panel is parked 1200 units above when hidden.
        e.hiddenPos = new Vector3(0f, 1200f, 0f);
        return e;
    }

    /// <summary>The pause menu with its options screen: the title's "options" screen is this one (PauseMenu.GoToOptionsFromTitle).</summary>
    static PauseMenu MakePauseMenu(Transform parent)
    {
        // the options screen's objects start with the scene (the saved settings apply at once), before the
        // pause menu's Start hides the screen
        GameObject optionsScreen = MakeOptionsScreen(parent);
        // The pause menu is created after the options screen, so it comes later among the canvas's
        // children.
        var pause = Make<PauseMenu>("PauseMenu", parent);
        pause.centerPos = Vector2.zero;
        pause.startPos = new Vector2(0f, 1200f);
        // The panel starts inactive. The pointer and the "Paused" text do not.
        pause.panel = Obj("Panel", pause.transform, false);
        pause.pointer = Obj("Pointer", pause.transform);
        pause.pausedText = Make<Text>("Paused", pause.transform);

        pause.mainMenu = Obj("MainMenu", pause.transform);
        Transform main = pause.mainMenu.transform;
        // Options and Lobby are created first so they can be configured. That makes the child
        // order under MainMenu Options, Lobby, Resume, Restart, Title, Quit, while pause.options
        // lists Resume, Restart, Options, Lobby, Title, Quit.
        var optionsOption = Option<OptionsOption>("Options", main);
        optionsOption.pauseMenu = pause;
        var lobby = Option<LobbyOption>("Lobby", main);
        // The search includes inactive objects and finds the "Label" child that Option made.
        lobby.text = lobby.GetComponentInChildren<TextMeshProUGUI>(true);
        lobby.localizedText = Add<LocalizedText>(lobby.text.gameObject);
        pause.options = new GameObject[]
        {
            Option<ResumeOption>("Resume", main).gameObject,
            Option<RestartOption>("Restart", main).gameObject,
            optionsOption.gameObject,
            lobby.gameObject,
            Option<TitleOption>("Title", main).gameObject,
            Option<QuitOption>("Quit", main).gameObject,
        };

        pause.optionsMenu = optionsScreen;

        // The reconnect panel starts inactive.
        var reconnect = Make<ReconnectPlayerPanel>("ReconnectPanel", pause.transform, false);
        pause.reconnectPanel = reconnect.gameObject;
        reconnect.dropInText = Label("DropIn", reconnect.transform);
        reconnect.inputPrompt = Prompt("Prompt", reconnect.transform, InputPrompt.Prompt.BottomButton);
        reconnect.playerIcons = new GameObject[4];
        // Each of the four player icons is its own child with an Image.
        for (int i = 0; i < 4; i++) { reconnect.playerIcons[i] = Obj("Icon" + i, reconnect.transform); Add<Image>(reconnect.playerIcons[i]); }
        // holding Cancel while a controller is lost gives up waiting: unpaused, back to the lobby
        var back = Make<BackArrowReconnect>("BackArrow", reconnect.transform);
        Anim(back.gameObject);
        back.panel = reconnect;
        return pause;
    }

    /// <summary>The options screen: a TabbedMenu whose tab OptionsMenu lists the settings.</summary>
    static GameObject MakeOptionsScreen(Transform parent)
    {
        // The TabbedMenu sits on the screen's root object, and the OptionsMenu child becomes its
        // only tab through SetTabs.
        var tabs = Make<TabbedMenu>("OptionsScreen", parent);
        var menu = Menu<OptionsMenu>("Settings", tabs.transform, MainMenuManager.Screens.options, MainMenuManager.Screens.title);
        menu.isOptions = true;
        menu.menu = tabs;
        Transform t = menu.transform;
        var list = new List<MenuOption>();
        TextMeshProUGUI value;
        // There is one VolumeOption per VolumeType value, named after the value with "Volume"
        // added, each with its own Value label.
        foreach (VolumeOption.VolumeType type in Enum.GetValues(typeof(VolumeOption.VolumeType)))
        {
            var v = Option<VolumeOption>(type + "Volume", t);
            v.type = type;
            v.text = Label("Value", v.transform);
            list.Add(v);
        }
        var frameCap = Option<FrameCapOption>("FrameCap", t);
        frameCap.text = Label("Value", frameCap.transform);
        // The localized row index 17 is used for the frame cap's "none" value.
        frameCap.localizedNoneIndex = 17;
        list.Add(frameCap);
        // ValueOption returns the option. The cast of the list's last entry then stores the Value
        // label into that option's own text field.
        list.Add(ValueOption<AntialiasingOption>("Antialiasing", t, out value)); ((AntialiasingOption)list[list.Count - 1]).text = value;
        list.Add(ValueOption<AnimatedGrassOption>("AnimatedGrass", t, out value)); ((AnimatedGrassOption)list[list.Count - 1]).text = value;
        var foliage = Option<FoliageOption>("Foliage", t);
        foliage.text = Label("Value", foliage.transform);
        // The foliage option keeps "FOLIAGE: " as its default text.
        foliage.defaultText = "FOLIAGE: ";
        list.Add(foliage);
        list.Add(ValueOption<MonoOption>("Surround", t, out value)); ((MonoOption)list[list.Count - 1]).text = value;
        list.Add(ValueOption<OnlineEmoteTextOption>("OnlineEmoteText", t, out value)); ((OnlineEmoteTextOption)list[list.Count - 1]).text = value;
        var language = ValueOption<LanguageOption>("Language", t, out value);
        language.text = value;
        // The language option's name index is 0.
        language.languageNameIndex = 0;
        list.Add(language);
        list.Add(ValueOption<ScreenshakeOption>("Screenshake", t, out value)); ((ScreenshakeOption)list[list.Count - 1]).text = value;
        list.Add(ValueOption<RumbleOption>("Rumble", t, out value)); ((RumbleOption)list[list.Count - 1]).text = value;
        var username = Option<UsernameOption>("Username", t);
        Add<TMP_InputField>(username.gameObject);
        username.menu = menu;
        // The username option and the options menu point at each other.
        menu.usernameOption = username;
        list.Add(username);
        // the keyboard's keys: whose keys they are, a key per action, the default keys (the lobby's context action
        // shows them on the controls screen)
        var pick = Option<PickPlayerOption>("PickPlayer", t);
        // The two arrays pair by index, giving three choices as (player, layout): (0, 0), (0, 1)
        // and (1, 0).
        pick.players = new[] { 0, 0, 1 };
        pick.layouts = new[] { 0, 1, 0 };
        pick.text = Label("Value", pick.transform);
        list.Add(pick);
        // There is one rebind option per RebindActions entry, in the same order. For example,
        // "RebindLeft" binds MoveHorizontal's negative side.
        foreach (var (entry, action, negative) in RebindActions)
        {
            var rebind = Option<RebindControlOption>("Rebind" + entry, t);
            rebind.type = Rewired.ControllerType.Keyboard;
            // The action id is looked up from the action's name, so Left and Right get the same id
            // and differ only by negative.
            rebind.actionID = Rewired.InputHost.ActionId(action);
            rebind.negative = negative;
            rebind.bindingText = Label("Value", rebind.transform);
            list.Add(rebind);
        }
        list.Add(Option<DefaultControlsOption>("DefaultControls", t));
        // The list order is the menu's option order: volumes, frame cap, display and audio
        // settings, language, feedback, username, key player, rebinds, then defaults.
        menu.options = list.ToArray();
        SetTabs(tabs, menu);
        return tabs.gameObject;
    }

    /// <summary>The keyboard actions the options rebind and the controls screen shows (entry name, action, negative side).</summary>
    public static readonly (string entry, string action, bool negative)[] RebindActions =
    {
        ("Left", "MoveHorizontal", true), ("Right", "MoveHorizontal", false), ("Fire", "Fire", false),
        ("Jump", "Jump", false), ("DropIn", "DropIn", false),
    };

    static void SetTabs(TabbedMenu tabs, MenuTab first)
    {
        // A new one-element array replaces the tabs field, so the options menu is the only tab.
        tabs.tabs = new MenuTab[] { first };
    }

    // =====================================================================================
    // scenes
    // =====================================================================================

    /// <summary>The boot screen: the controller advice, which loads the save and goes on to "Lobby".</summary>
    public static void BuildBoot()
    {
        // With null settings there is no CameraController, and Camera returns null. The fit, the
        // shake and the GUI camera are still made.
        Camera("Main Camera", null);
        var next = Make<ControllerGoToNextScreen>("NextScreen");
        // bootWaitTime is copied when the scene is built, so changing it affects only boot scenes
        // built afterwards.
        next.waitTime = bootWaitTime;
        next.corruptText = Make<TextMeshPro>("CorruptText", next.transform);
        Add<LocalizedText>(next.corruptText.gameObject).doNotAutoSet = true;
        var advised = Make<ControllerAdvisedScreen>("ControllerAdvisedScreen");
        advised.nextScreen = next;
        advised.anim = Anim(advised.gameObject);
    }

    /// <summary>The managers every playable scene holds: ManagerManager makes each one only when it is missing.</summary>
    public static ManagerManager Managers()
    {
        // Each playable scene gets one ManagerManager holding all eight manager prefabs.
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
        // The camera sits 40 units in front of the plane the level is built on.
        go.transform.position = new Vector3(0f, 0f, -40f);
        var cam = Add<UnityEngine.Camera>(go);
        cam.orthographic = true;
        // An orthographic size of 14 matches the referenceSize that Level gives the
        // TerrainManager.
        cam.orthographicSize = 14f;
        Add<PostProcessingBehaviour>(go).profile = cameraProfile;
        Add<CameraFit>(go);
        CameraController cc = null;
        if (settings != null)
        {
            // The controller is added only when settings are given. settings and arenaSettings
            // then point at the same CameraSettings asset.
            cc = Add<CameraController>(go);
            cc.settings = settings;
            cc.arenaSettings = settings;
            // This reads back the shared cameraProfile set just above on the same object.
            cc.regularPostProcessing = go.GetComponent<PostProcessingBehaviour>().profile;
            // Each camera gets its own new DeepFried profile, unlike the two shared profiles.
            cc.deepFriedPostProcessing = Asset<PostProcessingProfile>("DeepFried");
        }
        Add<ShakeManager>(go);

        var gui = Obj("GUI Camera");
        Add<UnityEngine.Camera>(gui).orthographic = true;
        Add<PostProcessingBehaviour>(gui).profile = guiCameraProfile;
        Add<GUICameraScript>(gui);
        if (cc != null) cc.GUICam = gui.GetComponent<UnityEngine.Camera>();   // Australia turns it with the main camera
        return cc;
    }

    static CameraSettings CamSettings(bool noTracking)
    {
        // Each call makes a new asset, so no two scenes share camera settings.
        var s = Asset<CameraSettings>("CameraSettings");
        s.noTracking = noTracking;
        // All three scroll coefficients are 4.
        s.scrollCoefX = s.scrollCoefY = s.scrollCoefZ = 4f;
        s.zoomCoef = 1f;
        // the view is never narrower than 12 either side; one tank alone is framed from a little above
        s.minZoom = -12f;
        s.margin = 1f;
        s.playerMarginX = s.playerMarginY = 3f;
        s.singlePlayerOffset = new Vector3(0f, 2f, -14f);
        return s;
    }

    /// <summary>The main menu scene: the lobby's objects (BuildLobbyRoom) and the online screens.</summary>
    public static void BuildLobby()
    {
        // The lobby room comes first. The online screens, the lobby settings and the
        // outdated-version prompt are added to the same scene after it.
        BuildLobbyRoom();
        MakeOnlineMenus();
        MakeLobbySettings();
        MakeOutdatedPrompt();
    }

    /// <summary>The objects the main menu scene's jobs read: title, start menu, extras, the lobby with its panels,
    /// the map selector, the modifiers manager and menu, the network manager, the target menu and the experience
    /// panel; all but the online screens, as the online lobby ("LobbyOnline") holds them too.</summary>
    public static void BuildLobbyRoom()
    {
        // The managers and a camera that does not track come first. The camera's settings have
        // noTracking true.
        Managers();
        Camera("Main Camera", CamSettings(true));
        Make<UIControls>("UIControls");
        Make<PromptManager>("PromptManager").cycleDelay = 1f;
        var fade = Make<Fade>("Fade");
        fade.color = new Color(0f, 0f, 0f, 0.5f);
        // The Fade's own colour is half-transparent black, while its Image starts fully
        // transparent.
        Add<Image>(fade.gameObject).color = Color.clear;
        // The return value is not kept. The ModManager object stays in the scene.
        MakeModManager();

        var mmm = Make<MainMenuManager>("MainMenuManager");
        mmm.startScreen = MainMenuManager.Screens.title;
        // The screen positions are 30 units apart around the title at (0, 0, -20): options below,
        // lobby above, controls up and to the left, online options down and to the right.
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

        // the title: a prompt, and the start menu it opens
        var title = Make<TitleScreenManager>("TitleScreen");
        title.prompt = Obj("PressAnyKey", title.transform);
        // The start menu starts inactive under the title, and title.menu points at its object.
        var start = Menu<StartMenu>("StartMenu", title.transform, MainMenuManager.Screens.title, MainMenuManager.Screens.title, active: false);
        title.menu = start.gameObject;
        start.camo = mmm.camo;
        // The pointer child that Menu made gets the Image the start menu colours.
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

        // A null parent makes the extras menu a root object.
        var extras = Menu<BasicMenu>("ExtrasMenu", null, MainMenuManager.Screens.extras, MainMenuManager.Screens.title);
        extras.options = new MenuOption[]
        {
            Option<TutorialOption>("Tutorial", extras.transform, "TUTORIAL"),
            Option<CreditsOption>("Credits", extras.transform, "CREDITS"),
            Option<DiscordOption>("Discord", extras.transform, "DISCORD"),
        };

        // the target screen's menu only goes back to the title; the target wheel (MakeTargetMenu) takes the rest
        Menu<BasicMenu>("BreakTheTargetsMenu", null, MainMenuManager.Screens.breakTheTargets, MainMenuManager.Screens.title);

        // the first username, asked before online play or break the targets when Steam gives none (Start keeps it)
        var username = Menu<FirstTimeUsernameMenu>("UsernameMenu", null, MainMenuManager.Screens.usernameMenu, MainMenuManager.Screens.title);
        username.enabledPos = Vector2.zero;
        username.disabledPos = new Vector2(0f, -1200f);
        var field = Obj("UsernameField", username.transform);
        Add<TMP_InputField>(field);
        // The RoomCode shares the input field's object and is the username menu's only option.
        username.field = Add<RoomCode>(field);
        username.field.menu = username;
        Label("Label", field.transform, "USERNAME");
        username.options = new MenuOption[] { username.field };

        // The controls screen receives the Fade made above.
        MakeControlsScreen(fade);

        // This must come before the ModButton and the target menu, which find the LobbyManager
        // with FindObjectOfType. Called any earlier, they would get null.
        MakeLobbyManager();
        mmm.mapSelect = MakeMapSelector();
        // The floor is 80 by 2, centred at y -1, so its top face is at y 0, just under the lobby
        // spawn points at y 1.1.
        Ground("Floor", new Vector2(0f, -1f), new Vector2(80f, 2f));
        var terrain = Make<TerrainManager>("TerrainManager");
        terrain.terrain = Asset<TerrainObject>("Lobby");
        terrain.terrain.grassParticle = Mat("GrassParticle");
        terrain.mask = LayerMask.GetMask("Terrain");
        SetUp(Make<NetworkManager>("NetworkManager"));

        var button = Obj("ModButton");
        Anim(button);
        // This finds the LobbyManager that MakeLobbyManager made above.
        Add<ModButton>(button).manager = UnityEngine.Object.FindObjectOfType<LobbyManager>();
        // the button's hold animation plays while its "buttonHeld" bool is on; its last frame calls Confirm
        var hold = Add<ClipEvent>(button);
        // Tracing it: holding for 0.6 and releasing resets the count to 0, so nothing is sent.
        // Holding for a full second sends Confirm once, and it is not sent again until the bool
        // turns off and on.
        hold.time = 1f;
        hold.message = "Confirm";
        hold.whileBool = "buttonHeld";
        MakeMutatorMenu();
        MakeMapOptions();
        // MakeTargetMenu also calls FindObjectOfType<LobbyManager>, so it has to stay after
        // MakeLobbyManager.
        MakeTargetMenu();
        // MakeExpMenu finds the Fade made above through FindObjectOfType.
        MakeExpMenu();
    }

    /// <summary>The online screen (host, matchmaking, join by code) and the join panel.</summary>
    static void MakeOnlineMenus()
    {
        var online = Menu<BasicMenu>("OnlineOptions", null, MainMenuManager.Screens.onlineOptions, MainMenuManager.Screens.title);
        online.contextAction = true;
        // This overrides the contextScreen that Menu set to the menu's own screen.
        online.contextScreen = MainMenuManager.Screens.lobbySettings;
        // These options are made with Make rather than Option, so they get no Label child and no
        // selection visuals.
        online.options = new MenuOption[]
        {
            Make<PrivateOption>("Host", online.transform),
            Make<CrapshootOption>("Matchmaking", online.transform),
            Make<JoinFriendOption>("JoinByCode", online.transform),
        };

        var join = Menu<JoinLobbyMenu>("LobbyJoinMenu", null, MainMenuManager.Screens.joinLobby, MainMenuManager.Screens.onlineOptions);
        join.currentMode = JoinLobbyMenu.mode.joinOptions;
        join.code = Field("Code", join);
        join.password = Field("Password", join);
        // The code and the password fields are the join menu's two options, in that order.
        join.options = new MenuOption[] { join.code, join.password };
        join.errorText = Label("Error", join.transform);
        join.joinStuff = Obj("Join", join.transform);
        join.connectingStuff = Obj("Connecting", join.transform);
        join.connectingText = Label("Text", join.connectingStuff.transform);
        join.connectedStuff = Obj("Connected", join.transform);
        join.connectedText = Label("Text", join.connectedStuff.transform);
        join.failedStuff = Obj("Failed", join.transform);
        join.failedText = Label("Text", join.failedStuff.transform);
        join.connectingBackOutButton = Obj("BackOut", join.transform);
        join.activePos = Vector3.zero;
        // The join menu is parked 1200 units below when hidden.
        join.hiddenPos = new Vector3(0f, -1200f, 0f);
    }

    static RoomCode Field(string name, BasicMenu menu)
    {
        // The RoomCode shares its object with the TMP_InputField.
        var code = Add<RoomCode>(Make<TMP_InputField>(name, menu.transform).gameObject);
        code.menu = menu;
        return code;
    }

    /// <summary>The map on/off grid: one row of fifteen tiles (the playlists hold two maps each).</summary>
    static void MakeMapOptions()
    {
        // The root is built inactive and turned on at the end, so its components run Awake with
        // all fields already set.
        var root = Obj("MapOptions", null, false);
        var menu = Add<MapOptionsMenu>(root);
        menu.playlists = playlists;
        menu.panel = (RectTransform)Obj("Panel", root.transform).transform;
        menu.pivot = (RectTransform)Obj("Pivot", root.transform).transform;
        menu.name = Label("MapName", root.transform);
        menu.selector = Obj("Selector", root.transform);
        Add<Selector>(menu.selector).clickSize = 1.2f;
        menu.mapOptionsUI = Obj("MapOptionsPrompt", root.transform);
        menu.hiddenPos = new Vector3(0f, -1200f, 0f);
        var row = Obj("Row", menu.panel);
        Add<HorizontalLayoutGroup>(row);
        // Fifteen tiles are laid out in one HorizontalLayoutGroup row under the panel.
        for (int i = 0; i < 15; i++)
        {
            var tile = Make<MapOption>("Tile" + i, row.transform);
            Add<Image>(tile.gameObject);
            tile.selectedColor = Color.gray;
        }
        root.SetActive(true);
    }

    /// <summary>The modifiers menu: a row each of modes, reloads, crates, the mods (MakeModRows), blitz, save slots and presets.</summary>
    static void MakeMutatorMenu()
    {
        var root = Obj("MutatorMenu", null, false);
        var menu = Add<MutatorMenu>(root);
        menu.hiddenPos = new Vector3(0f, -1200f, 0f);
        menu.panel = Obj("Panel", root.transform);
        Transform t = menu.panel.transform;
        menu.selector = Make<Selector>("Selector", t);
        menu.selector.clickSize = 1.2f;
        menu.selectorX = Img("X", t);
        menu.description = Label("Description", t).gameObject;
        menu.descriptionPanelColor = Img("DescriptionPanel", t);
        menu.titleText = Label("Title", t);
        menu.nameText = Label("Name", t);
        menu.mutatorPrompt = Obj("MutatorPrompt", t);
        menu.savePrompt = Obj("SavePrompt", t);
        menu.loadPrompt = Obj("LoadPrompt", t);
        menu.top = Img("Top", t);
        menu.mid = Img("Mid", t);
        menu.bottom = Img("Bottom", t);
        // The dark skin is palette 11 and the light skin palette 0.
        menu.darkSkin = palettes[11];
        menu.lightSkin = palettes[0];

        // Options that are not a mod use NONE.
        var M = ModManager.Mod.NONE;
        // Row moves the options under a new row object and returns the same array, so modes[0] to
        // modes[3] are Survivor, Headhunter, TeamAttack and FreezeTag.
        MutatorOption[] modes = Row(t, "Modes", Mutator<GameModeOption>(t, "Survivor", M), Mutator<GameModeOption>(t, "Headhunter", M),
            Mutator<GameModeOption>(t, "TeamAttack", M), Mutator<MutatorOption>(t, "FreezeTag", ModManager.Mod.FreezeTag));
        ((GameModeOption)modes[0]).mode = ModManager.GameMode.Survivor;
        ((GameModeOption)modes[1]).mode = ModManager.GameMode.Headhunter;
        ((GameModeOption)modes[2]).mode = ModManager.GameMode.TeamAttack;
        // The three game modes take name and description rows OptionTextRow+0 to +5, for example
        // TeamAttack +4 and +5. FreezeTag gets no text rows here.
        for (int i = 0; i < 3; i++) Text(modes[i], OptionTextRow + 2 * i);
        // The exclusive group holds only the three game modes. FreezeTag shares their row but is
        // outside the group.
        Group(t, modes[0], modes[1], modes[2]);
        Groups(t, Row(t, "Reload", Mutator<MutatorOption>(t, "Slow", ModManager.Mod.SlowReload),
            Mutator<MutatorOption>(t, "Normal", ModManager.Mod.NormalReload), Mutator<MutatorOption>(t, "Fast", ModManager.Mod.FastReload)));
        MutatorOption[] crates = Row(t, "Crates", Mutator<MutatorOption>(t, "Crates", ModManager.Mod.Crates),
            Mutator<MutatorOption>(t, "Low", ModManager.Mod.LowCrates), Mutator<MutatorOption>(t, "Medium", ModManager.Mod.MediumCrates),
            Mutator<MutatorOption>(t, "High", ModManager.Mod.HighCrates), Mutator<MutatorOption>(t, "Jetpack", ModManager.Mod.Jetpack),
            Mutator<MutatorOption>(t, "Accumulate", ModManager.Mod.AccumulateCrates), Mutator<MutatorOption>(t, "Bad", ModManager.Mod.BadCrates));
        Groups(t, crates);
        MakeModRows(t);

        // The casts are needed because Mutator returns the base MutatorOption type.
        var deathmatch = (DeathmatchOption)Mutator<DeathmatchOption>(t, "Blitz", M);
        deathmatch.mode = ModManager.GameMode.Deathmatch;
        // Parts fills DeathmatchOption's empty engine-part fields with blank children.
        Parts(deathmatch);
        var left = (BlitzTimeArrow)Mutator<BlitzTimeArrow>(t, "BlitzLeft", M);
        var right = (BlitzTimeArrow)Mutator<BlitzTimeArrow>(t, "BlitzRight", M);
        MutatorOption[] blitz = Row(t, "Blitz", deathmatch, left, right, Mutator<MutatorOption>(t, "Stocks", ModManager.Mod.DeathmatchStocks),
            Mutator<MutatorOption>(t, "Timer", ModManager.Mod.DeathmatchTimer), Mutator<MutatorOption>(t, "Teams", ModManager.Mod.DeathmatchTeams));
        Groups(t, blitz);
        // deathmatch's parent is now the "Blitz" row, because Row reparented it, so the display
        // becomes a child of that row.
        var display = Make<BlitzTimerSelectDisplay>("BlitzDisplay", deathmatch.transform.parent);
        Label("Value", display.transform);
        // Time runs from 30 to 300 in steps of 30, ten values in all, and stocks go up to 5.
        display.maxStocks = 5; display.minTime = 30; display.maxTime = 300; display.timeInterval = 30;
        left.display = right.display = display;
        // Only the right arrow's direction is set. The left arrow keeps its default.
        right.direction = BlitzTimeArrow.Direction.Right;
        // Skip(1) drops the Blitz option itself. The remaining objects are the two arrows, Stocks,
        // Timer, Teams and the display: six in all.
        deathmatch.deathmatchObjects = blitz.Skip(1).Select(o => o.gameObject).Append(display.gameObject).ToArray();
        // the crates' amounts and kinds show only while crates are on (the jetpack is a tank's mod)
        LockedTo<LockedToMutator>(crates[1], crates[2], crates[3]).activeMod = ModManager.Mod.Crates;
        LockedTo<LockedToMutator>(crates[5], crates[6]).activeMod = ModManager.Mod.Crates;

        // All three save slots share the name and description rows OptionTextRow+6 and +7.
        foreach (MutatorOption slot in Row(t, "Saves", Mutator<SaveModifiersOption>(t, "Slot0", M), Mutator<SaveModifiersOption>(t, "Slot1", M), Mutator<SaveModifiersOption>(t, "Slot2", M)))
            Text(slot, OptionTextRow + 6);
        var preset = (DevSaveModifiersOption)Mutator<DevSaveModifiersOption>(t, "Rockets", M);
        // one of each exclusive group (the menu turns on the first of a group left with none)
        preset.activeMods = ModGroups.Select(g => g[0]).Except(new[] { ModManager.Mod.NormalReload })
            .Concat(new[] { ModManager.Mod.Jetpack, ModManager.Mod.FastReload }).ToArray();
        // The preset plays Survivor. Its name row 160 is fixed, and its description is row
        // OptionTextRow+10.
        preset.activeGameMode = ModManager.GameMode.Survivor;
        preset.mutatorNameIndex = 160;
        preset.mutatorDescriptionIndex = OptionTextRow + 10;
        var random = Mutator<RandomModsOption>(t, "Random", M);
        // Random takes rows OptionTextRow+8 and +9.
        Text(random, OptionTextRow + 8);
        // The "Presets" row is made last.
        Row(t, "Presets", preset, random);
        // includeInactive is needed because the root is still inactive. The results are in
        // hierarchy order, so the last one is the Presets row. A row added after it would take the
        // devSaves slot.
        menu.rows = menu.panel.GetComponentsInChildren<OptionRow>(true);
        menu.devSaves = menu.rows[menu.rows.Length - 1];
        root.SetActive(true);
    }

    /// <summary>The rows of Resources/Localized_Text_UTF8 that name and describe each mod (two a mod, in the enum's order),
    /// then the mods screen's modes, save slots and Random (name and description each) and the Rockets preset's
    /// description (its name is row 160, which ModManager reads).</summary>
    const int ModTextRow = 384;
    /// <summary>
    /// The mods screen's rows start right after the mod rows. For example, with 20 Mod values it is
    /// 384 + 40 = 424.
    /// </summary>
    static int OptionTextRow => ModTextRow + 2 * Enum.GetValues(typeof(ModManager.Mod)).Length;

    /// <summary>An option's name row and the description row after it.</summary>
    static void Text(MutatorOption o, int row)
    {
        // For example, Text(o, 500) gives name row 500 and description row 501.
        o.mutatorNameIndex = row;
        o.mutatorDescriptionIndex = row + 1;
    }

    static MutatorOption Mutator<T>(Transform parent, string name, ModManager.Mod type) where T : MutatorOption
    {
        var o = Make<T>(name, parent);
        o.type = type;
        // Every mutator is selected in yellow and carries an Image plus an "Icon" child image.
        o.selectedColor = Color.yellow;
        Add<Image>(o.gameObject);
        Img("Icon", o.transform);
        return o;
    }

    static MutatorOption[] Row(Transform parent, string name, params MutatorOption[] options)
    {
        var row = Obj(name, parent);
        Add<Image>(row);
        // Reparenting with worldPositionStays false keeps local values. The row's OptionRow label
        // is the row's name, for example "Crates".
        foreach (MutatorOption o in options) o.transform.SetParent(row.transform, false);
        Add<OptionRow>(row).label = name;
        return options;
    }

    static void Group(Transform parent, params MutatorOption[] options)
    {
        var g = Make<MutatorGroup>("Group", parent);
        // At most one option of an exclusive group is on at a time.
        g.exclusive = true;
        g.mutators = options;
    }

    /// <summary>Eight rows of a leaderboard (rank, name, time) under <paramref name="parent"/>.</summary>
    static GameObject Board(Transform parent)
    {
        // A leaderboard always gets eight rows, each with rank, name and time labels.
        for (int i = 0; i < 8; i++)
        {
            var row = Make<LeaderboardPanel>("Row" + i, parent);
            row.rankText = Label("Rank", row.transform);
            row.nameText = Label("Name", row.transform);
            row.timeText = Label("Time", row.transform);
        }
        // This returns the parent's GameObject so callers can store the board directly.
        return parent.gameObject;
    }

    /// <summary>The target menu: a wheel of map options (each with its four medal tiers), the chosen map's name,
    /// best time and medals, and its leaderboard.</summary>
    static void MakeTargetMenu()
    {
        var root = Obj("BreakTheTargets");
        // The wheel is a child of the root. The titles, medals and leaderboard are siblings of the
        // wheel, so they stay out of its children.
        var menu = Add<BreakTheTargetsMenu>(Obj("TargetWheel", root.transform));
        menu.targetPlaylist = targetPlaylist;
        menu.title = Label("Title", root.transform);
        menu.bestLocalTime = Label("BestTime", root.transform);
        menu.medals = new Image[4];
        for (int i = 0; i < 4; i++) menu.medals[i] = Img("Medal" + i, root.transform);
        menu.regularMenu = Obj("Regular", root.transform);
        menu.leaderboard = Board(Obj("Leaderboard", root.transform).transform);
        // The title and type labels come after the eight rows, so they are the leaderboard's last
        // two children.
        menu.leaderboardTitle = Label("BoardTitle", menu.leaderboard.transform);
        menu.leaderboardType = Label("BoardType", menu.leaderboard.transform);
        // the wheel's children are its options only: it turns by moving its first and last child
        for (int i = 0; i < TargetMaps; i++)
        {
            // The wheel's children are Map0 to Map6, one per target map, in map order.
            var o = Make<TargetMapOption>("Map" + i, menu.transform);
            Add<Image>(o.gameObject);
            o.lockSprite = new Sprite { name = "Lock" };
            var tiers = Obj("Medals", o.transform);
            // Each option holds four medal tier children under "Medals".
            for (int k = 0; k < 4; k++) Obj("Tier" + k, tiers.transform);
        }
        // the tank that plays the maps: left/right change it; its Awake, on the first visit, picks one at random
        var tank = Make<SinglePlayerPanel>("SinglePlayerPanel", root.transform, false);
        Transform t = tank.transform;
        // This finds the LobbyManager from MakeLobbyManager, which BuildLobbyRoom calls earlier.
        tank.manager = UnityEngine.Object.FindObjectOfType<LobbyManager>();
        tank.santi = characters[4];   // Santi, locked until level 10
        tank.playerName = Label("PlayerName", t);
        tank.left = Arrow("Left", t, -1, false);
        tank.right = Arrow("Right", t, 1, false);
        tank.portraitHolder1 = Obj("Holder1", t).transform;
        tank.portraitHolder2 = Obj("Holder2", t).transform;
        tank.portrait = Img("Portrait", tank.portraitHolder1);
        tank.portrait2 = Img("Portrait2", tank.portraitHolder2);
        tank.portraitShadow = Img("PortraitShadow", t);
        tank.portraitShadow2 = Img("PortraitShadow2", t);
        tank.hull = Img("Hull", t);
        tank.camoMid = Make<RawImage>("CamoMid", t);
        tank.camoTop = Make<RawImage>("CamoTop", t);
        tank.background = Make<RawImage>("Background", t);
        // The curve is linear from 0 to 1.
        tank.cycleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        var shown = Make<ShownOnScreen>("TargetMenuAnimation");
        shown.screen = MainMenuManager.Screens.breakTheTargets;
        // ShownOnScreen sets the root active each LateUpdate, but only while the current screen is
        // breakTheTargets.
        shown.target = root;
        root.SetActive(false);
        // The root was just deactivated, so the panel's activeSelf is true but it stays inactive
        // in the hierarchy. Its Awake therefore waits until the root is first shown.
        tank.gameObject.SetActive(true);
    }

    /// <summary>The experience panel: level numbers, the bar, the level-up texts and a reward for each level
    /// (level LockedTargetLevel unlocks a target map, the others a modifier).</summary>
    static void MakeExpMenu()
    {
        // The menu is built inactive and turned on only after its fields and rewards are set.
        var go = Obj("ExpMenu", null, false);
        Anim(go);
        var e = Add<ExpMenu>(go);
        e.hiddenPos = new Vector3(0f, -1000f, 0f);
        e.expPos = new Vector3(0f, -300f, 0f);
        e.levelupPos = Vector3.zero;
        e.fillSpeed = 2f;
        e.greyColor = Color.gray;
        e.blackColor = Color.black;
        // This finds the Fade that BuildLobbyRoom made before calling this.
        e.fade = UnityEngine.Object.FindObjectOfType<Fade>();
        e.levelDisplay = Make<DisplayLevelNum>("LevelNum", go.transform);
        Add<TextMeshProUGUI>(e.levelDisplay.gameObject);
        // a reward for each level up to the last the game counts (its level achievements go to 30), of the kind
        // that unlocks at that level; chips where nothing does
        e.rewards = new Reward[MaxLevel + 1];
        // The index is the level, so rewards[30] is the reward for MaxLevel.
        for (int i = 0; i < e.rewards.Length; i++)
            e.rewards[i] = new Reward { type = RewardAt(i), rewardImage = new Sprite { name = "Reward" + i } };
        // Parts runs last and fills only engine-part fields still empty after the rewards.
        Parts(e);
        go.SetActive(true);
    }

    /// <summary>What unlocks at a level among the start's characters, playlists, maps and modifiers.</summary>
    static Reward.RewardType RewardAt(int level)
    {
        // Level 0 returns Chips before any search, even though four characters unlock at 0.
        if (level == 0) return Reward.RewardType.Chips;
        // Any character unlocking at the level reports the Santi type. For example, level 10
        // matches Santi.
        if (characters.Any(c => c.unlockedAtLevel == level)) return Reward.RewardType.Santi;
        if (playlists.Any(p => p.unlockedAtLevel == level)) return Reward.RewardType.Zone;
        // Level 1 gives Target through Target_7, unless a playlist reports level 1 first.
        if (targetPlaylist.maps.Any(m => m.unlockedAtLevel == level)) return Reward.RewardType.Target;
        if (maps.Any(m => m.unlockedAtLevel == level)) return Reward.RewardType.Map;
        // Level 5 gives Mod through Jetpack, when no earlier list has an entry at 5.
        if (modObjects.Any(o => o.unlockedAtLevel == level)) return Reward.RewardType.Mod;
        return Reward.RewardType.Chips;
    }

    /// <summary>The controls screen: the first player's keyboard keys (the options rebind them), over the lobby.</summary>
    static void MakeControlsScreen(Fade fade)
    {
        var controls = Make<ControlsScreen>("ControlsScreen");
        controls.fade = fade;
        controls.activePos = Vector3.zero;
        controls.hiddenPos = new Vector3(0f, -1200f, 0f);
        // The visuals start at the hidden position.
        controls.visuals = Obj("Visuals", controls.transform);
        ((RectTransform)controls.visuals.transform).anchoredPosition = controls.hiddenPos;
        // There is one key prompt per RebindActions entry, in the same order as the options
        // screen's rebind options.
        foreach (var (entry, action, negative) in RebindActions)
        {
            // child 0 is the short key box, child 1 the wide one
            var key = Make<RebindableInputPrompt>("Key" + entry, controls.visuals.transform);
            key.rebindIndex = Rewired.InputHost.ActionId(action);
            key.negative = negative;
            Label("Text", Obj("Short", key.transform).transform);
            Label("Text", Obj("Long", key.transform).transform);
        }
    }

    /// <summary>A block of level ground (terrain layer and tag) the tanks stand on.</summary>
    public static BoxCollider2D Ground(string name, Vector2 center, Vector2 size)
    {
        // Ground is a plain GameObject without a RectTransform. Its collider comes from
        // AddComponent directly, so it gets no serializer defaults.
        var go = new GameObject(name);
        go.tag = "Terrain";
        go.layer = LayerMask.NameToLayer("Terrain");
        go.transform.position = center;
        var box = go.AddComponent<BoxCollider2D>();
        // The size is centred on the position. For example, the lobby floor, 80 by 2 at (0, -1),
        // spans x -40 to 40 and y -2 to 0.
        box.size = size;
        return box;
    }

    static Camouflage MakeCamo(Transform parent)
    {
        var camo = Make<Camouflage>("Camouflage", parent);
        // The camouflage receives the whole palettes array, all twelve.
        camo.palette = palettes;
        // Each call makes a new all-black palette.
        camo.black = Asset<Palette>("Black");
        camo.black.topColor = camo.black.midColor = camo.black.baseColor = Color.black;
        camo.top = Make<SpriteRenderer>("Top", camo.transform);
        camo.mid = Make<SpriteRenderer>("Mid", camo.transform);
        camo.bottom = Make<SpriteRenderer>("Bottom", camo.transform);
        foreach (var r in new[] { camo.top, camo.mid, camo.bottom })
        {
            // Each renderer gets its own new material with _Step set to 0.5, so changing one does
            // not change the others.
            var m = Mat("Camo");
            m.SetFloat("_Step", 0.5f);
            r.sharedMaterial = m;
        }
        return camo;
    }

    static ModManager MakeModManager()
    {
        var mods = Make<ModManager>("ModManager");
        // ModManager gets a copy of the list, not Scenes.modObjects itself.
        mods.modObjects = new List<ModObject>(modObjects);
        mods.groups = MakeModGroups();
        mods.matchmakingMods = new List<ModObject>();
        mods.defaultGrav = 9.81f; mods.lowGrav = 4f; mods.highGrav = 20f;
        mods.defaultReload = 1f; mods.slowReload = 1.5f; mods.fastReload = 0.5f;
        mods.slowTime = 0.75f; mods.fastTime = 1.25f;
        mods.lowCrateSpawnChance = 0.5f;
        mods.lowCrateSpawnTimeMin = 8f; mods.lowCrateSpawnTimeMax = 12f;
        mods.medCrateSpawnTimeMin = 5f; mods.medCrateSpawnTimeMax = 8f;
        mods.highCrateSpawnTimeMin = 2f; mods.highCrateSpawnTimeMax = 4f;
        mods.crateInitialDelayMin = 2f; mods.crateInitialDelayMax = 4f;
        mods.crateSettings = crateSettings;
        return mods;
    }

    static void MakeLobbyManager()
    {
        var lm = Make<LobbyManager>("LobbyManager");
        Add<PhotonView>(lm.gameObject);
        var panels = new LobbyPanel[4];
        for (int i = 0; i < 4; i++)
        {
            // Panel i gets playerID i and its own spawn point.
            panels[i] = MakeLobbyPanel(i, lm);
        }
        lm.panels = panels;
        // holding Cancel (with a controller no player holds) leaves the lobby for the title
        var back = Make<BackArrowLobby>("BackArrow");
        Anim(back.gameObject);
        back.manager = lm;
        // Cancel must be held for 0.4 to go back.
        back.holdTime = 0.4f;
    }

    static LobbyPanel MakeLobbyPanel(int i, LobbyManager manager)
    {
        // The panel's UI x runs -450, -150, 150 and 450 across the four panels.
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
        // The spawn point is a root object, not a child of the panel. It sits at world x -15, -5,
        // 5 and 15, at y 1.1.
        p.spawnPoint = Obj("SpawnPoint" + i).transform;
        p.spawnPoint.position = new Vector3(-15f + 10f * i, 1.1f, 0f);
        p.hull = Img("Hull", t);
        p.readyText = Label("Ready", t).gameObject;
        p.usernameBar = Obj("UsernameBar", t);
        p.userName = Label("UserName", p.usernameBar.transform);
        // The drop-in label is localized, with doNotAutoSet on.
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
        // Empty slots use palette 11 and bots use palette 10. Neither is a character camo.
        p.emptyPalette = palettes[11];
        p.botPalette = palettes[10];
        p.netFlexGO = Obj("NetFlex", t, false);
        p.netFlexColor = Img("Color", p.netFlexGO.transform);
        p.netFlexText = Label("Wins", p.netFlexGO.transform);
        p.botIcon = Obj("BotIcon", t);
        p.humanIcon = Obj("HumanIcon", t);
        p.difficulty = Obj("Difficulty", t, false);
        // The difficulty arrows are vertical: Up uses dir 1 and Down uses -1.
        p.difficultyUpArrow = Arrow("Up", p.difficulty.transform, 1, true);
        p.difficultyDownArrow = Arrow("Down", p.difficulty.transform, -1, true);
        p.difficultyNum = Label("Num", p.difficulty.transform);
        return p;
    }

    static LobbyArrow Arrow(string name, Transform parent, int dir, bool vertical)
    {
        var a = Make<LobbyArrow>(name, parent);
        Add<MeshRenderer>(a.gameObject);
        // Callers pass -1 for left or down and 1 for right or up.
        a.dir = dir;
        a.vertical = vertical;
        a.blepDistance = 10f;
        a.blepColor = Color.yellow;
        // The lock icon starts inactive.
        a.lockIcon = Obj("Lock", a.transform, false).transform;
        return a;
    }

    static MapSelector MakeMapSelector()
    {
        // There are three playlists, so each positions and arrows array has three entries.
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
            // Playlist positions are x 0, 40 and 80, while dioramas go the opposite way, x 0, -40
            // and -80, all at y 60.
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

    /// <summary>The win screen: four podium slots (a spawn point over a pillar, a stats panel and a speech
    /// bubble each), the medals and the endgame manager.</summary>
    public static void BuildWinner()
    {
        // Level builds the managers, camera, terrain and ground. The podium spawns below are
        // separate from SpawnPoints.
        Level(Map.Zone.RustValley);
        GameObject canvas = Obj("Canvas");
        Add<UnityEngine.Canvas>(canvas);
        var end = Make<EndgameManager>("EndgameManager");
        end.canvas = canvas;
        end.startDelay = 0.5f; end.endDelay = 0.5f; end.pillarMidDelay = 0.2f; end.assignTimeout = 2f;
        end.maxPillarHeight = 5f; end.winnerPromptHeight = 200f;
        end.drinkerPrompt = EngineHost.CreatePrefab("DrinkerPrompt");
        end.drinkerPrompt.AddComponent<RectTransform>();
        Make<Text>("Text", end.drinkerPrompt.transform);
        // The default medal covers at least 0 kills and can go to any number of players.
        end.defaultMedal = NewMedal("Participant", 0f, PlayerData.Stat.kills, 0f, false, true);
        end.medals = new List<Medal>
        {
            NewMedal("Sharpshooter", 3f, PlayerData.Stat.kills, 1f, false, false),
            NewMedal("Untouchable", 2f, PlayerData.Stat.deaths, 0f, true, false),
            NewMedal("Survivor", 1f, PlayerData.Stat.deaths, 1f, true, true),
        };
        end.panels = new StatsPanel[4];
        end.pillars = new ScorePillar[4];
        end.bubbles = new SpeechBubble[4];
        for (int i = 0; i < 4; i++)
        {
            // Slot i sits at x -15, -5, 5 and 15, at y 8.
            Vector3 at = new Vector3(-15f + 10f * i, 8f, 0f);
            GameObject s = Obj("PlayerSpawn" + i);
            s.tag = "PlayerSpawn";
            s.transform.position = at;
            Add<SpriteRenderer>(s);
            var spawn = Add<PlayerSpawnScript>(s);
            spawn.num = i;
            spawn.twoPlayerAllowed = spawn.threePlayerAllowed = spawn.fourPlayerAllowed = true;

            // the pillar: its top is the floor the tank stands on; its trigger covers the tank above it
            GameObject top = Ground("PillarTop" + i, at + new Vector3(0f, -4f, 0f), new Vector2(4f, 1f)).gameObject;
            var pillar = Make<ScorePillar>("Pillar" + i);
            // The pillar sits at y 4, and its 4 by 1 top spans y 3.5 to 4.5. The 4 by 10 trigger
            // spans y -1 to 9, so it covers the spawn at y 8.
            pillar.transform.position = at + new Vector3(0f, -4f, 0f);
            // worldPositionStays is true, so the top keeps its place in the world and ends up at
            // local (0, 0) under the pillar.
            top.transform.SetParent(pillar.transform, true);
            var trigger = Add<BoxCollider2D>(pillar.gameObject);
            trigger.isTrigger = true;
            trigger.size = new Vector2(4f, 10f);
            pillar.raiseTime = 0.5f; pillar.boopForce = 10f; pillar.chirpDelay = 0.1f;
            // "data" is skipped on each podium part, so Parts leaves it for the game.
            Parts(pillar, "data");
            end.pillars[i] = pillar;

            var panel = Make<StatsPanel>("StatsPanel" + i, canvas.transform);
            Anim(panel.gameObject);
            panel.confirmPrompt = Prompt("Confirm", panel.transform, InputPrompt.Prompt.BottomButton).gameObject;
            panel.bannerColors = Enumerable.Repeat(Color.white, 4).ToArray();
            // Each stats panel has four banner colours and sprites, and six panel sprites and
            // shadow colours.
            panel.pinSprites = panel.bannerBackSprites = Enumerable.Range(0, 4).Select(k => new Sprite()).ToArray();
            panel.panels = Enumerable.Range(0, 6).Select(k => new Sprite()).ToArray();
            panel.shadowColors = Enumerable.Repeat(Color.black, 6).ToArray();
            Parts(panel, "data");
            end.panels[i] = panel;

            var bubble = Make<SpeechBubble>("Bubble" + i, canvas.transform);
            Anim(bubble.gameObject);
            bubble.color = Enumerable.Repeat(Color.white, 6).ToArray();
            // Each speech bubble holds six inactive sprite children.
            bubble.sprite = Enumerable.Range(0, 6).Select(k => Obj("Sprite" + k, bubble.transform, false)).ToArray();
            bubble.winnerText = Obj("WinnerText", bubble.transform, false);
            Make<ParticleSystem>("Confetti", bubble.winnerText.transform);
            Parts(bubble, "data");
            end.bubbles[i] = bubble;
        }
    }

    static Medal NewMedal(string name, float coolness, PlayerData.Stat stat, float threshold, bool atMost, bool copies)
    {
        Medal m = Asset<Medal>(name);
        m.medalName = name;
        m.coolness = coolness;
        m.stat = stat;
        m.threshold = threshold;
        m.atMost = atMost;
        m.infiniteCopies = copies;
        // Every medal uses localized row 211.
        m.medalLocalizedIndex = 211;
        m.sprite = new Sprite { name = name };
        return m;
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
        // CreditsReturnToTitle sits on the same object as the ClipEvent, so the ClipEvent's
        // SendMessage reaches it.
        Add<CreditsReturnToTitle>(roll.gameObject);
        // creditsLength is copied when the scene is built. With no whileBool, the count starts
        // with the first Update and the message is sent once.
        roll.time = creditsLength;
        roll.message = "ReturnToTitle";
    }

    /// <summary>The tutorial: a level whose signs mark the sections, and the finish line that returns to the title, all on
    /// the level's ground.</summary>
    public static void BuildTutorial()
    {
        // Level returns a controller because CamSettings is not null. Its settings feed the second
        // camera zone and the finish line.
        CameraController cam = Level(Map.Zone.RustValley);
        // The spawns are at x -20, -18, -16 and -14, all left of the first sign.
        SpawnPoints(-20f, 2f);
        for (int i = 0; i < 6; i++)
        {
            var sign = Make<TutorialSign>("Sign" + i);
            // The signs are at x -15, -8, -1, 6, 13 and 20, each with a 6 by 8 trigger.
            sign.transform.position = new Vector3(-15f + 7f * i, 4f, 0f);
            sign.id = i;
            Anim(sign.gameObject);
            sign.sign = Anim(Obj("Sign", sign.transform));
            sign.render = Make<MeshRenderer>("Video", sign.transform);
            Add<UnityEngine.Video.VideoPlayer>(sign.render.gameObject);
            Make<TextMeshPro>("Text", sign.transform);
            sign.prompts = new[] { Prompt("Prompt", sign.transform, InputPrompt.Prompt.BottomButton) };
            var area = Add<BoxCollider2D>(sign.gameObject);
            area.isTrigger = true;
            area.size = new Vector2(6f, 8f);
        }
        // the camera (which zones move only while it frames one tank) holds its height over the double jump (sign 3)
        // and looks ahead; the next zone, over the flip, frames the tank as the camera's settings do
        for (int i = 0; i < 2; i++)
        {
            var zone = Make<CameraZone>("CameraZone" + i);
            // Zone 0 is at x 6 and covers 2.5 to 9.5, around sign 3. Zone 1 is at x 13, around
            // sign 4.
            zone.transform.position = new Vector3(6f + 7f * i, 4f, 0f);
            var area = Add<BoxCollider2D>(zone.gameObject);
            area.isTrigger = true;
            area.size = new Vector2(7f, 20f);
            zone.lockY = i == 0;
            if (zone.lockY) zone.lockedPosition = new Vector3(0f, 10f, 0f);
            // Zone 1 uses the camera settings' singlePlayerOffset of (0, 2, -14).
            zone.offset = zone.lockY ? new Vector3(3f, 0f, -14f) : cam.settings.singlePlayerOffset;
        }
        // the shoot section (sign 1): its two targets, broken, raise the gate before the next sign
        var targets = Make<TargetSystem>("TargetSystem");
        for (int i = 0; i < 2; i++)
        {
            var target = Make<Target>("Target" + i);
            // The two targets are at x -8 and -6, at y 8, over sign 1 at x -8.
            target.transform.position = new Vector3(-8f + 2f * i, 8f, 0f);
            Add<CircleCollider2D>(target.gameObject).radius = 0.5f;
            // targets.targets is a list that Add's defaults made when it was null.
            targets.targets.Add(target.gameObject);
        }
        // The 1 by 6 gate at x -4.5 spans y 0 to 6, between sign 1 at x -8 and sign 2 at x -1.
        BoxCollider2D door = Ground("Gate", new Vector2(-4.5f, 3f), new Vector2(1f, 6f));
        door.gameObject.layer = LayerMask.NameToLayer("TerrainNoTexture");
        var gate = Add<TargetGate>(door.gameObject);
        gate.raiseHeight = 6f;
        gate.speed = 4f;
        targets.trigger = gate;
        var finish = Make<FinishLine>("FinishLine");
        // The finish line is at x 27, past the last sign at x 20.
        finish.transform.position = new Vector3(27f, 2f, 0f);
        finish.cam = cam;
        finish.endDelay = 1f;
        var line = Add<BoxCollider2D>(finish.gameObject);
        line.isTrigger = true;
        line.size = new Vector2(2f, 10f);
    }

    /// <summary>A target map: the level, a pit (a hazard), the run's clock and end panel, and the targets
    /// in a row above the ground.</summary>
    public static void BuildTargetMap()
    {
        // BuildArena comes first. It builds the level, the four spawns and the blast zone's edges.
        BuildArena();
        var pit = new GameObject("Pit") { tag = "Hazard" };
        // The pit is a default 1 by 1 trigger tagged Hazard at x 40, outside the terrain's side
        // bound at x 30.
        pit.transform.position = new Vector3(40f, -10f, 0f);
        pit.AddComponent<BoxCollider2D>().isTrigger = true;
        // The manager is built inactive and activated only after Parts.
        var go = Obj("TargetManager", null, false);
        var tm = Add<TargetManager>(go);
        tm.activePos = Vector3.zero;
        tm.hiddenPos = new Vector3(0f, -1200f, 0f);
        tm.timeScale = 1f;
        // The four medal colours follow the order of the maps' medal times.
        tm.medalColors = new[] { new Color(0.8f, 0.5f, 0.2f), Color.gray, Color.yellow, new Color(0f, 1f, 1f) };
        tm.medals = new Image[4];
        tm.targetUI = Obj("TargetIcons", go.transform).transform;
        // There is one icon per target, six in all.
        for (int i = 0; i < TargetsPerMap; i++) Obj("Icon" + i, tm.targetUI);
        tm.endPanel = Obj("EndPanel", go.transform);
        for (int i = 0; i < 4; i++) tm.medals[i] = Img("Medal" + i, tm.endPanel.transform);
        // The leaderboard starts inactive under the end panel.
        tm.leaderboardCanvas = Board(Obj("LeaderboardCanvas", tm.endPanel.transform, false).transform);
        // There is one icon prefab per character, six in all.
        tm.playerIcons = new GameObject[characters.Length];
        for (int i = 0; i < tm.playerIcons.Length; i++)
        {
            tm.playerIcons[i] = EngineHost.CreatePrefab("PlayerIcon" + i);
            tm.playerIcons[i].AddComponent<RectTransform>();
        }
        Parts(tm);
        go.SetActive(true);
        for (int i = 0; i < TargetsPerMap; i++)
        {
            var t = Make<TargetModeTarget>("Target" + i);
            // The targets are at x -15, -9, -3, 3, 9 and 15, at y 12.
            t.transform.position = new Vector3(-15f + 6f * i, 12f, 0f);
            t.gameObject.AddComponent<CircleCollider2D>().radius = 1f;
        }
    }

    /// <summary>A map of the playlists: the level, with four spawn points.</summary>
    public static void BuildArena()
    {
        // UnityEngine.Object's bool conversion is false for null or destroyed objects, so with no
        // current playlist the level uses RustValley.
        Level(GameManager.currentPlaylist ? GameManager.currentPlaylist.GetCurrentLevel().zone : Map.Zone.RustValley);
        // The spawns are at x -18, -6, 6 and 18.
        SpawnPoints(-18f, 12f);
        // the blast zone's edges on the terrain bounds (the zone sets the bounds from them)
        TerrainManager tm = UnityEngine.Object.FindObjectOfType<TerrainManager>();
        // This finds the objects Level just made. The edges xMin to yMax are children that Parts
        // created.
        BlastZone zone = UnityEngine.Object.FindObjectOfType<BlastZone>();
        // Each edge is set from the bounds plus the buffer. For example, with a buffer of 5, xMin
        // goes to -35, xMax to 35, yMin to -15 and yMax to 30.
        zone.xMin.transform.position = new Vector3(tm.xMin - zone.buffer, 0f, 0f);
        zone.xMax.transform.position = new Vector3(tm.xMax + zone.buffer, 0f, 0f);
        zone.yMin.transform.position = new Vector3(0f, tm.yMin - zone.buffer, 0f);
        zone.yMax.transform.position = new Vector3(0f, tm.yMax + zone.buffer, 0f);
    }

    /// <summary>Four spawn points in a row above the ground, the first at x0.</summary>
    public static void SpawnPoints(float x0, float spacing)
    {
        for (int i = 0; i < 4; i++)
        {
            var spawn = Make<PlayerSpawnScript>("PlayerSpawn" + i);
            spawn.tag = "PlayerSpawn";
            spawn.transform.position = new Vector3(x0 + spacing * i, 8f, 0f);
            Add<SpriteRenderer>(spawn.gameObject);
            spawn.num = i;
            // num and priority both equal the spawn's index.
            spawn.priority = i;
            // Teams alternate 0, 1, 0, 1.
            spawn.team = i % 2;
            spawn.twoPlayerAllowed = spawn.threePlayerAllowed = spawn.fourPlayerAllowed = true;
            // The first two spawns face right and the last two face left.
            spawn.direction = i < 2 ? PlayerSpawnScript.Dir.Right : PlayerSpawnScript.Dir.Left;
            spawn.playerPrefab = tankPrefab;
        }
    }

    /// <summary>What every level holds: the managers, a tracking camera, the input reader, the terrain
    /// (its bounds and look) and the ground the tanks stand on.</summary>
    public static CameraController Level(Map.Zone zone)
    {
        Managers();
        CameraController cam = Camera("Main Camera", CamSettings(false));
        Make<UIControls>("UIControls");
        var tm = Make<TerrainManager>("TerrainManager");
        var look = Asset<TerrainObject>(zone.ToString());
        // The cast subtracts 1 from the zone's value and clamps it. For example, a value of 3
        // gives 2, values 0 and 1 both give 0, and anything above 4 gives 3.
        look.playlist = (TerrainObject.Playlist)Mathf.Clamp((int)zone - 1, 0, 3);
        look.backgroundColor = new Color(0.5f, 0.7f, 0.9f);
        look.color = new Color(0.3f, 0.6f, 0.3f);
        look.grassParticle = Mat("GrassParticle");
        look.petalColors = new[] { Color.red, Color.yellow, Color.blue, Color.magenta, Color.white };
        tm.terrain = look;
        tm.mask = LayerMask.GetMask("Terrain");
        tm.islandmask = LayerMask.GetMask("TerrainIsland");
        // The ground block below spans x -30 to 30, matching these side bounds, and y -12 to 0,
        // down past yMin -10.
        tm.xMin = -30f; tm.xMax = 30f; tm.yMin = -10f; tm.yMax = 25f;
        tm.xBoundsOffset = tm.yBoundsOffset = 2f;
        // This matches the camera's orthographic size of 14.
        tm.referenceSize = 14f;
        // Parts fills BlastZone's empty engine-part fields, including the four edges that
        // BuildArena moves.
        Parts(Make<BlastZone>("BlastZone"));
        // Solid down to the bottom bound and across the side ones, as a level's island is, so nothing
        // spawns under it or past them (a match map's walls stand just outside them).
        Ground("Ground", new Vector2(0f, -6f), new Vector2(60f, 12f));
        return cam;
    }
}

/// <summary>Host side (not a game class): what an animation clip's event does in the engine, the message sent
/// to the object's components once the clip has played for <see cref="time"/> seconds.</summary>
public class ClipEvent : MonoBehaviour
{
    public float time;
    public string message;
    /// <summary>When set, the clip is the state that this animator bool plays: it starts over each time the bool turns on.</summary>
    public string whileBool;
    /// <summary>
    /// elapsed is the time since the clip last started.
    /// </summary>
    float elapsed;
    /// <summary>
    /// sent makes sure the message goes only once per play of the clip.
    /// </summary>
    bool sent;

    void Update()
    {
        // A set whileBool needs an Animator on the same object, looked up every frame. While the
        // bool is off, the count and the latch reset.
        if (!string.IsNullOrEmpty(whileBool) && !GetComponent<Animator>().GetBool(whileBool))
        {
            elapsed = 0f;
            sent = false;
            return;
        }
        elapsed += Time.deltaTime;
        if (!sent && elapsed >= time)
        {
            sent = true;
            // SendMessage calls the named method on every component of this object, so the
            // receiver must sit on the same object.
            SendMessage(message);
        }
    }
}

/// <summary>Host side (not a game class): the menu animation's part, which shows an object on one screen only.</summary>
public class ShownOnScreen : MonoBehaviour
{
    public MainMenuManager.Screens screen;
    public GameObject target;

    void LateUpdate()
    {
        // This runs every LateUpdate, so it overrides any other SetActive on target made earlier
        // in the same frame.
        target.SetActive(MainMenuManager.currentScreen == screen);
    }
}
