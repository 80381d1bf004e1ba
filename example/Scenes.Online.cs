// The online scenes: the online lobby ("LobbyOnline", and the gold room, "GOLDROOM", which holds the same),
// the menu scene's online parts that the online code reads (the room's settings, the outdated prompt).
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static partial class Scenes
{
    public const string OnlineLobby = "LobbyOnline", GoldRoom = "GOLDROOM";

    /// <summary>Registers the online lobby and the gold room; gives the GameManager's gold room helper its look.</summary>
    static void RegisterOnline()
    {
        var gold = gameManagerPrefab.GetComponent<GoldRoomManager>();
        gold.profile = Asset<PostProcessingProfile>("GoldRoom");
        gold.goldRoomParticles = EngineHost.CreatePrefab("GoldRoomParticles");
        Add<ParticleSystem>(gold.goldRoomParticles);
        gold.lobbyAutoStartTime = 10f;
        EngineHost.RegisterScene(OnlineLobby, BuildOnlineLobby);
        EngineHost.RegisterScene(GoldRoom, BuildOnlineLobby);
    }

    /// <summary>The online lobby: the menu scene's lobby room (BuildLobbyRoom), plus the roster screen with the
    /// room's code, the kick menu and the matchmaking boards. No join panel: it would disconnect a client that
    /// joined the room by another path.</summary>
    public static void BuildOnlineLobby()
    {
        BuildLobbyRoom();

        var screen = Make<OnlineLobbyScreen>("OnlineLobbyScreen");
        screen.users = new OnlineScreenName[4];
        for (int i = 0; i < 4; i++)
        {
            var u = Make<OnlineScreenName>("User" + i, screen.transform);
            u.playerName = Make<TextMeshPro>("Name", u.transform);
            u.status = Make<TextMeshPro>("Status", u.transform);
            u.crown = Make<SpriteRenderer>("Crown", u.transform);
            u.flag = Make<SpriteRenderer>("Flag", u.transform);
            u.ping = Make<SpriteRenderer>("Ping", u.transform);
            screen.users[i] = u;
        }
        screen.roomCode = Make<TextMeshPro>("RoomCode", screen.transform);
        screen.pingLevels = new[] { 50, 100, 200 };
        screen.pingSprites = Sprites("Ping", 4);

        // the controls screen's context prompt opens the kick menu (on the lobby screen ContextAction1 is the mods
        // button's hold), whose arrow is held to kick the chosen client
        var controls = Menu<BasicMenu>("ControlsContext", null, MainMenuManager.Screens.controls, MainMenuManager.Screens.controls);
        controls.contextAction = true;
        controls.contextScreen = MainMenuManager.Screens.kickMenu;
        var kick = Menu<KickMenu>("KickMenu", null, MainMenuManager.Screens.kickMenu, MainMenuManager.Screens.lobby);
        kick.options = new MenuOption[3];
        for (int i = 0; i < 3; i++)
        {
            var option = Make<KickOption>("Kick" + i, kick.transform);
            option.text = Label("Name", option.transform);
            kick.options[i] = option;
        }
        Make<KickArrow>("KickArrow", kick.transform).holdTime = 1f;

        // on the modifiers screen of matchmaking: the host's mode and map picker, and the betting board
        var picker = Make<OnlineModeMenu>("OnlineModeMenu");
        picker.panel = Obj("Panel", picker.transform);
        picker.selector = Obj("Selector", picker.transform);
        Add<Selector>(picker.selector).clickSize = 1.2f;
        picker.description = Obj("Description", picker.transform);
        Label("Text", picker.description.transform);
        picker.rows = new[]
        {
            PickerRow(picker.transform, "Modes", Enum.GetValues(typeof(NetworkManager.PlayerMode)).Cast<NetworkManager.PlayerMode>().Select(m => (m, Map.Zone.Random, false))),
            PickerRow(picker.transform, "Maps", new[] { Map.Zone.Random, Map.Zone.RustValley, Map.Zone.Dreamland }.Select(z => (NetworkManager.PlayerMode.Random, z, true))),
        };
        var board = Make<CrapsBoardMenu>("CrapsBoard");
        board.panel = Obj("Panel", board.transform);
        board.selector = Obj("Selector", board.transform);
        Add<Selector>(board.selector).clickSize = 1.2f;
        board.categoryLeft = Make<Text>("Left", board.transform).gameObject;
        board.categoryRight = Make<Text>("Right", board.transform).gameObject;
        var row = Make<OptionRow>("Bets", board.transform);
        for (int i = 0; i < 2; i++)
        {
            var bet = Make<CrapshootModOption>("Bet" + i, row.transform);
            Add<Image>(bet.gameObject);
            bet.type = ModManager.Mod.Crates;
            bet.chipText = Make<Text>("Chips", bet.transform);
        }
        board.rows = new[] { row };
    }

    static OptionRow PickerRow(Transform menu, string name, IEnumerable<(NetworkManager.PlayerMode mode, Map.Zone map, bool isMap)> cells)
    {
        var row = Make<OptionRow>(name, menu);
        Transform holder = Obj("Cells", row.transform).transform;
        foreach (var c in cells)
        {
            var o = Add<OnlineModeOption>(Img(c.isMap ? c.map.ToString() : c.mode.ToString(), holder).gameObject);
            o.mode = c.mode;
            o.map = c.map;
            o.mapOption = c.isMap;
            o.selectedColor = Color.yellow;
        }
        return row;
    }

    /// <summary>The room's settings, opened by the online screen's context prompt (it peeks out on that screen):
    /// the password the next hosted room gets.</summary>
    static void MakeLobbySettings()
    {
        var root = Obj("LobbySettings", null, false);
        var menu = Add<LobbySettingsMenu>(root);
        menu.activeScreen = MainMenuManager.Screens.lobbySettings;
        menu.previousScreen = MainMenuManager.Screens.onlineOptions;
        menu.contextScreen = menu.activeScreen;
        menu.pointer = Obj("Pointer", root.transform);
        menu.localPointer = true;
        menu.inactivePos = new Vector3(0f, -1200f, 0f);
        menu.hiddenPos = new Vector3(0f, -500f, 0f);
        menu.errorText = Label("Error", root.transform);
        var set = Option<SetPasswordOption>("SetPassword", root.transform, "SET PASSWORD");
        menu.passwordOption = Field("Password", menu);
        menu.options = new MenuOption[] { set, menu.passwordOption };
        root.SetActive(true);
    }

    /// <summary>The banner that tells of a newer version on the online service (OutdatedPrompt shows it).</summary>
    static void MakeOutdatedPrompt()
    {
        var prompt = Make<OutdatedPrompt>("OutdatedPrompt");
        prompt.obj = Obj("Banner", prompt.transform, false);
        Label("Text", prompt.obj.transform, "A NEW VERSION IS OUT: PLEASE UPDATE");
    }
}
