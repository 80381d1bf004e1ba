using System;
using System.IO;
using System.Linq;
using FMOD.Studio;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Boot, save and settings, title and menu, options, controls, run from the start's
    /// "Boot" scene with player 0's keyboard pressing the actions and keys through the Rewired stand-in.
    /// </summary>
    public abstract class MenuTest : GameTest
    {
        protected MenuTest()
        {
            NewLaunch();
        }

        /// <summary>The game's statics as a new process has them, and the start's scenes.</summary>
        static void NewLaunch()
        {
            ResetStatics();
            LocalizedText.localizedText = null;
            Scenes.RegisterAll();
        }

        /// <summary>The game quits and starts again, on the files in folder.</summary>
        protected static void Relaunch(string folder)
        {
            EngineHost.Reset();
            SaveData.current = null;
            Environment.SetEnvironmentVariable("GAME_DATA", folder);
            NewLaunch();
        }

        protected static string Scene => SceneManager.GetActiveScene().name;

        protected static bool Until(Func<bool> done, int n = 600)
        {
            for (int i = 0; i < n && !done(); i++) EngineHost.RunFrame();
            return done();
        }

        /// <summary>The boot screen, then the menu scene's title.</summary>
        protected static void Boot()
        {
            SceneManager.LoadScene(Scenes.Boot);
            Assert.True(Until(() => Scene == Scenes.Lobby && MainMenuManager.instance != null));
            Frames(30);
        }

        protected static void Tap(string action, float value = 1f)
        {
            InputHost.Tap(0, action, value);
            Frames(31);
        }

        protected static void Key(KeyCode key)
        {
            InputHost.TapKey(key);
            Frames(31);
        }

        /// <summary>Moves the menu's cursor down to the entry and confirms it.</summary>
        protected static void Choose(BasicMenu menu, MenuOption entry)
        {
            for (int i = 0; i < menu.options.Length && menu.GetSelected() != entry; i++) Tap("UIVertical");
            Assert.Same(entry, menu.GetSelected());
            Tap("Confirm");
        }

        protected static StartMenu Start => TitleScreenManager.instance.menu.GetComponent<StartMenu>();
        protected static OptionsMenu Options => OptionsMenu.instance;
        protected static T Entry<T>(BasicMenu menu, string name = null) where T : MenuOption
        {
            return menu.options.OfType<T>().First(o => name == null || o.name == name);
        }

        /// <summary>The value label an entry shows.</summary>
        protected static string Value(MenuOption entry) => entry.transform.Find("Value").GetComponent<TMP_Text>().text;

        /// <summary>The title: Confirm opens the start menu; its Options entry opens the options screen.</summary>
        protected static void OpenOptions()
        {
            if (!Start.gameObject.activeInHierarchy) Tap("Confirm");
            Choose(Start, Entry<OptionsOptionMain>(Start));
            Assert.Equal(MainMenuManager.Screens.options, MainMenuManager.currentScreen);
        }

        /// <summary>The scene's camera and the GUI camera smooth with the highest FXAA preset.</summary>
        protected static void AssertHighAntialiasing()
        {
            foreach (Camera c in new[] { CameraController.GetCamera(), GUICameraScript.instance.cam })
            {
                AntialiasingModel model = c.GetComponent<PostProcessingBehaviour>().profile.antialiasing;
                Assert.True(model.enabled);
                Assert.Equal(AntialiasingModel.FxaaPreset.ExtremeQuality, model.settings.fxaaSettings.preset);
            }
        }

        protected static float Volume(Bus bus)
        {
            bus.getVolume(out float v);
            return v;
        }
    }

    public class BootJobTests : MenuTest
    {
        [Fact]
        public void BootMakesEachManagerOnceAndASaveAppliesTheSettingsAndOpensTheMenuButAnUnreadableSaveQuits()
        {
            // the settings of an earlier run: quieter music, 90 frames a second, no screen shake
            File.WriteAllLines(SettingsData.GetPath(), new[] { "int musicVolSetting 40", "int frameCapSetting 90", "bool shakeSetting 0" });
            Boot();
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
            Assert.True(SaveLoad.newSave);
            Assert.StartsWith("SAVE 1", File.ReadAllText(SaveLoad.GetPath()));
            Assert.Equal(0.4f, Volume(MusicManager.instance.musicBus), 3);
            Assert.Equal(1f, Volume(MusicManager.instance.masterBus), 3);
            Assert.Equal(90, Application.targetFrameRate);
            Assert.False(ShakeManager.shakeEnabled);

            // the menu scene loads again (back to the title): its ManagerManager makes no copies
            GameManager.instance.ReturnToTitle();
            Assert.True(Until(() => !SceneLoader.loading && MainMenuManager.instance != null));
            Frames(30);
            Assert.Equal(Scenes.Lobby, Scene);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<GameManager>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<GUIManager>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<MusicManager>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<SceneLoader>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ParticleManager>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<GameSparksManager>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<SteamManager>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AchievementManager>());

            // the next launch finds the save unreadable: the boot screen counts down and the game quits,
            // leaving the file as it was
            File.WriteAllText(SaveLoad.GetPath(), "SAVE 1\nlevel three\nEND\n");
            Relaunch(dataFolder);
            SceneManager.LoadScene(Scenes.Boot);
            Frames(90);
            TextMeshPro text = UnityEngine.Object.FindObjectOfType<ControllerGoToNextScreen>().corruptText;
            Assert.Equal("SAVE FILE CORRUPT. QUITTING IN 2", text.text);
            Frames(180);
            Assert.True(EngineHost.quitRequested);
            Assert.Equal(Scenes.Boot, Scene);
            Assert.Equal("SAVE 1\nlevel three\nEND\n", File.ReadAllText(SaveLoad.GetPath()));
        }
    }

    public class SaveAndSettingsJobTests : MenuTest
    {
        [Fact]
        public void WhatOneRunSetsInTheOptionsTheNextRunReadsAndABadSettingsLineIsSkipped()
        {
            Boot();
            OpenOptions();
            VolumeOption music = Options.options.OfType<VolumeOption>().First(v => v.type == VolumeOption.VolumeType.Music);
            Choose(Options, music);
            Tap("Confirm");
            Choose(Options, Entry<FrameCapOption>(Options));
            Choose(Options, Entry<AntialiasingOption>(Options));
            Choose(Options, Entry<AnimatedGrassOption>(Options));
            Choose(Options, Entry<LanguageOption>(Options));
            Choose(Options, Entry<ScreenshakeOption>(Options));
            Choose(Options, Entry<RumbleOption>(Options));
            UsernameOption name = Entry<UsernameOption>(Options);
            Choose(Options, name);
            name.input.text = "Ann Lee";
            Frames(2);
            Tap("Cancel");
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
            Assert.Contains("string username Ann%20Lee", File.ReadAllText(SaveLoad.GetPath()));

            // the next launch on these files, one line of the settings edited by hand into nonsense
            string next = Path.Combine(dataFolder, "next");
            Directory.CreateDirectory(next);
            File.Copy(SaveLoad.GetPath(), Path.Combine(next, SaveLoad.fileName));
            File.Copy(SettingsData.GetPath(), Path.Combine(next, SettingsData.fileName));
            File.AppendAllText(Path.Combine(next, SettingsData.fileName), "int frameCapSetting fast\n");
            Relaunch(next);
            Boot();
            Assert.False(SaveLoad.newSave);
            Assert.Equal("Ann Lee", SaveData.GetString("username"));
            Assert.Equal(0.1f, Volume(MusicManager.instance.musicBus), 3);
            Assert.Equal(90, Application.targetFrameRate);
            Assert.Equal(AnimatedGrassOption.lowLOD, Shader.globalMaximumLOD);
            Assert.Equal(LocalizedText.Language.Spanish, LocalizedText.GetCurrentLanguage());
            Assert.False(ShakeManager.shakeEnabled);
            Assert.False(Player.rumblerEnabled);
            // high anti-aliasing on the menu's cameras before the options open, and on the next scene's
            AssertHighAntialiasing();
            SceneManager.LoadScene(Scenes.Credits);
            Frames(2);
            AssertHighAntialiasing();
            SceneManager.LoadScene(Scenes.Lobby);
            Frames(30);
            OpenOptions();
            Assert.Equal("HIGH", Value(Entry<AntialiasingOption>(Options)));
            Assert.Equal("SPANISH", Value(Entry<LanguageOption>(Options)));
            Assert.Equal("OFF", Value(Entry<ScreenshakeOption>(Options)));
            Assert.Equal("OFF", Value(Entry<RumbleOption>(Options)));
            Assert.Equal("OFF", Value(Entry<AnimatedGrassOption>(Options)));
            music = Options.options.OfType<VolumeOption>().First(v => v.type == VolumeOption.VolumeType.Music);
            Assert.Equal("10%", Value(music));
            Assert.Equal("90", Value(Entry<FrameCapOption>(Options)));
            Assert.Equal("Ann Lee", Entry<UsernameOption>(Options).input.text);
        }
    }

    public class TitleMenuJobTests : MenuTest
    {
        [Fact]
        public void TheMenuReachesEachScreenCreditsReturnTheLinkOpensAFirstUsernameIsKeptAndQuitCloses()
        {
            Boot();
            TitleScreenManager title = TitleScreenManager.instance;
            Assert.False(title.menu.activeInHierarchy);
            Tap("Confirm");
            Assert.True(title.menu.activeInHierarchy);
            Assert.True(title.prompt == null);
            // nothing is behind the title: Cancel stays there
            Tap("Cancel");
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);

            // options, and back
            OpenOptions();
            Assert.True(GUIManager.instance.pauseMenu.optionsMenu.activeSelf);
            Tap("Cancel");
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);

            // extras: the community link, then the credits, which roll and return to the title
            Choose(Start, Entry<ExtrasOption>(Start));
            Assert.Equal(MainMenuManager.Screens.extras, MainMenuManager.currentScreen);
            BasicMenu extras = UnityEngine.Object.FindObjectsOfType<BasicMenu>().First(m => m.activeScreen == MainMenuManager.Screens.extras);
            Choose(extras, Entry<DiscordOption>(extras));
            Assert.Contains("OpenURL: https://chat.example/invite", log.ToString());
            Tap("UIVertical", -1f);
            Tap("Confirm");
            Assert.Equal(Scenes.Credits, Scene);
            Assert.True(Until(() => Scene == Scenes.Lobby && MainMenuManager.instance != null));
            Frames(30);
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);

            // online play without Steam asks for a name first; Start keeps it and goes on
            SteamManager.steamActive = false;
            Tap("Confirm");
            Choose(Start, Entry<OnlineOption>(Start));
            Assert.Equal(MainMenuManager.Screens.usernameMenu, MainMenuManager.currentScreen);
            FirstTimeUsernameMenu askName = UnityEngine.Object.FindObjectOfType<FirstTimeUsernameMenu>();
            Assert.True(askName.field.input.isFocused);
            askName.field.input.text = "Ann";
            Frames(2);
            Tap("Start");
            Assert.Equal(MainMenuManager.Screens.onlineOptions, MainMenuManager.currentScreen);
            Assert.Equal("Ann", SaveData.GetString("username"));
            Assert.Contains("bool enteredUsername 1", File.ReadAllText(SaveLoad.GetPath()));
            Tap("Cancel");
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);

            Choose(Start, Entry<QuitOption>(Start));
            Assert.True(EngineHost.quitRequested);
        }
    }

    public class OptionsJobTests : MenuTest
    {
        [Fact]
        public void EachOptionChangesItsLabelAndEffectAndClosingSavesButAnEmptyNameKeepsTheOld()
        {
            File.WriteAllLines(SaveLoad.GetPath(), new[] { "SAVE 1", "string username Ann", "END" });
            Boot();
            OpenOptions();
            Camera cam = CameraController.GetCamera();

            // the master volume steps by ten and wraps from 100 to 0
            VolumeOption master = Options.options.OfType<VolumeOption>().First(v => v.type == VolumeOption.VolumeType.Master);
            Assert.Equal("100%", Value(master));
            Tap("Confirm");
            Tap("Confirm");
            Assert.Equal("10%", Value(master));
            Assert.Equal(0.1f, Volume(MusicManager.instance.masterBus), 3);

            // the frame cap: 60, 90, 120, then none
            FrameCapOption cap = Entry<FrameCapOption>(Options);
            Choose(Options, cap);
            Tap("Confirm");
            Assert.Equal("120", Value(cap));
            Assert.Equal(120, Application.targetFrameRate);
            Tap("Confirm");
            Assert.Equal("NONE", Value(cap));
            Assert.Equal(-1, Application.targetFrameRate);

            // anti-aliasing: high on both cameras' profiles, then off
            AntialiasingOption aa = Entry<AntialiasingOption>(Options);
            Choose(Options, aa);
            Assert.Equal("HIGH", Value(aa));
            AssertHighAntialiasing();
            Tap("Confirm");
            Assert.Equal("OFF", Value(aa));
            Assert.False(cam.GetComponent<PostProcessingBehaviour>().profile.antialiasing.enabled);

            // animated grass off: shaders above LOD 100 are skipped
            AnimatedGrassOption grass = Entry<AnimatedGrassOption>(Options);
            Choose(Options, grass);
            Assert.Equal("OFF", Value(grass));
            Assert.Equal(AnimatedGrassOption.lowLOD, Shader.globalMaximumLOD);

            // foliage: the label flips (the option keeps nothing and changes nothing else)
            FoliageOption foliage = Entry<FoliageOption>(Options);
            Choose(Options, foliage);
            Assert.Equal("FOLIAGE: ENABLED", Value(foliage));

            // surround off: a sound at the screen's right edge no longer pans right
            Vector3 edge = cam.transform.position + new Vector3(20f, 0f, 40f);
            Assert.True(MusicManager.instance.normalizeSoundPosition(edge).x > cam.transform.position.x);
            MonoOption surround = Entry<MonoOption>(Options);
            Choose(Options, surround);
            Assert.Equal("MONO", Value(surround));
            Assert.Equal(cam.transform.position.x, MusicManager.instance.normalizeSoundPosition(edge).x, 3);

            // emote text off: an emote said online no longer shows in the chat box
            OnlineEmoteTextOption emotes = Entry<OnlineEmoteTextOption>(Options);
            Choose(Options, emotes);
            Assert.Equal("OFF", Value(emotes));
            GUIManager.instance.AddToChat("BOB", 0, 1);
            Assert.False(GUIManager.instance.chatBox.activeSelf);

            // the language steps from English to Spanish: the texts shown are read from its column
            LanguageOption language = Entry<LanguageOption>(Options);
            Assert.Equal("ENGLISH", Value(language));
            Choose(Options, language);
            Assert.Equal(LocalizedText.Language.Spanish, LocalizedText.GetCurrentLanguage());
            Assert.Equal("SPANISH", Value(language));

            // screen shake off: a blast no longer moves the camera
            Choose(Options, Entry<ScreenshakeOption>(Options));
            Assert.Equal("OFF", Value(Entry<ScreenshakeOption>(Options)));
            ShakeManager shake = cam.GetComponent<ShakeManager>();
            shake.Shake(2f);
            Assert.Equal(Vector2.zero, shake.GetShakeVector());

            // rumble off: the tanks' rumble is switched off
            Choose(Options, Entry<RumbleOption>(Options));
            Assert.Equal("OFF", Value(Entry<RumbleOption>(Options)));
            Assert.False(Player.rumblerEnabled);

            // the name field emptied: closing the options saves (the save icon shows) but keeps the old name
            UsernameOption name = Entry<UsernameOption>(Options);
            Tap("UIVertical");
            Assert.Equal("Ann", name.input.text);
            name.input.text = "";
            Frames(2);
            Animator saveIcon = GUIManager.instance.saveAnim;
            Assert.False(saveIcon.GetBool("save"));
            Tap("Cancel");
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
            Assert.True(saveIcon.GetBool("save"));
            Assert.Equal("Ann", SaveData.GetString("username"));
            Assert.Contains("string username Ann", File.ReadAllText(SaveLoad.GetPath()));
            string settings = File.ReadAllText(SettingsData.GetPath());
            foreach (string line in new[] { "int masterVolSetting 10", "int frameCapSetting -1", "int antiAliasSetting 0",
                         "bool grassSetting 0", "bool surroundSetting 0", "bool onlineEmoteTextSetting 0",
                         "int languageSetting 1", "bool shakeSetting 0", "bool rumbleSetting 0" })
                Assert.Contains(line, settings);
        }
    }

    public class ControlsJobTests : MenuTest
    {
        [Fact]
        public void AReboundKeyShowsInItsPromptAndJoinsTheLobbyDefaultsRestoreItAndPromptsFollowThePad()
        {
            Boot();
            OpenOptions();
            RebindControlOption dropIn = Entry<RebindControlOption>(Options, "RebindDropIn");
            Choose(Options, dropIn);
            Assert.Equal("<PRESS ANY KEY>", Value(dropIn));
            // Return (the menu's Confirm key) is taken as the key and does not also confirm, so the rebind ends
            Key(KeyCode.Return);
            Assert.Equal("Return", Value(dropIn));
            Tap("Confirm");
            Key(KeyCode.B);
            Assert.Equal("B", Value(dropIn));

            // the lobby's context action shows the first player's keys on the controls screen, the new one in its
            // short box; Cancel goes back to the lobby
            Tap("Cancel");
            Choose(Start, Entry<MultiplayerOption>(Start));
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Tap("ContextAction2");
            Assert.Equal(MainMenuManager.Screens.controls, MainMenuManager.currentScreen);
            ControlsScreen controls = UnityEngine.Object.FindObjectOfType<ControlsScreen>();
            Assert.True(controls.visuals.activeSelf);
            Assert.Equal("B", KeyShown(controls, "KeyDropIn"));
            Assert.Equal("A", KeyShown(controls, "KeyLeft"));

            // in the lobby B drops the keyboard player in; the next panel's drop-in prompt shows the keyboard,
            // and a pad plugged in turns it to the pad's button
            Tap("Cancel");
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            LobbyPanel first = LobbyManager.instance.panels[0];
            Key(KeyCode.B);
            Assert.True(first.assigned);
            Assert.Equal(0, first.data.controller.id);
            InputPrompt join = LobbyManager.instance.panels[1].confirmPrompt.GetComponent<InputPrompt>();
            Assert.Equal("Key2", join.controllerImg.sprite.name);
            InputHost.AddJoystick(-1);
            Frames(30);
            Assert.Equal("Xbox2", join.controllerImg.sprite.name);

            // the keyboard player drops out and holds Cancel back to the title; the options' defaults restore Space
            Tap("Cancel");
            Assert.False(first.assigned);
            InputHost.Press(0, "Cancel");
            Frames(40);
            InputHost.Release(0, "Cancel");
            Frames(30);
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
            OpenOptions();
            Choose(Options, Entry<DefaultControlsOption>(Options));
            Assert.Equal("Space", Value(dropIn));
            // Shift, which the option binds in place, on the left key drives the axis to the left
            RebindControlOption left = Entry<RebindControlOption>(Options, "RebindLeft");
            Choose(Options, left);
            Key(KeyCode.LeftShift);
            Assert.Equal("LeftShift", Value(left));
            InputHost.PressKey(KeyCode.LeftShift);
            Frames(1);
            Assert.Equal(-1f, ReInput.players.GetPlayer(0).GetAxisRaw("MoveHorizontal"));
            InputHost.ReleaseKey(KeyCode.LeftShift);
            Tap("Cancel");
            Choose(Start, Entry<MultiplayerOption>(Start));
            Tap("ContextAction2");
            Assert.Equal("Space", KeyShown(controls, "KeyDropIn"));
            Tap("ContextAction2");
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Key(KeyCode.B);
            Assert.False(first.assigned);
        }

        /// <summary>The key a controls-screen prompt shows, in whichever of its boxes is showing.</summary>
        static string KeyShown(ControlsScreen controls, string prompt)
        {
            Transform p = controls.visuals.transform.Find(prompt);
            Transform box = p.GetChild(0).gameObject.activeSelf ? p.GetChild(0) : p.GetChild(1);
            return box.GetComponentInChildren<TextMeshProUGUI>().text;
        }
    }
}
