/*
 * Drives the game frame by frame through its single-player screens: the break-the-targets wheel
 * and maps, the experience panel, the pause menu, the music and the tutorial course. SoloTest
 * holds the shared steps: taps that leave time for menus, Until loops that run frames to a
 * condition, the walk from boot to the title and the wheel, a map launch, a tank landing on a
 * target and a timed full run. Every test reaches the title first and ends by checking the log for
 * exception lines.
 */
using System;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Base of the single-player job tests: the start's scenes with the solo parts, the game's static
    /// state as at a new start, and the console (where the engine writes exceptions) kept for the asserts.</summary>
    public abstract class SoloTest : GameTest
    {
        /// <summary>
        /// Registering here, before any LoadScene, means the tutorial scene fills SoloScenes' signs
        /// and finish line as soon as it loads.
        /// </summary>
        protected SoloTest()
        {
            SoloScenes.RegisterAll();
        }

        protected string Scene => SceneManager.GetActiveScene().name;

        /// <summary>Player 0 taps an action, then half a second passes (menus act on some presses after a delay).</summary>
        protected static void Tap(string action, float value = 1f)
        {
            InputHost.Tap(0, action, value);
            // The frames are part of every Tap, so a caller can read menu state right after it
            // without waiting.
            Frames(31);
        }

        /// <summary>Runs frames until the condition holds (at most n).</summary>
        protected static bool Until(Func<bool> done, int n = 600, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++)
            {
                // The condition is checked before each frame and once more after the last one. A
                // condition that already holds costs no frame, and n = 600 at 1/60 s allows up to
                // ten seconds.
                if (done()) return true;
                EngineHost.RunFrame(dt);
            }
            return done();
        }

        /// <summary>Boot, then the menu's title screen.</summary>
        protected void ToTitle()
        {
            SceneManager.LoadScene(Scenes.Boot);
            // Both the lobby's name and its MainMenuManager are awaited so later steps can read
            // menu state at once. The 30 frames after give the title time before the first tap.
            Assert.True(Until(() => Scene == Scenes.Lobby && MainMenuManager.instance != null));
            Frames(30);
        }

        protected static TargetManager Targets => TargetManager.instance;

        /// <summary>Title, the start menu's break-the-targets entry, and the wheel once its input opens (after a second).</summary>
        protected void ToTargetMenu()
        {
            ToTitle();
            // Confirm leaves the title for the start menu, where Pick moves to the single-player
            // entry.
            Tap("Confirm");
            Pick<SingleplayerOption>();
            Assert.Equal(MainMenuManager.Screens.breakTheTargets, MainMenuManager.currentScreen);
            Frames(60);
        }

        protected static BreakTheTargetsMenu Wheel => BreakTheTargetsMenu.instance;

        /// <summary>The map the wheel launches, then its countdown up to the moment the clock waits for a key.</summary>
        protected void Launch(string scene)
        {
            Tap("Confirm");
            // readyToStart marks the end of the countdown: targets are out and the clock waits for
            // the first key, which Run supplies.
            Assert.True(Until(() => Scene == scene && Targets != null && Targets.readyToStart));
        }

        /// <summary>The tank comes down on a target from above, as the player lands on it.</summary>
        protected static void Squash(TargetModeTarget t)
        {
            Player p = GameManager.instance.activePlayers[0].player;
            // The collision is sent by hand, with an upward contact normal and a downward relative
            // velocity matching the position and velocity set here. Each Squash takes three frames
            // (2 + 1), which Run allows for.
            p.transform.position = t.transform.position + Vector3.up * 1.5f;
            p.rb.velocity = Vector2.down * 10f;
            Frames(2);
            p.SendMessage("OnCollisionEnter2D", new Collision2D
            {
                collider = t.GetComponent<Collider2D>(),
                contacts = new[] { new ContactPoint2D { point = t.transform.position, normal = Vector2.up } },
                relativeVelocity = Vector2.down * 10f,
            });
            Frames(1);
        }

        /// <summary>Starts the clock with a key, plays for <paramref name="seconds"/> and breaks every target.</summary>
        protected static void Run(float seconds)
        {
            Assert.False(Targets.startClock);
            InputHost.Tap(0, "Jump");
            Frames(1);
            Assert.True(Targets.startClock);
            // The three frames each Squash takes are subtracted so that breaking the last target
            // ends near the asked time. For 9.5 s and six targets, 570 - 18 + 1 = 553 frames pass,
            // then 18 frames of squashing.
            Frames((int)(seconds * 60) - TargetsPerMap * 3 + 1);
            foreach (TargetModeTarget t in UnityEngine.Object.FindObjectsOfType<TargetModeTarget>()) Squash(t);
        }

        protected const int TargetsPerMap = SoloScenes.TargetsPerMap;

        /// <summary>The best-time label's start.</summary>
        protected static string Best() => LocalizedText.GetText(196) + ": ";

        /// <summary>
        /// Single fails on no record or more than one, so every use also checks that a run replaced
        /// its map's entry rather than adding another.
        /// </summary>
        protected static int Best(string scene) => SaveData.targetBest.Single(b => b.map == scene).clearTime;

        /// <summary>Moves the cursor of the open menu that holds an entry of type T to it and confirms it.</summary>
        protected static void Pick<T>() where T : MenuOption
        {
            // The first active BasicMenu holding a T is used; an inactive menu with the same kind
            // of entry is passed over.
            BasicMenu menu = UnityEngine.Object.FindObjectsOfType<BasicMenu>().First(m => m.active && m.options.Any(o => o is T));
            // The private selection field gives the cursor's place now, so the taps needed are
            // just the distance to the entry. A positive UIVertical moves the cursor down the
            // options array and a negative one up.
            int at = (int)typeof(BasicMenu).GetField("selection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
            int to = Array.FindIndex(menu.options, o => o is T);
            for (; at < to; at++) Tap("UIVertical");
            for (; at > to; at--) Tap("UIVertical", -1f);
            Tap("Confirm");
        }

        protected void NoExceptions()
        {
            // Distinct folds repeats of the same exception line, so the failure message lists each
            // once.
            string[] lines = log.ToString().Split('\n').Where(l => l.StartsWith("Exception:")).Distinct().ToArray();
            Assert.True(lines.Length == 0, string.Join("\n", lines));
        }
    }

    public class BreakTheTargetsTests : SoloTest
    {
        [Fact]
        public void ATargetRunKeepsItsBestTimeShowsItsMedalsAndFillsTheBoard()
        {
            // A time of 700 hundredths (7.00 s) on Target_1 is logged under another player before
            // the menu opens, so the board and the network best hold an entry faster than this
            // run.
            GameSparksHost.LogEventAs("Rival", "LeaderEvent", new System.Collections.Generic.Dictionary<string, object> { { "Time", 700 }, { "Map", "Target_1" } });
            ToTargetMenu();
            Assert.Equal("TARGET 1", Wheel.title.text);
            // A fresh save has no record for the first map, so the wheel shows N/A and no medal.
            Assert.Equal("N/A", Wheel.bestLocalTime.text);
            Assert.All(Wheel.medals, m => Assert.False(m.enabled));
            // right picks the next tank, which plays the map
            Tap("UIHorizontal");
            Assert.Equal(1, SinglePlayerPanel.singlePlayerChar);

            Launch("Target_1");
            // The tank picked on the wheel, index 1, is the one the map spawns for player 0.
            Assert.Same(GameManager.instance.characters[1], GameManager.instance.activePlayers[0].character);
            Assert.Equal(TargetsPerMap, Targets.targets);
            Assert.Equal(ModManager.GameMode.BreakTheTargets, ModManager.GetCurrentMode());
            Frames(60);
            Assert.False(Targets.startClock);
            // With no key pressed after a second on the map, the clock has not started and still
            // reads zero.
            Assert.EndsWith("0.00", Targets.timeUI.text);

            Run(9.5f);
            Assert.Equal(0, Targets.targets);
            int best = Best("Target_1");
            // Clear times are in hundredths, so a 9.5 s run lands near 950; the range allows for
            // the frames around the start key and the squashes.
            Assert.InRange(best, 940, 960);
            string stopped = Targets.timeUI.text;
            // 950 hundredths splits into 9 seconds and 50 hundredths for the monospaced clock
            // string.
            Assert.EndsWith(TimeHelper.GetMonospacedTimeString(best / 100, best % 100, true), stopped);
            Frames(60);
            // The text is the same 60 frames later, so the clock stopped on the last target.
            Assert.Equal(stopped, Targets.timeUI.text);

            // the end panel: the time, and the medals earned (under 20, 15 and 10 seconds, not under 8)
            Assert.False(Targets.quickRestartPrompt.activeSelf);
            Assert.True(Until(() => Targets.endPanel.activeSelf, 300));
            Frames(240);
            Assert.Equal(TimeHelper.GetTimeString(best), Targets.endTime.text);
            // The queued experience is the three earned medals' rewards added together: 50 + 125 +
            // 250 = 425.
            Assert.Equal(new[] { true, true, true, false }, Targets.medals.Select(m => m.enabled).ToArray());
            Assert.True(Targets.endNewPB.enabled);
            Assert.Equal(50 + 125 + 250, GameManager.queuedExp);
            Assert.Equal(Best() + TimeHelper.GetTimeString(best), Targets.bestTimeUI.text);
            // The network best line carries the other player's 7.00, not this run's slower time.
            Assert.Equal(LocalizedText.GetText(211) + " " + Best() + "7.00", Targets.netTimeUI.text);

            // the board page: the times sent, fastest first, around the player and then the global board
            Tap("ContextAction4");
            Assert.True(Targets.leaderboardCanvas.activeSelf);
            LeaderboardPanel[] rows = Targets.leaderboardCanvas.GetComponentsInChildren<LeaderboardPanel>();
            // Each row reads rank, name and time: the 7.00 entry first, then the player with this
            // run's time, then a blank third row, as only two times were sent.
            Assert.Equal(new[] { "1 Rival 7.00", "2 " + GameSparksManager.GetName() + " " + TimeHelper.GetTimeString(best), "  " },
                rows.Take(3).Select(r => r.rankText.text + " " + r.nameText.text + " " + r.timeText.text).ToArray());
            Tap("ContextAction2");
            // ContextAction2 switches to the other board, where the player still ranks 2.
            Assert.Equal(LocalizedText.GetText(211), Targets.leaderboardType.text);
            Assert.Equal("2", rows[1].rankText.text);

            // a quick restart reloads the map: a new clock with every target back, and the record kept on disk
            TargetManager first = Targets;
            Tap("ContextAction1");
            Assert.True(Until(() => Targets != first && Targets.readyToStart));
            Assert.Equal(TargetsPerMap, Targets.targets);
            Assert.Equal(Best() + TimeHelper.GetTimeString(best), Targets.bestTimeUI.text);
            // Loading the save from disk again and finding the same time shows the record was
            // written when the run ended, not just held in memory.
            Assert.True(SaveLoad.Load());
            Assert.Equal(best, Best("Target_1"));

            // a slower run keeps the best, shows the medals already earned and earns no experience again
            Run(12f);
            Assert.Equal(best, Best("Target_1"));
            Assert.True(Until(() => Targets.endPanel.activeSelf, 300));
            Frames(240);
            Assert.False(Targets.endNewPB.enabled);
            Assert.Equal(new[] { true, true, true, false }, Targets.medals.Select(m => m.enabled).ToArray());
            // The queue still holds 425: medals already earned pay nothing a second time.
            Assert.Equal(50 + 125 + 250, GameManager.queuedExp);

            // back to the wheel: the map shows its best time and medals
            Tap("Cancel");
            Assert.True(Until(() => Scene == Scenes.Lobby && Wheel != null && Wheel.isActiveAndEnabled));
            Assert.Equal(MainMenuManager.Screens.breakTheTargets, MainMenuManager.currentScreen);
            Assert.Equal("TARGET 1", Wheel.title.text);
            Assert.Equal(Best() + TimeHelper.GetTimeString(best), Wheel.bestLocalTime.text);
            Assert.Equal(new[] { true, true, true, false }, Wheel.medals.Select(m => m.enabled).ToArray());
            NoExceptions();
        }

        [Fact]
        public void TheWheelShowsEachMapsBestAndMedalsAndWillNotLaunchALockedMap()
        {
            ToTitle();
            // The record is added after the title is up, so it is in the save the wheel reads.
            // 1200 hundredths is 12.00 s, which earns only the 20 and 15 second medals.
            SaveData.targetBest.Add(new TargetBest(1200, "Target_2"));
            SinglePlayerPanel.changed = false;
            ToTargetMenu();
            // a first visit picks the tank at random, never the locked Santi
            Assert.True(SinglePlayerPanel.changed);
            Assert.InRange(SinglePlayerPanel.singlePlayerChar, 0, 3);
            Tap("UIVertical");
            Assert.Equal("TARGET 2", Wheel.title.text);
            Assert.Equal(Best() + "12.00", Wheel.bestLocalTime.text);
            Assert.Equal(new[] { true, true, false, false }, Wheel.medals.Select(m => m.enabled).ToArray());

            // up twice: past the first map to the last, locked until level 1 (a fresh save is level 0)
            Tap("UIVertical", -1f);
            // Two taps up from the first map wrap round to the last one.
            Tap("UIVertical", -1f);
            Assert.Equal(LocalizedText.GetText(205), Wheel.title.text);
            Assert.Equal("N/A", Wheel.bestLocalTime.text);
            Tap("Confirm");
            Frames(60);
            Assert.Equal(Scenes.Lobby, Scene);
            // Confirm on the locked map leaves the lobby loaded and does not switch to target
            // mode.
            Assert.NotEqual(ModManager.GameMode.BreakTheTargets, ModManager.GetCurrentMode());

            Tap("UIVertical");
            // Two taps down go from the last map, past the first, to Target_2, which then
            // launches.
            Tap("UIVertical");
            Launch("Target_2");
            NoExceptions();
        }

        [Fact]
        public void AFasterRunReplacesTheBestAndStampsOnlyTheMedalsItAdds()
        {
            ToTitle();
            // A 12.00 s record holds the first two medals. A 7.5 s run, under both 10 and 8 s,
            // adds the last two, so 250 + 400 = 650 is queued and only the added medals' sounds
            // play.
            SaveData.targetBest.Add(new TargetBest(1200, "Target_1"));
            ToTargetMenu();
            Launch("Target_1");
            // Clearing the audio log here leaves only this run's one-shot sounds for the checks
            // below.
            FMODUnity.AudioHost.Clear();
            Run(7.5f);
            int best = Best("Target_1");
            Assert.InRange(best, 740, 760);
            Assert.True(Until(() => Targets.endPanel.activeSelf, 300));
            Frames(300);
            Assert.True(Targets.endNewPB.enabled);
            Assert.All(Targets.medals, m => Assert.True(m.enabled));
            Assert.Equal(250 + 400, GameManager.queuedExp);
            string[] sounds = FMODUnity.AudioHost.OneShots.Select(o => o.path).ToArray();
            Assert.DoesNotContain("event:/Break_the_Targets_Bronze", sounds);
            Assert.Contains("event:/Break_the_Targets_Gold", sounds);
            Assert.Contains("event:/Break_the_Targets_Topstitch", sounds);
            // the board keeps the player's best
            Tap("ContextAction4");
            // The first leaderboard panel holds the player's time, the only entry on this board.
            Assert.Equal(TimeHelper.GetTimeString(best), Targets.leaderboardCanvas.GetComponentInChildren<LeaderboardPanel>().timeText.text);
            NoExceptions();
        }

        [Fact]
        public void ALostTankRestartsTheMapAndItsClock()
        {
            ToTargetMenu();
            Launch("Target_1");
            // Jump starts the clock and one target is broken, so the reload can be seen to bring
            // it back.
            InputHost.Tap(0, "Jump");
            Frames(60);
            Squash(UnityEngine.Object.FindObjectOfType<TargetModeTarget>());
            Assert.Equal(TargetsPerMap - 1, Targets.targets);
            TargetManager first = Targets;
            Player tank = GameManager.instance.activePlayers[0].player;
            // The pit's collider is passed to the tank's trigger handler, as when the tank falls
            // into it.
            tank.SendMessage("OnTriggerEnter2D", GameObject.Find("Pit").GetComponent<Collider2D>());
            Assert.True(tank.dead);
            Assert.True(Until(() => Targets != first && Targets.readyToStart));
            Assert.Equal(TargetsPerMap, Targets.targets);
            Assert.False(Targets.startClock);
            // No run finished, so no record was saved.
            Assert.Empty(SaveData.targetBest);
            NoExceptions();
        }
    }
}

