/*
 * Builds explosions, tanks, lasers and destructible terrain by hand on new GameObjects and checks
 * what each does: the triggers an explosion sends to IExplodable components, a laser hit's result
 * and the kill and death stats it records, and the outlines left on PolygonCollider2D components
 * after a cut or a rebuild. Objects whose own start-up is not wanted stay inactive, and a tank is
 * switched on only after all its fields are set. Explosions act during EngineHost.RunFrame, while
 * beam hits are found with Physics2D.CircleCastAll and handed straight to Laser.CheckLaserHit. The
 * geometry helpers measure outlines with the shoelace area and the even-odd point test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Rules carried by the game's own gameplay classes: explosions set off what can be
    /// set off and credit the owner, the sniper beam kills the tanks it crosses, a blast cuts its
    /// shape out of destructible terrain.
    /// </summary>
    [Collection("GameState")]
    public class GameplayRulesTests : GameTest
    {
        /// <summary>Something an explosion can set off; it writes down each trigger.</summary>
        public class ExplodableProbe : MonoBehaviour, IExplodable
        {
            /// <summary>
            /// Both lists grow together, so the same index in each describes one trigger.
            /// </summary>
            public List<ExplosionScript.ExplosionType> types = new List<ExplosionScript.ExplosionType>();
            public List<int> players = new List<int>();

            public void Trigger(ExplosionScript.ExplosionType type, int playerNum)
            {
                types.Add(type);
                players.Add(playerNum);
            }
        }

        /// <summary>
        /// A player's data as the lobby would leave it, on an inactive object so its scene-only
        /// start-up (emote wheel, lobby checks) does not run.
        /// </summary>
        static PlayerData NewPlayerData(int playerNum)
        {
            GameObject go = new GameObject("PlayerData " + playerNum);
            go.SetActive(false);
            PlayerData data = go.AddComponent<PlayerData>();
            data.playerNum = playerNum;
            // Empty lists rather than null, so the mods can be read; the explosion test later adds
            // a splash mod to personalMods.
            data.personalMods = new List<ModObject>();
            data.personalNegativeMods = new List<ModObject>();
            return data;
        }

        static ExplodableProbe NewProbe(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            // The radius 0.5 collider gives the blast something to find: a probe 1.5 from the
            // centre lies inside a boop radius of 4 and a kill radius of 2, while one at 12 lies
            // beyond both.
            go.AddComponent<CircleCollider2D>().radius = 0.5f;
            return go.AddComponent<ExplodableProbe>();
        }

        static ExplosionScript NewExplosion(PlayerData owner, Vector3 position, float boopRadius, float killRadius)
        {
            GameObject go = new GameObject("Explosion");
            go.transform.position = position;
            ExplosionScript explosion = go.AddComponent<ExplosionScript>();
            explosion.daddy = owner;
            explosion.boopRadius = boopRadius;
            explosion.killRadius = killRadius;
            // ~0 sets all 32 bits, so a probe on any layer can be pushed; killBlockLayers 0 leaves
            // no layer in that mask.
            explosion.boopLayers = ~0;
            explosion.killBlockLayers = 0;
            explosion.hideParticle = true;
            return explosion;
        }

        [Fact]
        public void AnExplodableInTheBlastIsTriggeredWithTheOwnersNumberAndTheKillRadiusOnlyWithASplashMod()
        {
            PlayerData owner = NewPlayerData(2);
            ExplodableProbe near = NewProbe("Mine", new Vector3(1.5f, 0, 0));
            ExplodableProbe far = NewProbe("Far mine", new Vector3(12, 0, 0));
            NewExplosion(owner, Vector3.zero, 4, 2);

            // The probes' lists are read only after this one frame has run.
            EngineHost.RunFrame();

            Assert.NotEmpty(near.types);
            Assert.Equal(ExplosionScript.ExplosionType.BoopRadius, near.types[0]);
            Assert.All(near.players, p => Assert.Equal(2, p));
            // Without a splash mod the kill radius is dropped, so only the push reaches it.
            Assert.DoesNotContain(ExplosionScript.ExplosionType.KillRadius, near.types);
            Assert.Empty(far.types);

            // The owner's splash mod keeps the kill radius.
            ModObject splash = ScriptableObject.CreateInstance<ModObject>();
            splash.type = ModManager.Mod.SplashDamage;
            owner.personalMods.Add(splash);
            near.types.Clear();
            NewExplosion(owner, Vector3.zero, 4, 2);
            EngineHost.RunFrame();
            Assert.Contains(ExplosionScript.ExplosionType.KillRadius, near.types);

            // An ownerless blast triggers with -1.
            near.players.Clear();
            // No owner, radius 3, kill radius 0: the probe at 1.5 is still in range, and exactly
            // one trigger, numbered -1, is recorded.
            NewExplosion(null, Vector3.zero, 3, 0);
            EngineHost.RunFrame();
            Assert.Equal(new List<int> { -1 }, near.players);
        }

        /// <summary>A manager as the scene holds it, on an inactive object (its start-up is not needed).</summary>
        static T Manager<T>() where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The managers a tank's death reports to, and the players of a match in the arena.
        /// </summary>
        static void NewArena(params PlayerData[] players)
        {
            GameManager.instance = Manager<GameManager>();
            GameManager.instance.activePlayers = new List<PlayerData>(players);
            ShakeManager.instance = Manager<ShakeManager>();
            ParticleManager.instance = Manager<ParticleManager>();
            ParticleManager.instance.deathExplosion = new GameObject("Death explosion");
            TerrainManager.instance = Manager<TerrainManager>();
            for (int i = 0; i < players.Length; i++)
            {
                // InitStats runs here, before the beam tests read stats[kills] and stats[deaths].
                players[i].InitStats();
                // Each on a team of their own, so team modes make them rivals too.
                players[i].team = i;
            }
        }

        /// <summary>A tank as its prefab holds it: body, collider, view and settings.</summary>
        static Player NewTank(PlayerData data, Vector3 position)
        {
            GameObject go = new GameObject("Tank " + data.playerNum);
            // Built inactive and switched on only at the end, once every field is set, so any
            // start-up the components run on activation finds them filled.
            go.SetActive(false);
            go.tag = "Player";
            go.transform.position = position;
            // The Rigidbody2D is what Shoot matches: a hit counts for this tank only through the
            // Player component on hit.rigidbody.
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>().radius = 1;
            Player tank = go.AddComponent<Player>();
            tank.nameObject = new GameObject("Name");
            tank.nameObject.transform.SetParent(go.transform, false);
            tank.wheelsGO = new GameObject[0];
            tank.settings = ScriptableObject.CreateInstance<PlayerOptions>();
            tank.physics = new GameObject("Physics").transform;
            tank.physics.SetParent(go.transform, false);
            GameObject view = new GameObject("View");
            view.SetActive(false);
            view.transform.SetParent(go.transform, false);
            tank.view = view.transform;
            tank.viewUtil = view.AddComponent<TankViewUtility>();
            // A death target, where the mods ask for one, comes from this prefab.
            GameObject target = new GameObject("Afterlife target");
            target.SetActive(false);
            target.AddComponent<AfterlifeTarget>();
            tank.afterlifeTarget = target;
            tank.data = data;
            data.player = tank;
            go.SetActive(true);
            return tank;
        }

        /// <summary>What one beam stretch from start along dir does to tank, found as Snipe finds it.</summary>
        static int Shoot(Laser laser, PlayerData shooter, Vector3 start, Vector3 dir, Player tank)
        {
            // The cast's radius is the laser's size and it runs 40 units along dir; from x = -10
            // to a tank at x = 5 is 15 units, well within that. The first hit on the tank's body
            // goes to CheckLaserHit, and -1 means the cast never reached it.
            foreach (RaycastHit2D hit in Physics2D.CircleCastAll(start, laser.size, dir, 40))
            {
                if (hit.rigidbody != null && hit.rigidbody.GetComponent<Player>() == tank)
                {
                    return laser.CheckLaserHit(shooter, hit, dir);
                }
            }
            return -1;
        }

        static Laser NewLaser(PlayerData shooter, bool firstShot)
        {
            Laser laser = new GameObject("Laser").AddComponent<Laser>();
            laser.InitLaser(shooter, false, 0.4f, false, 0, firstShot);
            return laser;
        }

        [Fact]
        public void TheBeamKillsATankItCrossesAndGoesOn()
        {
            PlayerData shooter = NewPlayerData(0);
            PlayerData victimData = NewPlayerData(1);
            NewArena(shooter, victimData);
            Player victim = NewTank(victimData, new Vector3(5, 0, 0));

            int result = Shoot(NewLaser(shooter, true), shooter, new Vector3(-10, 0, 0), Vector3.right, victim);

            Assert.Equal(Laser.HIT, result);
            Assert.True(victim.dead);
            Assert.Null(victimData.player);
            // The hit records one kill for the shooter and one death for the victim, and the
            // victim's data loses its link to the tank.
            Assert.Equal(1f, shooter.stats[PlayerData.Stat.kills]);
            Assert.Equal(1f, victimData.stats[PlayerData.Stat.deaths]);
        }

        [Fact]
        public void AnInvincibleTankIsHitButLivesAndTheShootersOwnTankIsPassed()
        {
            PlayerData shooter = NewPlayerData(0);
            PlayerData otherData = NewPlayerData(1);
            NewArena(shooter, otherData);
            Player own = NewTank(shooter, new Vector3(-8, 0, 0));
            Player other = NewTank(otherData, new Vector3(5, 0, 0));
            other.p_invincible = true;
            Laser laser = NewLaser(shooter, true);

            // The shooter's own tank at x = -8 lies on the beam 2 units past its start and gives
            // IGNORE; the invincible tank gives HIT, yet the asserts below show that neither dies.
            Assert.Equal(Laser.IGNORE, Shoot(laser, shooter, new Vector3(-10, 0, 0), Vector3.right, own));
            Assert.Equal(Laser.HIT, Shoot(laser, shooter, new Vector3(-10, 0, 0), Vector3.right, other));
            Assert.False(own.dead);
            Assert.False(other.dead);
        }

        static Vector2[] Circle(float radius, int count)
        {
            // Places count points evenly round the origin, counter-clockwise from (radius, 0);
            // with 32 points and radius 2 the area is 0.5·32·4·sin 11.25°, about 12.49, a little
            // under the true circle's 12.57.
            Vector2[] points = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                float a = i * Mathf.PI * 2 / count;
                points[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius;
            }
            return points;
        }

        static float Area(Vector2[] p)
        {
            // Shoelace formula; the absolute value gives the same result for either winding, e.g.
            // 100 for the 10 by 10 square.
            float area = 0;
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = p[i];
                Vector2 b = p[(i + 1) % p.Length];
                area += a.x * b.y - b.x * a.y;
            }
            return Math.Abs(area / 2);
        }

        static bool Contains(Vector2[] poly, Vector2 q)
        {
            // Even-odd rule: each edge crossed by a ray from q towards +x flips inside, so an odd
            // count means q is inside; a point on an edge may come out either way.
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].y > q.y) != (poly[j].y > q.y) && q.x < (poly[j].x - poly[i].x) * (q.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        static BezierPolygon NewTerrain(Vector2[] outline)
        {
            GameObject go = new GameObject("Snow");
            // The outline goes in through a PolygonCollider2D, and the asserts read the terrain's
            // result back from these colliders.
            go.AddComponent<PolygonCollider2D>().points = outline;
            return go.AddComponent<BezierPolygon>();
        }

        [Fact]
        public void ABlastCutsItsCircleOutOfTheTerrain()
        {
            BezierPolygon terrain = NewTerrain(new[] { new Vector2(-5, -5), new Vector2(5, -5), new Vector2(5, 5), new Vector2(-5, 5) });
            Vector2[] circle = Circle(2, 32);
            // The centre lies on the square's right edge at x = 5, so half of the radius 2 circle
            // covers the square.
            Vector2 centre = new Vector2(5, 0);

            terrain.DestroyAndRebuild(centre, 2, circle, 101);

            Vector2[] points = terrain.GetComponent<PolygonCollider2D>().points;
            foreach (Vector2 p in points)
            {
                // 1.99 rather than 2 leaves room for float error in points that lie on the circle
                // itself.
                Assert.True(Vector2.Distance(p, centre) > 1.99f, "a point is left inside the cut: " + p);
            }
            // Half of the blast's circle lay over the square.
            Assert.InRange(Area(points), 100 - Area(circle) / 2 - 0.05f, 100 - Area(circle) / 2 + 0.05f);
            // (4, 0) and (4, 1.5) are 1 and about 1.8 from the centre, inside the cut; (4.5, 3) is
            // about 3.04 away and stays.
            Assert.False(Contains(points, new Vector2(4, 0)));
            Assert.False(Contains(points, new Vector2(4, 1.5f)));
            Assert.True(Contains(points, new Vector2(0, 0)));
            Assert.True(Contains(points, new Vector2(4.5f, 3)));

            // The same blast reaching the terrain again cuts nothing more.
            terrain.DestroyAndRebuild(centre + new Vector2(-1, 0), 2, circle, 101);
            Assert.Equal(points, terrain.GetComponent<PolygonCollider2D>().points);
        }

        [Fact]
        public void ACutThroughANarrowBridgeLeavesTwoPieces()
        {
            // A 20 by 2 strip; a radius 3 circle at the origin covers its whole height from about
            // x = -2.83 to 2.83, so the strip must fall into two pieces.
            BezierPolygon terrain = NewTerrain(new[] { new Vector2(-10, -1), new Vector2(10, -1), new Vector2(10, 1), new Vector2(-10, 1) });

            terrain.DestroyAndRebuild(Vector3.zero, 3, Circle(3, 48), 7);

            List<Vector2[]> pieces = new List<Vector2[]>();
            foreach (PolygonCollider2D col in terrain.GetComponents<PolygonCollider2D>())
            {
                // Colliders with no points are left out, so only real pieces are counted.
                if (col.points.Length > 0)
                {
                    pieces.Add(col.points);
                }
            }
            Assert.Equal(2, pieces.Count);
            // The pieces come in no set order, so the left one is whichever holds (-8, 0).
            Vector2[] left = Contains(pieces[0], new Vector2(-8, 0)) ? pieces[0] : pieces[1];
            Vector2[] right = left == pieces[0] ? pieces[1] : pieces[0];
            Assert.True(Contains(left, new Vector2(-8, 0)));
            Assert.True(Contains(right, new Vector2(8, 0)));
            Assert.False(Contains(left, Vector2.zero) || Contains(right, Vector2.zero));
            // The cut edge is at |x| = √(9 − y²), which for |y| ≤ 1 is at least √8 ≈ 2.83, so 2.5
            // leaves slack for the 48-sided circle.
            Assert.All(left, p => Assert.True(p.x < -2.5f));
            Assert.All(right, p => Assert.True(p.x > 2.5f));
            // 40 square units less the strip's part of the circle (about 11.7).
            Assert.InRange(Area(left) + Area(right), 28.0f, 28.5f);
        }

        [Fact]
        public void ABlastInsideTheTerrainLeavesAHole()
        {
            BezierPolygon terrain = NewTerrain(new[] { new Vector2(-10, -10), new Vector2(10, -10), new Vector2(10, 10), new Vector2(-10, 10) });
            Vector2[] circle = Circle(2, 24);

            // The radius 2 circle at (1, 2) lies wholly inside the 20 by 20 square and touches no
            // edge.
            terrain.DestroyAndRebuild(new Vector3(1, 2, 0), 2, circle, 9);

            Vector2[] points = terrain.GetComponent<PolygonCollider2D>().points;
            // A 24-point circle of radius 2 has area 48·sin 15°, about 12.42, so the first
            // collider's outline must take in the hole to measure about 387.58.
            Assert.InRange(Area(points), 400 - Area(circle) - 0.05f, 400 - Area(circle) + 0.05f);
            Assert.False(Contains(points, new Vector2(1, 2)));
            Assert.True(Contains(points, new Vector2(-5, -5)));
        }

        [Fact]
        public void RebuildPutsTheWholeOutlineBackFromTheCurve()
        {
            BezierPolygon terrain = NewTerrain(new Vector2[0]);
            // With noCurvature and no handles, the rebuilt outline is expected to be the straight
            // 8 by 2 rectangle, area 16.
            terrain.noCurvature = true;
            BezierCurve curve = terrain.gameObject.AddComponent<BezierCurve>();
            Vector3[] corners = { new Vector3(-4, -1, 0), new Vector3(4, -1, 0), new Vector3(4, 1, 0), new Vector3(-4, 1, 0) };
            foreach (Vector3 corner in corners)
            {
                curve.AddPointAt(corner).handleStyle = BezierPoint.HandleStyle.None;
            }

            terrain.Rebuild();
            // The 3 is the number of decimal places compared.
            Assert.Equal(16f, Area(terrain.GetComponent<PolygonCollider2D>().points), 3);

            // A null shape of radius 2 at the origin splits the 2-unit-high rectangle into two
            // non-empty colliders; Rebuild then takes the outline from the curve again, leaving
            // one collider of area 16.
            terrain.DestroyAndRebuild(Vector3.zero, 2, null, 5);
            Assert.Equal(2, Count(terrain.GetComponents<PolygonCollider2D>()));

            terrain.Rebuild();
            Assert.Equal(1, Count(terrain.GetComponents<PolygonCollider2D>()));
            Assert.Equal(16f, Area(terrain.GetComponent<PolygonCollider2D>().points), 3);
        }

        static int Count(PolygonCollider2D[] cols)
        {
            // Only colliders that hold points are counted, so empty colliders left on the object
            // do not change the result.
            int n = 0;
            foreach (PolygonCollider2D col in cols)
            {
                if (col.points.Length > 0)
                {
                    n++;
                }
            }
            return n;
        }
    }
}
