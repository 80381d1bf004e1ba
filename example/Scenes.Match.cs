// The host's part of the engine: what a match reads beyond the tank itself (Scenes.cs): the tank's cannon, shield,
// laser and emotes, the stun values, the crates, mines and their settings, the destructible ground, the map's props
// and the prefabs online play instantiates by name.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The layers a tank's body is put on while it plays (Player.UpdateClipping): no-clip 11, clip 13.</summary>
    public const int TankNoClipLayer = 11, TankClipLayer = 13;

    // ---- made by MakeMatchPrefabs ----
    public static GameObject minePrefab;
    public static ItemCrateSettings crateSettings;

    /// <summary>The mods a crate can hold: those a tank picks up for itself.</summary>
    public static readonly ModManager.Mod[] CrateMods =
    {
        ModManager.Mod.BigTanks, ModManager.Mod.LittleTanks, ModManager.Mod.FastTanks, ModManager.Mod.Jetpack,
        ModManager.Mod.ShieldPickup, ModManager.Mod.BigShells, ModManager.Mod.DoubleShot, ModManager.Mod.BouncyShells,
    };

    /// <summary>A closed circle of n points, the outline a blast cuts out of destructible ground.</summary>
    static Vector2[] Circle(float radius, int n = 16)
    {
        var points = new Vector2[n];
        for (int i = 0; i < n; i++) points[i] = new Vector2(Mathf.Cos(i * 2f * Mathf.PI / n), Mathf.Sin(i * 2f * Mathf.PI / n)) * radius;
        return points;
    }

    static void MakeMatchPrefabs()
    {
        int terrain = LayerMask.GetMask("Terrain", "TerrainIsland", "TerrainNoTexture", "TerrainShellPassthrough", "KinematicCrate", "DynamicCrate", "CrateNoStick");

        // the blast's outline, a circle of its kill radius, is the shape it cuts out of destructible ground
        var boom = explosionPrefab.GetComponent<ExplosionScript>();
        var blast = Add<PolygonCollider2D>(explosionPrefab);
        blast.isTrigger = true;
        blast.points = Circle(boom.killRadius);

        var player = tankPrefab.GetComponent<Player>();
        PlayerOptions settings = player.settings;
        settings.minHitStunTime = 0.3f;
        settings.maxHitStunTime = 1f;
        settings.maxHitVelocity = 30f;
        // in water (Scenes.Props.cs): the slowing on entry and the drags; on a windmill, the spins its pull spans
        settings.waterVelocityDampen = 0.5f;
        settings.waterDrag = settings.waterDragSlipping = 2f;
        settings.waterDragGrounded = 4f;
        settings.waterAngularDrag = 2f;
        settings.windmillGlorpTorque_min = 50f;
        settings.windmillGlorpTorque_max = 300f;

        var shell = shellPrefab.GetComponent<ShellScript>();
        shell.settings = settings;
        shell.physicalCollider = shellPrefab.GetComponent<CircleCollider2D>();
        shell.explodeLayer = terrain;
        shell.deadlyFrames = 3;
        shell.defaultGrav = 1f;

        // the cannon stands on the hull's top, the muzzle at its tip (Parts left both at the pivot, in the ground)
        player.cannon.transform.localPosition = new Vector3(0f, 2f, 0f);
        player.shellSpawn.SetParent(player.cannon.transform, false);
        player.shellSpawn.localPosition = new Vector3(0f, 6f, 0f);
        player.grappleSpawn.SetParent(player.cannon.transform, false);
        player.grappleSpawn.localPosition = new Vector3(0f, 5f, 0f);
        var view = tankViewPrefab.GetComponent<TankViewUtility>();
        view.cannon.transform.localPosition = new Vector3(0f, 2f, 0f);
        view.shellSpawn.localPosition = new Vector3(0f, 6f, 0f);

        player.shieldPrefab = EngineHost.CreatePrefab("Shield");
        Add<MeshRenderer>(player.shieldPrefab);
        player.laser = EngineHost.CreatePrefab("Laser");
        Add<LineRenderer>(player.laser);
        Add<Laser>(player.laser);
        var particles = tankPrefab.GetComponentInChildren<PlayerParticles>(true);
        particles.emotesGameObject = EngineHost.CreatePrefab("Emotes");
        var emotes = Add<Emotes>(particles.emotesGameObject);
        emotes.emotesParticles = new ParticleSystem[8];
        for (int i = 0; i < emotes.emotesParticles.Length; i++) emotes.emotesParticles[i] = Make<ParticleSystem>("Emote" + i, particles.emotesGameObject.transform);

        // a CPU's brain also waits a while before it picks another target or runs from danger
        foreach (GameObject b in playerDataPrefab.GetComponent<PlayerData>().botBrains)
        {
            var brain = b.GetComponent<TANKS.TorsaZo>();
            brain.moveDelayMin = 0.2f; brain.moveDelayMax = 0.6f;
            brain.escapeDelayMin = 0f; brain.escapeDelayMax = 0.1f;
        }

        // mines: a prop of the maps, and the crate's traps, which start armed
        minePrefab = Mine("Mine", false);
        GameObject crateMinePrefab = Mine("MineCrate", true);
        GameObject tinyMinePrefab = Mine("MineCrateTiny", true);
        tinyMinePrefab.transform.localScale = Vector3.one * 0.5f;

        // the crate: its trigger, its traps, the label it pops and the mods it may hold
        GameObject itemCratePrefab = EngineHost.CreatePrefab("ItemCrate");
        Add<PhotonView>(itemCratePrefab);
        Add<Rigidbody2D>(itemCratePrefab);
        Add<BoxCollider2D>(itemCratePrefab).size = new Vector2(2f, 2f);
        var crate = Add<ItemCrate>(itemCratePrefab);
        crate.trigger = Make<BoxCollider2D>("Trigger", itemCratePrefab.transform);
        crate.trigger.isTrigger = true;
        crate.mine = crateMinePrefab;
        crate.tinyMine = tinyMinePrefab;
        crate.tinyMineSpots = new[] { Obj("Spot0", itemCratePrefab.transform).transform, Obj("Spot1", itemCratePrefab.transform).transform };
        crate.tinyMineSpots[0].localPosition = new Vector3(-1f, 0f, 0f);
        crate.tinyMineSpots[1].localPosition = new Vector3(1f, 0f, 0f);
        crate.sprites = new[] { new Sprite { name = "Crate" } };
        crate.spawnDelay = 0.5f;
        crate.waterLayer = LayerMask.GetMask("Water");
        crate.playerLayer = (1 << TankNoClipLayer) | (1 << TankClipLayer);
        Parts(crate, "miniMeBrain", "POWExplosion", "targetPrefab", "textPrefab");
        // the label a collected crate pops: the mod's icon and name
        crate.textPrefab = EngineHost.CreatePrefab("ItemText");
        Make<SpriteRenderer>("Icon", crate.textPrefab.transform);
        Make<TMPro.TextMeshPro>("Name", crate.textPrefab.transform);
        Add<ItemText>(crate.textPrefab);
        crate.POWExplosion = explosionPrefab;
        crate.targetPrefab = afterlifePrefab.GetComponent<AfterlifeTarget>().targetPrefab;
        crateSettings = Asset<ItemCrateSettings>("CrateSettings");
        crateSettings.badCrateChance = 0.2f;
        crateSettings.crateMods = new List<ModObject>();
        foreach (ModManager.Mod m in CrateMods) crateSettings.crateMods.Add(modObjects.Find(o => o.type == m));
        crate.settings = crateSettings;
        var gm = gameManagerPrefab.GetComponent<GameManager>();
        gm.itemCrate = itemCratePrefab;
        gm.crateSpawnBlockerLayers = terrain;
        gm.maxCrateSpawnHeight = 100f;

        // what online play cuts out of the ground, by size (radius 2.5, 3.5, 7)
        GameObject terrainDestroyPrefab = EngineHost.CreatePrefab("NetworkedTerrainDestroy");
        Add<PhotonView>(terrainDestroyPrefab);
        var cut = Add<NetworkedTerrainDestroy>(terrainDestroyPrefab);
        cut.destructibleLayers = LayerMask.GetMask("TerrainIsland");
        cut.colliders = new PolygonCollider2D[3];
        float[] radii = { 2.5f, 3.5f, 7f };
        for (int i = 0; i < 3; i++)
        {
            cut.colliders[i] = Make<PolygonCollider2D>("Size" + i, terrainDestroyPrefab.transform);
            cut.colliders[i].isTrigger = true;
            cut.colliders[i].points = Circle(radii[i]);
        }

        // the playlists' maps are framed by the tracking camera, but in Tankyo
        foreach (Map m in maps) m.cameraTracking = m.zone != Map.Zone.Tankyo;

        // what PhotonNetwork.Instantiate makes by name in a match
        GameObject bombTarget = afterlifePrefab.GetComponent<AfterlifeTarget>().targetPrefab;
        EngineHost.RegisterResource("ItemCrate", itemCratePrefab);
        EngineHost.RegisterResource("MineCrate", crateMinePrefab);
        EngineHost.RegisterResource("MineCrateTiny", tinyMinePrefab);
        EngineHost.RegisterResource("BombTarget", bombTarget);
        EngineHost.RegisterResource("PlayerBombTarget", bombTarget);
        EngineHost.RegisterResource("NetworkedTerrainDestroy", terrainDestroyPrefab);
    }

    static GameObject Mine(string name, bool armed)
    {
        GameObject go = EngineHost.CreatePrefab(name);
        go.tag = "PhysicsObject";
        Add<PhotonView>(go);
        Add<Rigidbody2D>(go);
        Anim(go);
        Add<CircleCollider2D>(go).radius = 0.5f;
        Add<SpriteRenderer>(go);
        var mine = Add<MinePhysicsObject>(go);
        mine.explosion = explosionPrefab;
        mine.startActive = armed;
        Add<PhysicsObjectSync>(go);
        return go;
    }

    /// <summary>A map of the playlists: the arena, with a patch of snow a blast cuts, a mine, a tesla ball, a wrecking ball and a
    /// jelly ball.</summary>
    public static void BuildMatchMap()
    {
        BuildArena();
        BuildProps();
        // a tank that falls into the blast zone's edges is lost
        BlastZone blastZone = UnityEngine.Object.FindObjectOfType<BlastZone>();
        foreach (BoxCollider2D edge in new[] { blastZone.xMin, blastZone.xMax, blastZone.yMin, blastZone.yMax }) edge.tag = "Hazard";
        // walls of untextured terrain just past both ends of the bounds: a grapple holds on them, the
        // respawns (SpawnManager.spawnCastMask) never use them
        foreach (float x in new[] { -31f, 31f })
            Ground(x < 0f ? "WallLeft" : "WallRight", new Vector2(x, 15f), new Vector2(2f, 50f)).gameObject.layer = LayerMask.NameToLayer("TerrainNoTexture");

        // a layer of snow on the ground between the middle spawn points
        var snow = new GameObject("Snow");
        snow.transform.position = new Vector3(0f, 0f, 0f);
        snow.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-4f, -1f), new Vector2(4f, -1f), new Vector2(4f, 0.3f), new Vector2(-4f, 0.3f) };
        snow.AddComponent<MeshFilter>();
        snow.AddComponent<MeshRenderer>();
        snow.AddComponent<BezierPolygon>();
        snow.AddComponent<DestructibleColliderToMesh>().notSnow = true;

        var mine = UnityEngine.Object.Instantiate(minePrefab, new Vector3(12f, 0.5f, 0f), Quaternion.identity);
        mine.name = "Mine";

        // a tesla ball floating over the right end: shot, it is the shooter's, and its field drains the others
        var ball = Obj("TeslaBall", null, false);
        ball.tag = "PhysicsObject";
        ball.layer = LayerMask.NameToLayer("Terrain");
        ball.transform.position = new Vector3(22f, 6f, 0f);
        Add<Rigidbody2D>(ball).gravityScale = 0f;
        Anim(ball);
        Add<CircleCollider2D>(ball).radius = 1f;
        var tesla = Add<LightningBall>(ball);
        tesla.trigger = Make<CircleCollider2D>("Field", ball.transform);
        tesla.trigger.isTrigger = true;
        tesla.trigger.radius = 6f;
        tesla.megaLightning = Add<MegaLightning>(Make<LineRenderer>("MegaLightning", ball.transform).gameObject);
        tesla.megaLightningTime = 2f;
        Parts(tesla);
        // its core, a kinematic body: an owned ball kills a rival that touches it
        var core = Make<Rigidbody2D>("Core", ball.transform);
        core.bodyType = RigidbodyType2D.Kinematic;
        Add<CircleCollider2D>(core.gameObject).radius = 1f;
        Add<LightningBallKinematic>(core.gameObject).lightningBall = tesla;
        // online, its owner streams it
        Add<PhotonView>(ball);
        Add<PhysicsObjectSync>(ball);
        ball.SetActive(true);

        // a wrecking ball hung from the ceiling over the left half by two links: a shot at the chain's base frees it,
        // and its kills are the shooter's
        var chain = Make<ChainLength>("WreckingBall", null, false);
        chain.transform.position = new Vector3(-12f, 24f, 0f);
        var wrecker = Obj("Ball", chain.transform);
        wrecker.tag = "PhysicsObject";
        wrecker.transform.localPosition = new Vector3(0f, -3.5f, 0f);
        chain.ball = Add<Rigidbody2D>(wrecker);
        Add<CircleCollider2D>(wrecker).radius = 1.5f;
        // the kinematic body that crushes a tank (PhysicsObject.Awake hands it the contacts)
        var crusher = Make<Rigidbody2D>("Body", wrecker.transform);
        crusher.bodyType = RigidbodyType2D.Kinematic;
        Add<CircleCollider2D>(crusher.gameObject).radius = 1.5f;
        var wreck = Add<PhysicsObject>(wrecker);
        wreck.deadly = true;
        wreck.ownershipTime = 5f;
        var link = Make<Rigidbody2D>("Chain", chain.transform);
        link.transform.localPosition = new Vector3(0f, -1.25f, 0f);
        Add<HingeJoint2D>(link.gameObject).connectedBody = chain.ball;
        chain.firstChain = link.gameObject;
        // the base, held at the ceiling: a shell bursts on it (untextured terrain, which respawns don't stand on, as the
        // walls), and its hinge is what holds the rest
        var chainBase = Make<Rigidbody2D>("ChainBase", chain.transform);
        chainBase.bodyType = RigidbodyType2D.Kinematic;
        chainBase.gameObject.layer = LayerMask.NameToLayer("TerrainNoTexture");
        Add<BoxCollider2D>(chainBase.gameObject).size = new Vector2(0.5f, 1.25f);
        Add<HingeJoint2D>(chainBase.gameObject).connectedBody = link;
        Add<ChainBreak>(chainBase.gameObject);
        Add<ExplosionTrigger>(chainBase.gameObject).activateOnKillRadius = true;
        chain.gameObject.SetActive(true);

        // a jelly ball floating up in the middle: a central point and a ring of eight, each a physics object
        var jellyBall = Obj("JellyBall", null, false);
        jellyBall.transform.position = new Vector3(6f, 14f, 0f);
        Add<PhotonView>(jellyBall);
        Add<UnityJellySprite>(jellyBall);
        for (int i = -1; i < 8; i++)
        {
            var point = Obj(i < 0 ? "Central" : "Point" + i, jellyBall.transform);
            point.tag = "PhysicsObject";
            if (i >= 0) point.transform.localPosition = new Vector3(Mathf.Cos(i * Mathf.PI / 4), Mathf.Sin(i * Mathf.PI / 4), 0f) * 1.5f;
            Add<Rigidbody2D>(point);
            Add<CircleCollider2D>(point).radius = 0.5f;
            Add<PhysicsObject>(point).ownershipTime = 2f;
            Add<JellySpriteReferencePoint>(point);
        }
        Add<JellyBallSync>(jellyBall);
        jellyBall.SetActive(true);
    }
}