namespace Game.Tests
{
    public class ExperienceTests : SoloTest
    {
        static ExpMenu Panel => UnityEngine.Object.FindObjectOfType<ExpMenu>();

        [Fact]
        public void EarnedExpFillsTheBarAndALevelShowsItsRewardAndUnlocksWhatItHolds()
        {
            // back from a run that earned 425: 250 take level 0 to 1, 175 are left for the next pass
            GameManager.queuedExp = 425;
            ToTitle();
            ExpMenu panel = Panel;
            // Loading the title takes the queue at once: the save is already at level 1 with 175
            // left queued, while the panel shows the move from 0 to 1 it is about to animate.
            Assert.True(ExpMenu.LevellingUp);
            Assert.Equal(1, SaveData.current.GetCurrentLevel());
            Assert.Equal(175, GameManager.queuedExp);
            Assert.Equal("0", panel.currentLevel.text);
            Assert.Equal("1", panel.nextLevel.text);

            // the title waits, and an early Confirm neither skips the panel nor opens the start menu
            Tap("Confirm");
            // The start menu stays closed and the panel keeps going: the early press is not taken
            // by the title.
            Assert.False(TitleScreenManager.instance.menu.activeSelf);
            Assert.True(ExpMenu.LevellingUp);

            // the bar fills from empty to full, then the level-up and its reward
            Assert.True(Until(() => panel.barFill.fillAmount > 0.3f && panel.barFill.fillAmount < 0.9f, 300));
            Assert.True(Until(() => panel.levelUpText.text == LocalizedText.GetText(206), 300));
            Assert.Equal(1f, panel.barFill.fillAmount);
            Assert.Equal("1", panel.levelDisplay.GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.True(Until(() => panel.skipButton.activeSelf, 600));
            Assert.Equal("1", panel.newLevelText.text);
            Assert.Equal(LocalizedText.GetText(239), panel.levelUpText.text);
            Assert.True(panel.mapReward.activeSelf);
            Assert.False(panel.modReward.activeSelf);
            // Level 1's reward entry is a map, so the map reward shows with that entry's image and
            // the mod reward stays hidden.
            Assert.Equal(panel.rewards[1].rewardImage, panel.mapImage.sprite);

            // Confirm takes the rest: 175 of the 300 level 1 needs, no second level
            Tap("Confirm");
            Assert.False(ExpMenu.LevellingUp);
            Assert.Equal(0, GameManager.queuedExp);
            // 175 of the 300 that level 1 needs is a fill of about 0.583, which the bar must reach
            // to within 0.001.
            Assert.Equal(175, SaveData.current.GetCurrentExp());
            Assert.True(Until(() => Math.Abs(panel.barFill.fillAmount - 175f / 300f) < 0.001f, 400));

            // the map locked to level 1 is open on the wheel
            Assert.True(Until(() => !ExpMenu.LevellingUp && panel.transform.localPosition.y < -900f, 600));
            Tap("Confirm");
            Pick<SingleplayerOption>();
            Frames(60);
            // One tap up wraps to the last map, now open at level 1, so it shows its number rather
            // than the locked title.
            Tap("UIVertical", -1f);
            Assert.Equal("TARGET " + SoloScenes.TargetMaps, BreakTheTargetsMenu.instance.title.text);
            NoExceptions();
        }

        [Fact]
        public void ExactlyALevelsNeedLeavesNothingAndTheLastRewardedLevelTakesNoMore()
        {
            // 250 is exactly level 0's need, so it gives level 1 with nothing left over and
            // nothing queued.
            GameManager.queuedExp = 250;
            ToTitle();
            Assert.True(ExpMenu.LevellingUp);
            Assert.Equal(1, SaveData.current.GetCurrentLevel());
            Assert.Equal(0, SaveData.current.GetCurrentExp());
            Assert.Equal(0, GameManager.queuedExp);

            // past level 9 the levels go on: level 10 shows its reward, the character it unlocks, and the first
            // level achievement unlocks
            SaveData.current.level = 9;
            GameManager.queuedExp = SaveData.current.GetExpFromCurrentLevelToNextLevel(9);
            ExpMenu.LevellingUp = false;
            SceneManager.LoadScene(Scenes.Lobby);
            Frames(2);
            Assert.True(ExpMenu.LevellingUp);
            Assert.Equal(10, SaveData.current.GetCurrentLevel());
            // Level 10 unlocks the first level achievement but not the second.
            Assert.True(Facepunch.Steamworks.Client.Instance.Achievements.Find("Pilot's License").State);
            Assert.False(Facepunch.Steamworks.Client.Instance.Achievements.Find("Certified Skydog").State);
            Assert.True(Until(() => Panel.skipButton.activeSelf, 600));
            Assert.Equal(LocalizedText.GetText(236), Panel.levelUpText.text);
            // Level 10's reward is a character, so the character reward shows.
            Assert.True(Panel.santiReward.activeSelf);
            Tap("Confirm");
            Assert.False(ExpMenu.LevellingUp);

            // at the last level the game counts (the last level achievement's), nothing further is shown, kept or
            // taken from the queue
            SaveData.current.level = Panel.rewards.Length - 1;
            GameManager.queuedExp = 100;
            ExpMenu.LevellingUp = false;
            SceneManager.LoadScene(Scenes.Lobby);
            Frames(200);
            Assert.False(ExpMenu.LevellingUp);
            Assert.Equal(Panel.rewards.Length - 1, SaveData.current.GetCurrentLevel());
            Assert.Equal(0, SaveData.current.GetCurrentExp());
            Assert.Equal(100, GameManager.queuedExp);
            Assert.Equal(0f, Panel.barFill.fillAmount);
            NoExceptions();
        }
    }
}

namespace Game.Tests
{
    public class PauseTests : SoloTest
    {
        static PauseMenu Menu => GUIManager.instance.pauseMenu;

