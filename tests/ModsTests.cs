using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every mod and game mode of the mutator menu: the host turns it on from the menu in the lobby,
    /// then the two players play a round of a local match with it, the mods chosen before it still on.
    /// </summary>
    public class ModsTests : GameTest
    {
        public ModsTests()
        {
            MainMenuManager.initialized = true;
            MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
            MatchWorld.Register();
        }

        /// <summary>A match's frames at 20 a second: the round's timers run as they do at 60.</summary>
        const float Step = 0.05f;

        static bool On(MutatorOption option)
        {
            var mode = option as GameModeOption;
            return mode == null ? ModManager.ModActive(option.type) : ModManager.GetCurrentMode() == mode.mode;
        }

        [Fact]
        public void EachModTurnedOnFromTheMenuPlaysARound()
        {
            Assert.True(SaveLoad.Load());
            SaveData.current.IncrementLevelTo30();   // a player with every mod unlocked
            SceneManager.LoadScene(Scenes.Lobby);
            Frames(5);
            // two pads play (as the lobby's panels leave them)
            List<PlayerData> players = new[] { 2, 3 }.Select(pad =>
            {
                InputHost.AddJoystick(pad);
                PlayerData d = PlayerData.NewData();
                d.Initialize(ReInput.players.GetPlayer(pad));
                d.AssignCharacter(pad - 2, pad - 2);
                return d;
            }).ToList();
            Frames(1);

            // the menu offers each mod of the rules' table and the modes
            OptionRow[] rows = MutatorMenu.instance.rows;
            var picks = new List<(int row, int col)>();
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].options.Length; c++)
                    if (rows[r].options[c] is MutatorOption o && !(o is BlitzTimeArrow || o is SaveModifiersOption || o is RandomModsOption))
                        picks.Add((r, c));
            Func<(int row, int col), MutatorOption> at = p => (MutatorOption)MutatorMenu.instance.rows[p.row].options[p.col];
            Assert.Equal(ModManager.GetModDict().Keys.OrderBy(m => m), picks.Select(p => at(p).type).Where(m => m != ModManager.Mod.NONE).OrderBy(m => m));

            // each round turns on up to three more: an option of a group, or a mode, a round after the one before it,
            // an option blitz hides after blitz, one locked to a mode with that mode; chaos last, alone, as it shuffles the rest
            var rounds = new List<List<(int row, int col)>>();
            var lastRound = new Dictionary<object, int>();
            foreach (var p in picks.OrderBy(p => at(p).type == ModManager.Mod.Chaos))
            {
                MutatorOption o = at(p);
                object chain = o is GameModeOption ? typeof(GameModeOption) : (object)o.group;
                int from = chain != null && lastRound.TryGetValue(chain, out int r) ? r + 1 : 0;
                if (!o.gameObject.activeSelf) from = Math.Max(from, lastRound[typeof(GameModeOption)]);
                if (o.type == ModManager.Mod.Chaos) from = rounds.Count;
                LockedToMode lockedTo = o.transform.parent.GetComponent<LockedToMode>();
                if (lockedTo) from = rounds.FindIndex(r => r.Any(q => (at(q) as GameModeOption)?.mode == lockedTo.activeMode));
                while (!lockedTo && from < rounds.Count && rounds[from].Count == 3) from++;
                if (from == rounds.Count) rounds.Add(new List<(int row, int col)>());
                rounds[from].Add(p);
                if (chain != null) lastRound[chain] = from;
            }
            GameManager.instance.random = new System.Random(1);
            var penalty = picks.First(p => at(p).type == ModManager.Mod.SuicidePenalty);

            foreach (List<(int row, int col)> round in rounds)
            {
                MutatorMenu menu = MutatorMenu.instance;
                string[] added = round.Where(p => !On(at(p))).Select(p => at(p).gameObject.name).ToArray();
                if (added.Length == 0) continue;
                LobbyWorld.OpenMutators(2);
                foreach ((int row, int col) in round)
                {
                    MutatorOption option = at((row, col));
                    if (On(option)) continue;
                    LobbyWorld.MoveTo(2, option);
                    // the panel names and describes the option under the cursor
                    if (option.type == ModManager.Mod.LowGrav)
                        Assert.Equal("Low gravity: Gravity is weaker, so everything falls slower", menu.description.GetComponent<TMPro.TextMeshProUGUI>().text);
                    LobbyWorld.Tap(2, "Confirm");
                    Assert.True(On(option), option.gameObject.name);
                }
                // a timed blitz: the blitz's left arrow takes the clock down to its shortest
                BlitzTimeArrow left = menu.rows.SelectMany(r => r.options).OfType<BlitzTimeArrow>().First(a => a.direction == BlitzTimeArrow.Direction.Left);
                if (ModManager.DeathmatchTimerActive())
                {
                    LobbyWorld.MoveTo(2, left);
                    for (int i = 0; i < 10 && GameManager.instance.deathmatchTime > left.display.minTime; i++) LobbyWorld.Tap(2, "Confirm");
                }
                Assert.Equal(ModManager.GetCurrentMode() != ModManager.GameMode.Headhunter, at(penalty).hidden);
                LobbyWorld.Tap(2, "Cancel");
                string mods = string.Join(", ", added);

                // the first playlist launched; a round: a jump and shots, then the second tank falls until the board shows the
                // point (a timed blitz, until its clock runs out)
                GameManager.roundLengthOverride = 5;   // five points to win, so no round ends the match
                GameManager.instance.LaunchMap(0);
                for (int i = 0; i < 60 && (SceneManager.GetActiveScene().name == Scenes.Lobby || !GameManager.instance.levelInitialized); i++) Frames(1, Step);
                for (int i = 0; i < 600 && !players.All(p => p.player && p.player._active && !p.player.invincible); i++) Frames(1, Step);
                InputHost.Tap(2, "Jump");
                InputHost.Tap(2, "Fire");
                InputHost.Tap(3, "Fire");
                Frames(10, Step);
                for (int i = 0; i < 1500 && !GUIManager.instance.displayingScoreboard; i++)
                {
                    if (players[1].player) players[1].player.Die(Player.ReasonForDeath.Shot, players[0].playerNum);
                    Frames(1, Step);
                }
                Assert.True(GUIManager.instance.displayingScoreboard, mods);

                // on to the next round (a press at the board), then back to the lobby from its pause menu (the fourth entry)
                string map = SceneManager.GetActiveScene().name;
                for (int i = 0; i < 600 && (SceneManager.GetActiveScene().name == map || !GameManager.instance.GamePlaying()); i++)
                {
                    if (i % 4 == 0 && SceneManager.GetActiveScene().name == map) InputHost.Tap(2, "Confirm");
                    Frames(1, Step);
                }
                NoExceptions(mods);
                LobbyWorld.Tap(2, "Pause");
                for (int i = 0; i < 3; i++) LobbyWorld.Tap(2, "UIVertical");
                LobbyWorld.Tap(2, "Confirm");
                for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != Scenes.Lobby; i++) Frames(1, Step);
                // the players sit on their panels again and the maps open: the host backs out to the lobby
                for (int i = 0; i < 60 && !(MainMenuManager.currentScreen == MainMenuManager.Screens.maps && MapSelector.instance.active); i++) Frames(1, Step);
                for (int i = 0; i < 60 && MainMenuManager.currentScreen == MainMenuManager.Screens.maps; i++) LobbyWorld.Tap(2, "Cancel");
                Frames(5);
            }
        }

        void NoExceptions(string mod)
        {
            string[] lines = log.ToString().Split('\n').Where(l => l.StartsWith("Exception:")).Distinct().ToArray();
            Assert.True(lines.Length == 0, mod + ": " + string.Join("\n", lines));
        }
    }
}
