using System;
using System.Collections.Generic;
using System.Linq;
using Facepunch.Steamworks;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Steam achievements: the managers the scenes hold sign in to Steam; a trigger or an
    /// increment unlocks an achievement once its stat reaches its goal; the checks at round end, game end and
    /// level-up unlock theirs; bots earn nothing.
    /// </summary>
    public class AchievementTests : GameTest
    {
        public AchievementTests()
        {
            Scenes.RegisterAll();
            Assert.True(SaveLoad.Load());
            SceneManager.LoadScene(Scenes.Lobby);
            Frames(2);
        }

        static Achievement Steam(string name) => Client.Instance.Achievements.Find(name);
        static int Stat(string name) => Client.Instance.Stats.GetInt(name);

        static PlayerData Join(int num, int character, bool bot = false)
        {
            PlayerData d = PlayerData.NewData();
            d.Initialize(ReInput.players.GetPlayer(num));
            d.AssignCharacter(character, num);
            d.bot = bot;
            return d;
        }

        [Fact]
        public void TriggersAndIncrementsUnlockEachAchievementOnceItsStatReachesItsGoal()
        {
            Assert.True(SteamManager.steamActive);
            Assert.False(string.IsNullOrEmpty(SteamManager.instance.sessionTicket));
            AchievementManager am = AchievementManager.instance;
            Assert.False(AchievementManager.disableAchievements);

            // a one-off (a multi-kill shot): unlocked, its stat written
            am.TriggerAchievement("Economical", 1);
            Assert.True(Steam("Economical").State);
            Assert.Equal(1, Stat("multiKill"));

            // a counted one: an account with 98 squashes unlocks at the 100th, not the 99th
            Client.Instance.Stats.Set("squashes", 98);
            am.IncrementAchievement("DONT TREAD ON ME");
            Assert.False(Steam("DONT TREAD ON ME").State);
            am.IncrementAchievement("DONT TREAD ON ME");
            Assert.True(Steam("DONT TREAD ON ME").State);
            Assert.Equal(100, Stat("squashes"));

            // an online win as the win screen counts it: two achievements on one stat, added once
            am.IncrementAchievement("Internaut", 1, true, null);
            am.IncrementAchievement("Netplay Warrior", 1, false, null);
            Assert.True(Steam("Internaut").State);
            Assert.False(Steam("Netplay Warrior").State);
            Assert.Equal(1, Stat("onlineWins"));

            // a bot's kill earns nothing
            PlayerData bot = Join(1, 2, true);
            am.IncrementAchievement("Phynessed", 100, true, bot);
            am.TriggerAchievement("Greazy Pete", 1, bot);
            Assert.False(Steam("Phynessed").State);
            Assert.False(Steam("Greazy Pete").State);
            Assert.Equal(0, Stat("physicsKills"));
        }

        [Fact]
        public void TheChecksAtRoundEndGameEndAndLevelUpUnlockTheirAchievements()
        {
            PlayerData me = Join(0, 0);
            Join(1, 1, true);
            Frames(1);
            GameManager.currentPlaylist = Scenes.playlists[0];        // Rust Valley

            // round end: the air time is floored, 6.9 s is not 7
            me.stats[PlayerData.Stat.longestHangtime] = 6.9f;
            GameManager.instance.EndRound();
            Assert.False(Steam("Air Legs").State);
            me.stats[PlayerData.Stat.longestHangtime] = 7.4f;
            GameManager.instance.EndRound();
            Assert.True(Steam("Air Legs").State);
            Assert.Equal(7, Stat("airTime"));

            // game end: Nalani played in Rust Valley; the other maps' achievements stay locked
            AchievementManager.instance.GameEndAchievementChecks();
            Assert.True(Steam("Tranquil Skies").State);
            Assert.False(Steam("Dream Surveyor").State);

            // level-up: level 10 is the first rank; the highest level is written at every level
            AchievementManager.instance.levelupAchievementChecks(9);
            Assert.False(Steam("Pilot's License").State);
            Assert.Equal(9, Stat("highestLevel"));
            AchievementManager.instance.levelupAchievementChecks(10);
            Assert.True(Steam("Pilot's License").State);
            Assert.False(Steam("Certified Skydog").State);
            Assert.Equal(10, Stat("highestLevel"));
        }

        [Fact]
        public void JoiningAFriendOpensTheJoinScreenExceptDuringALevelUp()
        {
            var join = Scenes.Make<JoinFriendOption>("JoinFriend");
            Frames(1);
            ExpMenu.LevellingUp = true;
            join.Activate();
            Frames(1);
            Assert.NotEqual(MainMenuManager.Screens.joinLobby, MainMenuManager.currentScreen);
            ExpMenu.LevellingUp = false;
            join.Activate();
            Frames(1);
            Assert.Equal(MainMenuManager.Screens.joinLobby, MainMenuManager.currentScreen);
        }
    }

    /// <summary>
    /// The GameSparks service, through GameSparksManager: the manager signs in by device and
    /// Steam, fetches the wins and the newest version (an outdated build shows the prompt), a submitted target
    /// time comes back in the leaderboard and the board around the player, and a changed name is kept.
    /// </summary>
    public class GameSparksTests : GameTest
    {
        const string Map = "RustValley_1";
        const string Board = "leBoTest.Map." + Map;

        public GameSparksTests()
        {
            Scenes.RegisterServices();
            EngineHost.RegisterScene(Map, () => { });
        }

        /// <summary>The managers as the boot scene's ManagerManager makes them, then n frames for the answers.</summary>
        static GameSparksManager SignIn(int frames = 6)
        {
            new GameObject("SteamManager").AddComponent<SteamManager>();
            var gs = new GameObject("GameSparksManager").AddComponent<GameSparksManager>();
            Frames(frames);
            return gs;
        }

        static List<string> Times(IEnumerable<GameSparks.Core.GSData> rows) => rows.Select(r => r.JSONData["userName"] + " " + r.JSONData["Time"]).ToList();

        [Fact]
        public void SigningInGivesTheSteamUserAndItsWinsAndAnOutdatedBuildShowsThePrompt()
        {
            // the menu scene's managers sign in; its prompt shows the banner once the service names a newer version
            Scenes.RegisterAll();
            GameSparksHost.SetProperty("newestVersion", new Dictionary<string, object> { { "versionNumber", "9.9" } });
            Assert.True(SaveLoad.Load());
            SceneManager.LoadScene(Scenes.Lobby);
            OutdatedPrompt prompt = UnityEngine.Object.FindObjectOfType<OutdatedPrompt>();
            Frames(1);
            Assert.False(prompt.obj.activeSelf);                    // the newest version is not known yet
            Frames(5);
            Assert.True(prompt.obj.activeSelf);
            GameSparksManager gs = GameSparksManager.instance;
            Assert.Matches("^[0-9a-f]{24}$", GameSparksManager.GetID());
            Assert.Equal(Client.Instance.Username, GameSparksManager.GetName());
            Assert.Equal(-1, gs.playerWins);                        // no online game yet

            // two online games, one a gold room win: fetched back
            gs.SubmitOnlineGameComplete(true, true);
            gs.SubmitOnlineGameComplete(false, true);
            Frames(2);
            gs.FetchWins();
            Frames(2);
            Assert.Equal(1, gs.playerWins);
            Assert.Equal(1, gs.goldWins);
        }

        [Fact]
        public void ASubmittedTargetTimeComesBackInTheLeaderboardsAndAChangedNameIsKept()
        {
            GameSparksManager gs = SignIn();
            SceneManager.LoadScene(Map);
            Frames(1);
            for (int i = 0; i < 10; i++)
                GameSparksHost.LogEventAs("Rival" + i, "LeaderEvent", new Dictionary<string, object> { { "Time", 1000 + 100 * i }, { "Map", Map }, { "Character", 1 } });

            // before a time is sent the board around the player is empty
            gs.FetchAroundMeBoardTrigger(Board, 1);
            Frames(2);
            Assert.Empty(gs.loadedAroundMeBoard);
            Assert.False(gs.fetchingEntryBoardFlag);

            SinglePlayerPanel.singlePlayerChar = 3;
            gs.SubmitScore(1250);
            Frames(1);
            gs.FetchBoardTrigger(Board);
            Frames(2);
            string me = GameSparksManager.GetName();
            Assert.Equal(new[] { "Rival0 1000", "Rival1 1100", "Rival2 1200", me + " 1250", "Rival3 1300", "Rival4 1400", "Rival5 1500", "Rival6 1600", "Rival7 1700" },
                Times(gs.loadedBoard));
            Assert.Equal(3L, gs.loadedBoard[3].JSONData["Character"]);

            gs.FetchAroundMeBoardTrigger(Board, 1);
            Frames(2);
            Assert.Equal(new[] { "Rival2 1200", me + " 1250", "Rival3 1300" }, Times(gs.loadedAroundMeBoard));
            Assert.Equal(GameSparksManager.GetID(), gs.loadedAroundMeBoard[1].UserId);

            // a new name is kept by the service: the board shows it
            gs.ChangeUsername("Treadhead");
            Frames(1);
            gs.FetchBoardTrigger(Board);
            Frames(2);
            Assert.Equal("Treadhead 1250", Times(gs.loadedBoard)[3]);

            // a board that does not exist: nothing loaded, the fetch ends
            gs.FetchBoardTrigger("leBoTest.Map.NoSuchMap");
            Frames(2);
            Assert.Empty(gs.loadedBoard);
            Assert.False(gs.fetchingBoardFlag);
        }
    }

    /// <summary>
    /// Online sync: in an online room, what the owner's copy of a tank, a physics object or a
    /// shell writes to its stream is read by the other client's copy, which moves to (or extrapolates toward) the
    /// sent state; the RPCs a tank sends run on the other copy's [PunRPC] methods.
    /// </summary>
    public class OnlineSyncTests : GameTest
    {
        public OnlineSyncTests() { Sync.Start(); }

        [Fact]
        public void ATanksStateGoesThroughTheStreamAndItsRemoteCopyMovesThere()
        {
            Player mine = Sync.mine, theirs = Sync.theirs;
            Assert.True(mine.photonView.isMine);
            Assert.False(theirs.photonView.isMine);
            mine.transform.position = new Vector3(-2, 6, 0);
            mine.GetComponent<Rigidbody2D>().velocity = new Vector2(3, 1);
            mine.ammo = 1;
            mine.FlipInstant(true);

            object[] sent = Sync.Write(mine.sync.OnPhotonSerializeView);
            Assert.Equal(17, sent.Length);
            Assert.Equal(new Vector2(-2, 6), sent[1]);
            Assert.Equal(new Vector2(3, 1), sent[3]);
            Assert.Equal(true, sent[4]);
            Assert.Equal((byte)1, sent[8]);
            Assert.Equal(-2, sent[10]);                             // nobody killed it
            Assert.Equal(-1, sent[11]);

            // the copy glides to the packet's place rather than jumping, and takes its ammo and facing
            Sync.Read(theirs.sync.OnPhotonSerializeView, sent);
            Frames(1);
            float left = Vector2.Distance(theirs.transform.position, new Vector2(-2, 6));
            Assert.InRange(left, 0.5f, 7f);
            Frames(40);
            Assert.True(Vector2.Distance(theirs.transform.position, new Vector2(-2, 6)) < 0.05f);
            Assert.Equal(1, theirs.ammo);
            Assert.True(theirs.Flipped());

            // a snap goes out in one packet only
            mine.sync.Snap();
            Assert.Equal(true, Sync.Write(mine.sync.OnPhotonSerializeView)[15]);
            Assert.Equal(false, Sync.Write(mine.sync.OnPhotonSerializeView)[15]);

            // a death applies only once both kill fields have come: a killer without a kill type does nothing
            sent[10] = 0;
            Sync.Read(theirs.sync.OnPhotonSerializeView, sent);
            Frames(2);
            Assert.False(theirs.dead);
            PhotonHost.RemoteRpc(Sync.rival, theirs.photonView.viewID, "SetInvinciblePrivate", true, false, true);   // its round has begun
            sent[11] = (int)Player.ReasonForDeath.Shot;
            Sync.Read(theirs.sync.OnPhotonSerializeView, sent);
            Frames(2);
            Assert.True(theirs.dead);
        }

        [Fact]
        public void APropAndAShellFollowTheirOwnersStateOnTheOtherCopy()
        {
            // a prop this client owns (a crate's trap): on its first frame in the level it sends its place to the others at once
            int before = PhotonHost.SentRpcs.Count;
            GameObject myProp = PhotonNetwork.Instantiate("MineCrate", new Vector3(0, 3, 0), Quaternion.identity, 0);
            GameObject theirProp = PhotonHost.RemoteInstantiate(Sync.rival, "MineCrate", new Vector3(10, 3, 0), Quaternion.identity);
            Frames(2);
            PhotonHost.SentRpc force = PhotonHost.SentRpcs.Skip(before).Single(r => r.method == "ForceSyncPositionPrivate");
            Assert.Equal(myProp.GetPhotonView().viewID, force.viewID);
            Sync.Deliver(force, theirProp);
            Assert.Equal(new Vector3(0, 3, 0), theirProp.transform.localPosition);

            // then it streams lag, place, angle and velocity; the copy glides there and keeps only the newest packet
            myProp.transform.localPosition = new Vector3(4, 5, 0);
            myProp.transform.localRotation = Quaternion.Euler(0, 0, 30);
            myProp.GetComponent<Rigidbody2D>().velocity = new Vector2(1, -2);
            object[] sent = Sync.Write(myProp.GetComponent<PhysicsObjectSync>().OnPhotonSerializeView);
            Assert.Equal(4, sent.Length);
            Assert.Equal(new Vector3(4, 5, 0), sent[1]);
            Assert.Equal(30f, (float)sent[2], 3);
            Assert.Equal(new Vector2(1, -2), sent[3]);
            var stale = new object[] { 0.02f, new Vector3(-20, -20, 0), 0f, Vector2.zero };
            Sync.Read(theirProp.GetComponent<PhysicsObjectSync>().OnPhotonSerializeView, stale);
            Sync.Read(theirProp.GetComponent<PhysicsObjectSync>().OnPhotonSerializeView, sent);
            Frames(1);
            Vector2 at = theirProp.transform.localPosition;
            Assert.True(at.x > 0 && at.x < 4 && at.y > 3 && at.y < 5, "gliding towards the newest packet: " + at);
            Frames(40);
            Assert.True(Vector2.Distance(theirProp.transform.localPosition, new Vector2(4, 5)) < 0.01f);
            Assert.Equal(30f, theirProp.transform.localEulerAngles.z, 1);

            // a shell fired by this client's tank sends its launch at once; the other copy is put on the
            // owner's path, half a round trip (100 ms) ahead, and flies on with the owner's velocity
            PhotonHost.SetRegionPing(CloudRegionCode.eu, 200);
            before = PhotonHost.SentRpcs.Count;
            InputHost.Tap(0, "Fire");
            Frames(2);
            PhotonHost.SentRpc launch = PhotonHost.SentRpcs.Skip(before).Single(r => r.method == "SyncExtrapolatedPrivate");
            ShellSync myShell = UnityEngine.Object.FindObjectsOfType<ShellSync>().Single(x => x.photonView.isMine);
            Assert.Equal(launch.viewID, myShell.photonView.viewID);
            Vector2 from = (Vector2)launch.args[0], velocity = (Vector2)launch.args[1];
            Assert.Equal(new object[] { (Vector2)myShell.transform.position, myShell.GetComponent<Rigidbody2D>().velocity }, Sync.Write(myShell.OnPhotonSerializeView));
            Assert.True(velocity.magnitude > 10f);

            GameObject theirShell = PhotonHost.RemoteInstantiate(Sync.rival, "PlayerShell", new Vector3(20, 0, 0), Quaternion.identity, 1, new object[] { 1, 0 });
            Sync.Deliver(launch, theirShell);
            Frames(20);
            Vector2 put = theirShell.transform.position;
            Assert.Equal(velocity, theirShell.GetComponent<Rigidbody2D>().velocity);
            float ahead = Vector2.Dot(put - from, velocity.normalized) / velocity.magnitude;
            Assert.True(Vector2.Distance(put, from + velocity * ahead) < 0.01f, "on the owner's path: " + put);
            Assert.InRange(ahead, 0.1f, 0.25f);

            // a packet that agrees with where the copy already is changes only its velocity
            Sync.Read(theirShell.GetComponent<ShellSync>().OnPhotonSerializeView, new object[] { put - new Vector2(0, 0.5f) * 0.1f, new Vector2(0, 0.5f) });
            Frames(5);
            Assert.Equal(put, (Vector2)theirShell.transform.position);
            Assert.Equal(new Vector2(0, 0.5f), theirShell.GetComponent<Rigidbody2D>().velocity);
        }

        [Fact]
        public void TheRpcsATankSendsRunOnTheOtherCopy()
        {
            Player mine = Sync.mine, theirs = Sync.theirs;
            Frames(30);                                             // half a second into the round
            int before = PhotonHost.SentRpcs.Count, sounds = FMODUnity.AudioHost.OneShots.Count;
            InputHost.Tap(0, "Honk");
            Frames(2);
            InputHost.Tap(0, "Fire");
            Frames(2);
            InputHost.Tap(0, "Jump");
            Frames(2);
            List<PhotonHost.SentRpc> sent = PhotonHost.SentRpcs.Skip(before).Where(r => r.viewID == mine.photonView.viewID).ToList();
            Assert.Equal(new[] { "HonkPrivate", "ShootEffectsPrivate", "JumpEffectsPrivate" }, sent.Select(r => r.method).Distinct());
            Assert.False(theirs.viewUtil.anim.GetBool("honk"));
            foreach (PhotonHost.SentRpc r in sent) Sync.Deliver(r, theirs.gameObject);
            Assert.True(theirs.viewUtil.anim.GetBool("honk"));
            Assert.True(theirs.viewUtil.cannonAnim.GetBool("shoot"));
            Assert.Equal(2, FMODUnity.AudioHost.OneShots.Skip(sounds).Count(x => x.path == "event:/Fire"));   // here and there

            // the rival's tank lands: its glomp shows here after the glomp delay
            PhotonHost.RemoteRpc(Sync.rival, theirs.photonView.viewID, "Glomp", false, Vector2.up, 14f);
            Frames(2);
            Assert.False(theirs.viewUtil.anim.GetBool("glomp"));
            Frames(10);
            Assert.True(theirs.viewUtil.anim.GetBool("glomp"));

            // this tank bumps into the rival's: the copy is left to local physics for a round trip (200 ms), then
            // blended back to the packets through a predictor body; a second bump during that blend (once the
            // stun's half second has passed) starts over
            PhotonHost.SetRegionPing(CloudRegionCode.eu, 200);
            Frames(2);
            mine.GetComponent<Rigidbody2D>().velocity = new Vector2(20, 0);
            Func<int> predictors = () => UnityEngine.Object.FindObjectsOfType<Rigidbody2D>().Count(b => b.name.StartsWith("BumpPredictor"));
            var hit = new Collision2D { collider = theirs.GetComponent<Collider2D>(), contacts = new[] { new ContactPoint2D { normal = Vector2.right } }, relativeVelocity = new Vector2(20, 0) };
            mine.SendMessage("OnCollisionEnter2D", hit);
            Frames(3);
            Assert.Equal(InterpolatedObject.SyncMode.desynced, theirs.sync.currentSyncMode);
            Assert.Contains(PhotonHost.SentRpcs, r => r.method == "BumpPlayer" && r.viewID == theirs.photonView.viewID);
            Frames(33);
            Assert.Equal(InterpolatedObject.SyncMode.partialSynced, theirs.sync.currentSyncMode);
            Assert.Equal(1, predictors());
            mine.SendMessage("OnCollisionEnter2D", hit);
            Frames(3);
            Assert.Equal(InterpolatedObject.SyncMode.desynced, theirs.sync.currentSyncMode);
            Frames(90);
            Assert.Equal(InterpolatedObject.SyncMode.synced, theirs.sync.currentSyncMode);
            Assert.Equal(0, predictors());

            // this tank falls out: the death goes to every copy
            before = PhotonHost.SentRpcs.Count;
            Assert.True(mine.Die(Player.ReasonForDeath.Fell));
            PhotonHost.SentRpc death = PhotonHost.SentRpcs.Skip(before).Single(r => r.method == "DiePrivate");
            Assert.True(mine.dead);
            Sync.Deliver(death, theirs.gameObject);
            Assert.True(theirs.dead);
        }

        [Fact]
        public void ARemoteBlastCutsTheSnowAndBreaksWhatItHitsForItsPlayer()
        {
            // the map's snow lies on the ground from x -4 to 4, 0.3 high; its wrecking ball hangs from a chain's base
            var snow = GameObject.Find("Snow").GetComponent<PolygonCollider2D>();
            ChainBreak chainBase = UnityEngine.Object.FindObjectOfType<ChainBreak>();
            PhysicsObject wreckingBall = chainBase.GetComponentInParent<ChainLength>().ball.GetComponent<PhysicsObject>();
            Func<Vector2, bool> solid = p => Physics2D.OverlapPoint(p, LayerMask.GetMask("TerrainIsland")) != null;
            Assert.True(solid(new Vector2(0, 0.15f)));

            // the rival's shell bursts on the snow: its blast (size 1, player 1) arrives here and cuts a 3.5 hole
            GameObject blast = PhotonHost.RemoteInstantiate(Sync.rival, "NetworkedTerrainDestroy", new Vector3(0, 0.3f, 0), Quaternion.identity, 0, new object[] { 1, 1 });
            Frames(1);
            Assert.False(solid(new Vector2(0, 0.15f)));
            Assert.False(solid(new Vector2(3, 0.15f)));
            Assert.True(solid(new Vector2(-3.8f, 0.15f)));

            // its next blast (size 0) bursts on the chain's base: the chain lets the ball go, and the ball's kills are the rival's
            PhotonHost.RemoteInstantiate(Sync.rival, "NetworkedTerrainDestroy", chainBase.transform.position, Quaternion.identity, 0, new object[] { 0, 1 });
            Frames(1);
            Assert.False(chainBase.hinge.enabled);
            Assert.Equal(1, wreckingBall.GetOwner(0));
            Frames(15);
            Assert.True(blast == null);                             // gone 0.2 s after the cut

            // a blast of a size the prefab has no shape for is logged and removed, the snow is left as it was
            Vector2[] before = snow.points;
            blast = PhotonHost.RemoteInstantiate(Sync.rival, "NetworkedTerrainDestroy", new Vector3(10, 22, 0), Quaternion.identity, 0, new object[] { 3, 1 });
            Frames(2);
            Assert.True(blast == null);
            Assert.Equal(before, snow.points);
        }

        [Fact]
        public void AJellyBallIsSimulatedOnlyByItsOwnerAndPassesToTheClientThatHitsIt()
        {
            // the map's jelly ball: its view is the master's (the rival's), so here its central body only follows
            JellySprite jelly = UnityEngine.Object.FindObjectOfType<JellyBallSync>().GetComponent<JellySprite>();
            GameObject ball = jelly.gameObject;
            PhysicsObject central = jelly.CentralPoint.GameObject.GetComponent<PhysicsObject>();
            PhysicsObject top = jelly.ReferencePoints[3].GameObject.GetComponent<PhysicsObject>();
            central.rb.velocity = new Vector2(3, 3);
            Frames(1);
            Assert.False(ball.GetPhotonView().isMine);
            Assert.False(central.enabled);
            Assert.True(central.rb.isKinematic);
            Assert.Equal(Vector2.zero, central.rb.velocity);

            // this client's blast hits it while the rival's tank stands on it: the ball stays with the rival
            object[] standing = Sync.Write(Sync.mine.sync.OnPhotonSerializeView);
            Vector2 feet = Sync.theirs.ground.transform.position - Sync.theirs.transform.position;
            standing[1] = (Vector2)top.transform.position - feet + new Vector2(0, 0.4f);      // its ground box on the ball's top point
            Sync.Read(Sync.theirs.sync.OnPhotonSerializeView, standing);
            Frames(40);
            top.ExplosionForce(top.transform.position, Vector2.down, Sync.myData.playerNum);
            Frames(1);
            Assert.False(ball.GetPhotonView().isMine);
            Assert.Equal(Sync.myData.playerNum, top.ownedByPlayer);

            // once the rival has driven off, the next hit hands the ball's view to this client, which simulates it
            standing[1] = new Vector2(12, 8);
            Sync.Read(Sync.theirs.sync.OnPhotonSerializeView, standing);
            Frames(40);
            top.ExplosionForce(top.transform.position, Vector2.down, Sync.myData.playerNum);
            Frames(2);
            Assert.True(ball.GetPhotonView().isMine);
            Assert.True(central.enabled);
            Assert.False(central.rb.isKinematic);
        }
    }

    /// <summary>An online match seen from a client: the rival hosts the room, this client joins it from the menu,
    /// both players' data exist, the map is loaded and the master (the rival) spawns both tanks, as
    /// PhotonNetwork.Instantiate and the buffered LinkData make them on this side.</summary>
    static class Sync
    {
        public static PhotonPlayer rival;
        public static PlayerData myData;
        public static Player mine, theirs;

        public static void Start()
        {
            Scenes.RegisterAll();
            // the online lobby holds the network manager, which sets PUN up and answers the room callbacks (joined here)
            Assert.True(SaveLoad.Load());
            SceneManager.LoadScene(Scenes.OnlineLobby);
            Frames(3);
            var props = new ExitGames.Client.Photon.Hashtable { { "openToFriends", true }, { "openToRandoms", false } };
            Room room = PhotonHost.CreateRemoteRoom("1234", new RoomOptions { MaxPlayers = 4, CustomRoomProperties = props });
            rival = PhotonHost.PlayersIn(room)[0];
            PhotonNetwork.ConnectToRegion(CloudRegionCode.eu, Application.version);
            Frames(2);
            PhotonNetwork.JoinRoom("1234");
            Frames(2);
            Assert.True(NetworkManager.Online());
            PhotonHost.RemoteInstantiate(rival, "NetworkedClient", Vector3.zero, Quaternion.identity);

            myData = PlayerData.NewData();
            myData.Initialize(ReInput.players.GetPlayer(0));
            myData.AssignCharacter(0, 0);
            int rivalData = PhotonHost.RemoteInstantiate(rival, "PlayerData", Vector3.zero, Quaternion.identity, 0, new object[] { false }).GetPhotonView().viewID;
            PhotonHost.RemoteRpc(rival, rivalData, "AssignCharacter", true, 1, 1);
            Frames(2);
            SceneManager.LoadScene(Scenes.maps[0].scenePath);
            Frames(5);
            Assert.True(GameManager.instance.levelInitialized);
            mine = Spawn(new Vector3(-6, 8, 0), myData.photonView.viewID);
            theirs = Spawn(new Vector3(6, 8, 0), rivalData);
            Frames(2);
        }

        static Player Spawn(Vector3 at, int data)
        {
            GameObject tank = PhotonHost.RemoteInstantiate(rival, "Player", at, Quaternion.identity);
            PhotonHost.RemoteRpc(rival, tank.GetPhotonView().viewID, "LinkData", true, data);
            return tank.GetComponent<Player>();
        }

        static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.RunFrame(); }

        /// <summary>What an owner's observed component writes to the stream.</summary>
        public static object[] Write(Action<PhotonStream, PhotonMessageInfo> serialize)
        {
            var stream = new PhotonStream(true, null);
            serialize(stream, default(PhotonMessageInfo));
            return stream.ToArray();
        }

        /// <summary>An RPC this client sent, arriving on the other side's copy (here: the rival's object of that kind).</summary>
        public static void Deliver(PhotonHost.SentRpc rpc, GameObject copy)
        {
            PhotonHost.RemoteRpc(rival, copy.GetPhotonView().viewID, rpc.method, false, rpc.args);
        }

        /// <summary>Another copy reads those values.</summary>
        public static void Read(Action<PhotonStream, PhotonMessageInfo> serialize, object[] values)
        {
            serialize(new PhotonStream(false, values), default(PhotonMessageInfo));
        }
    }
}