        /// <summary>Moves the pause menu's cursor down from the top to the entry of type T (inactive entries are passed
        /// over) and confirms it.</summary>
        static void Choose<T>() where T : MenuOption
        {
            // Choose starts from the top entry and taps once for each active entry above the
            // target, because the cursor skips inactive ones. Unlike Pick, it does not read the
            // cursor's place.
            int index = Array.FindIndex(Menu.options, o => o.GetComponent<T>() != null);
            for (int i = 0; i < index; i++) if (Menu.options[i].activeSelf) Tap("UIVertical");
            Tap("Confirm");
        }

        [Fact]
        public void PauseStopsTheRunAndEachEntryDoesItsPart()
        {
            ToTargetMenu();
            Launch("Target_1");
            Tap("Pause");
            Assert.True(GameManager.instance.paused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Menu.active);
            Assert.True(Menu.mainMenu.activeSelf);
            Assert.Equal(LocalizedText.GetText(123) + ": P1", Menu.pausedText.text);
            Assert.True(Menu.GetComponentInChildren<RestartOption>().gameObject.activeSelf);
            // Time.time follows the scaled clock, so with timeScale 0 it stays the same across 30
            // frames.
            float time = Time.time;
            Frames(30);
            Assert.Equal(time, Time.time);

            // resume
            Choose<ResumeOption>();
            Assert.False(GameManager.instance.paused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Menu.active);

            // restart: the map again, unpaused
            TargetManager first = Targets;
            Tap("Pause");
            Choose<RestartOption>();
            // Restart reloads the map with a new TargetManager and leaves the game unpaused.
            Assert.True(Until(() => Targets != first && Targets.readyToStart));
            Assert.False(GameManager.instance.paused);

            // options, and back out of them to the list, and out of the list to the game
            Tap("Pause");
            Choose<OptionsOption>();
            Assert.True(Menu.optionsMenu.activeSelf);
            Assert.True(Menu.optionsMenu.GetComponent<TabbedMenu>().active);
            Assert.False(Menu.mainMenu.activeSelf);
            // The first Cancel steps back from options to the list and keeps the game paused; the
            // second closes the pause.
            Tap("Cancel");
            Assert.False(Menu.optionsMenu.activeSelf);
            Assert.True(Menu.mainMenu.activeSelf);
            Assert.True(GameManager.instance.paused);
            Tap("Cancel");
            Assert.False(GameManager.instance.paused);

            // leave: in target mode the entry reads "return to menu" and goes back to the wheel
            Tap("Pause");
            LobbyOption leave = Menu.GetComponentInChildren<LobbyOption>();
            // In target mode the leave entry's label is text 213, and choosing it lands on the
            // lobby's wheel screen, not the title.
            Assert.Equal(LocalizedText.GetText(213), leave.text.text);
            Choose<LobbyOption>();
            Assert.True(Until(() => Scene == Scenes.Lobby && MainMenuManager.instance != null));
            Frames(10);
            Assert.Equal(MainMenuManager.Screens.breakTheTargets, MainMenuManager.currentScreen);
            Assert.False(GameManager.instance.paused);
            Assert.Equal(1f, Time.timeScale);
            NoExceptions();
        }

