/*
 * Places players at the start of a round and respawns them during deathmatch. SpawnPlayers gathers
 * the allowed tagged spawn points and hands them to one of four assignment routines, chosen by
 * sudden death, arena mode, player count and whether teams are active. A deathmatch respawn runs
 * as a coroutine. Each frame it picks random points inside the terrain bounds, shrunk by a margin,
 * casts rays from them toward nearby surfaces, and spawns the player on the first hit that passes
 * the ground, banned-terrain and enemy-distance checks. InitializeDeathmatchSpawnValues must run
 * before the casts, because they read the bounds and flags it sets.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class SpawnManager : MonoBehaviour
{
    public GameManager game;
    public LayerMask spawnCastMask;
    public LayerMask deathmatchBannedTerrain;

    /// <summary>
    /// Fallback for minDistanceFromEnemy when the current level gives no override.
    /// </summary>
    private float defaultEnemyDist = 15f;

    private float deathmatchSpawnMargin;
    private float minDistanceFromEnemy;
    private bool standingSpawnsOnly;
    private bool spawnInsideBounds;

    /// <summary>
    /// Spawn rectangle, set from the terrain extents. Random points are drawn from it, and in
    /// bounded zones ray hits must fall strictly inside it.
    /// </summary>
    private float xMax;
    private float xMin;
    private float yMax;
    private float yMin;

    /// <summary>
    /// Number of random points each frame may test. Points rejected by the overlap check don't
    /// count against it.
    /// </summary>
    private int spawnTriesPerFrame = 2;

    /// <summary>
    /// Units per second by which the required enemy distance shrinks once a respawn has searched
    /// for more than a second.
    /// </summary>
    private float minDistDecreaseRate = 5f;

    /// <summary>
    /// After this many failed frames the slippery-surface check is dropped.
    /// </summary>
    private int maxFailures = 10;

    /// <summary>
    /// Resets margin, enemy distance and the standing flag to defaults, then applies any level
    /// overrides before computing the bounds.
    /// </summary>
    void InitializeDeathmatchSpawnValues()
    {
        minDistanceFromEnemy = defaultEnemyDist;
        deathmatchSpawnMargin = 0f;
        standingSpawnsOnly = false;

        if (GameManager.currentPlaylist)
        {
            Map level = GameManager.currentPlaylist.GetCurrentLevel();

            // An override of -1 means the level keeps the default. For example, a margin override
            // of 3 on terrain spanning x from -40 to 40 gives spawn x from -37 to 37.
            if (level.deathmatchSpawnMarginOverride != -1f)
            {
                deathmatchSpawnMargin = GameManager.currentPlaylist.GetCurrentLevel().deathmatchSpawnMarginOverride;
            }
            if (level.deathmatchEnemyDistanceOverride != -1f)
            {
                minDistanceFromEnemy = GameManager.currentPlaylist.GetCurrentLevel().deathmatchEnemyDistanceOverride;
            }

            // Tankyo levels both require ray hits to stay inside the bounds and cast only straight
            // down.
            spawnInsideBounds = level.IsInZone(Map.Zone.Tankyo);
            standingSpawnsOnly = level.IsInZone(Map.Zone.Tankyo);
        }

        xMax = TerrainManager.instance.xMax - deathmatchSpawnMargin;
        xMin = TerrainManager.instance.xMin + deathmatchSpawnMargin;
        yMax = TerrainManager.instance.yMax - deathmatchSpawnMargin;
        yMin = TerrainManager.instance.yMin + deathmatchSpawnMargin;
    }

    //SPAWN IN DEATHMATCH
    IEnumerator SpawnPlayerDeathmatchRoutine(PlayerData d)
    {
        InitializeDeathmatchSpawnValues();
        // Local copy, so the relaxation below leaves the field unchanged.
        float minDist = minDistanceFromEnemy;

        float timeStarted = Time.unscaledTime;

        bool giveAShit = true;
        int tries = 0;

        // Runs one batch of attempts per frame until a spawn succeeds, the player already has a
        // character, or the round ends.
        while (GameManager.instance.roundInProgress)
        {
            //Respawn aborted, if player already has a character
            if (d.player)
            {
                yield break;
            }

            if (TrySpawnPlayerDeathmatch(d, minDist, giveAShit))
            {
                yield break;
            }

            ++tries;
            if (tries > maxFailures)
            {
                //Give up caring about checking slippery surfaces
                giveAShit = false;
            }

            // After one second, minDist shrinks every frame. For example, from 15 at rate 5 it
            // reaches 0 about three seconds later, and from then on any point passing the other
            // checks is accepted.
            if (Time.unscaledTime - timeStarted > 1f)
            {
                minDist = Mathf.Max(0f, minDist - Time.unscaledDeltaTime * minDistDecreaseRate);
            }

            yield return null;
        }
    }

    public void SpawnPlayerDeathmatch(PlayerData d)
    {
        StartCoroutine(SpawnPlayerDeathmatchRoutine(d));
    }

    bool TrySpawnPlayerDeathmatch(PlayerData d, float minDist, bool giveAShit)
    {
        //Try castSpawns within this frame
        int tries = spawnTriesPerFrame;
        while (tries > 0)
        {
            float randX = GameManager.instance.RandomRange(xMin, xMax);
            float randY = GameManager.instance.RandomRange(yMin, yMax);

            Vector2 vec = new Vector2(randX, randY);

            // A zero-distance circle cast of radius 1 tests whether the random point lies inside
            // or touches geometry; such points are redrawn.
            RaycastHit2D contained = Physics2D.CircleCast(vec, 1f, Vector2.zero, 0f, (int)spawnCastMask);
            if (contained && contained.collider)
            {
                continue;
            }

            if (TryCastSpawn(d, vec, minDist, giveAShit))
            {
                return true;
            }

            tries--;
        }

        return false;
    }

    //Spawn by raycasting
    bool TryCastSpawn(PlayerData d, Vector2 origin, float minDist, bool giveAShit)
    {
        //Rotate spawn to face
        float rotation = Mathf.PI * 1.5f;
        // The default angle points straight down (270 degrees). Otherwise it starts at a random
        // multiple of 45 degrees, so the loop sweeps the eight compass directions beginning from a
        // random one.
        if (!standingSpawnsOnly)
        {
            rotation = (GameManager.instance.random.Next(0, 8) * 45) * Mathf.Deg2Rad;
        }

        // Casts up to eight rays, each 50 units long. In standing-only mode, a miss or an
        // out-of-bounds hit ends the search after the first, downward ray.
        for (int i = 0; i < 8; ++i)
        {
            Vector2 dir = new Vector2(Mathf.Cos(rotation), Mathf.Sin(rotation));
            RaycastHit2D hit = Physics2D.Raycast(origin, dir, 50f, (int)spawnCastMask);
            if (hit && hit.collider)
            {
                //Bound Exceeded
                bool outOfBounds = spawnInsideBounds &&
                    !(hit.point.x > xMin && hit.point.x < xMax && hit.point.y > yMin && hit.point.y < yMax);

                if (!outOfBounds)
                {
                    PhysicsObject obj = hit.collider.GetComponent<PhysicsObject>();
                    if (obj)
                    {
                        // Surfaces carrying a PhysicsObject are used only if it is a
                        // ScreenPhysicsObject; other physics objects are skipped.
                        if (obj is ScreenPhysicsObject)
                        {
                            if (TrySpawnPlayerAtPoint(d, hit.point, hit.normal, minDist))
                            {
                                Debug.DrawLine(origin, hit.point, Color.yellow);
                                return true;
                            }
                        }
                        else
                        {
                            Debug.DrawLine(origin, hit.point, Color.red);
                            continue;
                        }
                    }

                    // Slippery-tagged surfaces are skipped until the retry count passes
                    // maxFailures.
                    if (hit.collider.CompareTag("Slippery") && giveAShit)
                        continue;

                    if (TrySpawnPlayerAtPoint(d, hit.point, hit.normal, minDist))
                    {
                        Debug.DrawLine(origin, hit.point, Color.yellow);
                        return true;
                    }
                    else
                    {
                        Debug.DrawLine(origin, hit.point, Color.red);
                        continue;
                    }
                }
            }
            else
            {
                Debug.DrawRay(origin, dir, Color.red);
            }

            if (standingSpawnsOnly)
            {
                return false;
            }

            // Advances 45 degrees to the next direction.
            rotation += Mathf.PI * 0.25f;
        }

        return false;
    }

    /// <summary>
    /// Validates a hit point and spawns the player there if every check passes. Returns whether a
    /// player was spawned.
    /// </summary>
    bool TrySpawnPlayerAtPoint(PlayerData d, Vector2 point, Vector2 normal, float minDistFromEnemy)
    {
        // Requires ground within 200 units straight below the point, measured from one unit off
        // the surface along its normal.
        RaycastHit2D groundHit = Physics2D.Raycast(point + normal.normalized, Vector2.down, 200f, (int)spawnCastMask);
        if (!groundHit || !groundHit.collider)
            return false;

        //Check against banned terrains
        RaycastHit2D bannedHit = Physics2D.CircleCast(point, 1f, Vector2.zero, 0f, (int)deathmatchBannedTerrain);
        if (bannedHit && bannedHit.collider)
            return false;

        // Rejects points closer to an enemy than the current, possibly relaxed, minimum distance.
        float enemyDist = d.GetEnemyDistance(point);
        if (enemyDist < minDistFromEnemy)
            return false;

        Player p = d.SpawnPlayer(point, Quaternion.identity);
        p.SetActive(true);
        p.StartCoroutine("DecayInvincibility");
        // Turns the player so its up axis follows the surface normal. A floor normal (0,1) gives
        // 90 - 90 = 0 degrees; a wall normal (1,0) gives -90.
        p.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90f);

        // Random facing direction.
        p.FlipInstant(GameManager.instance.Coinflip());
        p.RespawnEffects();

        return true;
    }

    /// <summary>
    /// When online, only the master client assigns spawns. Spawn points whose IsAllowed returns
    /// false are left out of the list.
    /// </summary>
    public void SpawnPlayers(bool arena)
    {
        if (NetworkManager.Online() && !PhotonNetwork.isMasterClient)
            return;

        GameObject[] spawnObjs = GameObject.FindGameObjectsWithTag("PlayerSpawn");
        if (spawnObjs.Length == 0)
        {
            return;
        }
        List<PlayerSpawnScript> spawnList = new List<PlayerSpawnScript>();
        for (int i = 0; i < spawnObjs.Length; i++)
        {
            PlayerSpawnScript spawn = spawnObjs[i].GetComponent<PlayerSpawnScript>();
            if (spawn.IsAllowed())
            {
                spawnList.Add(spawn);
            }
        }

        // Sudden death spawns only the listed players, at random spots. Arena mode with more than
        // two players uses team or priority order, and every arena path awards shields. Other
        // modes use team or numbered order.
        if (game.SuddenDeath())
        {
            SpawnPlayersRandom(spawnList, game.SuddenDeathList());
        }
        else if (arena)
        {
            if (game.activePlayers.Count > 2)
            {
                if (ModManager.TeamsActive())
                {
                    SpawnPlayersTeam(spawnList, game.activePlayers);
                    game.AwardShields();
                }
                else
                {
                    SpawnPlayersPriority(spawnList, game.activePlayers);
                    game.AwardShields();
                }
            }
            else
            {
                SpawnPlayersRandom(spawnList, game.activePlayers);
                game.AwardShields();
            }
        }
        else
        {
            if (ModManager.TeamsActive())
            {
                SpawnPlayersTeam(spawnList, game.activePlayers);
            }
            else
            {
                SpawnPlayersOrdered(spawnList, game.activePlayers);
            }
        }
    }

    /// <summary>
    /// Each chosen spawn is removed from the list, so no two players share a point. This uses a
    /// fresh System.Random rather than the game's random source.
    /// </summary>
    void SpawnPlayersRandom(List<PlayerSpawnScript> spawnList, List<PlayerData> playerList)
    {
        System.Random r = new System.Random();
        for (int i = 0; i < playerList.Count; i++)
        {
            PlayerSpawnScript chosen = spawnList[r.Next(spawnList.Count)];
            chosen.Spawn(playerList[i].playerNum, false, true, false);
            spawnList.Remove(chosen);
        }
    }

    /// <summary>
    /// The highest score takes the lowest priority value. For example, scores 5, 3 and 8 with
    /// priorities 2, 0 and 1 put score 8 on priority 0, score 5 on 1 and score 3 on 2.
    /// </summary>
    void SpawnPlayersPriority(List<PlayerSpawnScript> spawnList, List<PlayerData> playerList)
    {
        List<PlayerSpawnScript> spawns;
        spawns = spawnList.OrderBy(o => o.priority).ToList();
        List<PlayerData> datas;
        datas = playerList.OrderByDescending(o => o.score).ToList();

        while (datas.Count > 0)
        {
            spawns[0].Spawn(datas[0].playerNum, false, true, false);
            spawns.RemoveAt(0);
            datas.RemoveAt(0);
        }
    }

    /// <summary>
    /// The player at index i goes to the spawn whose num equals i. Players with no matching spawn
    /// are not spawned.
    /// </summary>
    void SpawnPlayersOrdered(List<PlayerSpawnScript> spawnList, List<PlayerData> playerList)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            for (int j = 0; j < spawnList.Count; j++)
            {
                if (spawnList[j].num == i)
                {
                    spawnList[j].Spawn(playerList[i].playerNum, false, true, false);
                    spawnList.RemoveAt(j);
                    // Stops after the first match so each player is spawned once.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Spawns sorted by team, then num, are paired in order with players sorted by team, so team 0
    /// players fill team 0 spawns when the counts match. OrderBy is stable, so players within a
    /// team keep their activePlayers order.
    /// </summary>
    void SpawnPlayersTeam(List<PlayerSpawnScript> spawnList, List<PlayerData> playerList)
    {
        List<PlayerSpawnScript> spawns = spawnList.OrderBy(o => o.team).ThenBy(o => o.num).ToList();
        List<PlayerData> datas = playerList.OrderBy(o => o.team).ToList();

        while (datas.Count > 0)
        {
            spawns[0].Spawn(datas[0].playerNum, false, true, false);
            spawns.RemoveAt(0);
            datas.RemoveAt(0);
        }
    }
}
