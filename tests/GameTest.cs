using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Base of the tests that run the game: a fresh engine world, a fresh GAME_DATA folder and no save
    /// loaded, as at a new start of the game.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataFolder;
        readonly TextWriter console = Console.Out;
        /// <summary>What the game printed during the test (the engine writes logs and exceptions to the console).</summary>
        protected readonly StringWriter log = new StringWriter();

        protected GameTest()
        {
            Console.SetOut(log);
            EngineHost.Reset();
            dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("GAME_DATA", dataFolder);
            SaveData.current = null;
            ResetStatics();
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
            SaveData.current = null;
            ResetStatics();
            try { Directory.Delete(dataFolder, true); } catch (IOException) { }
            Console.SetOut(console);
        }

        /// <summary>The game's own statics as a new process has them (a load or a search may still be running when a
        /// test ends; the engine's frame count starts again at 0, so a rebind's frame must not match it).</summary>
        protected static void ResetStatics()
        {
            const BindingFlags Hidden = BindingFlags.Static | BindingFlags.NonPublic;
            SceneLoader.loading = false;
            GameManager.quitting = false;
            GameManager.queuedExp = 0;
            GameManager.currentPlaylist = null;
            GameManager.roundLengthOverride = 0;
            foreach (string e in new[] { "OnLevelInitialized", "OnDataSpawned", "OnRoundStarted", "OnClientsConnected" })
                typeof(EventManager).GetField(e, Hidden).SetValue(null, null);
            typeof(ModManager).GetField("mods", Hidden).SetValue(null, null);
            ModManager.SetGameMode(ModManager.GameMode.Headhunter);
            MutatorMenu.modsTweaked = false;
            ItemCrate.crateList.Clear();
            MinePhysicsObject.mines.Clear();
            Player.squanchCorpses.Clear();
            TeamManager.captains = new PlayerData[2];
            MainMenuManager.initialized = false;
            MainMenuManager.currentScreen = MainMenuManager.startingScreen = MainMenuManager.Screens.title;
            ExpMenu.LevellingUp = false;
            JoinLobbyMenu.instance = null;
            LobbyManager.instance = null;
            LobbyPanel.previousDifficulty = 1;
            MapSelector.savedSelection = 0;
            // the single-player tank already picked (Nalani), so a run's tank is known; a test clears changed for a first visit's pick
            SinglePlayerPanel.singlePlayerChar = 0;
            SinglePlayerPanel.changed = true;
            typeof(BreakTheTargetsMenu).GetField("lastSelection", Hidden).SetValue(null, 0);
            BasicMenu.optionsDirty = false;
            PickPlayerOption.playerID = PickPlayerOption.layoutID = 0;
            Shader.globalMaximumLOD = int.MaxValue;
            LocalizedText.currentLanguageIndex = 0;
            ShakeManager.shakeEnabled = true;
            Player.rumblerEnabled = false;
            InputPoller.mapper.Stop();
            typeof(InputPoller).GetField("lastMappedFrame", Hidden).SetValue(null, -1);
            AchievementManager.disableAchievements = false;
            SteamManager.steamActive = false;
            foreach (string f in new[] { "ID", "name" })
                typeof(GameSparksManager).GetField(f, Hidden).SetValue(null, "");
            NetworkManager.clientList = null;
            NetworkManager.roomOptions = null;
            NetworkManager.currentMode = NetworkManager.Mode.None;
            NetworkManager.status = NetworkManager.Status.Disconnected;
            NetworkManager.selectedPlayerMode = NetworkManager.currentPlayerMode = NetworkManager.PlayerMode.Random;
            NetworkManager.preferredMap = Map.Zone.Random;
            NetworkManager.password = null;
            NetworkManager.connecting = NetworkManager.searching = NetworkManager.acceptingRandoms = false;
            NetworkManager.regionReset = NetworkManager.homeRegionAssigned = false;
            NetworkManager.numClients = 0;
            foreach (string f in new[] { "backupRegions", "currentBackupRegions" })
                typeof(NetworkManager).GetField(f, Hidden).SetValue(null, null);
        }

        /// <summary>Runs n engine frames of dt seconds.</summary>
        protected static void Frames(int n, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++) EngineHost.RunFrame(dt);
        }
    }
}