        [Fact]
        public void ALostPadPausesTheRunUntilAFreePadTakesItsPlace()
        {
            ToTitle();
            // Only joystick 2 is used to reach the map, so the controller bound to the single
            // player can be checked to be that pad.
            Joystick pad = InputHost.AddJoystick(2);
            InputHost.Tap(2, "Confirm");
            Frames(31);
            int entry = Array.FindIndex(UnityEngine.Object.FindObjectOfType<StartMenu>().options, o => o is SingleplayerOption);
            // i <= entry gives entry + 1 taps: UIVertical on each pass but the last, and Confirm
            // on the last.
            for (int i = 0; i <= entry; i++)
            {
                InputHost.Tap(2, i < entry ? "UIVertical" : "Confirm");
                Frames(31);
            }
            Frames(60);
            InputHost.Tap(2, "Confirm");
            Assert.True(Until(() => Scene == "Target_1" && Targets != null && Targets.readyToStart));
            Assert.Same(ReInput.players.GetPlayer(2), GameManager.instance.singlePlayerController);
            PlayerData data = GameManager.instance.activePlayers[0];
            Assert.Same(ReInput.players.GetPlayer(2), data.controller);

            InputHost.RemoveJoystick(pad);
            // Removing the pad brings up the reconnect panel within a second and pauses the game,
            // with the pause list hidden.
            Assert.True(Until(() => Menu.reconnectPanel.activeSelf, 60));
            Assert.False(data.Connected());
            Assert.True(GameManager.instance.paused);
            Assert.False(Menu.mainMenu.activeSelf);
            ReconnectPlayerPanel panel = Menu.reconnectPanel.GetComponent<ReconnectPlayerPanel>();
            Frames(2);
            // The drop-in text is the localized label followed by " (1)" for the first player's
            // slot.
            Assert.Equal(LocalizedText.GetText(359, false) + " (1)", panel.dropInText.text);

            // a press that is not the drop-in claims nothing
            InputHost.AddJoystick(3);
            InputHost.Tap(3, "Confirm");
            Frames(5);
            Assert.True(Menu.reconnectPanel.activeSelf);
            // Confirm on the new pad leaves the slot empty; only DropIn claims it.
            Assert.Null(data.controller);

            InputHost.Tap(3, "DropIn");
            Frames(5);
            Assert.Same(ReInput.players.GetPlayer(3), data.controller);
            Assert.True(data.Connected());
            Assert.False(GameManager.instance.paused);
            Assert.False(Menu.reconnectPanel.activeSelf);
            Assert.Equal(1f, Time.timeScale);

            // lost again, a held Cancel gives up waiting: unpaused, back to the lobby
            InputHost.RemoveJoystick(ReInput.players.GetPlayer(3).controllers.Joysticks[0]);
            Assert.True(Until(() => Menu.reconnectPanel.activeSelf, 60));
            // Cancel is held rather than tapped, and released only once the lobby has loaded.
            InputHost.Press(0, "Cancel");
            Assert.True(Until(() => Scene == Scenes.Lobby, 120));
            InputHost.Release(0, "Cancel");
            Assert.False(GameManager.instance.paused);
            NoExceptions();
        }

