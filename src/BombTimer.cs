/*
 * Runs a countdown that restarts on each level load. Once bombTime seconds pass while the game is
 * playing and the bomb mod allows it, it shows a hurry-up message. It then starts one repeating
 * coroutine per locally controlled player, and each coroutine drops a bomb target on that player
 * after a random delay. Reset arms the timer only when BombsActive accepts the arena and current
 * mode. In target mode the timer just disarms without spawning anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BombTimer : MonoBehaviour
{
    public float bombTime;  // time (in seconds) to trigger bomb spawn
    public float minTargetTime;
    public float maxTargetTime;
    public GameObject bombTarget;
    public GameObject playerTarget;

    private float startTime;
    [HideInInspector]
    public bool timerActive;

    public List<ModManager.GameMode> enabledModes;
    

    private void OnLevelWasLoaded(int level)
    {
        Reset();
    }

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (timerActive && GameManager.instance.GamePlaying() && ModManager.BombTimerActive())
        {
            if(Time.time - startTime > bombTime)
            {
                if(!GameManager.IsTargetMode())
                {
                    GUIManager.instance.DisplayHurryUp();
                    // Stops any SpawnBombs chains still running, so no player ends up with two
                    // bomb loops.
                    StopAllCoroutines();

                    foreach (PlayerData p in GameManager.instance.activePlayers)
                    {
                        // Offline, every active player gets a loop; online, only players whose
                        // view is local do, and PhotonNetwork.Instantiate shares their bombs with
                        // other clients.
                        if (!NetworkManager.Online() || p.photonView.isMine)
                        {
                            Player player = p.player;
                            StartCoroutine(SpawnBombs(player));
                        }
                    }
                }

                // Clearing the flag makes the hurry-up fire only once per Reset.
                timerActive = false;

            }
        }
    }

    public void Reset()
    {
        StopAllCoroutines();

        timerActive = BombsActive();
        startTime = Time.time;
    }

    public void Deactivate()
    {
        Reset();
        // Reset sets timerActive from BombsActive, so the flag is cleared after it.
        timerActive = false;
    }

    // ----
    // Spawn bombs on given players head periodically
    // ----
    IEnumerator SpawnBombs(Player player)
    {

        // With min 2 and max 5, each bomb waits 2 to 5 seconds.
        yield return new WaitForSeconds(UnityEngine.Random.Range(minTargetTime, maxTargetTime));

        
        if (player != null && player.gameObject != null)
        {

            Vector3 spawnPos = player.transform.position;
            spawnPos = new Vector3(spawnPos.x, player.transform.position.y, -1);
            BombTarget bomb;
            if (NetworkManager.Online())
            {
                bomb = PhotonNetwork.Instantiate("BombTarget", spawnPos, Quaternion.Euler(0, 0, -50), 0).GetComponent<BombTarget>();
            }
            else
            {
                bomb = Instantiate(bombTarget, spawnPos, Quaternion.Euler(0, 0, -50)).GetComponent<BombTarget>();
            }


            FMODUnity.RuntimeManager.PlayOneShot("event:/HurryUp_Target", MusicManager.instance.normalizeSoundPosition(spawnPos));

            // The coroutine restarts itself, so bombs keep coming until the player is gone or
            // Reset stops all coroutines.
            StartCoroutine(SpawnBombs(player));
        }


    }

    /// <summary>
    /// Stays true after the timer fires until the next Reset, and it does not check BombsActive.
    /// </summary>
    public bool SpawningBombs()
    {
        return Time.time - startTime > bombTime;
    }
    

    private void StartBombs()
    {
        if (BombsActive())
        {
            Reset();
        }
        else
        {
            Deactivate();
        }
    }

    public bool BombsActive()
    {
        return GameManager.instance.PlayingInArena() && enabledModes.Contains(ModManager.GetCurrentMode());
    }

}
