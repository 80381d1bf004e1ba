/*
 * Marks a player spawn point. Spawn looks up a player's data by number, optionally moves the
 * position onto ground found by a downward raycast, creates the player there, stores this point's
 * num on the data and sets the facing. IsAllowed checks the current player count against the
 * per-count flags. OnDrawGizmos draws the point's settings in the scene view.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayerSpawnScript : Photon.MonoBehaviour
{
    public int num;
    public float priority;
    public float team;
    public bool twoPlayerAllowed;
    public bool threePlayerAllowed;
    public bool fourPlayerAllowed;

    public Dir direction;
    public enum Dir
    {
        Right,
        Left,
        Random
    }

    public GameObject playerPrefab;

    void Start()
    {
        GetComponent<SpriteRenderer>().enabled = false;
    }

    public bool HasGroundTarget()
    {
        RaycastHit2D ray = Physics2D.Raycast(transform.position, -transform.up, 200, GameManager.instance.spawner.spawnCastMask);
        // The hit converts to true only when a collider on the spawner's mask lies within 200
        // units below.
        return ray;
    }

    public void Spawn(int playerNum, bool active = false, bool castDown = true, bool respawning = false)
    {

        PlayerData data = PlayerData.FindDataByNum(playerNum);
        // An unknown player number spawns nothing.
        if (data == null)
            return;
        Vector3 spawnPos = transform.position;
        if (castDown)
        {
            RaycastHit2D ray = Physics2D.Raycast(transform.position, -transform.up, 200, GameManager.instance.spawner.spawnCastMask);
            if (ray)
            {
                // Moves from the hit point back toward this point by at most 1 unit. For example,
                // ground 10 units below gives a spawn 1 unit above it, and ground 0.4 units below
                // gives this point itself.
                spawnPos = Vector2.MoveTowards(ray.point, transform.position, 1f);
            }
        }

        Player player = data.SpawnPlayer(spawnPos, transform.rotation);
        player.SetActive(active);
        if (respawning) {
            player.StartCoroutine("DecayInvincibility");
        }
        if(castDown)
            player.CastDown();
        // Values of num above 255 wrap when cast to byte.
        data.SetSpawnNum((byte)num);
    
        // Right never flips, and Random flips about half the time.
        player.FlipInstant(direction == Dir.Left || (direction == Dir.Random && Random.Range(0f, 1f) > .5f));
    }

    public bool IsAllowed() {
        var checkingList = GameManager.instance.SuddenDeath() ? GameManager.instance.SuddenDeathList() : GameManager.instance.activePlayers;
        // Counts other than 2, 3 or 4 are always allowed.
        if ((!twoPlayerAllowed && checkingList.Count == 2)
            || (!threePlayerAllowed && checkingList.Count == 3)
            || (!fourPlayerAllowed && checkingList.Count == 4)) 
            return false;

        return true;
    }

    void OnDrawGizmos()
    {
        // The colour follows the first set flag, so red means neither the two- nor the
        // three-player flag is set.
        if (twoPlayerAllowed)
        {
            Gizmos.color = new Color(0, 1, 0);
        }
        else if (threePlayerAllowed)
        {
            Gizmos.color = new Color(1, 0.5f, 0.3f);
        }
        else
        {
            Gizmos.color = new Color(1, 0, 0);
        }

        Gizmos.DrawLine(transform.position, transform.position - 4 * transform.up);
        Gizmos.DrawLine(transform.position + transform.right, transform.position - 4 * transform.up + transform.right);
        Gizmos.DrawLine(transform.position - transform.right, transform.position - 4 * transform.up - transform.right);
        // Team 0 draws spheres and any other team draws cubes. The inner shape grows with
        // priority, so priority 1 gives a radius of 1.
        if (team == 0)
        {
            Gizmos.DrawWireSphere(transform.position, 1.5f);
            Gizmos.DrawSphere(transform.position, .5f + priority * .5f);
        }
        else
        {
            Gizmos.DrawWireCube(transform.position, new Vector3(3f, 3f, 3f));
            Gizmos.DrawCube(transform.position, new Vector3(1f + priority * 1f, 1f + priority * 1f, 1f + priority * 1f));
        }
        // Random draws the same left-pointing line as Left.
        if (direction == Dir.Right)
        {
            Gizmos.DrawLine(transform.position, transform.position + transform.right * 3);
        }
        else
        {
            Gizmos.DrawLine(transform.position, transform.position - transform.right * 3);
        }
    }
}