        [Fact]
        public void PauseIsRefusedInTheMenuAndAfterAFinishAndQuitClosesTheGame()
        {
            ToTitle();
            Tap("Pause");
            // Pause on the title is ignored: the pause flag stays unset and time runs on.
            Assert.False(GameManager.instance.paused);
            Assert.Equal(1f, Time.timeScale);

            Tap("Confirm");
            Pick<SingleplayerOption>();
            Frames(60);
            Launch("Target_1");
            Run(5f);
            // Once the last target breaks the map is finished, and Pause is refused there as well.
            Assert.True(TargetManager.isFinished);
            Tap("Pause");
            Assert.False(GameManager.instance.paused);

            TargetManager first = Targets;
            Assert.True(Until(() => Targets.endPanel.activeSelf, 300));
            Frames(240);
            Tap("ContextAction1");
            // A quick restart gives a fresh map where Pause works again, so Quit can be reached.
            Assert.True(Until(() => Targets != first && Targets.readyToStart));
            Tap("Pause");
            Assert.True(GameManager.instance.paused);
            Choose<QuitOption>();
            // Quit asks the engine host to close and marks the scene loader as quitting.
            Assert.True(EngineHost.quitRequested);
            Assert.True(SceneLoader.instance.quitting);
            NoExceptions();
        }
    }
}

namespace Game.Tests
{
    public class MusicTests : SoloTest
    {
        static MusicManager Music => MusicManager.instance;

