/*
 * Drives the playlist selection panel. While MainMenuManager is on the maps screen, it reads each
 * active player's input to step between playlists, launch the chosen one or a random unlocked one,
 * or back out to the lobby. selection indexes playlistPositions, dioramaPositions, the arrow
 * arrays and GameManager.playlists in parallel, and the static savedSelection carries it across
 * loads. Each frame the diorama eases toward the selected position, and the distance it moves
 * drives the camera's motion blur and the dashed line's texture offset. LateUpdate slides the
 * panel between its hidden and default positions and keeps it at the camera's x.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Rewired;
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine.PostProcessing;

public class MapSelector : MonoBehaviour
{
    /// <summary>
    /// Camera targets per playlist; MainMenuManager reads the current one through GetMapPosition.
    /// </summary>
    public Vector3[] playlistPositions;
    public Transform diorama;
    public GameObject onlineStarfield;

    public Vector3[] dioramaPositions;
    public float dioramaLerpSpeed = 10f;
    public float dioramaTargetSpeed;
    public float blurCoef = 2f;
    public float lineScrollCoef = 2f;

    /// <summary>
    /// Kept within 0 to playlists.Length - 1 by the bounds checks in HandleInput.
    /// </summary>
    [HideInInspector]
    public int selection;
    /// <summary>
    /// Index before the last change; its diorama position sets the dashed line's direction.
    /// </summary>
    private int oldSelection;

    public GameObject[] leftArrow;
    public GameObject[] rightArrow;
    public TextMeshProUGUI playlistName;

    public bool active;
    public bool visible;
    public Vector3 defaultPos;
    public Vector3 hiddenPos;
    private Vector3 targetPos;
    private RectTransform rt;

    public Image[] stars;
    public Color starGray;
    public Color starColor;

    public float movementLerp;

    public GameObject startPrompt;
    public GameObject titles;

    [HideInInspector]
    public PostProcessingBehaviour behaviour;

    public AnimationCurve lerpCurve;

    public Material dashedLineMaterial;

    public static MapSelector instance;

    private void Awake()
    {
        instance = this;
        // Inactive unless the scene loads while the maps screen is current.
        if (MainMenuManager.currentScreen != MainMenuManager.Screens.maps)
        {
            active = false;
        }
    }

    private void Start()
    {
        // The diorama is shown outside the crapshoot lobby and the starfield inside it.
        diorama.gameObject.SetActive(!NetworkManager.InCrapshootLobby());
        if (onlineStarfield)
        {
            onlineStarfield.gameObject.SetActive(NetworkManager.InCrapshootLobby());
        }
        rt = GetComponent<RectTransform>();
        rt.anchoredPosition = hiddenPos;

        StartCoroutine("UpdateActive");

        UpdateArrows();
        UpdateText();
        UpdatePosition();

        // Clears any texture offset left on the shared material.
        dashedLineMaterial.SetVector("_MainTex_ST", new Vector4(1, 1, 0, 0));

        behaviour = CameraController.GetCamera() != null
            ? CameraController.GetCamera().GetComponent<PostProcessingBehaviour>()
            : null;
        if(behaviour != null)
            settings = behaviour.profile.motionBlur.settings;

        // Titles start 100 units below and rise in LateUpdate.
        titles.transform.localPosition = new Vector3(0, -100f, 0);

        selection = savedSelection;

        // The diorama and its target start together at the saved playlist, so the first frame
        // moves nothing and adds no blur.
        diorama.position = GetDioramaPosition();
        dioramaTarget = diorama.position;

        // rightArrow[i] leads from playlist i to i+1, so it is locked when playlist i+1 is; with 4
        // arrows, i runs 0 to 2 and checks playlists 1 to 3.
        for(int i = 0; i < rightArrow.Length - 1; i++)
        {
            if (GameManager.instance.playlists[i + 1].IsLocked())
            {
                rightArrow[i].GetComponent<LobbyArrow>().Lock();
            }
        }
    }

    private void Update()
    {
        // Hides the start prompt while the selected playlist is locked.
        startPrompt.SetActive(!GameManager.instance.playlists[selection].IsLocked());

        UpdateLerp();
    }

    public void SetSelection()
    {
        selection = savedSelection;
        diorama.position = GetDioramaPosition();
    }

    private Vector3 dioramaTarget;
    private UnityEngine.PostProcessing.MotionBlurModel.Settings settings;
    public bool lerping;

    private void UpdateLerp()
    {
        // Two-stage smoothing: dioramaTarget moves at the constant dioramaTargetSpeed, then the
        // diorama covers dioramaLerpSpeed * dt of the remaining gap; at 60 fps with the default 10
        // that is about 17% per frame.
        dioramaTarget = Vector3.MoveTowards(dioramaTarget, GetDioramaPosition(), dioramaTargetSpeed * Time.unscaledDeltaTime);
        Vector3 ret = Vector3.Lerp(diorama.position, dioramaTarget, dioramaLerpSpeed * Time.unscaledDeltaTime);
        float dist1 = Vector3.Distance(diorama.position, ret);
        float dist2 = Vector3.Distance(diorama.position, dioramaTarget);
        // Beyond 5 units from the target, Confirm is ignored in HandleInput, so a launch waits for
        // the diorama to settle.
        lerping = Vector3.Distance(diorama.position, dioramaTarget) > 5f;

        // Blur equals this frame's movement times blurCoef, and it is zero during scene loading.
        settings.frameBlending = !SceneLoader.loading ? dist1 * blurCoef : 0f;
        if(behaviour != null)
            behaviour.profile.motionBlur.settings = settings;
        
        // Sets, not adds, the x offset: (previous x - current x) * -(dist2 * dt * lineScrollCoef).
        // For a move from x 0 to 10, dist2 20, dt 0.02 and coefficient 2, that is -10 * -0.8 = 8;
        // it drops to 0 as the diorama arrives.
        dashedLineMaterial.SetVector("_MainTex_ST", new Vector4(1, 1, (GetPreviousDioramaPosition().x - GetDioramaPosition().x) * (-dist2 * Time.unscaledDeltaTime * lineScrollCoef), 0));
        diorama.position = ret;
    }

    private IEnumerator Lerp()
    {
        yield return null;
    }

    private void LateUpdate()
    {
        if (visible)
        {
            titles.transform.localPosition = Vector3.Lerp(titles.transform.localPosition, new Vector3(0, targetPos.y), movementLerp * Time.unscaledDeltaTime);
        }
        else
        {
            // When hidden, the titles ease at 5% of the normal rate.
            titles.transform.localPosition = Vector3.Lerp(titles.transform.localPosition, new Vector3(0, targetPos.y), movementLerp * Time.unscaledDeltaTime * 0.05f);
        }
        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, targetPos, movementLerp * Time.unscaledDeltaTime);

        if (CameraController.GetCamera() != null)
        {
            Vector3 pos = transform.position;
            // Keeps the panel at the camera's x while keeping its own y and z.
            transform.position = new Vector3(CameraController.GetCamera().transform.position.x, pos.y, pos.z);
        }

        // Runs after the lerps, so a visibility change moves the panel from the next frame on.
        UpdatePosition();

        bool backedOut = false;
        // Returns to the lobby once the lobby is no longer ready, except online in the crapshoot
        // lobby.
        if (active && !LobbyManager.instance.Ready(true))
        {
            if (!NetworkManager.Online() || !NetworkManager.InCrapshootLobby())
            {
                BackOut();
                backedOut = true;
            }
        }

        // Input is read only when active, outside map options and before a launch; during a
        // crapshoot search it is still read.
        if (!backedOut && active && !optionsActive && !starting)
        {
            UpdateArrows();
            UpdateText();
            HandleInput();
        }
        else if (!backedOut && NetworkManager.InCrapshootLobby() && NetworkManager.searching)
        {
            HandleInput();
        }

        // Updated after input, so HandleInput sees the previous frame's screen.
        optionsActive = (MainMenuManager.currentScreen == MainMenuManager.Screens.mapOptions);
    }

    private void HandleDropOut()
    {
        if(!LobbyManager.instance.Ready(true))
        {
            BackOut();
        }
    }

    public void UpdateVisuals()
    {
    }

    private void LaunchMap()
    {
        // Set first so no further input is taken once a launch begins.
        starting = true;
        if (NetworkManager.Online())
        {
            Debug.Log("Calling music RPC...");
            // Online, an RPC to all clients carries the selection; offline, GameManager launches
            // it directly.
            NetworkManager.instance.photonView.RPC("LaunchMap", PhotonTargets.All, selection);
        }
        else
        {
            Debug.Log("Calling music locally...");
            GameManager.instance.LaunchMap(selection);
        }
    }

    public bool starting;
    public bool optionsActive;
    /// <summary>
    /// Static, so Start and SetSelection restore the last choice after a scene reload.
    /// </summary>
    public static int savedSelection;

    private void HandleInput()
    {
        // False only in an online lobby in Matchmaking mode, where Cancel is the only input read.
        bool shouldShowSort = !GameManager.InOnlineLobby() || NetworkManager.currentMode != NetworkManager.Mode.Matchmaking;

        // Players are polled in turn; a selection change returns at once, so there is at most one
        // step per frame.
        foreach (PlayerData data in GameManager.instance.activePlayers)
        {
            Rewired.Player player = data.controller;

            if (player == null)
                continue;

            if (!starting)
            {
                if (shouldShowSort)
                {
                    if (player.GetButtonDown("Confirm") && !lerping)
                    {
                        settings.frameBlending = 0f;
                        if(behaviour != null)
                            behaviour.profile.motionBlur.settings = settings;
                        // Blur is reset to zero before the check, so Confirm on a locked playlist
                        // only clears the blur.
                        if (!GameManager.instance.playlists[selection].IsLocked())
                        {
                            LaunchMap();
                        }
                    }
                    else
                    {
                        if (player.GetNegativeButtonDown("UIHorizontal") && selection > 0)
                        {
                            leftArrow[selection].GetComponent<LobbyArrow>().Blep();
                            oldSelection = selection;
                            selection--;
                            savedSelection = selection;
                            MusicManager.instance.loadAmbience(GameManager.instance.playlists[selection].ambiencePath);
                            return;
                        }

                        // Stepping right into a locked playlist still plays the arrow but leaves
                        // selection unchanged, and the else chain then skips ContextAction2 and
                        // Cancel for that player this frame.
                        if (player.GetButtonDown("UIHorizontal") && selection < GameManager.instance.playlists.Length - 1)
                        {
                            rightArrow[selection].GetComponent<LobbyArrow>().Blep();
                            oldSelection = selection;

                            if (!GameManager.instance.playlists[selection + 1].IsLocked())
                            {
                                selection++;
                                savedSelection = selection;
                                MusicManager.instance.loadAmbience(GameManager.instance.playlists[selection].ambiencePath);
                                return;
                            }
                        }
                        else if (UIControls.instance.controls.GetButtonDown("ContextAction2"))
                        {
                            starting = true;
                            StartCoroutine(StartRandomMap());
                        }
                        else if (player.GetButtonDown("Cancel"))
                        {
                            BackOut();
                            return;
                        }
                    }
                }
                else
                {
                    if (player.GetButtonDown("Cancel"))
                    {
                        BackOut();
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks uniformly among unlocked playlists and waits 0.6 s of real time per step between them;
    /// moving from 1 to 4 waits 1.8 s while the diorama travels, then launches.
    /// </summary>
    private IEnumerator StartRandomMap()
    {
        List<int> options = new List<int>();
        for (int i = 0; i < GameManager.instance.playlists.Length; i++)
        {
            if (!GameManager.instance.playlists[i].IsLocked())
            {
                options.Add(i);
            }
        }

        int totalMaps = options.Count;

        // Draws one of the unlocked playlists.
        int randSelection = options[GameManager.instance.random.Next(0, totalMaps)];

        int diff = Mathf.Abs(selection - randSelection);

        float time = 0.6f * diff;

        // oldSelection keeps the direction for the dashed-line offset during the travel.
        oldSelection = selection;
        selection = randSelection;

        yield return new WaitForSecondsRealtime(time);

        LaunchMap();
    }

    public void BackOut()
    {
        if (SceneLoader.loading)
            return;

        bool canReturn = true;

        // In the crapshoot lobby, a room whose gameFound property is true blocks backing out.
        if(NetworkManager.InCrapshootLobby() && PhotonNetwork.inRoom && (bool)PhotonNetwork.room.CustomProperties["gameFound"])
        {
            canReturn = false;
        }
        Debug.Log("BACK OUT PRESSED");

        if (canReturn)
        {
            settings.frameBlending = 0f;
            if(behaviour != null)
                behaviour.profile.motionBlur.settings = settings;
            // The lobby transition runs MainMenuManager's exit from the map select before any
            // search is cancelled.
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.lobby);
            if (NetworkManager.InCrapshootLobby())
            {
                NetworkManager.instance.BackOutOfSearch();
            }
        }
    }

    private void UpdatePosition()
    {
        targetPos = !visible ? hiddenPos : defaultPos;
    }

    private void UpdateArrows()
    {
    }

    private void UpdateText()
    {
        if (GameManager.instance.playlists[selection].IsLocked())
        {
            playlistName.text = "LOCKED";
        }
        else
        {
            playlistName.text = GameManager.instance.playlists[selection].listName.ToUpper();
        }
    }

    public Vector3 GetMapPosition()
    {
        return playlistPositions[selection];
    }

    public Vector3 GetDioramaPosition()
    {
        return dioramaPositions[selection];
    }

    public Vector3 GetPreviousDioramaPosition()
    {
        return dioramaPositions[oldSelection];
    }

    private void UpdateActive()
    {
        active = MainMenuManager.currentScreen == MainMenuManager.Screens.maps;
    }

    public bool Reset()
    {
        // Does not change selection; it reports whether it is off the first playlist, which
        // decides ExitMaps' wait.
        bool ret = selection != 0;

        return ret;
    }
}
