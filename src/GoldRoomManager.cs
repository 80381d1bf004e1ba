/*
 * Drives gold room side effects: on start it applies the post-processing profile for
 * non-spectators, spawns a gold particle object and aligns its gravity, and on a master client
 * with a lobby starts an endless auto-launch countdown. Each frame it starts the gold ambience or
 * mutes and restores the music bus, guarded by two static flags shared across instances and scene
 * loads so each call fires once per change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;

public class GoldRoomManager : Photon.MonoBehaviour
{
    public enum MessageMode { Everyone, StreamOnly, PlayersOnly};

    [Header("Lobby AutoStart")]
    public float lobbyAutoStartTime;
    public float timer;
    protected static bool ambiencePlaying = false;
    protected static bool musicMuted = false;

    public PostProcessingProfile profile;
    public GameObject goldRoomParticles;
    private ParticleSystem goldRoomParticleSystem;

    [Header("Important")]
    public bool spawnMines = false;
    public bool autoStart = false;

    [Header("Golden Wagner Message")]
    public string messageToSend;
    public MessageMode messageMode;
    public float messageTime = 1.2f;

    private bool gravReversed = false;
    private GameObject goldParticles;
    private GameManager manager;

    private void Awake()
    {
        manager = GetComponent<GameManager>();
    }

    void OnLevelWasLoaded(int level)
    {
        // Stops the countdown from the previous scene before Start may launch a new one.
        this.StopAllCoroutines();
        Awake();
        Start();
    }

    #region Messaging
    private void Start()
    {
        if (PhotonNetwork.isMasterClient && LobbyManager.instance)
        {
            //Automatic Lobby Start
            StartCoroutine(TimeOutLobby());
        }

        if (NetworkManager.inGoldRoom)
        {
            //Add Post Processing Profile
            if (!NetworkManager.isSpectator)
            {
                CameraController.GetCamera().GetComponent<PostProcessingBehaviour>().profile = profile;
            }

            // Only the manager on GameManager.instance spawns particles; a destroyed object from
            // an earlier scene compares equal to null in Unity, so a fresh one is made after a
            // load.
            if (goldParticles == null && manager == GameManager.instance)
            {
                goldParticles = GameObject.Instantiate(goldRoomParticles, new Vector3(0, CameraController.GetCamera().transform.position.y, 0), Quaternion.identity);
                goldRoomParticleSystem = goldParticles.GetComponent<ParticleSystem>();
            }

            UpdateGoldRoomParticleGravity();
        }

        ambiencePlaying = MusicManager.instance.goldAmbiencePlaying;
    }

    public void UpdateGoldRoomParticleGravity()
    {
        if (goldRoomParticleSystem != null)
        {
            var main = goldRoomParticleSystem.main;
            // Negating gravity's y makes the multiplier follow its sign: a gravity y of -9.81
            // gives 9.81, while a gravity y of 9.81 gives -9.81.
            main.gravityModifierMultiplier = -Physics2D.gravity.y;
        }
    }

    private void Update()
    {
        UpdateMusic();
    }
    #endregion

    private void UpdateMusic()
    {
        if(NetworkManager.inGoldRoom && !ambiencePlaying)
        {
            ambiencePlaying = true;
            Debug.Log("Starting Goldroom ambience.");
            MusicManager.instance.startGoldAmbience();
        }
        else if(!NetworkManager.inGoldRoom && ambiencePlaying)
        {
            ambiencePlaying = false;   
        }

        if(NetworkManager.inGoldRoom && LobbyManager.instance && !musicMuted)
        {
            musicMuted = true;
            MusicManager.instance.musicBus.setVolume(0);
        } 
        else if(!NetworkManager.inGoldRoom || !LobbyManager.instance)
        {
            if (musicMuted)
            {
                musicMuted = false;
                // The setting is stored as a whole percentage, so 75 becomes 0.75; dividing by
                // 100f keeps the result from truncating to 0.
                float volPercent = SettingsData.GetInt("musicVolSetting") / 100f;
                MusicManager.instance.musicBus.setVolume(volPercent);
            }
        }
    }

    #region Lobby AutoStart
    private IEnumerator TimeOutLobby()
    {
        Debug.Log("Starting timeout routine");
        while (true)
        {
            if (NetworkManager.inGoldRoom && LobbyManager.instance)
            {
                timer = lobbyAutoStartTime;
                // Any frame that is not ready resets the timer, so a launch needs
                // lobbyAutoStartTime seconds of unbroken readiness: with 10, six ready seconds
                // followed by an opened mutator menu restart the count at 10.
                while (timer > 0f)
                {
                    timer -= Time.unscaledDeltaTime; //We use unscaled cause people might choose to use slowmo lobby skipping in the future.
                    if (!ReadyToAutoLaunch())
                    {
                        timer = lobbyAutoStartTime; //reset the timer while something went wrong.
                    }
                    yield return null;
                }
                // Checked again because a frame has passed since the last check inside the loop;
                // after a launch the outer loop keeps running and can start a new countdown.
                if (ReadyToAutoLaunch())
                {
                    GameManager.instance.LaunchRandomMap(-1);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Checks run in order; the instance null checks must come before reading isActive and active.
    /// </summary>
    private bool ReadyToAutoLaunch()
    {
        if(!autoStart)
        {
            return false; //The actual bool set in this manager to check if we wish to start or not.
        }

        if(!LobbyManager.instance || !MutatorMenu.instance || !MapSelector.instance)
        {
            return false; //If there are no lobby- or mutator manager, return false
        }

        if (MutatorMenu.instance.isActive)
        {
            return false; //If we're busy picking mutators, return false
        }
        else if (MapSelector.instance.active)
        {
            return false; //If the map selector is busy, return false
        }


        return LobbyManager.instance.Ready(includeSpectators: true); //Last check.
    }
    #endregion

    #region Sending Messages
    public void DisplayWagnerMessage()
    {
        // Only the golden god may send, and only a non-empty message; the RPC goes to all clients
        // through NetworkManager's view.
        if(NetworkManager.isGoldenGod && messageToSend != null && messageToSend != string.Empty)
        {
            NetworkManager.instance.photonView.RPC("DisplayWagnerMessagePrivate", 
                PhotonTargets.All, 
                messageToSend, 
                messageMode, 
                messageTime);
        }
    }
    #endregion
}