        static string PathOf(FMOD.Studio.EventInstance e)
        {
            // A null instance gives a null path, so a missing song compares unequal to any event
            // path.
            if (e == null) return null;
            e.getDescription(out FMOD.Studio.EventDescription d);
            d.getPath(out string path);
            return path;
        }

        static bool Playing(FMOD.Studio.EventInstance e)
        {
            // Only PLAYING counts, so an instance that is stopping or stopped reads as not
            // playing.
            e.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);
            return state == FMOD.Studio.PLAYBACK_STATE.PLAYING;
        }

        static float Value(FMOD.Studio.ParameterInstance p)
        {
            p.getValue(out float v);
            return v;
        }

        static string[] OneShots => FMODUnity.AudioHost.OneShots.Select(o => o.path).ToArray();

        [Fact]
        public void EachScreenStartsItsSongAndAmbienceAndTheSongFadesWhenTheScreenChanges()
        {
            ToTitle();
            FMOD.Studio.EventInstance title = Music.songLoop;
            Assert.Equal("event:/Bootup_Stinger", PathOf(title));
            Assert.True(Playing(title));

            Tap("Confirm");
            Assert.Contains("event:/UI_Soft_Confirm", OneShots);
            Tap("UIVertical");
            Assert.Contains("event:/UI_Nav", OneShots);
            Pick<MultiplayerOption>();
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            FMOD.Studio.EventInstance lobby = Music.songLoop;
            Assert.Equal("event:/Lobby_Loop", PathOf(lobby));
            Assert.True(Playing(lobby));
            // Starting the lobby loop stopped the title stinger.
            Assert.False(Playing(title));

            // the two keyboard halves drop in and lock in: the maps open, the lobby song fades out, the first
            // zone's ambience comes in
            InputHost.TapKey(KeyCode.Space);
            Frames(30);
            InputHost.TapKey(KeyCode.Return);
            Frames(30);
            InputHost.Tap(0, "DropIn");
            Frames(30);
            InputHost.Tap(1, "DropIn");
            // Only 2 frames follow the last DropIn, so the maps screen is caught before the song's
            // fade has gone far.
            Frames(2);
            Assert.Equal(MainMenuManager.Screens.maps, MainMenuManager.currentScreen);
            Frames(20);
            // Twenty frames into the fade, the song's level is between 0.1 and 0.9, neither full
            // nor gone; the song loop is dropped within 60 frames.
            Assert.InRange(Value(Music.masteri), 0.1f, 0.9f);
            Assert.True(Until(() => Music.songLoop == null, 60));
            Assert.False(Playing(lobby));
            // ambienceMaster at exactly 1 marks the zone ambience as fully faded in.
            Assert.True(Until(() => Music.ambienceLoop != null && Value(Music.ambienceMaster) == 1f, 120));
            FMOD.Studio.EventInstance zone1 = Music.ambienceLoop;
            Assert.Equal(Scenes.playlists[0].ambiencePath, PathOf(zone1));
            Assert.True(Playing(zone1));

            // the next zone brings its own ambience; launching it starts its song
            Frames(60);
            Tap("UIHorizontal");
            // Moving to the next zone swaps the ambience at once and stops the first zone's.
            Assert.Equal(Scenes.playlists[1].ambiencePath, PathOf(Music.ambienceLoop));
            Assert.False(Playing(zone1));
            Frames(60);
            Tap("Confirm");
            // The zone's song starts on Confirm, before the scene loads, and the ambience is still
            // playing after the load.
            Assert.Equal(Scenes.playlists[1].soundtrackPath, PathOf(Music.songLoop));
            Assert.True(Playing(Music.songLoop));
            Assert.True(Until(() => Scene.StartsWith(Scenes.playlists[1].listName), 300));
            Assert.True(Playing(Music.ambienceLoop));
            NoExceptions();
        }

        [Fact]
        public void TheCreditsPlayTheirThemeAndGoBackToTheTitle()
        {
            ToTitle();
            Tap("Confirm");
            Pick<ExtrasOption>();
            Assert.Equal(MainMenuManager.Screens.extras, MainMenuManager.currentScreen);
            FMOD.Studio.EventInstance title = Music.songLoop;
            Pick<CreditsOption>();
            Assert.True(Until(() => Scene == Scenes.Credits, 120));
            Frames(5);
            FMOD.Studio.EventInstance credits = Music.songLoop;
            Assert.Equal("event:/Credit_Theme", PathOf(credits));
            Assert.True(Playing(credits));
            Assert.False(Playing(title));

            // the roll ends at the title, whose stinger comes back in place of the theme
            Assert.True(Until(() => Scene == Scenes.Lobby && MainMenuManager.instance != null, 400));
            Frames(10);
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
            Assert.Equal("event:/Bootup_Stinger", PathOf(Music.songLoop));
            Assert.True(Playing(Music.songLoop));
            Assert.False(Playing(credits));
            NoExceptions();
        }

