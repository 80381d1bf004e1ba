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
    /// A local match (issue 13, jobs 9, 10, 26): launched from the lobby, the players spawn on the
    /// map, the countdown frees them, kills and last-man-standing score, the scoreboard stamps the
    /// points, the match ends at the score to win, the win screen raises the podium, hands out
    /// medals and experience and goes back to the lobby; with the Drinking mod the corked players
    /// are told to drink.
    /// </summary>
    public class MatchTests : GameTest
    {
        public MatchTests()
        {
            MatchWorld.Register();
        }

        public override void Dispose()
        {
            base.Dispose();
            MatchWorld.Fresh();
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
            Assert.EndsWith("0:0" + (GameManager.instance.deathmatchTime - 1), shown.Replace("<mspace=2.2em>", ""));   // counting since "Go!"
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
            Assert.True(Until(() => GUIManager.instance.displayingScoreboard));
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

            // each player opens and closes their panel; the screen waits for the last one
            for (int k = 0; k < 2; k++) { InputHost.Tap(0, "Confirm"); InputHost.Tap(1, "Confirm"); Frames(3); }
            Frames(60);
            Assert.Equal("Winner", Active());
            for (int k = 0; k < 2; k++) { InputHost.Tap(2, "Confirm"); Frames(3); }
            Assert.True(Until(() => Active() == Scenes.Lobby));
            Frames(5);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.startingScreen);
            Assert.All(players, p => Assert.Equal(0, p.score));
            SaveData.current = null;
            Assert.True(SaveLoad.Load());
            Assert.Equal(1, SaveData.GetInt("gamesPlayed"));
        }

        [Fact]
        public void WithDrinkingTheCorkedPlayerIsToldToDrinkAndWhoCorkedThem()
        {
            List<PlayerData> players = MatchWorld.StartMatch(2, ModManager.GameMode.Survivor, 1, (ModManager.Mod.Drinking, true));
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
        static readonly Vector3[] podium = { new Vector3(-15f, 8f, 0f), new Vector3(-5f, 8f, 0f), new Vector3(5f, 8f, 0f), new Vector3(15f, 8f, 0f) };

        /// <summary>The game's statics as a new launch has them.</summary>
        public static void Fresh()
        {
            foreach (string e in new[] { "OnLevelInitialized", "OnDataSpawned", "OnRoundStarted", "OnClientsConnected" })
                typeof(EventManager).GetField(e, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(ModManager).GetField("mods", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            ModManager.SetGameMode(ModManager.GameMode.Headhunter);
            TeamManager.captains = new PlayerData[2];
            GameManager.currentPlaylist = null;
            GameManager.roundLengthOverride = 0;
            GameManager.queuedExp = 0;
            NetworkManager.currentMode = NetworkManager.Mode.None;
            SceneLoader.loading = false;
        }

        public static void Register()
        {
            Fresh();
            // the start's prefabs, with the inspector values and parts a match reads that they may still lack
            Scenes.RegisterAll();
            GameManager gm = Scenes.gameManagerPrefab.GetComponent<GameManager>();
            gm.spawner.game = gm.teams.game = gm;
            if (gm.spawner.spawnCastMask == 0) gm.spawner.spawnCastMask = LayerMask.GetMask("Terrain");
            gm.deathmatchRespawnTime = 1f;
            gm.deathmatchTime = 8;
            gm.bombs.bombTime = 30f;
            gm.bombs.minTargetTime = gm.bombs.maxTargetTime = 2f;
            gm.bombs.enabledModes = new List<ModManager.GameMode> { ModManager.GameMode.Survivor, ModManager.GameMode.Headhunter };
            gm.bombs.bombTarget = EngineHost.CreatePrefab("BombTarget");   // a target that waits (its blast is another job's)
            Scenes.Add<PhotonView>(gm.bombs.bombTarget);
            var target = Scenes.Add<BombTarget>(gm.bombs.bombTarget);
            target.initDelay = 60f;
            Scenes.Parts(target, "daddy", "buddyTargetScript");
            Scenes.Parts(Scenes.particleManagerPrefab.GetComponent<ParticleManager>(), "smokeMat");
            GameObject gibs = Scenes.tankPrefab.GetComponentInChildren<PlayerParticles>(true).gibs;
            if (!gibs.GetComponent<ParticleSystemRenderer>()) gibs.AddComponent<ParticleSystemRenderer>();
            PlayerOptions options = Scenes.tankPrefab.GetComponent<Player>().settings;
            // a respawned tank stands with its pivot on the ground (no solver lifts it): the fail-safe only fires after its window
            options.failSafeFrames = Math.Max(options.failSafeFrames, 20);
            if (options.failSafeCheckRadius <= 0f) options.failSafeCheckRadius = 0.05f;
            foreach (TANKS.Character c in Scenes.characters)
                if (c.teamHueShift == null || c.teamHueShift.Length < 6) c.teamHueShift = new Vector3[6];
            CountdownTextScript count = Scenes.countdownPrefab.GetComponent<CountdownTextScript>();
            if (count.endColor == count.startColor)
            {
                count.startColor = count.midColor = Color.white;
                count.endColor = Color.clear;
                count.delay = 0.4f;
                count.scaleLerp = count.colorLerp = 10f;
            }
            foreach (ScoreRow row in Scenes.scoreboardPrefab.GetComponent<Scoreboard>().rows)
                if (!row.drinkPrompt.GetComponent<DrinkPrompt>()) row.drinkPrompt = DrinkPrompt();
            ScoreZone zone = Scenes.scoreboardPrefab.GetComponent<Scoreboard>().rows[0].zonePrefab.GetComponent<ScoreZone>();
            if (!zone.x.GetComponent<ScoreZone>()) zone.x = CancelMark();
            GUIManager gui = Scenes.guiManagerPrefab.GetComponent<GUIManager>();
            if (!gui.timerPlusMinus.GetComponent<TimerPlusMinus>())
            {
                gui.timerPlusMinus = EngineHost.CreatePrefab("TimerPlusMinus");
                gui.timerPlusMinus.AddComponent<RectTransform>();
                Scenes.Add<TimerPlusMinus>(gui.timerPlusMinus);
                Scenes.Label("Text", gui.timerPlusMinus.transform);
            }
            for (int i = gui.stockPortraits.Count; i < 4; i++)
            {
                // the stock HUD: a portrait per player and the count of stocks left
                var stock = Scenes.Make<StockPortrait>("Stock" + i, gui.stocksObj.transform);
                Scenes.Add<Animation>(stock.gameObject);
                stock.background = Scenes.Img("Background", stock.transform);
                stock.portrait = Scenes.Img("Portrait", stock.transform);
                Scenes.Make<Text>("Count", stock.transform);
                gui.stockPortraits.Add(stock);
            }
            foreach (TANKS.Character c in Scenes.characters)
                if (c.portraitSmallLose == c.portraitSmall) c.portraitSmallLose = new Sprite { name = c.characterName + "Lose" };
            TankViewUtility view = Scenes.tankViewPrefab.GetComponent<TankViewUtility>();
            if (!view.champagnePrefab.GetComponent<Champagne>()) view.champagnePrefab = Champagne();
            foreach (Map m in Scenes.maps) EngineHost.RegisterScene(m.scenePath, Arena);
            EngineHost.RegisterScene("Winner", Winner);
        }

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
            GameManager.roundLengthOverride = rounds;
            GameManager.instance.LaunchMap(0);
            for (int i = 0; i < 30 && (SceneManager.GetActiveScene().name == Scenes.Lobby || !GameManager.instance.levelInitialized); i++) EngineHost.RunFrame();
            return players;
        }

        /// <summary>The X stamped over a point taken back: a marker of its own kind.</summary>
        static GameObject CancelMark()
        {
            GameObject go = EngineHost.CreatePrefab("X");
            go.AddComponent<RectTransform>();
            Scenes.Add<Image>(go);
            var mark = Scenes.Add<ScoreZone>(go);
            mark.custom = true;
            mark.startingColor = Color.red;
            typeof(ScoreZone).GetField("point", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mark, Scenes.Img("Point", go.transform).gameObject);
            Scenes.Label("Count", go.transform);
            return go;
        }

        /// <summary>The "sip" prompt a scoreboard row shows beside a drinker: the sip, the count and a reason for each drink.</summary>
        static GameObject DrinkPrompt()
        {
            GameObject go = EngineHost.CreatePrefab("DrinkPrompt");
            go.AddComponent<RectTransform>();
            var prompt = Scenes.Add<DrinkPrompt>(go);
            prompt.sip = Scenes.Label("Sip", go.transform, "SIP");
            prompt.sip.gameObject.SetActive(false);
            prompt.multiplier = Scenes.Label("Multiplier", go.transform);
            Scenes.Anim(prompt.multiplier.gameObject);
            prompt.multiplier.gameObject.SetActive(false);
            prompt.reasons = Enumerable.Range(0, 3).Select(i => Scenes.Label("Reason" + i, go.transform, "CORKED")).ToArray();
            foreach (TextMeshProUGUI r in prompt.reasons) r.gameObject.SetActive(false);
            return go;
        }

        /// <summary>The bottle a tank carries with the Drinking mod and on the win screen: its cork is fired once.</summary>
        static GameObject Champagne()
        {
            GameObject go = EngineHost.CreatePrefab("Champagne");
            var bottle = Scenes.Add<Champagne>(go);
            bottle.champyBurst = Scenes.Make<ParticleSystem>("Burst", go.transform);
            bottle.champySpray = Scenes.Make<ParticleSystem>("Spray", go.transform);
            bottle.cork = Scenes.Make<Cork>("Cork", go.transform);
            bottle.corkTF = bottle.cork.transform;
            bottle.cork.corkRigid = Scenes.Add<Rigidbody2D>(bottle.cork.gameObject);
            bottle.cork.corkRigid.simulated = false;
            Scenes.Add<CircleCollider2D>(bottle.cork.gameObject).enabled = false;
            Scenes.Make<MeshRenderer>("Mesh", bottle.cork.transform).sharedMaterial = new Material((Shader)null) { name = "Cork" };
            Scenes.Make<ParticleSystem>("Trail", bottle.cork.transform);
            bottle.cork.settings = Scenes.tankPrefab.GetComponent<Player>().settings;
            bottle.cork.maxSkipAngle = 20f;
            bottle.cork.minSkipSpeed = 10f;
            return go;
        }

        /// <summary>The start's map, its blast zone edges placed on the terrain bounds (the zone sets the bounds from them).</summary>
        static void Arena()
        {
            Scenes.BuildArena();
            TerrainManager tm = UnityEngine.Object.FindObjectOfType<TerrainManager>();
            BlastZone zone = UnityEngine.Object.FindObjectOfType<BlastZone>();
            if (zone.xMin.transform.position == zone.xMax.transform.position)
            {
                zone.xMin.transform.position = new Vector3(tm.xMin - zone.buffer, 0f, 0f);
                zone.xMax.transform.position = new Vector3(tm.xMax + zone.buffer, 0f, 0f);
                zone.yMin.transform.position = new Vector3(0f, tm.yMin - zone.buffer, 0f);
                zone.yMax.transform.position = new Vector3(0f, tm.yMax + zone.buffer, 0f);
            }
        }

        /// <summary>The win screen: four podium slots (a spawn point over a pillar, a stats panel and a speech
        /// bubble each), the medals and the endgame manager.</summary>
        static void Winner()
        {
            Scenes.Level(Map.Zone.RustValley);
            GameObject canvas = Scenes.Obj("Canvas");
            Scenes.Add<UnityEngine.Canvas>(canvas);
            var end = Scenes.Make<EndgameManager>("EndgameManager");
            end.canvas = canvas;
            end.startDelay = 0.5f; end.endDelay = 0.5f; end.pillarMidDelay = 0.2f; end.assignTimeout = 2f;
            end.maxPillarHeight = 5f; end.winnerPromptHeight = 200f;
            end.drinkerPrompt = EngineHost.CreatePrefab("DrinkerPrompt");
            end.drinkerPrompt.AddComponent<RectTransform>();
            Scenes.Make<Text>("Text", end.drinkerPrompt.transform);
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
                Vector3 at = podium[i];
                GameObject s = Scenes.Obj("PlayerSpawn" + i);
                s.tag = "PlayerSpawn";
                s.transform.position = at;
                Scenes.Add<SpriteRenderer>(s);
                var spawn = Scenes.Add<PlayerSpawnScript>(s);
                spawn.num = i;
                spawn.twoPlayerAllowed = spawn.threePlayerAllowed = spawn.fourPlayerAllowed = true;

                // the pillar: its top is the floor the tank stands on; its trigger covers the tank above it
                GameObject top = Scenes.Ground("PillarTop" + i, at + new Vector3(0f, -4f, 0f), new Vector2(4f, 1f)).gameObject;
                var pillar = Scenes.Make<ScorePillar>("Pillar" + i);
                pillar.transform.position = at + new Vector3(0f, -4f, 0f);
                top.transform.SetParent(pillar.transform, true);
                var trigger = Scenes.Add<BoxCollider2D>(pillar.gameObject);
                trigger.isTrigger = true;
                trigger.size = new Vector2(4f, 10f);
                pillar.raiseTime = 0.5f; pillar.boopForce = 10f; pillar.chirpDelay = 0.1f;
                Scenes.Parts(pillar, "data");
                end.pillars[i] = pillar;

                var panel = Scenes.Make<StatsPanel>("StatsPanel" + i, canvas.transform);
                Scenes.Anim(panel.gameObject);
                panel.confirmPrompt = Scenes.Prompt("Confirm", panel.transform, InputPrompt.Prompt.BottomButton).gameObject;
                panel.bannerColors = Enumerable.Repeat(Color.white, 4).ToArray();
                panel.pinSprites = panel.bannerBackSprites = Enumerable.Range(0, 4).Select(k => new Sprite()).ToArray();
                panel.panels = Enumerable.Range(0, 6).Select(k => new Sprite()).ToArray();
                panel.shadowColors = Enumerable.Repeat(Color.black, 6).ToArray();
                Scenes.Parts(panel, "data");
                end.panels[i] = panel;

                var bubble = Scenes.Make<SpeechBubble>("Bubble" + i, canvas.transform);
                Scenes.Anim(bubble.gameObject);
                bubble.color = Enumerable.Repeat(Color.white, 6).ToArray();
                bubble.sprite = Enumerable.Range(0, 6).Select(k => Scenes.Obj("Sprite" + k, bubble.transform, false)).ToArray();
                bubble.winnerText = Scenes.Obj("WinnerText", bubble.transform, false);
                Scenes.Make<ParticleSystem>("Confetti", bubble.winnerText.transform);
                Scenes.Parts(bubble, "data");
                end.bubbles[i] = bubble;
            }
        }

        static Medal NewMedal(string name, float coolness, PlayerData.Stat stat, float threshold, bool atMost, bool copies)
        {
            Medal m = Scenes.Asset<Medal>(name);
            m.medalName = name;
            m.coolness = coolness;
            m.stat = stat;
            m.threshold = threshold;
            m.atMost = atMost;
            m.infiniteCopies = copies;
            m.medalLocalizedIndex = 211;
            m.sprite = new Sprite { name = name };
            return m;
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
