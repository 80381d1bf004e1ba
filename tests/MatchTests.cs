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
    /// A local match: launched from the lobby, the players spawn on the
    /// map, the countdown frees them, kills and last-man-standing score, the scoreboard stamps the
    /// points, the match ends at the score to win, the win screen raises the podium, hands out
    /// medals and experience and goes back to the lobby, where the same players sit on their panels and
    /// play again; with the Drinking mod the corked players
    /// are told to drink.
    /// </summary>
    public class MatchTests : GameTest
    {
        public MatchTests()
        {
            MatchWorld.Register();
        }

        static string Active() { return SceneManager.GetActiveScene().name; }

        /// <summary>Runs frames until the condition holds (at most max frames); says whether it came.</summary>
        static bool Until(Func<bool> condition, int max = 900)
        {
            for (int i = 0; i < max && !condition(); i++) EngineHost.RunFrame();
            return condition();
        }

        /// <summary>A player presses the action now and then (as one does at a waiting screen) until the condition holds.</summary>
        static bool PressUntil(int player, string action, Func<bool> condition, int max = 900)
        {
            for (int i = 0; i < max && !condition(); i++)
            {
                if (i % 4 == 0) InputHost.Tap(player, action);
                EngineHost.RunFrame();
            }
            return condition();
        }

        /// <summary>Until every tank of the round is free and no longer shielded by its spawn.</summary>
        static void Play(IEnumerable<PlayerData> players)
        {
            Assert.True(Until(() => players.All(p => p.player && p.player._active && !p.player.invincible)));
        }

        static Scoreboard Board() { return GUIManager.instance.GetScoreboard(); }

        [Fact]
        public void AMatchSpawnsTheTanksScoresTheLastOneStandingAndEndsAtTheScoreToWin()
        {
            List<PlayerData> players = MatchWorld.StartMatch(2, ModManager.GameMode.Survivor, 2);
            string map = Active();
            Assert.StartsWith("RustValley_", map);
            Assert.Equal(2, GameManager.instance.scoreToWin);

            // each tank on a spawn point of its own, held and shielded while the countdown runs
            float[] xs = players.Select(p => p.player.transform.position.x).ToArray();
            Assert.NotEqual(xs[0], xs[1]);
            Assert.All(xs, x => Assert.Contains(x, UnityEngine.Object.FindObjectsOfType<PlayerSpawnScript>().Select(s => s.transform.position.x)));
            Assert.All(players, p => Assert.False(p.player._active));
            Assert.False(players[1].player.Die(Player.ReasonForDeath.Shot, 0));
            var shown = new List<string>();
            Assert.True(Until(() =>
            {
                foreach (CountdownTextScript c in UnityEngine.Object.FindObjectsOfType<CountdownTextScript>())
                    if (!shown.Contains(c.textString)) shown.Add(c.textString);
                return !GUIManager.instance.countdownActive;
            }));
            Assert.Equal(new[] { 44, 45, 46 }.Select(i => LocalizedText.GetText(i)), shown);
            Play(players);

            // round 1: the kill is counted, the point goes to the last one standing when the round ends
            Assert.True(players[1].player.Die(Player.ReasonForDeath.Shot, 0));
            Assert.True(players[1].player == null);
            Assert.Equal(1f, players[0].stats[PlayerData.Stat.kills]);
            Assert.Equal(0, players[0].score);
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard));
            Assert.Equal(1, players[0].score);
            Assert.True(Until(() => Board().GetScore(0) == 1));
            Assert.Equal(0, Board().GetScore(1));
            Frames(120);
            Assert.Equal(map, Active());                      // the board waits for a press
            Assert.True(PressUntil(1, "Confirm", () => Active() != map));

            // round 2 on the next map: both tanks back, the scores kept; the second point ends the match
            Assert.StartsWith("RustValley_", Active());
            Play(players);
            Assert.True(players[1].player.Die(Player.ReasonForDeath.Shot, 0));
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard && Board().GetScore(0) == 2));
            Assert.True(PressUntil(0, "Confirm", () => Active() == "Winner"));
            Assert.Equal(new[] { 2, 0 }, players.Select(p => p.score));
            Assert.Equal(2, GameManager.instance.roundsPlayed);
        }

        [Fact]
        public void InHeadhunterAKillScoresAtOnceAndASuicideTakesThePointBack()
        {
            List<PlayerData> players = MatchWorld.StartMatch(4, ModManager.GameMode.Headhunter, 5, (ModManager.Mod.SuicidePenalty, true));
            Play(players);
            players[1].player.Die(Player.ReasonForDeath.Shot, 0);
            Assert.Equal(1, players[0].score);
            // a tank hit by its own shell gives nobody a point and costs nothing
            players[2].player.Die(Player.ReasonForDeath.Shot, 2);
            Assert.Equal(new[] { 1, 0, 0, 0 }, players.Select(p => p.score));
            // a suicide costs a point, and the board takes back the stamp it gives
            players[0].player.Die(Player.ReasonForDeath.Suicide);
            Assert.Equal(0, players[0].score);
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard));
            Assert.True(Until(() => GameManager.instance.pointsToAward.Count == 0 && GameManager.instance.pointsToCancel.Count == 0));
            Frames(5);
            Assert.Equal(0, Board().GetScore(0));
            Assert.Equal(0, players[3].score);                // surviving is worth nothing here
            Assert.Equal(1f, players[0].stats[PlayerData.Stat.suicides]);

            // next round: three kills by one tank stamp three points and make one hat trick
            string map = Active();
            Assert.True(PressUntil(3, "Confirm", () => Active() != map));
            Play(players);
            foreach (int i in new[] { 0, 1, 2 }) players[i].player.Die(Player.ReasonForDeath.Shot, 3);
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard && Board().GetScore(3) == 3));
            Assert.Equal(1f, players[3].stats[PlayerData.Stat.hatTricks]);
        }

        [Fact]
        public void ADeathmatchRespawnsTheFallenUntilTheirStocksRunOut()
        {
            List<PlayerData> players = MatchWorld.StartMatch(2, ModManager.GameMode.Deathmatch, 2);
            Assert.All(players, p => Assert.Equal(GameManager.instance.deathmatchStocks, p.stocks));
            int stocks = players[1].stocks;
            Text label = GUIManager.instance.stockPortraits[1].GetComponentInChildren<Text>();
            Assert.True(GUIManager.instance.stocksObj.activeSelf);
            Assert.Equal(stocks.ToString(), label.text);
            for (int life = 1; life <= stocks; life++)
            {
                Play(players);
                Player tank = players[1].player;
                Assert.True(tank.Die(Player.ReasonForDeath.Shot, 0));
                Assert.Equal(stocks - life, players[1].stocks);
                Frames(1);
                Assert.Equal(life < stocks ? (stocks - life).ToString() : "", label.text);
                Assert.Same(players[1].character.portraitSmallLose, GUIManager.instance.stockPortraits[1].portrait.sprite);
                if (life < stocks)
                {
                    // back on the floor, away from the enemy, in a tank of its own
                    Assert.True(Until(() => players[1].player != null, 180));
                    Assert.NotSame(tank, players[1].player);
                    Assert.InRange(players[1].player.transform.position.y, -0.5f, 1f);
                    Assert.False(GUIManager.instance.displayingScoreboard);
                }
            }
            // the last stock gone: no respawn, the one with stocks left takes the round
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard));
            Assert.True(players[1].player == null);
            Assert.Equal(1, players[0].score);
            Assert.Equal(stocks, players[0].stocks);
        }

        [Fact]
        public void ABlitzCountsTheKillsUntilTheClockRunsOutAndStampsTheTally()
        {
            List<PlayerData> players = MatchWorld.StartMatch(2, ModManager.GameMode.Deathmatch, 2,
                (ModManager.Mod.DeathmatchStocks, false), (ModManager.Mod.DeathmatchTimer, true), (ModManager.Mod.SuicidePenalty, true));
            TextMeshProUGUI clock = GUIManager.instance.timeUI;
            Assert.True(clock.gameObject.activeSelf);
            Play(players);
            string shown = clock.text;
            int left = GameManager.instance.deathmatchTime - 1;
            Assert.EndsWith(left / 60 + ":" + (left % 60).ToString("00"), shown.Replace("<mspace=2.2em>", ""));   // counting since "Go!"
            // each kill counts at once with a "+1" by the clock; the fallen come back with no stocks to lose
            players[1].player.Die(Player.ReasonForDeath.Shot, 0);
            Assert.Equal(1, players[0].roundKills);
            Assert.Equal("+1", GUIManager.instance.timeUI.GetComponentInChildren<TimerPlusMinus>().text.text);
            Assert.True(Until(() => players[1].player != null, 180));
            Play(players);
            players[1].player.Die(Player.ReasonForDeath.Shot, 0);
            // with the penalty on, a tank that kills itself takes one back
            players[0].player.Die(Player.ReasonForDeath.Suicide);
            Assert.Equal(1, players[0].score);
            Assert.Contains("-1", GUIManager.instance.timeUI.GetComponentsInChildren<TimerPlusMinus>().Select(t => t.text.text));
            Assert.NotEqual(shown, clock.text);
            Assert.False(GUIManager.instance.displayingScoreboard);
            // time up: the round ends and each row gets one stamp showing its tally
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard, 60 * GameManager.instance.deathmatchTime));
            Assert.True(Until(() => Board().GetScore(0) == 1 && Board().GetScore(1) == 1));
            Assert.Equal("1", Board().rows.First(r => r && r.playerNum == 0).GetComponentInChildren<ScoreZone>().GetComponentInChildren<TextMeshProUGUI>(true).text);
            Assert.Equal(1, GameManager.instance.roundsPlayed);
        }

        [Fact]
        public void ATeamPlaysOnWhileOneOfItsTanksLivesAndItsCaptainTakesThePoint()
        {
            List<PlayerData> players = MatchWorld.StartMatch(3, ModManager.GameMode.TeamAttack, 2);
            Assert.Equal(new[] { 0, 1, 0 }, players.Select(p => p.team));
            Assert.Same(players[0], TeamManager.captains[0]);
            Assert.Same(players[1], TeamManager.captains[1]);
            Play(players);
            // teammates wear their captain's colour; one of team 0 falls (to a teammate's shell), the other still stands: play goes on
            Assert.Equal(players[0].character.color, players[2].GetColor());
            players[2].player.Die(Player.ReasonForDeath.Shot, 0);
            Frames(150);
            Assert.False(GameManager.instance.GameOver());
            Assert.False(GUIManager.instance.displayingScoreboard);
            players[1].player.Die(Player.ReasonForDeath.Shot, 2);
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard));
            Assert.Equal(new[] { 1, 0, 0 }, players.Select(p => p.score));
            // the board keeps one row for each captain
            Assert.True(Until(() => Board().GetScore(0) == 1));
            Assert.Equal(2, Board().GetComponentsInChildren<ScoreRow>().Length);
        }

        [Fact]
        public void AfterTheBombTimeTheHurryUpDropsBombsOnEachTankUntilTheRoundEnds()
        {
            List<PlayerData> players = MatchWorld.StartMatch(2, ModManager.GameMode.Survivor, 2);
            GameManager.instance.bombs.bombTime = 5f;
            Play(players);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<BombTarget>());
            Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<CountdownTextScript>().Any(c => c.textString == LocalizedText.GetText(347))));
            Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<BombTarget>().Length == 2));
            float[] bombs = UnityEngine.Object.FindObjectsOfType<BombTarget>().Select(b => b.transform.position.x).OrderBy(x => x).ToArray();
            Assert.Equal(players.Select(p => p.player.transform.position.x).OrderBy(x => x), bombs);
            players[1].player.Die(Player.ReasonForDeath.Shot, 0);
            Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<BombTarget>().Length == 0, 120));
        }

        [Fact]
        public void TheWinScreenRaisesTheWinnerGivesMedalsAndExpAndGoesBackToTheLobby()
        {
            List<PlayerData> players = MatchWorld.StartMatch(3, ModManager.GameMode.Survivor, 1);
            Play(players);
            players[1].player.Die(Player.ReasonForDeath.Shot, 2);
            players[2].player.Die(Player.ReasonForDeath.Shot, 0);
            Assert.True(PressUntil(0, "Confirm", () => Active() == "Winner"));
            Frames(2);
            MatchWorld.PillarContacts();
            EndgameManager end = EndgameManager.instance;
            Assert.True(Until(() => players[0].player && players[0].player.GetComponent<PlayerEndgame>() != null));

            // the winner's pillar rises highest, the winner's bubble says so, the winner gets the bottle
            ScorePillar[] pillars = players.Select(p => end.pillars[p.spawnNum]).ToArray();
            Assert.All(pillars, pl => Assert.True(pl.FinishedRaising()));
            Assert.True(pillars[0].transform.position.y > pillars[1].transform.position.y);
            Assert.Equal(pillars[1].transform.position.y, pillars[2].transform.position.y);
            Assert.True(end.panels[players[0].spawnNum].bubble.winnerText.activeSelf);
            Assert.NotNull(players[0].player.viewUtil.champagne);
            Assert.Equal(0, players[1].player.ammo);

            // medals: the coolest one earned, a single-copy medal to one player only
            Assert.Equal("Sharpshooter", players[0].medal);
            Assert.Equal("Survivor", players[1].medal);
            Assert.Equal("Survivor", players[2].medal);
            Assert.Equal("1", end.panels[players[0].spawnNum].killCount.text);

            // experience for the match, waiting for the lobby's bar; the game counted
            Assert.Equal(25, GameManager.queuedExp);
            Assert.Equal(1, SaveData.GetInt("gamesPlayed"));
            SaveData.current.exp = 240;   // 10 short of level 1: the match levels the player up

            // each player opens and closes their panel; the screen waits for the last one
            for (int k = 0; k < 2; k++) { InputHost.Tap(0, "Confirm"); InputHost.Tap(1, "Confirm"); Frames(3); }
            Frames(60);
            Assert.Equal("Winner", Active());
            for (int k = 0; k < 2; k++) { InputHost.Tap(2, "Confirm"); Frames(3); }
            Assert.True(Until(() => Active() == Scenes.Lobby));
            Frames(5);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.startingScreen);
            Assert.All(players, p => Assert.Equal(0, p.score));
            // the level-up card holds the lobby until its Confirm
            ExpMenu card = UnityEngine.Object.FindObjectOfType<ExpMenu>();
            Assert.True(ExpMenu.LevellingUp);
            Assert.True(Until(() => card.skipButton.activeSelf, 600));
            InputHost.Tap(0, "Confirm");
            Frames(2);
            Assert.False(ExpMenu.LevellingUp);

            // back in the lobby each player sits on a panel again, its tank spawned; a returning player's pad
            // takes no second panel
            LobbyPanel[] panels = LobbyManager.instance.panels;
            for (int i = 0; i < players.Count; i++)
            {
                Assert.Same(players[i], panels[i].data);
                Assert.Equal(i, panels[i].charNum);
                Assert.NotNull(panels[i].player);
                Assert.Same(players[i].player.gameObject, panels[i].player);
            }
            InputHost.Tap(2, "DropIn");
            Frames(2);
            Assert.False(panels[3].assigned);

            // everyone is in: the maps open, and the same players play the next match
            Assert.True(Until(() => MainMenuManager.currentScreen == MainMenuManager.Screens.maps && MapSelector.instance.active));
            Assert.True(PressUntil(0, "Confirm", () => Active() != Scenes.Lobby && GameManager.instance.levelInitialized));
            Assert.Equal(players, GameManager.instance.activePlayers);
            Play(players);
            Assert.DoesNotContain("Exception:", log.ToString());
            SaveData.current = null;
            Assert.True(SaveLoad.Load());
            Assert.Equal(1, SaveData.GetInt("gamesPlayed"));
        }

        [Fact]
        public void WithDrinkingTheCorkedPlayerIsToldToDrinkAndWhoCorkedThem()
        {
            // Drinking turned on from the modifiers menu of the lobby
            MainMenuManager.initialized = true;
            MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
            MatchWorld.menuMods = new[] { ModManager.Mod.Drinking };
            List<PlayerData> players = MatchWorld.StartMatch(2, ModManager.GameMode.Survivor, 1);
            Assert.True(ModManager.ModActive(ModManager.Mod.Drinking));
            Play(players);
            Player a = players[0].player, b = players[1].player;
            Champagne bottle = a.viewUtil.champagne;
            Assert.NotNull(bottle);
            int ammo = a.ammo;
            // the first shot pops the cork instead of a shell
            InputHost.Tap(0, "Fire");
            Assert.True(Until(() => bottle.cork.corkRigid.simulated, 10));
            Assert.Equal(ammo, a.ammo);
            Cork cork = bottle.cork;
            // off a wall: nobody drinks; into a tank: that player dies and drinks, once
            cork.SendMessage("OnCollisionEnter2D", new Collision2D { collider = GameObject.Find("Ground").GetComponent<Collider2D>(), contacts = new[] { new ContactPoint2D() } });
            Assert.Empty(players[1].drinkEvents);
            cork.SendMessage("OnCollisionEnter2D", new Collision2D { collider = b.GetComponent<Collider2D>() });
            cork.SendMessage("OnCollisionEnter2D", new Collision2D { collider = b.GetComponent<Collider2D>() });
            Assert.True(b.dead);
            DrinkEvent drink = Assert.Single(players[1].drinkEvents);
            Assert.Equal(DrinkEvent.DrinkEventType.Cork, drink.drinkEventType);
            Assert.Equal(0, drink.killedByPlayer);

            // the board prompts the corked player to sip, in the colour of the one who corked them
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard));
            DrinkPrompt prompt = null;
            Assert.True(Until(() => (prompt = Board().rows.First(r => r && r.playerNum == 1).GetComponentInChildren<DrinkPrompt>()) != null && prompt.sip.gameObject.activeSelf, 300));
            Assert.True(prompt.reasons[0].gameObject.activeSelf);
            Assert.Equal(players[0].character.color + Color.white / 4, prompt.reasons[0].color);
            Assert.False(prompt.multiplier.gameObject.activeSelf);
            DrinkPrompt winnerPrompt = Board().rows.First(r => r && r.playerNum == 0).GetComponentInChildren<DrinkPrompt>();
            Assert.False(winnerPrompt.sip.gameObject.activeSelf);

            // on the win screen the loser is told to drink
            Assert.True(PressUntil(0, "Confirm", () => Active() == "Winner"));
            Frames(2);
            MatchWorld.PillarContacts();
            Assert.True(Until(() => EndgameManager.instance.canvas.GetComponentsInChildren<Text>().Any(t => t.text == LocalizedText.GetText("LooserMode"))));
            Assert.Single(EndgameManager.instance.canvas.GetComponentsInChildren<Text>(), t => t.text == LocalizedText.GetText("LooserMode"));
        }
    }

    /// <summary>The scenes and prefabs of a match: the start's builders (example/Scenes.cs) with the map and win
    /// screen objects the match reads.</summary>
    static class MatchWorld
    {
        public static void Register()
        {
            Scenes.RegisterAll();
        }

        /// <summary>The mods the next match's host turns on from the modifiers menu.</summary>
        public static ModManager.Mod[] menuMods = new ModManager.Mod[0];

        /// <summary>The lobby with n players locked in (as their panels leave them), the mode and mods chosen, then the map launched.</summary>
        public static List<PlayerData> StartMatch(int n, ModManager.GameMode mode, int rounds, params (ModManager.Mod mod, bool on)[] mods)
        {
            SceneManager.LoadScene(Scenes.Lobby);
            EngineHost.RunFrame();
            var players = new List<PlayerData>();
            for (int i = 0; i < n; i++)
            {
                if (i >= 2) InputHost.AddJoystick(i);
                PlayerData d = PlayerData.NewData();
                d.Initialize(ReInput.players.GetPlayer(i));
                d.AssignCharacter(i, i);
                players.Add(d);
            }
            EngineHost.RunFrame();
            ModManager.SetGameMode(mode);
            ModManager.SetMutator(ModManager.Mod.Crates, false);
            ModManager.SetMutator(ModManager.Mod.DeathTargets, false);
            foreach (var m in mods) ModManager.SetMutator(m.mod, m.on);
            if (menuMods.Length > 0)
            {
                LobbyWorld.OpenMutators(0);
                foreach (ModManager.Mod m in menuMods)
                {
                    LobbyWorld.MoveTo(0, MutatorMenu.instance.rows.SelectMany(r => r.options).OfType<MutatorOption>().First(o => o.type == m && !(o is GameModeOption)));
                    LobbyWorld.Tap(0, "Confirm");
                }
                LobbyWorld.Tap(0, "Cancel");
                menuMods = new ModManager.Mod[0];
            }
            GameManager.roundLengthOverride = rounds;
            GameManager.instance.LaunchMap(0);
            for (int i = 0; i < 30 && (SceneManager.GetActiveScene().name == Scenes.Lobby || !GameManager.instance.levelInitialized); i++) EngineHost.RunFrame();
            return players;
        }

        /// <summary>What the engine's trigger contacts do on the win screen: each pillar feels the tank standing on it.</summary>
        public static void PillarContacts()
        {
            foreach (ScorePillar pillar in UnityEngine.Object.FindObjectsOfType<ScorePillar>())
                foreach (Player p in UnityEngine.Object.FindObjectsOfType<Player>())
                    foreach (Collider2D c in p.GetComponents<Collider2D>())
                        if (c.IsTouching(pillar.GetComponent<Collider2D>()))
                            pillar.SendMessage("OnTriggerStay2D", c);
        }
    }
}