        [Fact]
        public void AHonkAndEachBrokenTargetFireTheirEvents()
        {
            ToTargetMenu();
            Launch("Target_1");
            FMODUnity.AudioHost.Clear();
            InputHost.Tap(0, "Honk");
            Frames(2);
            // Honk also starts the clock, and exactly one honk event fires.
            Assert.True(Targets.startClock);
            Assert.Equal(new[] { "event:/Honk_Nalani" }, OneShots.Where(p => p.StartsWith("event:/Honk")).ToArray());
            foreach (TargetModeTarget t in UnityEngine.Object.FindObjectsOfType<TargetModeTarget>()) Squash(t);
            // six targets play the six-note scale, one note a target
            Assert.Equal(new[] { "event:/Target_Note1", "event:/Target_Note2", "event:/Target_Note3", "event:/Target_Note5", "event:/Target_Note6", "event:/Target_Note8" },
                OneShots.Where(p => p.StartsWith("event:/Target_Note")).ToArray());
            // With every target broken, the tone pointer is back at 0.
            Assert.Equal(0, Targets.tonePointer);
            NoExceptions();
        }

        [Fact]
        public void TheSongAlreadyPlayingIsKeptAndAFadeEndsByStoppingIt()
        {
            ToTitle();
            FMOD.Studio.EventInstance title = Music.songLoop;
            int made = FMODUnity.AudioHost.Instances.Count;
            // Asking for the song already playing keeps the same instance, and the instance count
            // shows none was made.
            Music.loadSong("event:/Bootup_Stinger", false, 1);
            Assert.Same(title, Music.songLoop);
            Assert.Equal(made, FMODUnity.AudioHost.Instances.Count);

            // a fade takes the song's level down over three quarters of a second, then stops it
            Music.startFadeOut(Music.masteri);
            Frames(20);
            // 20 frames is under half of the 45 frames in three quarters of a second, so the level
            // is caught part way down while the song still plays. Within 30 more frames the song
            // is stopped and songLoop cleared.
            Assert.InRange(Value(Music.masteri), 0.4f, 0.7f);
            Assert.True(Playing(title));
            Assert.True(Until(() => Music.songLoop == null, 30));
            Assert.False(Playing(title));
            // with no song left, a fade asks nothing
            Music.startFadeOut(Music.masteri);
            // With no song loaded, no fade starts and fadingSong stays false.
            Assert.False(Music.fadingSong);
            NoExceptions();
        }
    }
}

namespace Game.Tests
{
    public class TutorialTests : SoloTest
    {
        static Player Tank => GameManager.instance.activePlayers[0].player;

        /// <summary>Title, extras, tutorial; then the course until its tank is spawned.</summary>
        void ToTutorial()
        {
            ToTitle();
            Tap("Confirm");
            Pick<ExtrasOption>();
            Pick<TutorialOption>();
            // The course is ready once the level is initialized and exactly one player has a tank.
            Assert.True(Until(() => Scene == Scenes.Tutorial && GameManager.instance.levelInitialized
                && GameManager.instance.activePlayers.Count == 1 && Tank != null));
        }

        /// <summary>The tank drives to a trigger; each trigger its hull then touches gets the message the engine sends (enter, stay or exit).</summary>
        static void Drive(Component trigger, string message)
        {
            // The tank is placed on the trigger first, so IsTouching finds the overlaps the
            // message is sent for; colliders without a handler for it are skipped.
            Tank.transform.position = trigger.transform.position;
            Collider2D hull = Tank.GetComponent<Collider2D>();
            foreach (Collider2D c in UnityEngine.Object.FindObjectsOfType<Collider2D>())
                if (c.isTrigger && hull.IsTouching(c)) c.SendMessage(message, hull, SendMessageOptions.DontRequireReceiver);
            Frames(1);
        }

        [Fact]
        public void TheTutorialLoadsFromTheMenuItsSignsCompleteTheirSectionsAndTheFinishReturnsToTheTitle()
        {
            ToTutorial();
            Assert.Equal(ModManager.GameMode.Tutorial, ModManager.GetCurrentMode());
            Assert.Equal("event:/Tutorial_Ambience", MusicPath(MusicManager.instance.ambienceLoop));
            FinishLine finish = SoloScenes.finish;
            // Every sign starts with its screen off.
            Assert.All(SoloScenes.signs, s => Assert.False(s.render.enabled));

            float[] reached = new float[7];
            for (int i = 0; i < SoloScenes.signs.Length; i++)
            {
                TutorialSign sign = SoloScenes.signs[i];
                // 60 frames before each sign make every section longer than 0.9 s.
                Frames(60);
                FMODUnity.AudioHost.Clear();
                Drive(sign, "OnTriggerStay2D");
                reached[i] = finish.time;
                Assert.True(sign.render.enabled);
                Assert.Contains("event:/Tv_On", FMODUnity.AudioHost.OneShots.Select(o => o.path));
                // The sections timed so far add up to the finish clock at this sign, to within
                // 0.05 s, so each section runs from the previous sign to this one.
                Assert.InRange(finish.sectionTime.Take(i + 1).Sum(), reached[i] - 0.05f, reached[i]);
                Assert.True(finish.sectionTime[i] > 0.9f);
                Drive(sign, "OnTriggerExit2D");
                Assert.False(sign.render.enabled);
                Assert.Contains("event:/Tv_Off", FMODUnity.AudioHost.OneShots.Select(o => o.path));
            }

            // the shoot section's two targets, each hit by a shell the tank fires, raise its gate once
            TargetGate gate = UnityEngine.Object.FindObjectOfType<TargetGate>();
            float shut = gate.transform.position.y;
            FMODUnity.AudioHost.Clear();
            foreach (Target target in UnityEngine.Object.FindObjectsOfType<Target>())
            {
                Frames(60);
                InputHost.Tap(0, "Fire");
                // A live shell must appear within 10 frames of Fire; that shell is then sent into
                // the target.
                Assert.True(Until(() => GameManager.instance.shellList.Exists(s => !s.dead), 10));
                ShellScript shell = GameManager.instance.shellList.Find(s => !s.dead);
                target.SendMessage("OnCollisionEnter2D", new Collision2D { collider = shell.GetComponent<Collider2D>() });
            }
            Frames(60);
            // Gate_Raise fires exactly once for both targets, and the gate ends higher than it
            // started.
            Assert.Single(FMODUnity.AudioHost.OneShots, o => o.path == "event:/Gate_Raise");
            Assert.True(gate.transform.position.y > shut);

            // going back to the first sign shows it again but does not time its section twice
            float first = finish.sectionTime[0];
            Drive(SoloScenes.signs[0], "OnTriggerStay2D");
            Assert.True(SoloScenes.signs[0].render.enabled);
            // Touching the first sign again lights it but leaves its section time as it was.
            Assert.Equal(first, finish.sectionTime[0]);

            Frames(60);
            Drive(finish, "OnTriggerEnter2D");
            // The finish times the last section, index 6, and then stops the camera tracking and
            // disables its own collider.
            Assert.True(finish.sectionTime[6] > 0.9f);
            Assert.True(finish.cam.noTracking);
            Assert.False(finish.GetComponent<Collider2D>().enabled);
            Assert.True(Until(() => Scene == Scenes.Lobby && MainMenuManager.instance != null, 300));
            Frames(10);
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
            Assert.NotEqual(ModManager.GameMode.Tutorial, ModManager.GetCurrentMode());
            Assert.Empty(GameManager.instance.activePlayers);
            // Single requires exactly one completion report. TrimEnd removes a trailing carriage
            // return so $ matches at the real line end, and the pattern rejects a "Complete=0"
            // entry followed by a comma or the end.
            string report = log.ToString().Split('\n').Single(l => l.Contains("Analytics event TutorialCompleteNew"));
            Assert.DoesNotMatch("Complete=0(,|$)", report.TrimEnd());
            Assert.DoesNotContain("Analytics event TutorialUnfinished", log.ToString());
            NoExceptions();
        }

