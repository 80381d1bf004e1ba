/*
 * Runs the main menu's screen changes. GoToScreen is the single entry point for a screen change:
 * it aims the camera, sets animator flags and camouflage states, and switches music for the target
 * screen, then records it in the static currentScreen, which MapSelector reads. The static
 * initialized and startingScreen outlive this component, so only the first Start copies the
 * inspector startScreen; every later Start reuses startingScreen and skips the title intro.
 * Entering the map select either snaps there or runs GoToMaps, which opens the door, waits, loads
 * ambience and shows the MapSelector. Leaving runs ExitMaps or SnapExitMaps, which hide the
 * selector and close the door. behindTheDoor is hidden by delayed Invoke calls, and GoToMaps
 * cancels any that are still pending.
 */
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class MainMenuManager : MonoBehaviour
{
    /// <summary>
    /// Reassigned in every Awake, so it points at the newest menu; MapSelector.BackOut reaches the
    /// menu through it.
    /// </summary>
    public static MainMenuManager instance;

    public enum Screens
    {
        title,
        lobby,
        maps,
        mutators,
        options,
        controls,
        onlineOptions,
        joinLobby,
        lobbySettings,
        mapOptions,
        breakTheTargets,
        extras,
        kickMenu,
        usernameMenu
    }

    public Screens startScreen;
    /// <summary>
    /// GoToScreen compares the new screen against this before overwriting it at the end, so several
    /// branches react to the screen being left.
    /// </summary>
    public static Screens currentScreen;
    public static Screens startingScreen;
    /// <summary>
    /// Nothing shown resets this, so once it is true every later load is treated as a return to the
    /// menu.
    /// </summary>
    public static bool initialized = false;

    public Vector3 titlePos;
    public Vector3 optionsPos;
    public Vector3 onlineOptionsPos;
    public Vector3 lobbyPos;
    public Vector3 controlsPos;
    public Vector3 mapsPos;

    public MapSelector mapSelect;

    /// <summary>
    /// True while the door opens; Update stops steering the camera to mapsPos until it clears.
    /// </summary>
    [HideInInspector] public bool waitingForDoor;
    public float mapsDelay;
    public float mapsExitDelay;

    private CameraController cam;

    /// <summary>
    /// Seconds GoToMaps waits for the fast door; longWaitForDoor is the wait for the slow door.
    /// </summary>
    public float waitForDoor = 1f;
    public float longWaitForDoor = 1f;
    /// <summary>
    /// Both timers add unscaled seconds only while their screen is current; nothing here resets
    /// them.
    /// </summary>
    public float lobbyTime;
    public float mutatorTime;

    [HideInInspector]
    public bool optionsDirty;
    public Animator anim;
    public Animator doorAnimator;

    private float lerpAmount;

    public Camouflage camo;

    /// <summary>
    /// One-shot flag: GoToMaps plays the slow door once and then clears it.
    /// </summary>
    public static bool DoTheSlowDoor;

    public GameObject behindTheDoor;

    private void Awake()
    {
        if (!GameManager.InOnlineLobby())
        {
            NetworkManager.DestroyClients();
        }
        instance = this;
        // GetCamera can return null; cam then stays null and each cam call below is guarded.
        cam = CameraController.GetCamera() != null
            ? CameraController.GetCamera().GetComponent<CameraController>()
            : null;
        if (!mapSelect)
        {
            mapSelect = FindObjectOfType<MapSelector>();
        }

        // Camouflage is switched on only on return visits, matching the startedCamo path in Start.
        if (initialized && camo)
        {
            camo.active = true;
        }
    }

    private void Start()
    {
        bool startedCamo = false;
        if (!initialized)
        {
            startingScreen = startScreen;
            initialized = true;
        }
        else
        {
            startedCamo = true;
        }

        if (anim)
        {
            anim.SetBool("targetmenu", false);
        }

        // snap is true so the camera jumps straight to the starting screen instead of easing
        // there.
        GoToScreen(startingScreen, true);

        if (GameManager.InOfflineLobby())
        {
            if (startedCamo)
            {
                // automatic is true, so the title is skipped without camo.Blorp.
                SkipTitleIn(true);
            }

            if (startingScreen == Screens.title)
            {
                // On first boot the stinger starts after 0.03 s with last argument 0; on a return
                // it loads at once with 1.
                if (!startedCamo)
                    Invoke("PlayBootupStinger", 0.03f);
                else
                    MusicManager.instance.loadSong("event:/Bootup_Stinger", false, 1);
                // Returning to the title in the offline lobby unassigns every panel and clears the
                // player list.
                LobbyManager.instance.UnassignAllPanels(false);
                GameManager.instance.ClearPlayers();
            }
        }

        // Hides the area behind the door after 0.1 s unless GoToMaps cancels it first.
        Invoke("DisableBehindTheDoor", 0.1f);
    }

    public void PlayBootupStinger()
    {
        MusicManager.instance.loadSong("event:/Bootup_Stinger", false, 0);
    }

    private void Update()
    {
        if (mapSelect)
        {
            // Refreshed every frame so the camera follows the selected playlist while the maps
            // screen is up.
            mapsPos = mapSelect.GetMapPosition();
            if (currentScreen == Screens.maps && !waitingForDoor)
            {
                if (cam != null)
                {
                    cam.SetTarget(mapsPos);
                }
            }
        }

        if (currentScreen == Screens.lobby)
        {
            lobbyTime += Time.unscaledDeltaTime;
        }
        else if(currentScreen == Screens.mutators)
        {
            mutatorTime += Time.unscaledDeltaTime;
        }
    }

    public void SkipTitleIn(bool automatic = false)
    {
        Debug.Log("Skip Title");
        if (anim)
        {
            anim.SetTrigger("skipTitle");
        }

        if (!automatic)
        {
            camo.Blorp();
        }
    }

    /// <summary>
    /// Screens with no branch below (lobbySettings, mapOptions, kickMenu, usernameMenu) only update
    /// currentScreen.
    /// </summary>
    public void GoToScreen(Screens screen, bool snap = false)
    {
        Debug.Log("Go to screen " + screen);
        if (screen == Screens.mutators)
        {
            if (cam != null)
            {
                cam.SetTarget(lobbyPos, snap);
            }

            // Records in SaveData that the mutator menu has been opened.
            SaveData.Set("modMenuOpened", true);

        }
        else if (screen == Screens.title)
        {
            if (cam != null)
            {
                cam.SetTarget(titlePos, snap);
            }

            // Undoes the camouflage state of the screen being left; leaving break the targets or
            // the lobby also reloads the bootup stinger.
            if (currentScreen == Screens.breakTheTargets)
            {
                camo.SetOffBreakTheTargets();
                MusicManager.instance.loadSong("event:/Bootup_Stinger", false, 1);
            }
            else if (currentScreen == Screens.options)
            {
                camo.SetOffOptions();
            }
            else if (currentScreen == Screens.extras)
            {
                camo.SetOffExtras();
            }
            else if(currentScreen == Screens.onlineOptions)
            {
                camo.SetOffOnline();
            }
            else if (currentScreen == Screens.lobby)
            {
                MusicManager.instance.loadSong("event:/Bootup_Stinger", false, 1);
            }

            // All four submenu flags are cleared whatever screen is being left.
            if (anim)
            {
                anim.SetBool("targetmenu", false);
                anim.SetBool("optionsmenu", false);
                anim.SetBool("onlinemenu", false);
                anim.SetBool("extrasmenu", false);
            }
        }
        else if (screen == Screens.breakTheTargets)
        {
            MusicManager.instance.loadSong("event:/Break_the_Targets_Loop", false, 0);
            if (cam != null)
            {
                cam.SetTarget(titlePos, snap);
            }

            if (anim)
            {
                // The camouflage change sits inside the animator check, so it is skipped when no
                // animator is assigned; the options, extras and online branches do the same.
                camo.SetToBreakTheTargets();
                anim.SetBool("pressAnyKey", true);
                anim.SetBool("targetmenu", true);
            }
        }
        else if (screen == Screens.options)
        {
            if (cam != null)
            {
                cam.SetTarget(optionsPos, snap);
            }

            GUIManager.instance.pauseMenu.GoToOptionsFromTitle();

            if (anim)
            {
                camo.SetToOptions();
                anim.SetBool("optionsmenu", true);
            }

        }
        else if (screen == Screens.extras)
        {
            if (cam != null)
            {
                cam.SetTarget(optionsPos, snap);
            }

            if (anim)
            {
                camo.SetToExtras();
                anim.SetBool("extrasmenu", true);
            }
        }
        else if (screen == Screens.onlineOptions || screen == Screens.joinLobby)
        {
            if (cam != null)
            {
                cam.SetTarget(onlineOptionsPos, snap);
            }

            if (anim)
            {
                camo.SetToOnline();
                anim.SetBool("onlinemenu", true);
            }
        }
        else if (screen == Screens.controls)
        {
            // Looked up by search on every visit and refreshed only if one exists.
            ControlsScreen cs = FindObjectOfType<ControlsScreen>();
            if (cs)
            {
                cs.Refresh();
            }

            if (cam != null)
            {
                cam.SetTarget(lobbyPos, snap);
            }
        }
        else if (screen == Screens.lobby)
        {
            if (anim)
            {
                anim.SetBool("pressAnyKey", true);
            }

            EnterLobby();

            // Leaving the map select lets the exit routine move the camera; any other source moves
            // it to lobbyPos here.
            if (currentScreen == Screens.maps)
            {
                if (snap)
                {
                    SnapExitMaps();
                }
                else
                {
                    // Stops a running GoToMaps, and every other coroutine on this component, so it
                    // and ExitMaps never drive the door and camera together.
                    StopAllCoroutines();
                    StartCoroutine(ExitMaps());
                }
            }
            else if (cam != null)
            {
                cam.SetTarget(lobbyPos, snap);
            }
        }
        else if (screen == Screens.maps)
        {
            MusicManager.instance.startFadeOut(MusicManager.instance.masteri, MusicManager.FadeOutType.song);
            // Coming back from mapOptions snaps straight to the map select instead of replaying
            // the door sequence.
            if (snap || currentScreen == Screens.mapOptions)
            {
                SnapToMaps();
            }
            else
            {
                StopAllCoroutines();
                StartCoroutine(GoToMaps());
            }
        }
        
        // Set after the branch runs; GoToMaps and the snap helpers also set it themselves.
        currentScreen = screen;
    }

    private void EnterLobby()
    {
        MusicManager.instance.loadSong("event:/Lobby_Loop", true, 0);
    }

    private IEnumerator GoToMaps()
    {
        // Cancels the pending hide from Start or CloseTheDoor so the area is not disabled while
        // the door opens.
        CancelInvoke("DisableBehindTheDoor");
        waitingForDoor = true;
        if (!NetworkManager.InCrapshootLobby())
        {
            behindTheDoor.SetActive(true);
        }
        doorAnimator.SetBool("open", true);
        // Fast door unless the slow one was requested.
        doorAnimator.SetBool("fast", !DoTheSlowDoor);
        // Colour failures are logged and swallowed so the door sequence still completes.
        try
        {
            if (NeonHandler.instance)
            {
                NeonHandler.instance.OnDoorOpenDecideColor();
            }

            if (CrateHandler.instance)
            {
                CrateHandler.instance.OnOpenDoorDecideColor();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to set background object color (index error?)\n" + e.ToString());
        }
        if (DoTheSlowDoor)
        {
            RuntimeManager.PlayOneShot("event:/T_H_E_D_O_O_R_Slow");
            DoTheSlowDoor = false;

            yield return new WaitForSeconds(longWaitForDoor);
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/T_H_E_D_O_O_R_Fast");
            yield return new WaitForSeconds(waitForDoor);
        }
        waitingForDoor = false;
        Debug.Log("Were going to maps!");
        FadeOutPlayerSounds();
        // Loads the ambience of the playlist at mapSelect.selection.
        MusicManager.instance.loadAmbience(GameManager.instance.playlists[mapSelect.selection].ambiencePath);
        currentScreen = Screens.maps;
        // Extra pause after the door before the selector is shown and accepts input.
        yield return new WaitForSeconds(mapsDelay);
        mapSelect.visible = true;
        mapSelect.UpdateVisuals();
        mapSelect.active = true;

        yield return new WaitForSeconds(.5f);

        Vector3 pos = CameraController.GetCamera().transform.position;
        // The camera's z becomes 4 on the map select; both exit paths restore -40.
        CameraController.GetCamera().transform.position = new Vector3(pos.x, pos.y, 4f);
    }

    /// <summary>
    /// Reaches the same end state as GoToMaps at once, with no door animation or waits.
    /// </summary>
    private void SnapToMaps()
    {
        FadeOutPlayerSounds();
        MusicManager.instance.loadAmbience(GameManager.instance.playlists[mapSelect.selection].ambiencePath);
        currentScreen = Screens.maps;
        mapSelect.visible = true;
        mapSelect.UpdateVisuals();
        if (cam != null)
        {
            cam.SetTarget(mapSelect.GetMapPosition(), true);
        }

        Vector3 pos = CameraController.GetCamera().transform.position;
        CameraController.GetCamera().transform.position = new Vector3(pos.x, pos.y, 4f);
        mapSelect.active = true;
    }

    private void SnapExitMaps()
    {
        MusicManager.instance.startFadeOut(MusicManager.instance.ambienceMaster, MusicManager.FadeOutType.ambience);

        currentScreen = Screens.lobby;
        mapSelect.visible = false;
        mapSelect.active = false;
        // The return value is ignored here, since no delay is needed.
        mapSelect.Reset();
        if (cam != null)
        {
            cam.SetTarget(lobbyPos, true);
        }

        Vector3 pos = CameraController.GetCamera().transform.position;
        CameraController.GetCamera().transform.position = new Vector3(pos.x, pos.y, -40f);
        CloseTheDoor();
    }

    private void FadeOutPlayerSounds()
    {
        foreach (PlayerData pd in GameManager.instance.GetLivingPlayers())
        {
            pd.player.SetEngineSound(0f);
        }
    }

    private IEnumerator ExitMaps()
    {
        MusicManager.instance.startFadeOut(MusicManager.instance.ambienceMaster, MusicManager.FadeOutType.ambience);

        mapSelect.visible = false;
        mapSelect.active = false;
        // Reset is true when selection is not the first playlist; only then does it wait
        // mapsExitDelay before closing the door.
        if (mapSelect.Reset())
        {
            yield return new WaitForSeconds(mapsExitDelay);
        }
        CloseTheDoor();
        if (cam != null)
        {
            cam.SetTarget(lobbyPos);
        }

        Vector3 pos = CameraController.GetCamera().transform.position;
        CameraController.GetCamera().transform.position = new Vector3(pos.x, pos.y, -40f);
    }

    private void CloseTheDoor()
    {
        doorAnimator.SetBool("open", false);
        RuntimeManager.PlayOneShot("event:/T_H_E_D_O_O_R_Close");
        // Hides the area 2 s after the door starts closing.
        Invoke("DisableBehindTheDoor", 2f);
    }

    private void DisableBehindTheDoor()
    {
        behindTheDoor.SetActive(false);
    }
}
