using System;
using System.Collections.Generic;
using System.Reflection;
using FMODUnity;
using Rewired;
using TANKS;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A tank match as the game holds it: the lobby leaves player data behind, an arena
    /// scene with ground, spawn points and the terrain bounds is loaded, the round starts, and the
    /// tanks are driven by pressed actions or by their bot brains.
    /// </summary>
    static class Arena
    {
        public const string Scene = "TankArena";
        public const int TerrainLayer = 18;
        public static int TerrainMask { get { return 1 << TerrainLayer; } }
        public static PlayerOptions settings;
        public static GameObject tank, view, shell, explosion, mine, crate, brain;
        public static Vector3[] spawns;
        public static ItemCrateSettings crates;

        /// <summary>A child holding nothing yet, under a prefab or a scene object.</summary>
        public static GameObject Child(GameObject parent, string name, Vector3 local = default(Vector3), bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = local;
            if (!active) go.SetActive(false);
            return go;
        }

        public static T Part<T>(GameObject parent, string name, Vector3 local = default(Vector3), bool active = true) where T : Component
        {
            return Scenes.Add<T>(Child(parent, name, local, active));
        }

        /// <summary>
        /// Gives each empty engine part the component's inspector shows (a GameObject, a Transform, a
        /// particle system, a renderer, an animator...) a child of its own holding that part.
        /// </summary>
        public static void Parts(Component c)
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(HideInInspector), false)) continue;
                    if (f.GetValue(c) as UnityEngine.Object != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(GameObject)) f.SetValue(c, Child(c.gameObject, f.Name));
                    else if (ft == typeof(Transform)) f.SetValue(c, Child(c.gameObject, f.Name).transform);
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Assembly == typeof(GameObject).Assembly)
                        f.SetValue(c, Child(c.gameObject, f.Name).AddComponent(ft));
                }
            }
        }

        static GameObject[] Objects(GameObject parent, string name, int n)
        {
            var a = new GameObject[n];
            for (int i = 0; i < n; i++) a[i] = Child(parent, name + i);
            return a;
        }

        /// <summary>Assets, prefabs and scenes: the start's ones, with the tank, its view and shell, and the arena.</summary>
        public static void Register()
        {
            Scenes.RegisterAll();
            ModManager.ModsReady();

            settings = Scenes.Asset<PlayerOptions>("TankSettings");
            settings.minHitStunTime = 0.3f;
            settings.maxHitStunTime = 1f;
            settings.maxHitVelocity = 30f;
            settings.failSafeFrames = 30;

            brain = EngineHost.CreatePrefab("TorsaZo");
            var bot = Scenes.Add<TorsaZo>(brain);
            bot.shotDelayMin = 0.2f; bot.shotDelayMax = 0.5f;
            bot.aimDelayMin = 0.1f; bot.aimDelayMax = 0.3f;
            bot.aimErrorMax = 2f;
            bot.moveDelayMin = 0.2f; bot.moveDelayMax = 0.6f;
            bot.escapeDelayMin = 0f; bot.escapeDelayMax = 0.1f;
            Scenes.playerDataPrefab.GetComponent<PlayerData>().botBrains = new[] { brain, brain, brain };

            explosion = EngineHost.CreatePrefab("Explosion");
            var es = Scenes.Add<ExplosionScript>(explosion);
            es.boopRadius = 6f;
            es.killRadius = 3f;
            es.pushForce = 500f;
            es.boopLayers = ~0;
            es.hideParticle = true;
            // The blast's outline, a circle of its kill radius, is the shape cut out of snow.
            var outline = new Vector2[16];
            for (int i = 0; i < outline.Length; i++) outline[i] = new Vector2(Mathf.Cos(i * Mathf.PI / 8f), Mathf.Sin(i * Mathf.PI / 8f)) * es.killRadius;
            var blast = Scenes.Add<PolygonCollider2D>(explosion);
            blast.isTrigger = true;
            blast.points = outline;

            mine = MakeMine(false);
            crate = MakeCrate();
            shell = MakeShell();
            view = MakeView();
            tank = MakeTank();
            foreach (Character c in Scenes.characters)
            {
                c.tankPrefab = tank;
                c.viewPrefab = view;
                c.slideSparkColor = c.color;
            }
            EngineHost.RegisterScene(Scene, Build);
        }

        /// <summary>A landmine prop; the crate's trap is one that starts armed.</summary>
        static GameObject MakeMine(bool armed)
        {
            var go = EngineHost.CreatePrefab(armed ? "MineCrate" : "Mine");
            go.tag = "PhysicsObject";
            Scenes.Add<Rigidbody2D>(go);
            Scenes.Add<Animator>(go);
            Scenes.Add<CircleCollider2D>(go).radius = 0.5f;
            Scenes.Add<SpriteRenderer>(go);
            var m = Scenes.Add<MinePhysicsObject>(go);
            m.explosion = explosion;
            m.startActive = armed;
            return go;
        }

        static GameObject MakeCrate()
        {
            var go = EngineHost.CreatePrefab("ItemCrate");
            Scenes.Add<PhotonView>(go);
            Scenes.Add<Rigidbody2D>(go);
            Scenes.Add<BoxCollider2D>(go).size = new Vector2(2f, 2f);
            var c = Scenes.Add<ItemCrate>(go);
            Parts(c);
            c.trigger = Part<BoxCollider2D>(go, "Trigger");
            c.trigger.isTrigger = true;
            c.mine = c.tinyMine = MakeMine(true);
            c.tinyMineSpots = new[] { Child(go, "Spot0", new Vector3(-1f, 0f, 0f)).transform, Child(go, "Spot1", new Vector3(1f, 0f, 0f)).transform };
            c.sprites = new[] { new Sprite() };
            c.spawnDelay = 0.5f;
            Part<SpriteRenderer>(c.textPrefab, "Icon");
            Scenes.Add<ItemText>(c.textPrefab);
            var gm = Scenes.gameManagerPrefab.GetComponent<GameManager>();
            gm.itemCrate = go;
            gm.crateSpawnBlockerLayers = TerrainMask;
            gm.maxCrateSpawnHeight = 100f;
            return go;
        }

        static GameObject MakeShell()
        {
            var go = EngineHost.CreatePrefab("PlayerShell");
            go.tag = "Shell";
            Scenes.Add<PhotonView>(go);
            var rb = Scenes.Add<Rigidbody2D>(go);
            rb.gravityScale = 1f;
            var s = Scenes.Add<ShellScript>(go);
            s.settings = settings;
            s.physicalCollider = Scenes.Add<CircleCollider2D>(go);
            s.physicalCollider.radius = 0.3f;
            s.deadlyFrames = 3;
            s.defaultGrav = 1f;
            s.explodeLayer = TerrainMask;
            Parts(s);
            s.outline.AddComponent<SpriteRenderer>();
            s.lobber.AddComponent<SpriteRenderer>();
            s.stickyLobber.AddComponent<SpriteRenderer>();
            s.defaultExplosions = new[] { explosion, explosion };
            s.bigExplosions = s.defaultExplosions;
            return go;
        }

        static GameObject MakeView()
        {
            var go = EngineHost.CreatePrefab("TankView");
            Scenes.Add<Animator>(go);
            var v = Scenes.Add<TankViewUtility>(go);
            Parts(v);
            Scenes.Add<Animator>(v.cannon);
            v.shellSpawn.SetParent(v.cannon.transform, false);
            v.ammoMarker = new Renderer[] { Part<MeshRenderer>(go, "Pip0"), Part<MeshRenderer>(go, "Pip1") };
            v.predict2 = Part<LineRenderer>(go, "Predict2");
            return go;
        }

        static GameObject MakeTank()
        {
            var go = EngineHost.CreatePrefab("Player");
            go.tag = "Player";
            go.layer = 13;
            Scenes.Add<Rigidbody2D>(go).mass = 1f;
            Scenes.Add<BoxCollider2D>(go).size = new Vector2(12f, 6f);
            Scenes.Add<PhotonView>(go);
            Scenes.Add<PlayerSync>(go);
            var p = Scenes.Add<Player>(go);
            p.settings = settings;
            p.terrainLayer = p.staticTerrainLayer = p.laserLayer = p.grappleMask = TerrainMask;
            p.failSafeDistance = 1000f;
            p.shell = shell;

            var ground = Part<BoxCollider2D>(go, "Ground", new Vector3(0f, -5f, 0f));
            ground.isTrigger = true;
            ground.size = new Vector2(10f, 2f);
            p.ground = Scenes.Add<GroundDetector>(ground.gameObject);
            p.ground.player = p;
            p.ground.mask = TerrainMask;
            p.top = Part<TopDetector>(go, "Top", new Vector3(0f, 4f, 0f));
            Scenes.Add<BoxCollider2D>(p.top.gameObject).isTrigger = true;
            p.squanchDetector = Part<SquanchDetector>(go, "Squanch");
            p.squanchDetector.player = p;
            p.squanchDetector.minVelocity = 5f;
            p.physics = Child(go, "Physics").transform;
            p.wheelsGO = new[] { Child(p.physics.gameObject, "WheelL", new Vector3(-4f, -3f, 0f)), Child(p.physics.gameObject, "WheelR", new Vector3(4f, -3f, 0f)) };
            foreach (GameObject w in p.wheelsGO) w.AddComponent<CircleCollider2D>().radius = 1.5f;
            p.cannon = Child(go, "Cannon", new Vector3(0f, 2f, 0f));
            p.shellSpawn = Child(p.cannon, "ShellSpawn", new Vector3(0f, 6f, 0f)).transform;
            p.grappleSpawn = Child(p.cannon, "GrappleSpawn", new Vector3(0f, 5f, 0f)).transform;
            p.nameObject = Child(go, "Name");
            Part<TextMeshPro>(p.nameObject, "Text");
            p.grappleLineRender = Part<GrappleLineRender>(go, "Grapple", default(Vector3), false);
            p.grappleLineRender.lr = Scenes.Add<LineRenderer>(p.grappleLineRender.gameObject);
            p.iceBlock = Part<IceBlock>(go, "Ice", default(Vector3), false);
            p.shieldPrefab = EngineHost.CreatePrefab("Shield");
            Scenes.Add<MeshRenderer>(p.shieldPrefab);
            p.afterlifeTarget = EngineHost.CreatePrefab("AfterlifeTarget");
            Scenes.Add<Rigidbody2D>(p.afterlifeTarget);
            var target = Scenes.Add<AfterlifeTarget>(p.afterlifeTarget);
            Parts(target);
            target.borderObject.AddComponent<SpriteRenderer>();
            target.centerDot.AddComponent<SpriteRenderer>();
            p.laser = EngineHost.CreatePrefab("Laser");
            Scenes.Add<LineRenderer>(p.laser);
            Scenes.Add<Laser>(p.laser);
            Parts(p);

            var particles = Part<PlayerParticles>(go, "Particles");
            Parts(particles);
            particles.meteorTrails = Objects(particles.gameObject, "MeteorTrail", 3);
            particles.emotesGameObject = EngineHost.CreatePrefab("Emotes");
            var emotes = Scenes.Add<Emotes>(particles.emotesGameObject);
            emotes.emotesParticles = new ParticleSystem[8];
            for (int i = 0; i < 8; i++) emotes.emotesParticles[i] = Part<ParticleSystem>(particles.emotesGameObject, "Emote" + i);
            Scenes.Add<ParticleSystemRenderer>(particles.gibs);

            var bubble = Part<OffScreenBubble>(go, "OffScreenBubble");
            Parts(bubble);
            bubble.blastZoneBlast = Objects(bubble.gameObject, "Blast", 3);
            bubble.textures = new RenderTexture[4];
            bubble.bubbleFrames = new Sprite[8];
            for (int i = 0; i < 8; i++) bubble.bubbleFrames[i] = new Sprite { name = "Bubble" + i };
            bubble.materials = new Material[4];
            return go;
        }

        /// <summary>The arena: the managers, a tracking camera, flat ground, the terrain bounds and spawn points.</summary>
        static void Build()
        {
            Scenes.Managers();
            var cs = Scenes.Asset<CameraSettings>("ArenaCamera");
            cs.scrollCoefX = cs.scrollCoefY = cs.scrollCoefZ = 4f;
            cs.zoomCoef = 1f;
            cs.minZoom = -12f;
            cs.playerMarginX = cs.playerMarginY = 4f;
            cs.singlePlayerOffset = new Vector3(0f, 2f, -14f);
            Scenes.Camera("Main Camera", cs);
            Scenes.Make<UIControls>("UIControls");

            var ground = new GameObject("Terrain");
            ground.layer = TerrainLayer;
            ground.tag = "Terrain";
            ground.transform.position = new Vector3(0f, -5f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(200f, 10f);

            foreach (float x in new[] { -40f, 40f })
            {
                var wall = new GameObject("Wall");
                wall.layer = TerrainLayer;
                wall.transform.position = new Vector3(x, 10f, 0f);
                wall.AddComponent<BoxCollider2D>().size = new Vector2(4f, 30f);
            }

            var terrain = new GameObject("TerrainManager");
            terrain.SetActive(false);
            var tm = Scenes.Add<TerrainManager>(terrain);
            tm.terrain = Scenes.Asset<TerrainObject>("Terrain");
            tm.terrain.grassParticle = new Material((Shader)null);
            tm.xMin = -60f; tm.xMax = 60f; tm.yMin = -20f; tm.yMax = 40f;
            terrain.SetActive(true);

            for (int i = 0; i < spawns.Length; i++)
            {
                var s = new GameObject("Spawn" + i);
                s.tag = "PlayerSpawn";
                s.transform.position = spawns[i];
                s.AddComponent<SpriteRenderer>();
                var ps = s.AddComponent<PlayerSpawnScript>();
                ps.num = i;
                ps.twoPlayerAllowed = ps.threePlayerAllowed = ps.fourPlayerAllowed = true;
                ps.direction = spawns[i].x > 0 ? PlayerSpawnScript.Dir.Left : PlayerSpawnScript.Dir.Right;
            }
        }

        /// <summary>
        /// What the lobby leaves: a player data per seat (a Rewired player's, or a bot's of that
        /// difficulty), then the arena is loaded and the round runs until every tank is active.
        /// </summary>
        public static List<Player> Play(params Vector3[] at)
        {
            return Play(at.Length, at);
        }

        /// <summary>The seats from <paramref name="humans"/> on are CPU tanks the first player set up (difficulty 2).</summary>
        public static List<Player> Play(int humans, params Vector3[] at)
        {
            spawns = at;
            SceneManager.LoadScene(Scenes.Lobby);
            EngineHost.RunFrame();
            crates = Scenes.Asset<ItemCrateSettings>("CrateSettings");
            crates.crateMods = new List<ModObject> { ModManager.instance.GetModObject(ModManager.Mod.BigTanks) };
            ModManager.instance.crateSettings = crates;
            for (int i = 0; i < at.Length; i++)
            {
                PlayerData d = PlayerData.NewData();
                if (i >= 2 && i < humans) InputHost.AddJoystick(i);
                d.Initialize(ReInput.players.GetPlayer(i < humans ? i : 0));
                d.AssignCharacter(i, i);
                if (i >= humans)
                {
                    d.botDifficulty = 2;
                    d.Assimilate(d.GetBotBrain());
                }
            }
            EngineHost.RunFrame();
            SceneManager.LoadScene(Scene);
            var tanks = new List<Player>();
            for (int f = 0; f < 600 && tanks.Count < at.Length; f++)
            {
                EngineHost.RunFrame();
                tanks.Clear();
                foreach (PlayerData d in GameManager.instance.activePlayers) if (d.player && d.player._active) tanks.Add(d.player);
            }
            return tanks;
        }
    }

    public class TankPlayTests : GameTest
    {
        public TankPlayTests()
        {
            Arena.Register();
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
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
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
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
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
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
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
            var zone = new GameObject("BlastZone");
            zone.tag = "Hazard";
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
            Send(tanks[1], "OnTriggerEnter2D", zone.GetComponent<Collider2D>());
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
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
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
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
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
            // The level being played is in the Tankyo zone, where the camera holds still.
            Map level = Scenes.Asset<Map>("Tankyo_1");
            level.zone = Map.Zone.Tankyo;
            Playlist tankyo = Scenes.Asset<Playlist>("Tankyo");
            tankyo.maps.Add(level);
            GameManager.currentPlaylist = tankyo;
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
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
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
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

    /// <summary>The camera frames the living tanks; a shake moves it off and it settles back; a zone locks it.</summary>
    public class CameraTests : GameTest
    {
        public CameraTests()
        {
            Arena.Register();
        }

        static Vector3 Settled(Transform cam)
        {
            Frames(180);
            return cam.position;
        }

        [Fact]
        public void TheCameraCentresAndZoomsOnTheLivingTanksAndAShakeOffsetsIt()
        {
            ModManager.SetMutator(ModManager.Mod.Crates, false);
            List<Player> tanks = Arena.Play(new Vector3(-8f, 3f, 0f), new Vector3(0f, 3f, 0f), new Vector3(8f, 3f, 0f));
            Transform cam = CameraController.GetCamera().transform;
            CameraFit fit = cam.GetComponent<CameraFit>();

            Vector3 framed = Settled(cam);
            Assert.Equal(0f, framed.x, 1);
            Assert.Equal(tanks[0].transform.position.y, framed.y, 1);
            Assert.Equal(16f + 4f, fit.horizontalSize, 1);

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

            // With shaking switched off in the options, a shake leaves the camera still.
            ShakeManager.shakeEnabled = false;
            ShakeManager.instance.Shake(1f);
            Frames(2);
            ShakeManager.shakeEnabled = true;
            Assert.Equal(0f, Vector3.Distance(cam.position, framed), 2);
        }

        [Fact]
        public void ACameraZoneLocksTheViewOnlyForATank()
        {
            ModManager.SetMutator(ModManager.Mod.Crates, false);
            List<Player> tanks = Arena.Play(new Vector3(5f, 3f, 0f));
            Transform cam = CameraController.GetCamera().transform;
            Vector3 alone = Settled(cam);
            Assert.Equal(5f, alone.x, 1);
            Assert.Equal(tanks[0].transform.position.y + 2f, alone.y, 1);

            var zoneObject = new GameObject("CameraZone");
            zoneObject.AddComponent<BoxCollider2D>().isTrigger = true;
            var zone = zoneObject.AddComponent<CameraZone>();
            zone.lockY = true;
            zone.lockedPosition = new Vector3(0f, 10f, 0f);
            zone.offset = new Vector3(3f, 0f, -14f);

            // A shell passing through the zone leaves the camera alone.
            var stray = UnityEngine.Object.Instantiate(Arena.shell);
            zone.SendMessage("OnTriggerStay2D", stray.GetComponent<Collider2D>());
            Assert.Equal(0f, Vector3.Distance(Settled(cam), alone), 1);

            zone.SendMessage("OnTriggerStay2D", tanks[0].GetComponent<Collider2D>());
            Vector3 locked = Settled(cam);
            Assert.Equal(8f, locked.x, 1);
            Assert.Equal(10f, locked.y, 1);
        }
    }

    /// <summary>What a blast does to what lies in it, and what crates and mines give.</summary>
    public class ExplosionAndItemTests : GameTest
    {
        public ExplosionAndItemTests()
        {
            Arena.Register();
        }

        static Player At(List<Player> tanks, float x)
        {
            return tanks.Find(t => Mathf.Abs(t.transform.position.x - x) < 1f);
        }

        static T Place<T>(GameObject prefab, Vector3 at) where T : Component
        {
            return UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity).GetComponent<T>();
        }

        [Fact]
        public void AShellsBlastKillsAndPushesTanksSetsOffAMineSpinsAWindmillAndCutsTheSnow()
        {
            List<Player> tanks = Arena.Play(new Vector3(-20f, 3f, 0f), new Vector3(0f, 3f, 0f), new Vector3(6f, 3f, 0f));
            Player shooter = At(tanks, -20f), victim = At(tanks, 0f), pushed = At(tanks, 6f);
            MinePhysicsObject near = Place<MinePhysicsObject>(Arena.mine, new Vector3(3.2f, 1f, 0f));
            MinePhysicsObject far = Place<MinePhysicsObject>(Arena.mine, new Vector3(-4f, 3f, 0f));
            var windmill = new GameObject("Windmill");
            windmill.transform.position = new Vector3(1f, 5f, 0f);
            windmill.AddComponent<Rigidbody2D>().isKinematic = true;
            windmill.AddComponent<BoxCollider2D>().size = new Vector2(6f, 1f);
            RotatingBlock block = windmill.AddComponent<RotatingBlock>();
            block.ownershipTime = 5f;
            var snow = new GameObject("Snow");
            snow.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-1f, -1f), new Vector2(8f, -1f), new Vector2(8f, 0.5f), new Vector2(-1f, 0.5f) };
            snow.AddComponent<MeshFilter>();
            snow.AddComponent<MeshRenderer>();
            snow.AddComponent<BezierPolygon>();
            snow.AddComponent<DestructibleColliderToMesh>().notSnow = true;
            Frames(60);

            InputHost.Tap(shooter.data.playerNum, "Fire");
            Frames(2);
            ShellScript shell = Assert.Single(GameManager.instance.shellList);
            shell.transform.position = new Vector3(1f, 0.7f, 0f);
            TankPlayTests.Send(shell, "OnCollisionEnter2D", TankPlayTests.Hit(GameObject.Find("Terrain").transform, new Vector2(1f, 0f), Vector2.up));
            Frames(1);

            Assert.True(victim.dead);
            Assert.Equal(1, shooter.data.score);
            Assert.False(pushed.dead);
            Assert.True(pushed.rb.velocity.x > 1f, "the blast pushes the tank away");
            Assert.True(near.active);
            Assert.False(far.active);
            Assert.Equal(1, TankPlayTests.Played("event:/Landmine_Activate"));
            Assert.NotEqual(0f, block.rb.angularVelocity);
            Assert.Equal(shooter.data.playerNum, block.ownedByPlayer);
            Assert.Equal(1f, shooter.data.stats[PlayerData.Stat.snowCleared]);
            int island = LayerMask.GetMask("TerrainIsland");
            Assert.True(Physics2D.OverlapPoint(new Vector2(1f, 0f), island) == null, "the blast left a hole in the snow");
            Assert.True(Physics2D.OverlapPoint(new Vector2(3.5f, 0f), island) == null);
            Assert.True(Physics2D.OverlapPoint(new Vector2(6f, 0f), island) != null);

            // The armed mine goes off on its own, and its blast is the shooter's too.
            Frames(180);
            Assert.Equal(1, TankPlayTests.Played("event:/Landmine_Explode"));
            Assert.False(near.visible);
            Assert.True(pushed.dead);
            Assert.Equal(2, shooter.data.score);
            Assert.True(far.visible);
        }

        [Fact]
        public void AShellThatHitsATeslaBallMakesItTheShootersAndItsFieldKillsARival()
        {
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));
            Player shooter = tanks[0], rival = tanks[1];
            var go = new GameObject("TeslaBall");
            go.SetActive(false);
            go.tag = "PhysicsObject";
            go.layer = Arena.TerrainLayer;
            go.transform.position = rival.transform.position + new Vector3(0f, 5f, 0f);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<Animator>();
            go.AddComponent<CircleCollider2D>().radius = 1f;
            LightningBall ball = Scenes.Add<LightningBall>(go);
            Arena.Parts(ball);
            ball.trigger = Arena.Part<CircleCollider2D>(go, "Field");
            ball.trigger.isTrigger = true;
            ball.trigger.radius = 6f;
            ball.megaLightning = Arena.Part<LineRenderer>(go, "MegaLightning").gameObject.AddComponent<MegaLightning>();
            ball.megaLightningTime = 2f;
            go.SetActive(true);
            Frames(60);
            Assert.Equal(-1, ball.owner);

            InputHost.Tap(0, "Fire");
            Frames(2);
            ShellScript shell = GameManager.instance.shellList.Find(s => s.daddy == shooter.data);
            shell.transform.position = go.transform.position + Vector3.down;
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
            List<Player> tanks = Arena.Play(new Vector3(-10f, 3f, 0f), new Vector3(10f, 3f, 0f));

            ItemCrate crate = null;
            for (int f = 0; f < 600 && (crate == null || !crate.spawned); f++)
            {
                Frames(1);
                crate = ItemCrate.crateList.Count > 0 ? ItemCrate.crateList[0] : null;
            }
            Assert.True(crate != null && crate.spawned, "the round's spawner dropped a crate");
            Assert.Equal(ModManager.Mod.BigTanks, crate.selectedMod.type);

            // A shell passing through is no pickup.
            var stray = UnityEngine.Object.Instantiate(Arena.shell, crate.transform.position, Quaternion.identity);
            crate.OnTriggerEnter2D(stray.GetComponent<Collider2D>());
            Assert.False(crate.collected);

            Player tank = tanks[0];
            crate.OnTriggerEnter2D(tank.GetComponent<Collider2D>());
            Frames(1);
            Assert.True(tank.data.ModActive(ModManager.Mod.BigTanks));
            Assert.Equal(Arena.settings.bigScale, tank.transform.localScale.x);
            Assert.Equal(1, TankPlayTests.Played("event:/Crate_Good"));
            Assert.Equal(1f, tank.data.stats[PlayerData.Stat.cratesCollected]);
            Assert.Empty(ItemCrate.crateList);
            ItemText label = UnityEngine.Object.FindObjectOfType<ItemText>();
            Assert.Same(crate.selectedMod.icon, label.iconRenderer.sprite);

            // Every crate from now on is a trap: the next one, opened, leaves an armed mine that
            // blows its opener up with no one to credit.
            Arena.crates.badCrateChance = 1f;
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
            Assert.False(other.data.ModActive(ModManager.Mod.BigTanks));
            Frames(1);
            Assert.NotEmpty(MinePhysicsObject.mines);
            Assert.All(MinePhysicsObject.mines, m => Assert.True(m.active));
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
            Arena.Register();
        }

        [Fact]
        public void ACpuTankReadsTheMatchAndPressesItsOwnControls()
        {
            ModManager.SetMutator(ModManager.Mod.Crates, false);
            List<Player> tanks = Arena.Play(1, new Vector3(-8f, 3f, 0f), new Vector3(8f, 3f, 0f));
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
            List<Player> tanks = Arena.Play(1, new Vector3(-9f, 3f, 0f), new Vector3(9f, 3f, 0f));
            Player bot = tanks.Find(t => t.data.bot);
            Player human = tanks.Find(t => !t.data.bot);
            human.SetInvincible(true);
            float away = Mathf.Sign(bot.transform.position.x);
            MinePhysicsObject mine = UnityEngine.Object.Instantiate(Arena.mine, bot.transform.position - new Vector3(5f * away, 0f, 0f), Quaternion.identity).GetComponent<MinePhysicsObject>();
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
