using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The local lobby, the modifiers and the map select, run from the menu
    /// scene of the start with pads pressed through the Rewired stand-in.
    /// </summary>
    public class LobbyJobsTests : GameTest
    {
        public LobbyJobsTests()
        {
            LobbyWorld.Register();
        }

        [Fact]
        public void PlayersDropInPickCharactersAndLockInWhileACpuJoinsAndOneDropsOut()
        {
            LobbyManager lobby = LobbyWorld.Open();
            LobbyPanel a = lobby.panels[0], b = lobby.panels[1], c = lobby.panels[2];

            // two pads drop in, each on the next panel with its own character
            LobbyWorld.Tap(2, "DropIn");
            LobbyWorld.Tap(3, "DropIn");
            Assert.True(a.assigned && b.assigned);
            Assert.Equal(2, GameManager.instance.activePlayers.Count);
            Frames(10);

            // b steps left onto a's character: it is skipped, to the locked one, which cannot be locked in
            Assert.Equal(a.charNum + 1, b.charNum);
            LobbyWorld.Tap(3, "MoveHorizontal", -1f);
            Frames(30);
            Assert.Equal(4, b.charNum);
            Assert.Equal("Locked!", b.playerName.text);
            LobbyWorld.Tap(3, "DropIn");
            Assert.Null(b.player);
            LobbyWorld.Tap(3, "MoveHorizontal", -1f);
            Frames(30);
            Assert.Equal("WAGNER", b.playerName.text);

            // a third pad joins as a CPU one step harder than the last, and locks in: a bot tank spawns
            LobbyWorld.Tap(4, "DropIn");
            Frames(10);
            Assert.True(c.assigned);
            LobbyWorld.Tap(4, "ContextAction4");
            Frames(5);
            LobbyWorld.Tap(4, "MoveVertical");
            Frames(30);
            Assert.Equal("CPU ROHAN", c.playerName.text);
            Assert.Equal("2", c.difficultyNum.text);
            LobbyWorld.Tap(4, "DropIn");
            Frames(10);
            Assert.NotNull(c.player);
            Assert.True(c.data.bot);
            Assert.Equal(2, c.data.botDifficulty);
            Assert.IsType<TANKS.PlayerControlsBot>(c.data.controls);
            Assert.Equal("CPU", c.readyText.GetComponent<TextMeshProUGUI>().text);

            // a locks in: its tank stands on its panel's spawn point; b still picks, so the lobby waits
            LobbyWorld.Tap(2, "DropIn");
            Frames(10);
            Player aTank = a.player.GetComponent<Player>();
            Assert.Same(a.data, aTank.data);
            Assert.Equal(a.spawnPoint.position.x, aTank.transform.position.x, 2);
            Assert.True(a.readyText.activeSelf);
            Assert.False(lobby.Ready());
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);

            // a holds Cancel past the drop-out time: the tank goes and the panel is free again
            InputHost.Press(2, "Cancel");
            Frames(70);
            InputHost.Release(2, "Cancel");
            Frames(30);
            Assert.False(a.assigned);
            Assert.True(aTank == null);
            Assert.True(a.dropInPrompt.gameObject.activeSelf);
            Assert.Equal(2, GameManager.instance.activePlayers.Count);
            Assert.DoesNotContain("Exception:", log.ToString());

            // the pad drops in again on the freed panel, and drops out before locking in
            LobbyWorld.Tap(2, "DropIn");
            Frames(10);
            Assert.True(a.assigned);
            LobbyWorld.Tap(2, "Cancel");
            Assert.False(a.assigned);
            Assert.Equal(2, GameManager.instance.activePlayers.Count);

            // b locks in: everyone left is in, and the map screen opens
            LobbyWorld.Tap(3, "DropIn");
            Frames(5);
            Assert.NotNull(b.player);
            Assert.Equal(MainMenuManager.Screens.maps, MainMenuManager.currentScreen);
        }

        [Fact]
        public void ABotFreesItsPadAndALostPadDropsOnlyItsHuman()
        {
            LobbyManager lobby = LobbyWorld.Open();
            LobbyPanel bot = lobby.panels[0], human = lobby.panels[1];
            LobbyWorld.Tap(4, "DropIn");
            Frames(10);
            LobbyWorld.Tap(4, "ContextAction4");
            LobbyWorld.Tap(4, "DropIn");
            Frames(10);
            Assert.True(bot.data.bot);

            // the bot's pad is free again: it drops in a player of its own, who owns the bot
            LobbyWorld.Tap(4, "DropIn");
            Assert.True(human.assigned);
            Assert.False(human.data.bot);
            Assert.Same(human.data, bot.data.owner);

            // the other panels fill up; a fifth pad finds none free
            LobbyWorld.Tap(5, "DropIn");
            LobbyWorld.Tap(6, "DropIn");
            LobbyWorld.Tap(7, "DropIn");
            Assert.True(lobby.panels.All(p => p.assigned));
            Assert.Equal(4, GameManager.instance.activePlayers.Count);
            Assert.False(GameManager.ControllerInUse(ReInput.players.GetPlayer(7)));

            // the shared pad is unplugged: its human goes after the grace frames, the bot stays
            InputHost.RemoveJoystick(ReInput.players.GetPlayer(4).controllers.Joysticks[0]);
            Frames(20);
            Assert.False(human.assigned);
            Assert.True(bot.assigned);
            Assert.NotNull(bot.player);

            // back in the lobby from a match, the CPU takes a panel again as a CPU of its difficulty, its tank spawned
            PlayerData cpu = bot.data;
            int character = bot.charNum;
            GameManager.instance.ReturnToLobby();
            for (int i = 0; i < 300 && (LobbyManager.instance == lobby || LobbyManager.instance == null); i++) EngineHost.RunFrame();
            Frames(10);
            LobbyPanel again = LobbyManager.instance.panels[0];
            Assert.Same(cpu, again.data);
            Assert.True(again.assigned && again.botMode);
            Assert.Equal(character, again.charNum);
            Assert.Equal(cpu.botDifficulty, again.botDifficulty);
            Assert.Same(cpu, again.player.GetComponent<Player>().data);
            Assert.IsType<TANKS.PlayerControlsBot>(cpu.controls);
        }
    }

    /// <summary>The modifiers: the menu opened from the lobby's hold button, what ModManager's rules read.</summary>
    public class MutatorJobTests : GameTest
    {
        public MutatorJobTests()
        {
            LobbyWorld.Register();
        }

        [Fact]
        public void ModsAndModeSetInTheMutatorMenuAreWhatTheRulesReadAndAPresetLoadsBack()
        {
            LobbyManager lobby = LobbyWorld.Open();
            LobbyWorld.Tap(2, "DropIn");
            Frames(10);
            LobbyWorld.Tap(2, "DropIn");
            Frames(10);
            Player tank = lobby.panels[0].player.GetComponent<Player>();
            Assert.NotEqual(ModManager.instance.fastReload, LobbyWorld.ReloadTime(tank));

            // the lobby's hold button: a second of the mods button opens the menu
            InputHost.Press(2, "ContextAction1");
            Frames(30);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Frames(35);
            InputHost.Release(2, "ContextAction1");
            Assert.Equal(MainMenuManager.Screens.mutators, MainMenuManager.currentScreen);
            Frames(30);
            MutatorMenu menu = MutatorMenu.instance;
            Assert.True(menu.isActive);

            // reload row: slow, normal, fast; fast takes the place of normal
            LobbyWorld.Tap(2, "UIVertical");
            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "Confirm");
            Assert.True(ModManager.ModActive(ModManager.Mod.FastReload));
            Assert.False(ModManager.ModActive(ModManager.Mod.NormalReload));

            // crates row (the cursor keeps its column): high crates; the jetpack is locked below level 5
            LobbyWorld.Tap(2, "UIVertical");
            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "Confirm");
            Assert.True(ModManager.ModActive(ModManager.Mod.HighCrates));
            Assert.False(ModManager.ModActive(ModManager.Mod.MediumCrates));
            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "Confirm");
            Frames(2);
            Assert.False(ModManager.ModActive(ModManager.Mod.Jetpack));
            Assert.Contains("5", menu.description.GetComponent<TextMeshProUGUI>().text);

            // blitz row (down past the mods' rows): deathmatch on, its lives arrows show; one more life
            for (int row = 2; row < menu.rows.Length - 3; row++) LobbyWorld.Tap(2, "UIVertical");
            LobbyWorld.Tap(2, "Confirm");
            Frames(2);
            Assert.Equal(ModManager.GameMode.Deathmatch, ModManager.GetCurrentMode());
            int stocks = GameManager.instance.deathmatchStocks;
            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "Confirm");
            Assert.Equal(stocks + 1, GameManager.instance.deathmatchStocks);

            // save slot 1, change the reload back, load slot 1
            LobbyWorld.Tap(2, "UIVertical");
            LobbyWorld.Tap(2, "UIHorizontal", -1f);
            LobbyWorld.Tap(2, "ContextAction4");
            ModManager.SetMutator(ModManager.Mod.FastReload, false);
            ModManager.SetMutator(ModManager.Mod.NormalReload, true);
            ModManager.SetGameMode(ModManager.GameMode.Headhunter);
            LobbyWorld.Tap(2, "Confirm");
            Assert.True(ModManager.ModActive(ModManager.Mod.FastReload));
            Assert.Equal(ModManager.GameMode.Deathmatch, ModManager.GetCurrentMode());
            // an empty slot loads nothing
            LobbyWorld.Tap(2, "UIHorizontal", -1f);
            LobbyWorld.Tap(2, "Confirm");
            Assert.Equal(ModManager.GameMode.Deathmatch, ModManager.GetCurrentMode());

            // closing applies the mods to the tank, keeps the preset, and back in the lobby
            LobbyWorld.Tap(2, "Cancel");
            Frames(5);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Assert.Equal(ModManager.instance.fastReload, LobbyWorld.ReloadTime(tank));
            float crateTime = ModManager.instance.GetCrateSpawnTime(false);
            Assert.InRange(crateTime, ModManager.instance.highCrateSpawnTimeMin, ModManager.instance.highCrateSpawnTimeMax);
            SaveData.Reset();
            Assert.True(SaveLoad.Load());
            Assert.True(ModManager.instance.HasMods(1));
            Assert.False(ModManager.instance.HasMods(0));
        }

        [Fact]
        public void ALonePlayerGetsSurvivorUntilTheHostChoosesAndBlitzGivesTheModeBack()
        {
            LobbyManager lobby = LobbyWorld.Open();
            LobbyWorld.Tap(2, "DropIn");
            Assert.Equal(ModManager.GameMode.Survivor, ModManager.GetCurrentMode());

            // the host picks headhunter for a lone player: the lobby keeps it
            LobbyWorld.OpenMutators(2);
            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "Confirm");
            Assert.Equal(ModManager.GameMode.Headhunter, ModManager.GetCurrentMode());

            // deathmatch on: its rounds; the lives arrows wrap, down from one to the most lives
            LobbyWorld.Tap(2, "UIVertical", -1f);
            LobbyWorld.Tap(2, "UIVertical", -1f);
            LobbyWorld.Tap(2, "UIVertical", -1f);
            LobbyWorld.Tap(2, "Confirm");
            Assert.Equal(ModManager.GameMode.Deathmatch, ModManager.GetCurrentMode());
            Assert.Equal(GameManager.instance.deathmatchRounds, GameManager.roundLengthOverride);
            LobbyWorld.Tap(2, "UIHorizontal");
            GameManager.instance.deathmatchStocks = 1;
            LobbyWorld.Tap(2, "Confirm");
            Assert.Equal(5, GameManager.instance.deathmatchStocks);
            Assert.Equal("5", GameObject.Find("BlitzDisplay").GetComponentInChildren<TextMeshProUGUI>().text);

            // deathmatch off gives back the mode it replaced
            LobbyWorld.Tap(2, "UIHorizontal", -1f);
            LobbyWorld.Tap(2, "Confirm");
            Assert.Equal(ModManager.GameMode.Headhunter, ModManager.GetCurrentMode());
            Assert.Equal(0, GameManager.roundLengthOverride);
            LobbyWorld.Tap(2, "Cancel");
            Frames(5);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Assert.Equal(ModManager.GameMode.Headhunter, ModManager.GetCurrentMode());

            // team attack on: a pad that drops in after it plays on the other team
            LobbyWorld.OpenMutators(2);
            LobbyWorld.MoveTo(2, MutatorMenu.instance.rows[0].options.OfType<GameModeOption>().First(o => o.mode == ModManager.GameMode.TeamAttack));
            LobbyWorld.Tap(2, "Confirm");
            LobbyWorld.Tap(2, "Cancel");
            LobbyWorld.Tap(3, "DropIn");
            Assert.Equal(new[] { 0, 1 }, GameManager.instance.activePlayers.Select(d => d.team));
        }

        [Fact]
        public void APresetSetsExactlyItsModsAndRandomKeepsOnePerGroupAndLeavesTheLockedOne()
        {
            LobbyWorld.Open();
            LobbyWorld.Tap(2, "DropIn");
            LobbyWorld.OpenMutators(2);
            LobbyWorld.Tap(2, "UIVertical", -1f);
            LobbyWorld.Tap(2, "Confirm");
            Assert.Equal(ModManager.GameMode.Survivor, ModManager.GetCurrentMode());
            Assert.True(ModManager.ModActive(ModManager.Mod.Jetpack));
            Assert.True(ModManager.ModActive(ModManager.Mod.FastReload));
            Assert.False(ModManager.ModActive(ModManager.Mod.NormalReload));
            Assert.False(ModManager.ModActive(ModManager.Mod.Crates));
            Assert.True(ModManager.ModActive(ModManager.Mod.MediumCrates));

            // closed as it is, the preset is recognised; one mod more and it is not
            LobbyWorld.Tap(2, "Cancel");
            Assert.True(ModManager.PlayingAstronauts());
            LobbyWorld.OpenMutators(2);
            LobbyWorld.Tap(2, "UIVertical");
            LobbyWorld.Tap(2, "UIVertical");
            LobbyWorld.Tap(2, "UIVertical");
            LobbyWorld.Tap(2, "Confirm");
            Assert.True(ModManager.ModActive(ModManager.Mod.Crates));
            LobbyWorld.Tap(2, "Cancel");
            Assert.Equal(-1, ModManager.presetIndex);

            // random: each group keeps exactly one; the locked jetpack is left as the preset set it
            LobbyWorld.OpenMutators(2);
            LobbyWorld.Tap(2, "UIVertical", -1f);
            LobbyWorld.Tap(2, "UIVertical", -1f);
            LobbyWorld.Tap(2, "UIVertical", -1f);
            LobbyWorld.Tap(2, "UIHorizontal");
            GameManager.instance.random = new System.Random(1);
            for (int i = 0; i < 6; i++)
            {
                LobbyWorld.Tap(2, "Confirm");
                Assert.Single(new[] { ModManager.Mod.SlowReload, ModManager.Mod.NormalReload, ModManager.Mod.FastReload }, ModManager.ModActive);
                Assert.Single(new[] { ModManager.Mod.LowCrates, ModManager.Mod.MediumCrates, ModManager.Mod.HighCrates }, ModManager.ModActive);
                Assert.True(ModManager.ModActive(ModManager.Mod.Jetpack));
            }
        }
    }

    /// <summary>The map select: browse, launch, random map, the map grid and the playlist's order.</summary>
    public class MapSelectJobTests : GameTest
    {
        public MapSelectJobTests()
        {
            LobbyWorld.Register();
        }

        [Fact]
        public void APlaylistLaunchesItsFirstEnabledMapAndTheMapSwitchedOffStaysOff()
        {
            LobbyManager lobby = LobbyWorld.Open();
            LobbyWorld.LockIn(2, 3);
            Assert.Equal(MainMenuManager.Screens.maps, MainMenuManager.currentScreen);
            Frames(60);
            MapSelector selector = MapSelector.instance;
            Assert.True(selector.active);
            Assert.Equal("RUSTVALLEY", selector.playlistName.text);

            // browse to the next playlist and back; a Confirm while the diorama still slides is not taken
            LobbyWorld.Tap(2, "UIHorizontal");
            Assert.Equal("DREAMLAND", selector.playlistName.text);
            Frames(60);
            LobbyWorld.Tap(3, "UIHorizontal", -1f);
            Frames(6);
            Assert.True(selector.lerping);
            LobbyWorld.Tap(3, "Confirm");
            Assert.False(selector.starting);
            Assert.Equal("RUSTVALLEY", selector.playlistName.text);
            Frames(60);

            // the map grid: the first map of the playlist is switched off
            LobbyWorld.Tap(2, "ContextAction1");
            Assert.Equal(MainMenuManager.Screens.mapOptions, MainMenuManager.currentScreen);
            Frames(5);
            MapOption first = UnityEngine.Object.FindObjectOfType<MapOptionsMenu>().GetComponentsInChildren<MapOption>()[0];
            LobbyWorld.Tap(2, "Confirm");
            Assert.False(first.isEnabled);
            Assert.False(SaveData.mapStatuses[0, 0].enabled);
            Assert.Equal(Color.gray, first.GetComponent<Image>().color);
            LobbyWorld.Tap(2, "Cancel");
            Assert.Equal(MainMenuManager.Screens.maps, MainMenuManager.currentScreen);
            // leaving the grid after the change saves it, so a game quit here keeps the map off
            Assert.Contains("map 0 0 0 0", System.IO.File.ReadAllText(SaveLoad.GetPath()));
            Frames(10);

            // launched, the playlist plays its first map still on
            LobbyWorld.Tap(2, "Confirm");
            Frames(10);
            Assert.Same(Scenes.playlists[0], GameManager.currentPlaylist);
            Assert.Equal("RustValley_2", SceneManager.GetActiveScene().name);

            // back from the map, the choice is saved
            Frames(60);
            GUIManager.instance.pauseMenu.GetComponentInChildren<LobbyOption>(true).Activate();
            Frames(10);
            Assert.Equal(Scenes.Lobby, SceneManager.GetActiveScene().name);
            SaveData.Reset();
            Assert.True(SaveLoad.Load());
            Assert.False(SaveData.mapStatuses[0, 0].enabled);
            Assert.True(SaveData.mapStatuses[0, 1].enabled);
        }

        [Fact]
        public void ARandomMapIsDrawnOnlyAmongTheOpenPlaylists()
        {
            // a medley after a playlist still locked at level 5: two of three are open
            Playlist locked = Scenes.playlists[1];
            locked.unlockedAtLevel = 5;
            Playlist medley = Scenes.Asset<Playlist>("Medley");
            medley.listName = "Medley";
            medley.medley = true;
            medley.num = 2;
            medley.maps.AddRange(Scenes.maps);
            Scenes.playlists = new[] { Scenes.playlists[0], locked, medley };
            Scenes.gameManagerPrefab.GetComponent<GameManager>().playlists = Scenes.playlists;

            LobbyWorld.Open();
            LobbyWorld.LockIn(2, 3);
            Frames(60);
            MapSelector selector = MapSelector.instance;

            // a step onto the locked playlist is refused
            LobbyWorld.Tap(2, "UIHorizontal");
            Assert.Equal(0, selector.selection);
            Assert.Equal("RUSTVALLEY", selector.playlistName.text);

            // the second of the two open ones is drawn: the medley plays
            int seed = Enumerable.Range(0, 100).First(n => new System.Random(n).Next(0, 2) == 1);
            GameManager.instance.random = new System.Random(seed);
            LobbyWorld.Tap(2, "ContextAction2");
            Frames(150);
            Assert.Same(medley, GameManager.currentPlaylist);
            Assert.StartsWith("RustValley_", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheGridSwitchesAllButTheFocusedMapOffAndOnAgain()
        {
            LobbyWorld.Open();
            LobbyWorld.LockIn(2, 3);
            Frames(60);
            LobbyWorld.Tap(2, "ContextAction1");
            Frames(5);
            MapOptionsMenu grid = UnityEngine.Object.FindObjectOfType<MapOptionsMenu>();
            MapOption[] tiles = grid.GetComponentsInChildren<MapOption>();
            Assert.Equal(2, tiles.Length);

            LobbyWorld.Tap(2, "UIHorizontal");
            LobbyWorld.Tap(2, "ContextAction4");
            Assert.False(tiles[0].isEnabled);
            Assert.True(tiles[1].isEnabled);
            Assert.False(SaveData.mapStatuses[0, 0].enabled);
            LobbyWorld.Tap(2, "UIHorizontal", -1f);
            Assert.Equal("RustValley 1", grid.name.text);
            Assert.Equal(0.5f, grid.name.color.a);

            // on the switched-off map: it is the one left on; once more, and all are on
            LobbyWorld.Tap(2, "ContextAction4");
            Assert.True(tiles[0].isEnabled);
            Assert.False(tiles[1].isEnabled);
            LobbyWorld.Tap(2, "ContextAction4");
            Assert.True(tiles[0].isEnabled && tiles[1].isEnabled);
            Assert.True(SaveData.mapStatuses[0, 1].enabled);
        }
    }

    /// <summary>The menu scene of the start with what the lobby, mutator and map jobs read beyond it.</summary>
    static class LobbyWorld
    {
        public static void Register()
        {
            // a new launch of the game: the game's statics as they start, the lobby as the screen to return to
            MainMenuManager.initialized = true;
            MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
            MainMenuManager.currentScreen = MainMenuManager.Screens.title;
            ModManager.SetModDict(new Dictionary<ModManager.Mod, bool>());

            Scenes.RegisterAll();
        }

        /// <summary>Loads the save and the menu scene, back at the lobby screen.</summary>
        public static LobbyManager Open()
        {
            Assert.True(SaveLoad.Load());
            SceneManager.LoadScene(Scenes.Lobby);
            for (int i = 0; i < 5; i++) EngineHost.RunFrame();
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            return LobbyManager.instance;
        }

        /// <summary>Pads drop in on the next panels and lock in with the characters they are given.</summary>
        public static void LockIn(params int[] pads)
        {
            foreach (int pad in pads) Tap(pad, "DropIn");
            EngineHost.RunFrame();
            for (int i = 0; i < 10; i++) EngineHost.RunFrame();
            foreach (int pad in pads) Tap(pad, "DropIn");
            for (int i = 0; i < 5; i++) EngineHost.RunFrame();
        }

        /// <summary>A pad holds the mods button past its second (longer in slow motion); the modifiers menu opens and takes input.</summary>
        public static void OpenMutators(int pad)
        {
            InputHost.Press(pad, "ContextAction1");
            for (int i = 0; i < 90; i++) EngineHost.RunFrame();
            InputHost.Release(pad, "ContextAction1");
            for (int i = 0; i < 30; i++) EngineHost.RunFrame();
            Assert.True(MutatorMenu.instance.isActive);
        }

        /// <summary>A pad moves the modifiers menu's cursor down to the option's row, then along it to the option.</summary>
        public static void MoveTo(int pad, MenuOption option)
        {
            MutatorMenu menu = MutatorMenu.instance;
            int row = Array.FindIndex(menu.rows, r => r.options.Contains(option));
            FieldInfo selectionY = typeof(MutatorMenu).GetField("selectionY", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < menu.rows.Length && (int)selectionY.GetValue(menu) != row; i++) Tap(pad, "UIVertical");
            for (int i = 0; i < 20 && menu.GetSelection() != option; i++) Tap(pad, "UIHorizontal");
        }

        /// <summary>The seconds a tank takes to reload a shell.</summary>
        public static float ReloadTime(Player tank)
        {
            return (float)typeof(Player).GetField("reloadTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(tank);
        }

        /// <summary>Taps an action on a Rewired player (giving it a pad first if it has none) and runs the frame
        /// it is down in and the one it is let go in.</summary>
        public static void Tap(int player, string action, float value = 1f)
        {
            if (player >= 2 && ReInput.players.GetPlayer(player).controllers.Joysticks.Count == 0) InputHost.AddJoystick(player);
            InputHost.Tap(player, action, value);
            EngineHost.RunFrame();
            EngineHost.RunFrame();
        }
    }
}
