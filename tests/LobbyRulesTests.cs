using System;
using System.Collections.Generic;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Rules carried by the lobby and menu classes: a drop-in takes the first free panel
    /// and a character no other panel holds; the lobby is ready only when every assigned player has
    /// locked in; a back arrow acts only after its hold.
    /// </summary>
    public class LobbyRulesTests : GameTest
    {
        public LobbyRulesTests()
        {
            Assert.True(SaveLoad.Load());
            MainMenuManager.currentScreen = MainMenuManager.Screens.lobby;
        }

        [Fact]
        public void ADropInTakesTheFirstFreePanelAndACharacterNoOtherPanelHolds()
        {
            LobbyManager lobby = LobbyScene.Build(4);
            EngineHost.RunFrame();
            Assert.Same(lobby, LobbyManager.instance);

            // Space is the drop-in key of both keyboard halves while nobody plays: one press, one player.
            InputHost.TapKey(KeyCode.Space);
            EngineHost.RunFrame();
            LobbyPanel first = lobby.panels[0];
            Assert.True(first.assigned);
            Assert.Same(ReInput.players.GetPlayer(0), first.data.controller);
            Assert.False(lobby.panels[1].assigned);
            Assert.Equal(first.charNum, first.data.character.characterID);

            // A pad on Rewired player 2 takes the next panel, with another character.
            InputHost.AddJoystick(2);
            InputHost.Tap(2, "DropIn");
            EngineHost.RunFrame();
            LobbyPanel second = lobby.panels[1];
            Assert.True(second.assigned);
            Assert.Same(ReInput.players.GetPlayer(2), second.data.controller);
            Assert.NotEqual(first.charNum, second.charNum);

            // Pressing again does not bring the same pad into a second panel.
            InputHost.Tap(2, "DropIn");
            EngineHost.RunFrame();
            Assert.False(lobby.panels[2].assigned);
            Frames(10);

            // Return is the right half's drop-in key: the second keyboard player joins, and the first
            // keyboard player (whose solo keys include Return) is not locked in by the same press.
            InputHost.TapKey(KeyCode.Return);
            EngineHost.RunFrame();
            LobbyPanel third = lobby.panels[2];
            Assert.True(third.assigned);
            Assert.Same(ReInput.players.GetPlayer(1), third.data.controller);
            Assert.Null(first.player);
            Assert.Equal(3, GameManager.instance.activePlayers.Count);

            // Every assigned panel shows its own character, never a locked one while free ones remain.
            HashSet<int> shown = new HashSet<int>();
            foreach (LobbyPanel panel in new[] { first, second, third })
            {
                Assert.True(shown.Add(panel.charNum));
                Assert.False(GameManager.instance.characters[panel.charNum].IsLocked());
            }

            // A freed panel is the first free one again, and its character is free for the newcomer.
            int freedCharacter = second.charNum;
            second.Unassign();
            EngineHost.RunFrame();
            Assert.False(second.assigned);
            InputHost.AddJoystick(3);
            InputHost.Tap(3, "DropIn");
            EngineHost.RunFrame();
            Assert.True(second.assigned);
            Assert.Same(ReInput.players.GetPlayer(3), second.data.controller);
            Assert.Equal(freedCharacter, second.charNum);
            Assert.False(lobby.panels[3].assigned);
        }

        [Fact]
        public void TheLobbyIsReadyOnlyWhenEveryAssignedPlayerHasLockedIn()
        {
            LobbyManager lobby = LobbyScene.Build(4);
            EngineHost.RunFrame();
            Assert.False(lobby.Ready());

            InputHost.AddJoystick(2);
            InputHost.AddJoystick(3);
            InputHost.Tap(2, "DropIn");
            InputHost.Tap(3, "DropIn");
            EngineHost.RunFrame();
            Assert.True(lobby.panels[0].assigned);
            Assert.True(lobby.panels[1].assigned);
            Assert.False(lobby.Ready());

            // A lock-in leaves the spawned tank on the panel; one of two is not enough.
            lobby.panels[0].player = new GameObject("Tank 0");
            EngineHost.RunFrame();
            Assert.False(lobby.Ready());
            Assert.False(lobby.Ready(true));

            lobby.panels[1].player = new GameObject("Tank 1");
            EngineHost.RunFrame();
            Assert.True(lobby.Ready());
            Assert.True(lobby.Ready(true));

            // A newcomer who has not locked in holds the lobby back again.
            InputHost.AddJoystick(4);
            InputHost.Tap(4, "DropIn");
            EngineHost.RunFrame();
            Assert.True(lobby.panels[2].assigned);
            Assert.False(lobby.Ready());

            // Dropping out frees the lobby; a single locked-in player is not a match.
            lobby.panels[2].Unassign();
            EngineHost.RunFrame();
            Assert.True(lobby.Ready());
            lobby.panels[1].Unassign();
            EngineHost.RunFrame();
            Assert.False(lobby.Ready());
        }

        [Fact]
        public void TheLobbyBackArrowActsOnlyAfterItsHold()
        {
            LobbyManager lobby = LobbyScene.Build(4);
            GameObject controls = new GameObject("UIControls");
            controls.AddComponent<UIControls>();

            GameObject arrowObject = new GameObject("Back arrow");
            arrowObject.SetActive(false);
            Animator animator = arrowObject.AddComponent<Animator>();
            BackArrowLobby arrow = arrowObject.AddComponent<BackArrowLobby>();
            arrow.manager = lobby;
            arrow.holdTime = 1f;
            arrowObject.SetActive(true);
            EngineHost.RunFrame();

            InputHost.AddJoystick(2);
            InputHost.Tap(2, "DropIn");
            EngineHost.RunFrame();
            Assert.True(lobby.panels[0].assigned);

            // A playing controller's Cancel is its own (a locked-in player starts dropping out): the
            // arrow does not move.
            lobby.panels[0].player = new GameObject("Tank 0");
            Frames(10);
            InputHost.Press(2, "Cancel");
            Frames(20);
            Assert.False(animator.GetBool("backHeld"));
            InputHost.Release(2, "Cancel");
            Frames(2);
            Assert.True(lobby.panels[0].assigned);

            // The free keyboard holds Cancel for half the hold, lets go, then holds again: nothing yet.
            InputHost.Press(0, "Cancel");
            Frames(30);
            Assert.True(animator.GetBool("backHeld"));
            InputHost.Release(0, "Cancel");
            Frames(2);
            Assert.False(animator.GetBool("backHeld"));
            InputHost.Press(0, "Cancel");
            Frames(40);
            Assert.True(lobby.panels[0].assigned);
            Assert.Single(GameManager.instance.activePlayers);

            // Held past the full second, the lobby is left: every player is dropped.
            Frames(25);
            Assert.False(lobby.panels[0].assigned);
            Assert.Empty(GameManager.instance.activePlayers);
            Assert.False(animator.GetBool("backHeld"));
            InputHost.Release(0, "Cancel");
            EngineHost.RunFrame();
        }
    }

    /// <summary>
    /// Builds what a lobby scene holds for these tests: the managers the panels read, a PlayerData
    /// prefab, the lobby manager and its panels with every part a panel drives.
    /// </summary>
    static class LobbyScene
    {
        public static LobbyManager Build(int panelCount)
        {
            Managers();

            GameObject root = new GameObject("Lobby");
            root.SetActive(false);
            LobbyManager lobby = root.AddComponent<LobbyManager>();
            lobby.panels = new LobbyPanel[panelCount];
            for (int i = 0; i < panelCount; i++)
            {
                lobby.panels[i] = Panel(root, "Panel " + i, lobby);
            }
            root.SetActive(true);
            return lobby;
        }

        /// <summary>The game, GameSparks and mod managers the panels and players read, asleep.</summary>
        static void Managers()
        {
            GameObject gameObject = new GameObject("GameManager");
            gameObject.SetActive(false);
            GameManager game = gameObject.AddComponent<GameManager>();
            GameManager.instance = game;
            game.activePlayers = new List<PlayerData>();
            game.random = new System.Random(7);
            game.maxCharacters = 5;
            game.characters = new TANKS.Character[game.maxCharacters];
            for (int i = 0; i < game.maxCharacters; i++)
            {
                TANKS.Character c = ScriptableObject.CreateInstance<TANKS.Character>();
                c.characterID = i;
                c.characterName = "Character " + i;
                c.botName = "Bot " + i;
                c.camoPalette = ScriptableObject.CreateInstance<Palette>();
                c.lockedPalette = ScriptableObject.CreateInstance<Palette>();
                // The last one unlocks late, so a fresh save has it locked.
                c.unlockedAtLevel = i == game.maxCharacters - 1 ? 99 : 0;
                game.characters[i] = c;
            }

            GameObject emote = EngineHost.CreatePrefab("EmoteWheel");
            emote.AddComponent<EmoteWheel>();
            GameObject dataPrefab = EngineHost.CreatePrefab("PlayerData");
            dataPrefab.tag = "PlayerData";
            dataPrefab.AddComponent<PlayerData>().emotePrefab = emote;
            game.playerDataPrefab = dataPrefab;

            GameObject sparks = new GameObject("GameSparksManager");
            sparks.SetActive(false);
            GameSparksManager.instance = sparks.AddComponent<GameSparksManager>();
        }

        static GameObject Ui(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static T Ui<T>(GameObject parent, string name) where T : Component
        {
            return Ui(parent, name).AddComponent<T>();
        }

        /// <summary>A prompt as the panels hold them: fixed (not adaptive) art with its key texts.</summary>
        static InputPrompt Prompt(GameObject parent, string name)
        {
            GameObject go = Ui(parent, name);
            InputPrompt prompt = go.AddComponent<InputPrompt>();
            prompt.controllerImg = Ui<Image>(go, "Glyph");
            prompt.keyboardShort = Ui(go, "Short key");
            prompt.keyboardLong = Ui(go, "Long key");
            prompt.keyboardTextShort = Ui<TextMeshProUGUI>(prompt.keyboardShort, "Text");
            prompt.keyboardTextLong = Ui<TextMeshProUGUI>(prompt.keyboardLong, "Text");
            prompt.controlStickText = Ui<Text>(go, "Stick");
            prompt.XboxPrompts = new Sprite[0];
            prompt.PlaystationPrompts = new Sprite[0];
            prompt.KeyboardPrompts = new Sprite[0];
            prompt.SteamPrompts = new Sprite[0];
            prompt.KeyboardKey = new string[0];
            prompt.KeyboardKey2 = new string[0];
            return prompt;
        }

        static LobbyPanel Panel(GameObject parent, string name, LobbyManager lobby)
        {
            GameObject go = Ui(parent, name);
            go.AddComponent<Animator>();
            go.AddComponent<PhotonView>();
            LobbyPanel panel = go.AddComponent<LobbyPanel>();
            go.AddComponent<LobbyPanelSync>();
            panel.manager = lobby;

            panel.tank = Ui(go, "Tank");
            panel.confirmPrompt = Prompt(go, "Confirm prompt").gameObject;
            panel.readyText = Ui<TextMeshProUGUI>(go, "Ready").gameObject;
            panel.usernameBar = Ui(go, "Username bar");
            panel.dropInPrompt = Ui<TextMeshProUGUI>(go, "Drop in");
            panel.dropInPrompt.gameObject.AddComponent<LocalizedText>();
            panel.playerName = Ui<TextMeshProUGUI>(go, "Name");
            panel.userName = Ui<TextMeshProUGUI>(go, "User");
            panel.left = Ui<LobbyArrow>(go, "Left");
            panel.right = Ui<LobbyArrow>(go, "Right");
            panel.portrait = Ui<Image>(go, "Portrait");
            panel.portraitShadow = Ui<Image>(go, "Portrait shadow");
            panel.portrait2 = Ui<Image>(go, "Portrait 2");
            panel.portraitShadow2 = Ui<Image>(go, "Portrait shadow 2");
            panel.hull = Ui<Image>(go, "Hull");
            panel.portraitHolder1 = Ui(go, "Holder 1").transform;
            panel.portraitHolder2 = Ui(go, "Holder 2").transform;
            panel.portraitMask = Ui(go, "Mask").transform;
            panel.shadowMask = Ui(go, "Shadow mask").transform;
            panel.camoBack = Ui<Image>(go, "Camo back");
            panel.camoMid = Ui<RawImage>(go, "Camo mid");
            panel.camoTop = Ui<RawImage>(go, "Camo top");
            panel.background = Ui<RawImage>(go, "Background");
            panel.spawnPoint = Ui(go, "Spawn").transform;
            panel.emptyPalette = ScriptableObject.CreateInstance<Palette>();
            panel.botPalette = ScriptableObject.CreateInstance<Palette>();
            panel.cycleCurve = AnimationCurve.Linear(0, 0, 1, 1);
            panel.readyCurve = AnimationCurve.Linear(0, 0, 1, 1);
            panel.netFlexGO = Ui(go, "Net flex");
            panel.netFlexColor = Ui<Image>(panel.netFlexGO, "Colour");
            panel.netFlexText = Ui<TextMeshProUGUI>(panel.netFlexGO, "Wins");
            panel.botSwapPrompt = Ui(go, "Bot swap");
            Prompt(panel.botSwapPrompt, "Bot prompt");
            panel.botIcon = Ui(go, "Bot icon");
            panel.humanIcon = Ui(go, "Human icon");
            panel.difficulty = Ui(go, "Difficulty");
            panel.difficultyUpArrow = Ui<LobbyArrow>(panel.difficulty, "Up");
            panel.difficultyDownArrow = Ui<LobbyArrow>(panel.difficulty, "Down");
            panel.difficultyNum = Ui<TextMeshProUGUI>(panel.difficulty, "Number");
            return panel;
        }
    }
}
