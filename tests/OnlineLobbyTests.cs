using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Online private rooms: the host's room gets a four-digit code, a friend joins it by
    /// region code + room code and its password, wrong entries are refused with their message, the lobby
    /// roster lists the clients, the master's kick sends a client away, and the friend follows the host's maps.
    /// </summary>
    public class OnlineLobbyTests : OnlineTest
    {
        [Fact]
        public void HostingMakesARoomWithAFourDigitCodeAndTheRosterListsTheClients()
        {
            // the room's settings (the online screen's context prompt): a password is kept only when confirmed
            GoToOnlineOptions();
            PressMenu("ContextAction1");
            Assert.Equal(MainMenuManager.Screens.lobbySettings, MainMenuManager.currentScreen);
            RoomCode password = UnityEngine.Object.FindObjectOfType<LobbySettingsMenu>().passwordOption;
            Assert.True(password.input.isFocused);
            password.input.text = "9999";
            PressMenu("Cancel");
            Assert.Equal(MainMenuManager.Screens.onlineOptions, MainMenuManager.currentScreen);
            Assert.Null(NetworkManager.password);
            PressMenu("ContextAction1");
            password.input.text = "tank";
            Frames(1);
            PressMenu("Start");
            Assert.Equal("tank", NetworkManager.password);
            Assert.Equal(MainMenuManager.Screens.onlineOptions, MainMenuManager.currentScreen);

            PressMenu("Confirm");                                   // the first online option: host a private room
            RunUntil(() => SceneManager.GetActiveScene().name == "LobbyOnline", 60);
            Frames(5);

            // the host is shown the code a friend types: the region's code (Europe's, 14) and the room's four digits
            Room room = PhotonNetwork.room;
            Assert.Matches("^[0-9]{4}$", room.Name);
            var screen = UnityEngine.Object.FindObjectOfType<OnlineLobbyScreen>();
            Assert.Equal(CloudRegionCode.eu, PhotonNetwork.CloudRegion);
            Assert.Equal("14" + room.Name, screen.roomCode.text);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.True((bool)room.CustomProperties["openToFriends"]);
            Assert.False((bool)room.CustomProperties["openToRandoms"]);
            Assert.Equal("tank", room.CustomProperties["password"]);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Assert.Single(NetworkManager.clientList);

            TextMeshPro[] names = screen.users.Select(u => u.playerName).ToArray();
            Assert.Equal(Facepunch.Steamworks.Client.Instance.Username, names[0].text);
            Assert.True(screen.users[0].crown.enabled);
            Assert.Equal("", names[1].text);

            NetworkedClient friend = AddRemoteClient("Friend");
            Frames(3);
            Assert.Equal(2, NetworkManager.clientList.Count);
            Assert.Equal("Friend", names[1].text);
            Assert.False(screen.users[1].crown.enabled);

            // a local player drops in: the room's slot property names this client and the roster shows its status
            InputHost.TapKey(KeyCode.Space);
            Frames(10);
            LobbyPanel[] panels = LobbyManager.instance.panels;
            Assert.Equal(PhotonNetwork.player.ID, room.CustomProperties["panelOwner_0"]);
            Assert.Equal(panels[0].charNum, room.CustomProperties["panelChar_0"]);
            Assert.True(panels[0].data.photonView.isMine);
            Assert.Equal(LocalizedText.GetText(201), screen.users[0].status.text);

            // the friend takes the next slot: its client claims the slot properties and the panel's view, and streams the panel
            int friendId = friend.photonView.ownerId;
            room.SetCustomProperties(new Hashtable { { "panelOwner_1", friendId }, { "panelChar_1", 3 } });
            panels[1].photonView.TransferOwnership(friendId);
            var values = new object[] { false, friendId, "Friend", 0, false, false, false, 1, (byte)0 };
            panels[1].sync.OnPhotonSerializeView(new PhotonStream(false, values), default(PhotonMessageInfo));
            Frames(3);
            Assert.True(panels[1].assigned);
            Assert.Equal(3, panels[1].charNum);
            Assert.Same(Scenes.characters[3].portrait, panels[1].portrait.sprite);
            Assert.Equal("Friend", panels[1].userName.text);
        }

        [Fact]
        public void JoiningByCodeAndPasswordGetsInAndAWrongOneIsRefused()
        {
            // a friend's private room "4321" in Europe (region code 14), with its password and its NetworkedClient
            Room room = PhotonHost.CreateRemoteRoom("4321", FriendsRoomOptions("pw"), region: CloudRegionCode.eu);
            PhotonPlayer host = PhotonHost.PlayersIn(room)[0];
            PhotonHost.RemoteInstantiate(host, "NetworkedClient", Vector3.zero, Quaternion.identity);

            GoToOnlineOptions();
            PressMenu("UIVertical", 0, 2);                          // down to "join by code"
            PressMenu("Confirm");
            Assert.Equal(MainMenuManager.Screens.joinLobby, MainMenuManager.currentScreen);
            JoinLobbyMenu join = JoinLobbyMenu.instance;
            Assert.True(join.active);

            // a code that is not region + four digits is refused at once
            Assert.Equal(LocalizedText.GetText(232), TryJoin("4321", ""));
            Assert.False(PhotonNetwork.connected);
            // no such room in that region: refused after the search gives up
            Assert.Equal(LocalizedText.GetText(232), TryJoin("149999", ""));
            // the wrong password
            Assert.Equal(LocalizedText.GetText(233), TryJoin("144321", "nope"));
            Assert.Equal(1, PhotonHost.PlayersIn(room).Length);
            // the room is closed while its host picks a map
            room.IsOpen = false;
            Assert.Equal(LocalizedText.GetText(264), TryJoin("144321", "pw"));
            room.IsOpen = true;

            Assert.Null(TryJoin("144321", "pw"));
            RunUntil(() => SceneManager.GetActiveScene().name == "LobbyOnline", 30);
            Frames(5);
            Assert.Equal("4321", PhotonNetwork.room.Name);
            Assert.False(PhotonNetwork.isMasterClient);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Assert.Equal(2, NetworkManager.clientList.Count);

            // the host launches the first playlist, then goes on to its second map (LaunchMap, NextLevel, SyncMap): the friend follows
            LockIn();
            int nm = NetworkManager.instance.photonView.viewID;
            PhotonHost.RemoteRpc(host, nm, "LaunchMap", false, 0);
            PhotonHost.RemoteRpc(host, nm, "SyncMapPrivate", false, 0, 0);
            room.SetCustomProperties(new Hashtable { { "playlist", 0 }, { "curScn", "RustValley_1" } });
            Frames(5);
            nm = PhotonHost.RemoteInstantiate(host, "NetworkManager", Vector3.zero, Quaternion.identity).GetPhotonView().viewID;
            PhotonHost.RemoteRpc(host, nm, "SyncMapPrivate", false, 0, 1);
            room.SetCustomProperties(new Hashtable { { "curScn", "RustValley_2" } });
            Frames(5);
            Assert.Equal("RustValley_2", SceneManager.GetActiveScene().name);
            Assert.Same(Scenes.playlists[0].maps[1], GameManager.currentPlaylist.GetCurrentLevel());
        }

        [Fact]
        public void TheGoldRoomsNameJoinsTheGoldRoomWhenItExists()
        {
            GoToOnlineOptions();
            PressMenu("UIVertical", 0, 2);
            PressMenu("Confirm");
            Assert.Equal(LocalizedText.GetText(276), TryJoin("gold", ""));  // no gold room open: refused with its message

            Room gold = PhotonHost.CreateRemoteRoom(NetworkManager.goldRoomName, FriendsRoomOptions(""), region: NetworkManager.goldRoomRegion);
            Assert.Null(TryJoin("gold", ""));
            RunUntil(() => SceneManager.GetActiveScene().name == "GOLDROOM", 30);
            Frames(5);
            Assert.True(NetworkManager.inGoldRoom);
            Assert.Equal(2, PhotonHost.PlayersIn(gold).Length);
            Assert.NotNull(LobbyManager.instance);
            Assert.Same(GameManager.instance.GetComponent<GoldRoomManager>().profile, CameraController.GetCamera().GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile);
        }

        [Fact]
        public void TheMastersKickRemovesAClient()
        {
            HostPrivateRoom();
            NetworkedClient friend = AddRemoteClient("Friend");
            NetworkedClient other = AddRemoteClient("Other");
            var screen = UnityEngine.Object.FindObjectOfType<OnlineLobbyScreen>();
            PressMenu("ContextAction2");                            // the controls screen, whose context prompt opens the kick menu
            PressMenu("ContextAction1");
            Assert.Equal(MainMenuManager.Screens.kickMenu, MainMenuManager.currentScreen);
            Frames(30);
            var kick = UnityEngine.Object.FindObjectOfType<KickMenu>();
            var options = kick.options.Cast<KickOption>().ToArray();
            Assert.Equal(new[] { "Friend", "Other" }, options.Where(o => o.gameObject.activeSelf).Select(o => o.text.text));
            Assert.False(options[2].gameObject.activeSelf);

            // Confirm arms the kick; holding it for the arrow's hold time kicks the chosen client (the second)
            PressMenu("UIVertical");
            InputHost.Press(0, "Confirm");
            Frames(30);
            Assert.True(kick.kicking);
            Assert.DoesNotContain(PhotonHost.SentRpcs, r => r.method == "Kick");
            Frames(40);
            InputHost.Release(0, "Confirm");
            PhotonHost.SentRpc sent = Assert.Single(PhotonHost.SentRpcs, r => r.method == "Kick");
            Assert.Equal(other.photonView.viewID, sent.viewID);
            Assert.False(kick.kicking);

            // the kicked client leaves the room: its client object and roster line go
            PhotonHost.RemoveRemotePlayer(other.photonView.ownerId);
            Frames(30);
            Assert.Equal(2, NetworkManager.clientList.Count);
            Assert.Equal(new[] { "Friend" }, options.Where(o => o.gameObject.activeSelf).Select(o => o.text.text));
            Assert.Equal("Friend", screen.users[1].playerName.text);
            Assert.Equal("", screen.users[2].playerName.text);
        }

        [Fact]
        public void AKickedClientIsToldAndSentBackToTheMenu()
        {
            Room room = PhotonHost.CreateRemoteRoom("4321", FriendsRoomOptions(""), region: CloudRegionCode.eu);
            PhotonPlayer host = PhotonHost.PlayersIn(room)[0];
            GoToOnlineOptions();
            PressMenu("UIVertical", 0, 2);
            PressMenu("Confirm");
            Assert.Null(TryJoin("144321", ""));
            RunUntil(() => SceneManager.GetActiveScene().name == "LobbyOnline", 30);
            Frames(5);

            NetworkedClient me = NetworkManager.GetMyClient();
            ErrorPanel error = GUIManager.instance.error;
            // another guest has no right to kick: only the master's call is heeded
            PhotonPlayer guest = PhotonHost.AddRemotePlayer("Guest");
            PhotonHost.RemoteRpc(guest, me.photonView.viewID, "Kick", false);
            Frames(2);
            Assert.False(error.active);
            Assert.True(PhotonNetwork.inRoom);

            PhotonHost.RemoteRpc(host, me.photonView.viewID, "Kick", false);
            Frames(2);
            Assert.True(error.active);
            Assert.Equal(LocalizedText.GetText(274), error.descriptionText.text);
            Assert.False(PhotonNetwork.connected);
            Assert.Equal(new[] { host, guest }, PhotonHost.PlayersIn(room));

            // the countdown runs out and the menu scene comes back
            Frames(60, 0.25f);
            Assert.Equal(Scenes.Lobby, SceneManager.GetActiveScene().name);
            Assert.Equal(MainMenuManager.Screens.title, MainMenuManager.currentScreen);
        }

        /// <summary>Types the code and password, presses Start and waits; the failure message shown, or null once in the room.</summary>
        static string TryJoin(string code, string password)
        {
            JoinLobbyMenu join = JoinLobbyMenu.instance;
            if (join.currentMode == JoinLobbyMenu.mode.connectionFailed) PressMenu("Cancel");
            Assert.Equal(JoinLobbyMenu.mode.joinOptions, join.currentMode);
            join.code.input.text = code;
            join.password.input.text = password;
            Frames(1);
            PressMenu("Start");
            RunUntil(() => join.currentMode == JoinLobbyMenu.mode.connectionFailed || PhotonNetwork.inRoom, 200, 0.1f);
            Frames(1);
            return join.currentMode == JoinLobbyMenu.mode.connectionFailed && join.failedStuff.activeSelf ? join.failedText.text : null;
        }

        /// <summary>The room options the game gives a private room (NetworkManager.InitializeSettings, OnCreatedRoom) and the
        /// panel slots its master opens (LobbyManager.InitializeRoomSlots).</summary>
        static RoomOptions FriendsRoomOptions(string password)
        {
            NetworkManager.InitializeSettings();
            RoomOptions o = NetworkManager.roomOptions;
            NetworkManager.roomOptions = null;
            o.CustomRoomProperties = new Hashtable { { "openToRandoms", false }, { "openToFriends", true }, { "password", password }, { "mode", 0 }, { "gameFound", false } };
            for (int i = 0; i < 4; i++) { o.CustomRoomProperties["panelOwner_" + i] = -1; o.CustomRoomProperties["panelChar_" + i] = -1; }
            return o;
        }
    }

    /// <summary>
    /// Online matchmaking: the matchmaking option opens the online lobby, which searches
    /// for an open room (joins it, or hosts one that the master launches once enough players are in), the
    /// results are synced from the master, and backing out ends the search.
    /// </summary>
    public class OnlineMatchmakingTests : OnlineTest
    {
        [Fact]
        public void TheSearchJoinsAnOpenRoomAndFollowsTheMasterToItsMap()
        {
            // rooms in Europe: a friends-only room and a full duel are passed over, the open one is joined
            PhotonHost.CreateRemoteRoom("1111", RoomFor(false, 0, 4), 1, CloudRegionCode.eu);
            PhotonHost.CreateRemoteRoom("2222", RoomFor(true, 1, 2), 2, CloudRegionCode.eu);
            Room open = PhotonHost.CreateRemoteRoom("3333", RoomFor(true, 0, 4), 1, CloudRegionCode.eu);
            PhotonPlayer master = PhotonHost.PlayersIn(open)[0];
            PhotonHost.RemoteInstantiate(master, "PlayerData", Vector3.zero, Quaternion.identity, 0, new object[] { false });

            GoToOnlineOptions();
            PressMenu("UIVertical");
            PressMenu("Confirm");
            RunUntil(() => PhotonNetwork.inRoom, 120);
            Frames(5);
            Assert.Equal("LobbyOnline", SceneManager.GetActiveScene().name);
            Assert.Equal("3333", PhotonNetwork.room.Name);
            Assert.False(PhotonNetwork.isMasterClient);
            Assert.True(NetworkManager.searching);
            Assert.Equal(NetworkManager.Status.MatchmakingSearch, NetworkManager.status);

            // a player drops in and locks in, then the master launches the second playlist and loads its first map
            LockIn();
            PhotonHost.RemoteRpc(master, NetworkManager.instance.photonView.viewID, "LaunchMap", false, 1);
            Assert.Same(Scenes.playlists[1], GameManager.currentPlaylist);
            open.SetCustomProperties(new Hashtable { { "playlist", 1 }, { "curScn", "Dreamland_1" } });
            Frames(5);
            Assert.Equal("Dreamland_1", SceneManager.GetActiveScene().name);

            // the master's results after a round: the scores (room property), the points to stamp, the stats
            int nm = PhotonHost.RemoteInstantiate(master, "NetworkManager", Vector3.zero, Quaternion.identity).GetPhotonView().viewID;
            PlayerData mine = GameManager.instance.activePlayers.Single(d => d.photonView.isMine);
            PlayerData theirs = GameManager.instance.activePlayers.Single(d => !d.photonView.isMine);
            var scores = new byte[4];
            scores[mine.playerNum] = 2;
            open.SetCustomProperties(new Hashtable { { "scores", scores } });
            PhotonHost.RemoteRpc(master, nm, "PushScore", false, mine.playerNum.ToString(), "");
            PhotonHost.RemoteRpc(master, nm, "SyncStatsPrivate", false);
            PhotonHost.RemoteRpc(master, theirs.photonView.viewID, "SyncStatsRPC", false, new Dictionary<byte, float> { { (byte)PlayerData.Stat.kills, 3f } });
            Frames(2);
            Assert.Equal(2, mine.score);
            Assert.True(GUIManager.instance.scoreRecieved);
            Assert.Equal(new[] { mine.playerNum }, NetworkManager.instance.recievedScores);
            Assert.Equal(3f, theirs.stats[PlayerData.Stat.kills]);
            PhotonHost.SentRpc stats = Assert.Single(PhotonHost.SentRpcs, r => r.method == "SyncStatsRPC");
            Assert.Equal(mine.photonView.viewID, stats.viewID);

            // the master goes on to the win screen: the medals it gave are shown here too
            open.SetCustomProperties(new Hashtable { { "curScn", "Winner" } });
            Frames(2);
            nm = PhotonHost.RemoteInstantiate(master, "NetworkManager", Vector3.zero, Quaternion.identity).GetPhotonView().viewID;
            PhotonHost.RemoteRpc(master, nm, "SyncMedalsPrivate", false, "Sharpshooter", "Survivor", "", "");
            EndgameManager end = EndgameManager.instance;
            Assert.True(end.panelsAssigned);
            Assert.Equal("Sharpshooter", end.panels[0].medalName);
            Assert.Equal(LocalizedText.GetText(end.medals.Single(m => m.medalName == "Survivor").medalLocalizedIndex), end.panels[1].medalText.text);
            Assert.Null(end.panels[2].GetMedal());

            // when the win screen is done (EndgameManager.Finish), both leave the room: back in the matchmaking lobby, a new search
            NetworkManager.instance.ReturnToLobby();
            PhotonHost.RemoveRemotePlayer(master.ID, open);
            RunUntil(() => SceneManager.GetActiveScene().name == "LobbyOnline" && PhotonNetwork.inRoom, 300);
            Assert.NotEqual("3333", PhotonNetwork.room.Name);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.Empty(GameManager.instance.activePlayers);
        }

        [Fact]
        public void WithNoRoomToJoinTheSearchHostsAndLaunchesOnceARivalIsIn()
        {
            // no room is open: while the search retries, the player picks duels on the first map
            GoToOnlineOptions();
            PressMenu("UIVertical");
            PressMenu("Confirm");
            RunUntil(() => SceneManager.GetActiveScene().name == "LobbyOnline", 30);
            Frames(2);
            InputHost.Press(0, "ContextAction1");                  // the mods button is held
            RunUntil(() => MainMenuManager.currentScreen == MainMenuManager.Screens.mutators, 90);
            InputHost.Release(0, "ContextAction1");
            Frames(30);
            PressMenu("UIHorizontal");                              // modes: random, 1v1
            PressMenu("Confirm");
            PressMenu("UIVertical");                                // the maps row, same column: the first zone
            PressMenu("Confirm");
            PressMenu("Cancel");
            Assert.Equal(NetworkManager.PlayerMode.OneVOne, NetworkManager.selectedPlayerMode);
            Assert.Equal(Map.Zone.RustValley, NetworkManager.preferredMap);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);

            RunUntil(() => PhotonNetwork.inRoom, 300);
            Frames(5);
            Room room = PhotonNetwork.room;
            Assert.Matches("^[0-9]{4}$", room.Name);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.True((bool)room.CustomProperties["openToRandoms"]);
            Assert.Equal(2, room.MaxPlayers);
            LockIn();
            Frames(40);
            Assert.False((bool)room.CustomProperties["gameFound"]);

            // a rival joins and drops in: the game is found, backing out is refused, and the master launches the map
            PhotonPlayer rival = PhotonHost.AddRemotePlayer("Rival");
            PhotonHost.RemoteInstantiate(rival, "NetworkedClient", Vector3.zero, Quaternion.identity);
            PhotonHost.RemoteInstantiate(rival, "PlayerData", Vector3.zero, Quaternion.identity, 0, new object[] { false });
            RunUntil(() => (bool)room.CustomProperties["gameFound"], 60);
            PressMenu("Cancel");
            Assert.True(PhotonNetwork.inRoom);
            RunUntil(() => SceneManager.GetActiveScene().name.StartsWith("RustValley_"), 120);
            Assert.False((bool)room.CustomProperties["openToRandoms"]);
            Assert.Equal(ModManager.GameMode.Survivor, ModManager.GetCurrentMode());
            PhotonHost.SentRpc launch = Assert.Single(PhotonHost.SentRpcs, r => r.method == "LaunchMap");
            Assert.Equal(0, launch.args[0]);
            Assert.Contains(PhotonHost.SentRpcs, r => r.method == "SyncMods");
            Assert.Equal(SceneManager.GetActiveScene().name, room.CustomProperties["curScn"]);
            // the master takes the map's synced props, so their states go out from here
            Assert.All(new[] { "Mine", "TeslaBall", "JellyBall" }, n => Assert.Equal(PhotonNetwork.player.ID, GameObject.Find(n).GetPhotonView().ownerId));
        }

        [Fact]
        public void BackingOutOfTheSearchLeavesTheRoom()
        {
            GoToOnlineOptions();
            PressMenu("UIVertical");
            PressMenu("Confirm");
            RunUntil(() => PhotonNetwork.inRoom, 300);
            LockIn();
            Assert.True(NetworkManager.searching);
            Assert.Single(NetworkManager.clientList);
            // the betting board, untouched, sets the mode by the player count: survival for two or fewer
            Assert.Equal(ModManager.GameMode.Survivor, ModManager.GetCurrentMode());

            PressMenu("Cancel");
            Frames(3);
            Assert.False(PhotonNetwork.connected);
            Assert.False(NetworkManager.searching);
            Assert.Equal(NetworkManager.Status.Disconnected, NetworkManager.status);
            Assert.Empty(NetworkManager.clientList);
            Assert.Equal(MainMenuManager.Screens.lobby, MainMenuManager.currentScreen);
            Assert.True(LobbyManager.instance.panels[0].data.local);

            // holding Cancel leaves for the online menu, where a new search starts
            InputHost.Press(0, "Cancel");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby, 300);
            InputHost.Release(0, "Cancel");
            Frames(3);
            Assert.Equal(MainMenuManager.Screens.onlineOptions, MainMenuManager.currentScreen);
            PressMenu("UIVertical");
            PressMenu("Confirm");
            RunUntil(() => PhotonNetwork.inRoom, 300);
            Assert.True(NetworkManager.searching);
        }

        /// <summary>A room another client opened: openToRandoms or friends only, its player mode and size.</summary>
        static RoomOptions RoomFor(bool randoms, int mode, int maxPlayers)
        {
            NetworkManager.InitializeSettings();
            RoomOptions o = NetworkManager.roomOptions;
            NetworkManager.roomOptions = null;
            o.MaxPlayers = (byte)maxPlayers;
            o.CustomRoomProperties = new Hashtable { { "openToRandoms", randoms }, { "openToFriends", !randoms }, { "mode", mode }, { "gameFound", false } };
            for (int i = 0; i < 4; i++) { o.CustomRoomProperties["panelOwner_" + i] = -1; o.CustomRoomProperties["panelChar_" + i] = -1; }
            return o;
        }
    }

    /// <summary>Base of the online tests: the game's statics as at a new start, the start's scenes and prefabs.</summary>
    public abstract class OnlineTest : GameTest
    {
        protected OnlineTest()
        {
            Scenes.RegisterAll();
            SaveData.current = null;
            Assert.True(SaveLoad.Load());
        }

        // ---- remote side ----

        /// <summary>Another client joins this room and its NetworkedClient arrives, reporting its name and one player.</summary>
        protected static NetworkedClient AddRemoteClient(string name)
        {
            PhotonPlayer p = PhotonHost.AddRemotePlayer(name);
            var client = PhotonHost.RemoteInstantiate(p, "NetworkedClient", Vector3.zero, Quaternion.identity).GetComponent<NetworkedClient>();
            Stream(client, name, NetworkedClient.LobbyStatus.Connected);
            return client;
        }

        /// <summary>What the client's owner writes to the stream (NetworkedClient.OnPhotonSerializeView's order), read by this copy.</summary>
        protected static void Stream(NetworkedClient client, string name, NetworkedClient.LobbyStatus status, string scene = "LobbyOnline")
        {
            var values = new object[] { scene, "", false, false, false, false, 40, name, new[] { (byte)status }, new byte[] { 1 }, 0 };
            client.OnPhotonSerializeView(new PhotonStream(false, values), default(PhotonMessageInfo));
        }

        // ---- input ----

        /// <summary>The first keyboard player drops in and locks in its tank.</summary>
        protected static void LockIn()
        {
            InputHost.TapKey(KeyCode.Space);
            Frames(20);
            InputHost.TapKey(KeyCode.Space);
            Frames(20);
            Assert.NotNull(LobbyManager.instance.panels[0].player);
        }

        protected static void GoToOnlineOptions()
        {
            SceneManager.LoadScene(Scenes.Lobby);
            Frames(3);
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.onlineOptions);
            Frames(2);
        }

        protected static void HostPrivateRoom()
        {
            GoToOnlineOptions();
            PressMenu("Confirm");
            RunUntil(() => SceneManager.GetActiveScene().name == "LobbyOnline", 60);
            Frames(5);
        }

        protected static void PressMenu(string action, int player = 0, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                InputHost.Tap(player, action);
                Frames(2);
            }
        }

        protected static void RunUntil(Func<bool> done, int maxFrames, float dt = 1f / 60f)
        {
            for (int i = 0; i < maxFrames && !done(); i++) EngineHost.RunFrame(dt);
            Assert.True(done(), "not reached within " + maxFrames + " frames");
        }
    }
}
