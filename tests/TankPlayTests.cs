using System;
using System.Collections.Generic;
using FMODUnity;
using Rewired;
using TANKS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A tank match from the start's scenes: the lobby leaves a player data per seat, the first map
    /// is launched as the lobby launches it, and the round runs until every tank is free. The test
    /// plays the physics part only: it carries each tank to its spot on the ground.
    /// </summary>
    static class Arena
    {
        /// <summary>Whether the next match drops crates (the Crates mod, on at the start; off, nothing else enters the view).</summary>
        public static bool crates;
        /// <summary>The playlist the next match plays (the map selector's choice; the first at the start).</summary>
        public static int playlist;

        /// <summary>The tanks at these x, in seat order.</summary>
        public static List<Player> Play(params float[] xs)
        {
            return Play(xs.Length, xs);
        }

        /// <summary>The seats from <paramref name="humans"/> on are CPU tanks the first player set up (difficulty 3, the sharpest).</summary>
        public static List<Player> Play(int humans, params float[] xs)
        {
            SceneManager.LoadScene(Scenes.Lobby);
            EngineHost.RunFrame();
            var seats = new List<PlayerData>();
            for (int i = 0; i < xs.Length; i++)
            {
                PlayerData d = PlayerData.NewData();
                if (i >= 2 && i < humans) InputHost.AddJoystick(i);
                d.Initialize(ReInput.players.GetPlayer(i < humans ? i : 0));
                d.AssignCharacter(i, i);
                if (i >= humans)
                {
                    d.botDifficulty = 3;
                    d.Assimilate(d.GetBotBrain());
                }
                seats.Add(d);
            }
            EngineHost.RunFrame();
            // the mode the first player picks in the modifiers menu (which marks the mods tweaked): a kill scores at once
            MutatorMenu.modsTweaked = true;
            ModManager.SetGameMode(ModManager.GameMode.Headhunter);
            ModManager.SetMutator(ModManager.Mod.Crates, crates);
            crates = false;
            GameManager.instance.LaunchMap(playlist);
            playlist = 0;
            for (int f = 0; f < 900 && !seats.TrueForAll(d => d.player && d.player._active && !d.player.invincible); f++) EngineHost.RunFrame();
            var tanks = seats.ConvertAll(d => d.player);
            for (int i = 0; i < tanks.Count; i++)
            {
                Vector3 at = tanks[i].transform.position;
                tanks[i].transform.position = new Vector3(xs[i], at.y, at.z);
            }
            return tanks;
        }
    }

    public class TankPlayTests : GameTest
    {
        public TankPlayTests()
        {
            Scenes.RegisterAll();
        }

        internal static int Played(string path)
        {
            int n = 0;
            foreach (var shot in AudioHost.OneShots) if (shot.path == path) n++;
            return n;
        }

        internal static Collision2D Hit(Component other, Vector2 point, Vector2 normal, Vector2 relativeVelocity = default(Vector2))
        {
            return new Collision2D
            {
                collider = other.GetComponent<Collider2D>(),
                contacts = new[] { new ContactPoint2D { point = point, normal = normal } },
                relativeVelocity = relativeVelocity,
            };
        }

        /// <summary>What the engine does on a contact: the message goes to every script on the object.</summary>
        internal static void Send(Component target, string message, object arg)
        {
            target.SendMessage(message, arg);
        }

        [Fact]
        public void ATankDrivenFromPressedActionsDrivesJumpsFiresReloadsAndHonks()
        {
            List<Player> tanks = Arena.Play(-10f, 10f);
            Player tank = tanks[0];
            Assert.True(tank.ground.grounded);

            // Spawn points are dealt at random: drive the way the tank faces, then turn it round.
            float facing = tank.Flipped() ? -1f : 1f;
            tank.rb.velocity = Vector2.zero;
            InputHost.Press(0, "MoveHorizontal", facing);
            Frames(6);
            InputHost.Release(0, "MoveHorizontal");
            Assert.True(tank.rb.velocity.x * facing > 1f, "the tank drives forward");
            Assert.Equal(0f, tanks[1].rb.velocity.x);

            // Sliding lets go of the ground; pressing the other way pivots the tank round.
            InputHost.Press(0, "Slide");
            Frames(2);
            Assert.False(tank.sticky);
            Assert.Same(tank.frictionlessMaterial, tank.wheelColliders[0].sharedMaterial);
            InputHost.Release(0, "Slide");
            InputHost.Press(0, "MoveHorizontal", -facing);
            Frames(30);
            InputHost.Release(0, "MoveHorizontal");
            Assert.True(tank.sticky);
            Assert.Equal(facing > 0, tank.Flipped());
            Assert.Equal(1, Played("event:/Tank_Pivot"));

            tank.rb.velocity = Vector2.zero;
            InputHost.Tap(0, "Jump");
            Frames(12);
            Assert.True(tank.rb.velocity.y > 1f, "the tank jumps");
            Assert.Equal(1, Played("event:/Movement_Jump_Hop"));

            // A shot: one pip goes dark, a shell flies; the reload lights it again.
            Frames(60);
            InputHost.Tap(0, "Fire");
            Frames(3);
            Assert.Equal(1, tank.ammo);
            Assert.False(tank.viewUtil.ammoMarker[1].enabled);
            Assert.Equal(1, Played("event:/Fire"));
            ShellScript shell = Assert.Single(GameManager.instance.shellList);
            Assert.Same(tank.data, shell.daddy);
            Assert.True(shell.rb.velocity.x * facing < -10f, "the shell flies the way the tank now faces");
            Frames(75);
            Assert.Equal(2, tank.ammo);
            Assert.True(tank.viewUtil.ammoMarker[1].enabled);
            Assert.Equal(1, Played("event:/Reload"));

            // With the magazine empty the trigger only clicks.
            for (int i = 0; i < 3; i++)
            {
                InputHost.Tap(0, "Fire");
                Frames(2);
            }
            Assert.Equal(0, tank.ammo);
            Assert.Equal(3, Played("event:/Fire"));
            Assert.Equal(1, Played("event:/Dryfire"));
            Assert.Equal(1f, tank.data.stats[PlayerData.Stat.spam]);

            InputHost.Tap(0, "Honk");
            Frames(2);
            Assert.Equal(1, Played("event:/Honk_Nalani"));
        }

        [Fact]
        public void AShellThatHitsAnotherTankKillsItAndCreditsTheShooter()
        {
            List<Player> tanks = Arena.Play(-10f, 10f);
            Frames(60);
            InputHost.Tap(0, "Fire");
            Frames(2);
            ShellScript shell = Assert.Single(GameManager.instance.shellList);

            // Its own tank, touched on the way out, is no target.
            Send(shell, "OnCollisionEnter2D", Hit(tanks[0], tanks[0].transform.position, Vector2.left));
            Assert.False(tanks[0].dead);
            Assert.False(shell.dead);

            Frames(2);
            shell.transform.position = tanks[1].transform.position + Vector3.left;
            Send(shell, "OnCollisionEnter2D", Hit(tanks[1], tanks[1].transform.position, Vector2.left));
            Assert.True(tanks[1].dead);
            Assert.False(tanks[0].dead);
            Assert.Equal(ShellScript.ShellStatus.Exploded, shell.currentStatus);
            Assert.Equal(1, tanks[0].data.score);
            Assert.Equal(1f, tanks[0].data.stats[PlayerData.Stat.kills]);
            Assert.Equal(1, SaveData.GetInt("kills"));
            Assert.Equal(1, Played("event:/Impact_Tank"));
            Frames(90);
            Assert.False(tanks[1].gameObject.activeSelf);
            Assert.Equal(1, Played("event:/Tank_Explode"));
            Assert.Same(tanks[0].data, Assert.Single(GameManager.instance.GetLivingPlayers()));
        }

        [Fact]
        public void ABumpStunsTheHitTankAndCreditsTheBumperWhenItFallsOut()
        {
            List<Player> tanks = Arena.Play(-10f, 10f);
            Frames(60);
            float toOther = Mathf.Sign(tanks[1].transform.position.x - tanks[0].transform.position.x);
            tanks[1].rb.velocity = Vector2.zero;
            tanks[0].rb.velocity = new Vector2(20f * toOther, 0f);
            Send(tanks[0], "OnCollisionEnter2D", Hit(tanks[1], tanks[1].transform.position, Vector2.left * toOther, new Vector2(-20f * toOther, 0f)));
            Frames(3);
            Assert.True(tanks[1].controlStun);
            Assert.True(tanks[1].viewUtil.displayingStars);
            Assert.False(tanks[0].controlStun);
            Assert.True(tanks[1].rb.velocity.x * toOther > 5f, "the hit tank is knocked away");
            Assert.Equal(1, Playing("event:/Collision_Tank"));

            // A stunned tank cannot shoot.
            InputHost.Tap(1, "Fire");
            Frames(3);
            Assert.Equal(2, tanks[1].ammo);
            Frames(60);
            Assert.False(tanks[1].controlStun);
            Assert.False(tanks[1].viewUtil.displayingStars);

            // Knocked into the blast zone within five seconds, the fall is the bumper's kill.
            Send(tanks[1], "OnTriggerEnter2D", UnityEngine.Object.FindObjectOfType<BlastZone>().yMin);
            Assert.True(tanks[1].dead);
            Assert.Equal(1, tanks[0].data.score);
            Assert.Equal(1f, tanks[0].data.stats[PlayerData.Stat.plummetKills]);
            Assert.Equal(1, Played("event:/BlastZone"));
        }

        static void GiveMod(Player tank, ModManager.Mod mod)
        {
            tank.data.AddPersonalMod(ModManager.instance.GetModObject(mod));
            tank.ActivateMods(false);
        }

        [Fact]
        public void AShieldTakesAShotAndTheJetpackAndGrappleAnswerTheButtons()
        {
            List<Player> tanks = Arena.Play(-10f, 10f);
            Player tank = tanks[0], target = tanks[1];
            Frames(60);

            // Lifted off the ground, a jetpack tank rises while Jump is held and spins with the stick.
            GiveMod(tank, ModManager.Mod.Jetpack);
            tank.transform.position += Vector3.up * 6f;
            Frames(2);
            Assert.False(tank.ground.grounded);
            tank.rb.velocity = Vector2.zero;
            tank.rb.angularVelocity = 0f;
            InputHost.Press(0, "Jump");
            InputHost.Press(0, "MoveHorizontal", 1f);
            Frames(10);
            Assert.True(tank.jetpacking);
            Assert.True(tank.rb.velocity.y > 1f, "the jetpack lifts the tank");
            Assert.True(tank.rb.angularVelocity < -1f, "the stick spins the tank in the air");
            Assert.Equal(1, Playing("event:/Jetpack_Loop"));
            InputHost.Release(0, "Jump");
            InputHost.Release(0, "MoveHorizontal");
            Frames(2);
            Assert.False(tank.jetpacking);
            Assert.Equal(0, Playing("event:/Jetpack_Loop"));

            // Back on the ground, Slide fires the grapple at the wall it faces; letting go drops the rope.
            tank.transform.position -= Vector3.up * 6f;
            tank.transform.rotation = Quaternion.identity;
            GiveMod(tank, ModManager.Mod.Grapple);
            Frames(30);
            Assert.True(tank.grappleLineRender.gameObject.activeSelf);
            InputHost.Press(0, "Slide");
            Frames(40);
            Assert.Equal(1, Played("event:/Grapple_Thunk"));
            Assert.True(tank.IsGrappleStuck());
            Assert.True(tank.grappleLineRender.lr.enabled);
            Assert.Equal(5, Array.FindAll(UnityEngine.Object.FindObjectsOfType<SpringJoint2D>(), j => j.name == "GrappleLink").Length);
            InputHost.Release(0, "Slide");
            Frames(2);
            Assert.False(tank.IsGrappleActive());
            Assert.False(tank.grappleLineRender.lr.enabled);

            // A shield takes one shot for its tank, then is gone.
            GiveMod(target, ModManager.Mod.ShieldPickup);
            Assert.NotNull(target.shield);
            for (int shot = 0; shot < 2; shot++)
            {
                InputHost.Tap(0, "Fire");
                Frames(2);
                ShellScript shell = GameManager.instance.shellList.Find(s => !s.dead);
                shell.transform.position = target.transform.position + Vector3.up;
                Send(shell, "OnCollisionEnter2D", Hit(target, target.transform.position, Vector2.up));
                Frames(2);
                Assert.Equal(shot == 1, target.dead);
                Assert.True(target.shield == null);
                Assert.False(target.data.ModActive(ModManager.Mod.ShieldPickup));
            }
            Assert.Equal(1, Played("event:/Shield_Break"));
        }

        [Fact]
        public void HeldOnTheEmoteWheelTheStickPicksAnEmoteInsteadOfDriving()
        {
            List<Player> tanks = Arena.Play(-10f, 10f);
            Player tank = tanks[0];
            EmoteWheel wheel = tank.data.emoteWheel;

            // A quick tap does not open the wheel.
            InputHost.Tap(0, "Emote");
            Frames(20);
            Assert.False(wheel.radialMenu.activeSelf);

            InputHost.Press(0, "Emote");
            Frames(20);
            Assert.True(wheel.decidingEmote);
            Assert.True(wheel.radialMenu.activeSelf);
            tank.rb.velocity = Vector2.zero;
            InputHost.Press(0, "MoveHorizontal", 1f);
            InputHost.Press(0, "MoveVertical", 1f);
            InputHost.Tap(0, "Honk");
            Frames(20);
            Assert.Equal(0f, tank.rb.velocity.x);
            Assert.Equal(0, Played("event:/Honk_Nalani"));

            InputHost.Release(0, "Emote");
            Frames(2);
            Assert.False(wheel.decidingEmote);
            Assert.Equal(1, Played("event:/MouseOver_Nalani"));
            Assert.True(tank.viewUtil.particles.emotes.emotesParticles[7].isPlaying);
        }

        [Fact]
        public void InTankyoATankLeftOffScreenShowsABubbleAndIsLostAfterThreeSeconds()
        {
            // The playlist picked is Tankyo's, where the camera holds still.
            Arena.playlist = Array.FindIndex(Scenes.playlists, p => p.maps[0].zone == Map.Zone.Tankyo);
            List<Player> tanks = Arena.Play(-10f, 10f);
            Player tank = tanks[0];
            OffScreenBubble bubble = tank.offScreenBubble;
            Vector3 home = tank.transform.position;
            Frames(60);

            // Back on screen in time, the tank is spared and heals.
            tank.transform.position = new Vector3(45f, home.y, home.z);
            Frames(90);
            Assert.True(bubble.isActive);
            Assert.True(bubble.renderCam.enabled);
            Assert.InRange(tank.health, 0.4f, 0.6f);
            tank.transform.position = home;
            Frames(30);
            Assert.False(bubble.isActive);
            Assert.False(tank.dead);
            Assert.True(tank.health > 0.5f);

            tank.transform.position = new Vector3(45f, home.y, home.z);
            Frames(240);
            Assert.True(tank.dead);
            Assert.Equal(1, Played("event:/BlastZone"));
            Assert.Equal(1f, tank.data.stats[PlayerData.Stat.deaths]);
            Assert.False(tanks[1].dead);
        }

        [Fact]
        public void TheEchoOfABumpNeitherStopsTheKnockedTankNorStunsTheBumper()
        {
            List<Player> tanks = Arena.Play(-10f, 10f);
            Frames(60);
            float toOther = Mathf.Sign(tanks[1].transform.position.x - tanks[0].transform.position.x);
            tanks[1].rb.velocity = Vector2.zero;
            tanks[0].rb.velocity = new Vector2(20f * toOther, 0f);
            Collision2D bump = Hit(tanks[1], tanks[1].transform.position, Vector2.left * toOther, new Vector2(-20f * toOther, 0f));
            Send(tanks[0], "OnCollisionEnter2D", bump);
            Frames(3);
            float knocked = tanks[1].rb.velocity.x;

            // Another part of the two hulls touches a moment later: still the same bump.
            Send(tanks[0], "OnCollisionEnter2D", bump);
            Frames(3);
            Assert.Equal(knocked, tanks[1].rb.velocity.x, 1);
            Assert.False(tanks[0].controlStun);
            Assert.True(tanks[1].controlStun);

            // Half a second on, a new bump counts again.
            Frames(30);
            tanks[0].rb.velocity = new Vector2(20f * toOther, 0f);
            tanks[1].rb.velocity = Vector2.zero;
            Send(tanks[0], "OnCollisionEnter2D", bump);
            Frames(3);
            Assert.True(tanks[1].rb.velocity.x * toOther > 5f);
        }

        static int Playing(string path)
        {
            int n = 0;
            FMOD.Studio.PLAYBACK_STATE state;
            foreach (var i in AudioHost.Instances)
            {
                i.instance.getPlaybackState(out state);
                if (i.path == path && state == FMOD.Studio.PLAYBACK_STATE.PLAYING) n++;
            }
            return n;
        }
    }

    /// <summary>The camera frames the living tanks; a shake moves it off and it settles back.</summary>
    public class CameraTests : GameTest
    {
        public CameraTests()
        {
            Scenes.RegisterAll();
        }

        static Vector3 Settled(Transform cam)
        {
            Frames(180);
            return cam.position;
        }

        [Fact]
        public void TheCameraCentresAndZoomsOnTheLivingTanksAndAShakeOffsetsIt()
        {
            List<Player> tanks = Arena.Play(-8f, 0f, 8f);
            Transform cam = CameraController.GetCamera().transform;
            CameraFit fit = cam.GetComponent<CameraFit>();

            Vector3 framed = Settled(cam);
            Assert.Equal(0f, framed.x, 1);
            Assert.Equal(tanks[0].transform.position.y, framed.y, 1);
            Assert.Equal(16f + 3f, fit.horizontalSize, 1);

            // The right-hand tank is destroyed: the view moves over the two left and closes in.
            Player right = tanks.Find(t => t.transform.position.x > 4f);
            right.Die(Player.ReasonForDeath.Shot);
            framed = Settled(cam);
            Assert.Equal(-4f, framed.x, 1);
            Assert.Equal(12f, fit.horizontalSize, 1);

            ShakeManager.instance.Shake(1f);
            Frames(2);
            float offset = Vector3.Distance(cam.position, framed);
            Assert.InRange(offset, 0.05f, 0.75f * 12f / 28f + 0.01f);
            Assert.Equal(0f, Vector3.Distance(Settled(cam), framed), 2);
        }
    }

    /// <summary>What a blast does to what lies in it, and what crates and mines give.</summary>
    public class ExplosionAndItemTests : GameTest
    {
        public ExplosionAndItemTests()
        {
            Scenes.RegisterAll();
        }

        [Fact]
        public void AShellsBlastKillsAndPushesTanksSetsOffAMineAndCutsTheSnow()
        {
            // the map's snow lies on the ground from x -4 to 4; its mine is carried next to the blast
            List<Player> tanks = Arena.Play(-20f, -2f, 5f);
            Player shooter = tanks[0], victim = tanks[1], pushed = tanks[2];
            MinePhysicsObject mine = GameObject.Find("Mine").GetComponent<MinePhysicsObject>();
            mine.transform.position = new Vector3(2.5f, 0.5f, 0f);
            Frames(60);

            InputHost.Tap(shooter.data.playerNum, "Fire");
            Frames(2);
            ShellScript shell = Assert.Single(GameManager.instance.shellList);
            shell.transform.position = new Vector3(0f, 0.6f, 0f);
            TankPlayTests.Send(shell, "OnCollisionEnter2D", TankPlayTests.Hit(GameObject.Find("Snow").transform, new Vector2(0f, 0.3f), Vector2.up));
            Frames(1);

            Assert.True(victim.dead);
            Assert.Equal(1, shooter.data.score);
            Assert.False(pushed.dead);
            Assert.True(pushed.rb.velocity.x > 1f, "the blast pushes the tank away");
            Assert.True(mine.active);
            Assert.Equal(1, TankPlayTests.Played("event:/Landmine_Activate"));
            Assert.Equal(1f, shooter.data.stats[PlayerData.Stat.snowCleared]);
            int island = LayerMask.GetMask("TerrainIsland");
            Assert.True(Physics2D.OverlapPoint(new Vector2(1f, 0f), island) == null, "the blast left a hole in the snow");
            Assert.True(Physics2D.OverlapPoint(new Vector2(-2.5f, 0f), island) == null);
            Assert.True(Physics2D.OverlapPoint(new Vector2(3.5f, 0f), island) != null);

            // The armed mine goes off on its own, and its blast is the shooter's too.
            Frames(180);
            Assert.Equal(1, TankPlayTests.Played("event:/Landmine_Explode"));
            Assert.False(mine.visible);
            Assert.True(pushed.dead);
            Assert.Equal(2, shooter.data.score);
        }

        [Fact]
        public void AShellThatHitsATeslaBallMakesItTheShootersAndItsFieldKillsARival()
        {
            // the map's tesla ball floats at x 22; the rival stands under it
            List<Player> tanks = Arena.Play(-10f, 22f);
            Player shooter = tanks[0], rival = tanks[1];
            LightningBall ball = UnityEngine.Object.FindObjectOfType<LightningBall>();
            Frames(60);
            Assert.Equal(-1, ball.owner);

            InputHost.Tap(0, "Fire");
            Frames(2);
            ShellScript shell = GameManager.instance.shellList.Find(s => s.daddy == shooter.data);
            shell.transform.position = ball.transform.position + Vector3.down;
            TankPlayTests.Send(shell, "OnCollisionEnter2D", TankPlayTests.Hit(ball, shell.transform.position, Vector2.down));
            Assert.Equal(shooter.data.playerNum, ball.owner);
            Assert.Equal(LightningBall.LightningState.megaLightning, ball.currentState);

            // The owner in the field is spared; the rival is drained and the kill is the owner's.
            TankPlayTests.Send(ball, "OnTriggerEnter2D", shooter.GetComponent<Collider2D>());
            TankPlayTests.Send(ball, "OnTriggerEnter2D", rival.GetComponent<Collider2D>());
            Assert.Equal(new List<Player> { rival }, ball.targetPlayers);
            Frames(20);
            Assert.False(rival.dead);
            Assert.True(rival.health < 0.8f);
            Frames(60);
            Assert.True(rival.dead);
            Assert.Equal(1, TankPlayTests.Played("event:/TeslaBall_Ground"));
            Assert.Equal(1, shooter.data.score);
            Assert.Equal(1f, shooter.data.stats[PlayerData.Stat.scienceKills]);
            Assert.Equal(1f, shooter.health);
        }

        [Fact]
        public void ACratePickedUpGivesItsModAndABadOneLeavesALiveMine()
        {
            Arena.crates = true;
            List<Player> tanks = Arena.Play(-10f, 10f);

            // the first good crate (one in five holds a trap)
            ItemCrate crate = null;
            for (int f = 0; f < 1800 && crate == null; f++)
            {
                Frames(1);
                crate = ItemCrate.crateList.Find(c => c.spawned && c.good);
            }
            Assert.True(crate != null, "the round's spawner dropped a crate");
            Assert.Contains(crate.selectedMod, ModManager.instance.crateSettings.crateMods);
            ModManager.Mod mod = crate.selectedMod.type;

            // A shell passing through is no pickup.
            var stray = UnityEngine.Object.Instantiate(Scenes.shellPrefab, crate.transform.position, Quaternion.identity);
            crate.OnTriggerEnter2D(stray.GetComponent<Collider2D>());
            Assert.False(crate.collected);

            Player tank = tanks[0];
            crate.OnTriggerEnter2D(tank.GetComponent<Collider2D>());
            Frames(1);
            Assert.True(tank.data.ModActive(mod));
            Assert.Equal(1, TankPlayTests.Played("event:/Crate_Good"));
            Assert.Equal(1f, tank.data.stats[PlayerData.Stat.cratesCollected]);
            Assert.DoesNotContain(crate, ItemCrate.crateList);
            ItemText label = UnityEngine.Object.FindObjectOfType<ItemText>();
            Assert.Same(crate.selectedMod.icon, label.iconRenderer.sprite);

            // Every crate from now on is a trap: the next one, opened, leaves an armed mine that
            // blows its opener up with no one to credit.
            ModManager.instance.crateSettings.badCrateChance = 1f;
            crate = null;
            for (int f = 0; f < 900 && (crate == null || !crate.spawned); f++)
            {
                Frames(1);
                crate = ItemCrate.crateList.Count > 0 ? ItemCrate.crateList[0] : null;
            }
            Assert.False(crate.good);
            Player other = tanks[1];
            crate.transform.position = other.transform.position;
            crate.OnTriggerEnter2D(other.GetComponent<Collider2D>());
            Assert.Equal(1, TankPlayTests.Played("event:/Crate_Bad"));
            Assert.False(other.data.ModActive(mod));
            Frames(1);
            List<MinePhysicsObject> traps = MinePhysicsObject.mines.FindAll(m => m.name != "Mine");   // the map's own mine aside
            Assert.NotEmpty(traps);
            Assert.All(traps, m => Assert.True(m.active));
            Frames(200);
            Assert.True(other.dead);
            Assert.Equal(0, tanks[0].data.score);
        }
    }

    /// <summary>A CPU tank drives itself from what it reads of the match.</summary>
    public class BotTests : GameTest
    {
        public BotTests()
        {
            Scenes.RegisterAll();
        }

        [Fact]
        public void ACpuTankReadsTheMatchAndPressesItsOwnControls()
        {
            List<Player> tanks = Arena.Play(1, 8f, -8f);
            Player bot = tanks.Find(t => t.data.bot);
            Player human = tanks.Find(t => !t.data.bot);
            // Spawn points are dealt at random: the CPU is turned to face left, the human put 16 to its right.
            bot.FlipInstant(true);
            human.transform.position = bot.transform.position + new Vector3(16f, 0f, 0f);
            BotBrain brain = bot.data.GetComponentInChildren<BotBrain>();
            Assert.IsType<TorsaZo>(brain);
            Assert.IsType<PlayerControlsBot>(bot.data.controls);

            // The human's presses drive the human only, though the CPU was set up on that pad.
            InputHost.Tap(0, "Fire");
            Frames(2);
            Assert.Equal(2, bot.ammo);

            // Nothing moves here by itself, so the ground's hold and the drag are the test's: the
            // tanks' speed is cleared each frame, or it would build up and spoil the CPU's aim.
            bool pressed = false, turned = false;
            ShellScript shot = null;
            for (int f = 0; f < 900 && shot == null; f++)
            {
                bot.rb.velocity = human.rb.velocity = Vector2.zero;
                Frames(1);
                pressed |= brain.horizontalAxis != 0f;
                turned |= !bot.Flipped();
                foreach (ShellScript s in GameManager.instance.shellList) if (s.daddy == bot.data && s.rb.velocity.x > 10f) shot = s;
            }
            Assert.True(pressed, "the CPU worked its stick");
            Assert.True(turned, "the CPU turned round towards the other tank");
            Assert.NotNull(shot);
        }

        [Fact]
        public void ACpuHoldsFireAtAnInvincibleTankAndDrivesAwayFromAnArmedMine()
        {
            List<Player> tanks = Arena.Play(1, -9f, 9f);
            Player bot = tanks.Find(t => t.data.bot);
            Player human = tanks.Find(t => !t.data.bot);
            human.SetInvincible(true);
            float away = Mathf.Sign(bot.transform.position.x);
            MinePhysicsObject mine = GameObject.Find("Mine").GetComponent<MinePhysicsObject>();
            mine.transform.position = bot.transform.position - new Vector3(5f * away, 0f, 0f);
            mine.Trigger(ExplosionScript.ExplosionType.DirectHit, human.data.playerNum);
            bot.rb.velocity = Vector2.zero;

            Frames(90);
            Assert.True(mine.active);
            Assert.True(bot.rb.velocity.x * away > 1f, "the CPU drives away from the mine");
            Assert.Equal(2, bot.ammo);
            Assert.DoesNotContain(GameManager.instance.shellList, s => s.daddy == bot.data);
        }
    }
}