        [Fact]
        public void LeavingTheTutorialEarlyReportsTheLastSectionAndGoesToTheTitle()
        {
            ToTutorial();
            Frames(60);
            Drive(SoloScenes.signs[0], "OnTriggerStay2D");
            Drive(SoloScenes.signs[1], "OnTriggerStay2D");
            Tap("Pause");
            PauseMenu menu = GUIManager.instance.pauseMenu;
            Assert.True(menu.active);
            // Passing true includes inactive children, so the restart entry is found and seen to
            // be hidden in the tutorial.
            Assert.False(menu.GetComponentInChildren<RestartOption>(true).gameObject.activeSelf);
            Assert.Equal(LocalizedText.GetText(213), menu.GetComponentInChildren<LobbyOption>().text.text);
            Pick(menu);
            Assert.True(Until(() => Scene == Scenes.Lobby && MainMenuManager.instance != null, 300));
            Frames(10);
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
            Assert.Contains("Analytics event TutorialUnfinished", log.ToString());
            // endedAtSection=1 matches the second sign, the last one reached before leaving.
            Assert.Contains("endedAtSection=1", log.ToString());
            Assert.DoesNotContain("Analytics event TutorialCompleteNew", log.ToString());
            NoExceptions();
        }

        [Fact]
        public void ACameraZoneMovesTheViewOnlyForTheTankAndTheNextZoneGivesItBack()
        {
            // the course's zones: over the double jump (sign 3) the view holds its height and looks ahead, over the flip it
            // frames the tank as before
            ToTutorial();
            Transform cam = CameraController.GetCamera().transform;
            Drive(SoloScenes.signs[2], "OnTriggerStay2D");
            Frames(180);
            Vector3 alone = cam.position;
            Assert.Equal(-1f, alone.x, 1);
            // Precision 1 compares to one decimal place. After three seconds on the third sign's
            // zone, the view sits at these coordinates.
            Assert.Equal(4f + 2f, alone.y, 1);

            // a shell passing through a zone leaves the camera alone
            CameraZone zone = GameObject.Find("CameraZone0").GetComponent<CameraZone>();
            var stray = UnityEngine.Object.Instantiate(Scenes.shellPrefab, zone.transform.position, Quaternion.identity);
            // A shell's collider sent to the zone's handler must leave the camera where it was.
            zone.SendMessage("OnTriggerStay2D", stray.GetComponent<Collider2D>());
            Frames(180);
            Assert.Equal(0f, Vector3.Distance(cam.position, alone), 1);

            Drive(SoloScenes.signs[3], "OnTriggerStay2D");
            Frames(180);
            // The fourth sign's zone moves the view ahead and up; the fifth brings it back to the
            // earlier height.
            Assert.Equal(6f + 3f, cam.position.x, 1);
            Assert.Equal(10f, cam.position.y, 1);

            Drive(SoloScenes.signs[4], "OnTriggerStay2D");
            Frames(180);
            Assert.Equal(13f, cam.position.x, 1);
            Assert.Equal(4f + 2f, cam.position.y, 1);
            NoExceptions();
        }

        /// <summary>The pause menu's leave entry: down past the active entries above it, then Confirm.</summary>
        static void Pick(PauseMenu menu)
        {
            // Counts only active entries above the leave entry, as the cursor skips the hidden
            // restart entry.
            int index = Array.FindIndex(menu.options, o => o.GetComponent<LobbyOption>() != null);
            for (int i = 0; i < index; i++) if (menu.options[i].activeSelf) Tap("UIVertical");
            Tap("Confirm");
        }

        static string MusicPath(FMOD.Studio.EventInstance e)
        {
            // Unlike PathOf there is no null check, so this needs a live instance.
            e.getDescription(out FMOD.Studio.EventDescription d);
            d.getPath(out string path);
            return path;
        }
    }
}
