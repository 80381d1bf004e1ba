/*
 * Builds playlists of map assets in code and checks, against the save's enable tables, which map
 * NextLevel picks, how SetCurrentLevel and Scramble change that order, which scene End loads,
 * IsLocked's level check and Medal.Qualified. Each map's scene is registered with EngineHost as an
 * empty scene, so a pick can be checked by the name of the scene that became active. The tests
 * edit enable flags, mods or the player's level on the state left by SaveLoad.NewFile in the
 * constructor, then call NextLevel or the rule under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Rules carried by the game's data assets: a playlist plays its enabled maps in
    /// turn and loads each one, scrambling changes only the order, playlists unlock with the
    /// player's level, a medal goes only to players whose stat earns it.
    /// </summary>
    public class DataRulesTests : GameTest
    {
        public DataRulesTests()
        {
            // GameTest's constructor has already run and set SaveData.current to null, so every
            // test here starts from the state this call leaves before it edits flags or the
            // player's level.
            SaveLoad.NewFile();
        }

        /// <summary>A map asset whose scene is registered with the host (an empty scene).</summary>
        static Map NewMap(Map.Zone zone, int number)
        {
            Map map = ScriptableObject.CreateInstance<Map>();
            map.zone = zone;
            map.mapName = zone + " " + number;
            // For RustValley and 2 this gives Assets/Scenes/RustValley_2.unity, and the tests then
            // expect the active scene to be named RustValley_2, the file name without folder or
            // extension.
            map.scenePath = "Assets/Scenes/" + zone + "_" + number + ".unity";
            // Both ban lists start empty, so only the bans a test adds can make NextLevel pass the
            // map over.
            map.bannedMods = new List<ModManager.Mod>();
            map.bannedModes = new List<ModManager.GameMode>();
            EngineHost.RegisterScene(map.scenePath, () => { });
            return map;
        }

        static Playlist NewPlaylist(Map.Zone zone, int count, bool medley = false)
        {
            Playlist playlist = ScriptableObject.CreateInstance<Playlist>();
            playlist.listName = zone.ToString();
            playlist.medley = medley;
            playlist.maps = new List<Map>();
            // Maps are numbered from 1, so maps[i] has scene Zone_(i+1): maps[1] of a RustValley
            // list is RustValley_2.
            for (int i = 1; i <= count; i++)
                playlist.maps.Add(NewMap(zone, i));
            return playlist;
        }

        static string ActiveScene()
        {
            return SceneManager.GetActiveScene().name;
        }

        [Fact]
        public void NextLevelSkipsDisabledAndBannedMapsLoadsEachOneAndStartsOverAfterTheLast()
        {
            Playlist playlist = NewPlaylist(Map.Zone.RustValley, 4);
            // The row is the zone's number less one and the column is the map's place in the
            // playlist, so column 0 turns off maps[0].
            SaveData.mapStatuses[(int)Map.Zone.RustValley - 1, 0].enabled = false; // RustValley_1
            // The mod table is emptied first, so FastReload is the only mutator on when maps[2]
            // bans it.
            ModManager.SetModDict(new Dictionary<ModManager.Mod, bool>());
            ModManager.SetMutator(ModManager.Mod.FastReload, true);
            playlist.maps[2].bannedMods.Add(ModManager.Mod.FastReload);      // RustValley_3

            // maps[0] is disabled and maps[1] is playable, so the first pick is maps[1].
            Map first = playlist.NextLevel();
            Assert.Same(playlist.maps[1], first);
            Assert.Equal("RustValley_2", ActiveScene());

            // From index 1, maps[2] is passed over for its banned mod and maps[3] is taken, which
            // GetCurrentMapIndex then reports as 3.
            Map second = playlist.NextLevel();
            Assert.Same(playlist.maps[3], second);
            Assert.Same(second, playlist.GetCurrentLevel());
            Assert.Equal(3, playlist.GetCurrentMapIndex());
            Assert.Equal("RustValley_4", ActiveScene());

            // The last map is done: the disabled first map is skipped again on the way round.
            Assert.Same(playlist.maps[1], playlist.NextLevel());
            Assert.Equal("RustValley_2", ActiveScene());

            // With no map playable, the next one is played anyway.
            SaveData.mapStatuses[(int)Map.Zone.RustValley - 1, 1].enabled = false;
            SaveData.mapStatuses[(int)Map.Zone.RustValley - 1, 3].enabled = false;
            // maps[0], maps[1] and maps[3] are now disabled and maps[2] is still banned; from
            // index 1 the pick is simply the next place, maps[2].
            Assert.Same(playlist.maps[2], playlist.NextLevel());
            Assert.Equal("RustValley_3", ActiveScene());
        }

        [Fact]
        public void AMedleyReadsTheMedleyTableNotTheMapTable()
        {
            Playlist medley = NewPlaylist(Map.Zone.Tankyo, 3, true);
            SaveData.mapStatuses[(int)Map.Zone.Tankyo - 1, 0].enabled = false;    // off in its own zone only
            SaveData.medleyStatuses[(int)Map.Zone.Tankyo - 1, 1].enabled = false; // off in the medley

            // maps[0] is off only in mapStatuses, which a medley does not read, so it is picked;
            // maps[1] is off in medleyStatuses and is passed over for maps[2].
            Assert.Same(medley.maps[0], medley.NextLevel());
            Assert.Same(medley.maps[2], medley.NextLevel());
        }

        [Fact]
        public void SetCurrentLevelIsWhereNextLevelGoesOnFrom()
        {
            Playlist playlist = NewPlaylist(Map.Zone.Tankorage, 4);
            // No flag is off here, so from index 1 the next pick is simply maps[2].
            playlist.SetCurrentLevel(playlist.maps[1]);
            Assert.Same(playlist.maps[1], playlist.GetCurrentLevel());
            Assert.Equal(1, playlist.GetCurrentMapIndex());
            Assert.Same(playlist.maps[2], playlist.NextLevel());
        }

        [Fact]
        public void ScrambleKeepsTheSameMapsAndPlaysEachOnceARound()
        {
            Playlist playlist = NewPlaylist(Map.Zone.RustValley, 6);
            List<Map> before = new List<Map>(playlist.maps);
            // One pick first, so a level is in progress when Scramble runs.
            playlist.NextLevel();
            Map current = playlist.GetCurrentLevel();

            playlist.Scramble();

            Assert.Equal(before, playlist.maps);                  // the list itself is untouched
            Assert.Same(current, playlist.GetCurrentLevel());     // the level in progress stays
            HashSet<Map> played = new HashSet<Map>();
            // Six picks make one round; each pick must equal maps at the reported index, so that
            // index points into the unscrambled list, and six distinct maps show that none
            // repeats.
            for (int i = 0; i < before.Count; i++)
            {
                Map m = playlist.NextLevel();
                Assert.Same(playlist.maps[playlist.GetCurrentMapIndex()], m);
                played.Add(m);
            }
            Assert.Equal(before.Count, played.Count);
            Assert.Subset(new HashSet<Map>(before), played);
        }

        [Fact]
        public void EndLoadsTheWinScreen()
        {
            // End loads a scene named Winner, which has to be registered just like the map scenes.
            EngineHost.RegisterScene("Winner", () => { });
            Playlist playlist = NewPlaylist(Map.Zone.RustValley, 2);
            playlist.NextLevel();
            playlist.End();
            Assert.Equal("Winner", ActiveScene());
        }

        [Fact]
        public void IsLockedFollowsThePlayersLevel()
        {
            Playlist playlist = NewPlaylist(Map.Zone.Tankyo, 1);
            playlist.unlockedAtLevel = 3;
            // With unlockedAtLevel 3 the new save's level locks the list; level 2 still locks it
            // and level 3 opens it, so a level equal to unlockedAtLevel is enough.
            Assert.True(playlist.IsLocked());

            SaveData.current.level = 2;
            Assert.True(playlist.IsLocked());

            SaveData.current.level = 3;
            Assert.False(playlist.IsLocked());

            Playlist open = NewPlaylist(Map.Zone.RustValley, 1);
            // This list keeps its default unlockedAtLevel, and against a new save it is open.
            SaveLoad.NewFile();
            Assert.False(open.IsLocked());
        }

        static PlayerData NewPlayerData()
        {
            GameObject go = new GameObject("PlayerData");
            // Left inactive so the component's own start-up does not run; InitStats is called by
            // hand before the test writes to stats.
            go.SetActive(false);
            PlayerData data = go.AddComponent<PlayerData>();
            data.InitStats();
            return data;
        }

        [Fact]
        public void AMedalQualifiesOnlyOnItsStat()
        {
            Medal killer = ScriptableObject.CreateInstance<Medal>();
            killer.stat = PlayerData.Stat.kills;
            killer.threshold = 3;

            PlayerData data = NewPlayerData();
            data.stats[PlayerData.Stat.deaths] = 10;
            data.stats[PlayerData.Stat.clashes] = 10;
            data.stats[PlayerData.Stat.kills] = 2;
            // Only kills count: deaths and clashes at 10 do not help, 2 kills are under the
            // threshold of 3, and the next step shows 3 kills qualify, so the threshold is
            // inclusive.
            Assert.False(killer.Qualified(data));

            data.stats[PlayerData.Stat.kills] = 3;
            Assert.True(killer.Qualified(data));

            Medal untouchable = ScriptableObject.CreateInstance<Medal>();
            untouchable.stat = PlayerData.Stat.deaths;
            untouchable.threshold = 0;
            untouchable.atMost = true;
            // atMost turns the comparison round: with threshold 0, 10 deaths fail and 0 deaths
            // qualify.
            Assert.False(untouchable.Qualified(data));
            data.stats[PlayerData.Stat.deaths] = 0;
            Assert.True(untouchable.Qualified(data));

            // Without a player, no medal qualifies.
            Assert.False(killer.Qualified(null));
        }
    }
}
