/*
 * Handles joining a private room by code, and also serves as the connecting overlay for a host. In
 * joinOptions, pressing Start calls ConnectToRegion, which picks a Photon region from the code's
 * first two characters, or the gold-room region, and connects. Update watches Photon's state to
 * move currentMode along. OnJoinedLobby starts JoinRoomRoutine, which searches the room list,
 * checks whether the room is open to friends and whether the password matches, and then joins.
 * OnJoinedRoom loads the matching scene. Every failure goes through FailConnection, whose code
 * picks the message. DisplayPanel works through the static instance, and connectingAsHost keeps
 * the panel up regardless of the current screen.
 */
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class JoinLobbyMenu : BasicMenu
{
    public Vector3 hiddenPos;
    public Vector3 activePos;
    public RoomCode code;
    public RoomCode password;

    public TextMeshProUGUI errorText;

    public TextMeshProUGUI connectingText;
    public TextMeshProUGUI connectedText;
    public TextMeshProUGUI failedText;

    public GameObject joinStuff;
    public GameObject connectingStuff;
    public GameObject failedStuff;
    public GameObject connectedStuff;

    /// <summary>
    /// While true, UpdateActive stops tracking the screen and the panel shows the host connecting
    /// text.
    /// </summary>
    bool connectingAsHost;

    public GameObject connectingBackOutButton;

    /// <summary>
    /// Set in Awake. DisplayPanel creates the object from a prefab if there is none.
    /// </summary>
    public static JoinLobbyMenu instance;

    /// <summary>
    /// Selects which of the four panel groups UpdateVisuals shows and which input HandleInput
    /// accepts.
    /// </summary>
    public mode currentMode = mode.connectingToMaster;

    public enum mode
    {
        joinOptions,connectingToMaster, connectingToRoom, connectionFailed, connected
     }

    void Awake()
    {
        instance = this;
    }

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Replaces the base input handling completely. In joinOptions, the selection wraps but does
    /// not skip inactive options. In the connecting and failed modes, only Cancel is handled.
    /// </summary>
    protected override void HandleInput()
    {
        if (currentMode == mode.joinOptions)
        {
            if (UIControls.instance.controls.GetButtonDown("Cancel"))
            {
                if (previousScreen != activeScreen)
                {
                    CancelConnection();
                    active = false;
                    MainMenuManager.instance.GoToScreen(previousScreen);

                    code.input.DeactivateInputField();
                    password.input.DeactivateInputField();
                    DisplayError(string.Empty);
                }
            }

            // The axis press is ignored on frames where the s key was pressed, and the negative
            // press on frames where w was pressed, so those keystrokes do not move the selection.
            if (UIControls.instance.controls.GetButtonDown(axis) && !Input.GetKeyDown("s"))
            {

                selection++;

                if (selection >= options.Length)
                    selection = 0;
                RuntimeManager.PlayOneShot("event:/UI_Nav");

            }
            else if (UIControls.instance.controls.GetNegativeButtonDown(axis) && !Input.GetKeyDown("w"))
            {

                selection--;

       

                if (selection < 0)
                    selection = options.Length - 1;
                RuntimeManager.PlayOneShot("event:/UI_Nav");

            }
            else if (UIControls.instance.controls.GetButtonDown("Start"))
            {
                // Marks a private connect in progress. After this, Update and the Photon callbacks
                // move the mode forward.
                NetworkManager.connecting = true;
                    currentMode = mode.connectingToMaster;
                    NetworkManager.status = NetworkManager.Status.ConnectToPrivate;
                    ConnectToRegion(code.text);
            
            }

       
            Select(selection);
        }
        else
        {
            // Text priority is host connecting first, then joining a room, then reaching the
            // master server.
            if(currentMode == mode.connectingToRoom || currentMode == mode.connectingToMaster)
            {
                if(!PhotonNetwork.inRoom)
                {
                    if (connectingAsHost)
                    {
                        connectingText.text = LocalizedText.GetText(89);
                    }
                    else if (currentMode == mode.connectingToRoom)
                    {
                        connectingText.text = LocalizedText.GetText(251);
                    }
                    else if (currentMode == mode.connectingToMaster)
                    {
                        connectingText.text = LocalizedText.GetText(252);
                    }

                    // Cancel only works while NetworkManager reports a connection in progress. A
                    // host overlay also closes itself.
                    if (UIControls.instance.controls.GetButtonDown("Cancel") && NetworkManager.connecting)
                    {
                        CancelConnection();
                        if (connectingAsHost) active = false;

                    }
                }
            }
            // From the failed state, Cancel returns to the join form, or closes the panel entirely
            // for a host.
            if(currentMode == mode.connectionFailed)
            {
                if (UIControls.instance.controls.GetButtonDown("Cancel"))
                {
                    if (connectingAsHost) active = false;
                    currentMode = mode.joinOptions;
                }
            }
        }
    }

    /// <summary>
    /// Stops this object's coroutines, including JoinRoomRoutine and DisplayConnecting,
    /// disconnects, and shows the text for code. In the shown callers, 2 means a bad code length,
    /// an unknown region prefix or no matching room in time. 3 means the room is not open to
    /// friends or the matching join error. 4 means a password mismatch, and 6 means a gold room was
    /// not found. 0, 1 and 5 come from Photon failures. Any other code leaves the previous text in
    /// place.
    /// </summary>
    public void FailConnection(int code)
    {
        Debug.Log("PRINTING ERROR: " + code);
        StopAllCoroutines();
        PhotonNetwork.Disconnect();
        NetworkManager.connecting = false;
        currentMode = mode.connectionFailed;
        if (code == 0)
        {
            failedText.text = LocalizedText.GetText(235);
        }
        else if(code == 1)
        {
            failedText.text = LocalizedText.GetText(263);
        }
        else if (code == 2)
        {
            failedText.text = LocalizedText.GetText(232);
        }
        else if (code == 3)
        {
            failedText.text = LocalizedText.GetText(264);
        }
        else if (code == 4)
        {
            failedText.text = LocalizedText.GetText(233);
        }
        else if(code == 5)
        {
            failedText.text = LocalizedText.GetText(265);
        }
        else if (code == 6)
        {
            failedText.text = LocalizedText.GetText(276);
        }
    }

    /// <summary>
    /// A normal code is six characters: the first two select the region, and JoinRoomRoutine later
    /// uses the last four as the room name. For example, "XY1234" gives region prefix "XY" and room
    /// "1234". A gold-room code skips the length check and uses NetworkManager.goldRoomRegion.
    /// </summary>
    private void ConnectToRegion(string text)
    {
      
             
        bool goldRoomClosed = NetworkManager.CheckGoldRoomCode(text);
        if(text.Length != 6 && !goldRoomClosed)
        {
            FailConnection(2);
            return;
        }

        string rCode = text.Substring(0, 2);

        CloudRegionCode region = CloudRegionCode.none;
        if(goldRoomClosed)
        {
            region = NetworkManager.goldRoomRegion;
        }
        else
        {
            region = NetworkManager.GetRegionFromCode(rCode);
        }

        if (region == CloudRegionCode.none)
        {
            FailConnection(2);
            return;
        }

        // Passes Application.version as the game version, so it only meets clients that report the
        // same version.
        PhotonNetwork.ConnectToRegion(region, Application.version);

        
    }

    /// <summary>
    /// The back-out button shows whenever a connection is in progress. While the panel is active
    /// and has not failed, Photon's state moves the mode forward: being in a room means connected,
    /// and a host still connecting means connectingToRoom.
    /// </summary>
    public override void Update()
    {
        connectingBackOutButton.SetActive(NetworkManager.connecting);

        base.Update();

        if(active && currentMode != mode.connectionFailed)
        {
            PhotonNetwork.offlineMode = false;

            if(PhotonNetwork.inRoom)
            {
                currentMode = mode.connected;
            }
            else if (PhotonNetwork.connectedAndReady || PhotonNetwork.connectionState != ConnectionState.Disconnected)
            {
                if (connectingAsHost)
                {
                    currentMode = mode.connectingToRoom;
                }
                else if (PhotonNetwork.connectedAndReady && !PhotonNetwork.connecting && currentMode == mode.connectingToMaster)
                {
                    // A joiner waiting on the master server goes back to joinOptions once the
                    // client is inside the lobby or the room list has entries.
                    if(PhotonNetwork.insideLobby || PhotonNetwork.GetRoomList().Length != 0)
                        currentMode = mode.joinOptions;
                }
            }

            
        }
        // Runs after the mode changes above, so the visible group matches this frame's mode.
        UpdateVisuals();
    }

    /// <summary>
    /// Starts the room search only for a joiner whose panel is active. A host's overlay ignores
    /// lobby joins.
    /// </summary>
    public override void OnJoinedLobby()
    {
        if(active && !connectingAsHost)
        {
            StopCoroutine(JoinRoomRoutine());
            StartCoroutine(JoinRoomRoutine());
        }
    }
    /// <summary>
    /// Polls the room list every 0.1 s of real time for 6 s, about 60 checks. It looks for the last
    /// four characters of the code, or the upper-cased full code for a gold room. The
    /// DisplayPanel(false) call clears connectingAsHost and keeps the panel showing the connecting
    /// state.
    /// </summary>
    IEnumerator JoinRoomRoutine()
    {
        Debug.Log("Joining room.");
       
        NetworkManager.connecting = true;
        PhotonNetwork.offlineMode = false;

        NetworkManager.RoomToJoin = code.text;

        currentMode = mode.connectingToRoom;
        DisplayPanel(false);

        bool goldRoom = NetworkManager.CheckGoldRoomCode(code.text);

        if (code.text.Length != 6 && !goldRoom)
        {
            FailConnection(2);
            yield break;
        }

        string roomCode = string.Empty;

        if(goldRoom)
        {
            roomCode = code.text.ToUpper();
        }
        else
        {
            roomCode = code.text.Substring(2,4);
        }


        float timer = 6;

        while (timer > 0)
        {
            Debug.Log(PhotonNetwork.GetRoomList().Length);
            foreach(RoomInfo r in PhotonNetwork.GetRoomList())
            {
                if (r.Name.Equals(roomCode))
                {
                    // A matching room has to have openToFriends true. If it also has a password
                    // property, that must equal the entered text exactly.
                    if ((bool)r.CustomProperties["openToFriends"])
                    {
                        if(r.CustomProperties.ContainsKey("password"))
                        {
                            if(!((string)r.CustomProperties["password"]).Equals(password.text))
                            {
                                FailConnection(4);
                                yield break;
                            }
                        }
                        NetworkManager.connecting = false;
                        MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
                        // Automatic scene sync is turned off before joining, because OnJoinedRoom
                        // loads the scene itself.
                        PhotonNetwork.automaticallySyncScene = false;
                        PhotonNetwork.JoinRoom(roomCode);
                        yield break;
                    }
                    else
                    {
                        FailConnection(3);
                        yield break;
                    }

                }
            }

            yield return new WaitForSecondsRealtime(0.1f);
            timer -= 0.1f;
        }

        // The time ran out without a match: gold codes get failure 6 and normal codes get 2.
        if(goldRoom)
        {
            FailConnection(6);
        }
        else
        {
            FailConnection(2);
        }
    }

    /// <summary>
    /// Called with host true by other code to show the connecting overlay. It calls Start directly,
    /// so rt and fade are ready even on an instance just created from the prefab. The first step of
    /// DisplayConnecting runs during StartCoroutine, setting the mode and active before
    /// connectingAsHost is assigned.
    /// </summary>
    public static void DisplayPanel(bool host = true)
    {
        if (instance == null)
            instance = ((GameObject) Instantiate(Resources.Load("LobbyJoinMenu"))).GetComponent<JoinLobbyMenu>();

        instance.Start();
        instance.StartCoroutine("DisplayConnecting");
       
        
        instance.connectingAsHost = host;
    }

    /// <summary>
    /// Forces the connecting view and active on, then idles until a room is joined.
    /// </summary>
    IEnumerator DisplayConnecting()
    {
        currentMode = mode.connectingToRoom;
        active = true;
        while (!PhotonNetwork.inRoom)
            yield return null;
    }
    /// <summary>
    /// Stops this object's and NetworkManager's coroutines, clears the connecting flags,
    /// disconnects and leaves any lobby or room. It then returns to previousScreen and resets the
    /// mode to the join form.
    /// </summary>
    public void CancelConnection()
    {
        Debug.Log("Cancelling connection.");
        StopAllCoroutines();
        NetworkManager.instance.StopAllCoroutines();
        connectingAsHost = false;
        NetworkManager.connecting = false;
        PhotonNetwork.Disconnect();
        Debug.Log("DISCONNECTED.");
        PhotonNetwork.LeaveLobby();
        PhotonNetwork.LeaveRoom();
        MainMenuManager.instance.GoToScreen(previousScreen);
        currentMode = mode.joinOptions;
    }

    /// <summary>
    /// While a host is connecting, active is left as DisplayPanel set it instead of following the
    /// current screen.
    /// </summary>
    public override void UpdateActive()
    {
        if(!connectingAsHost)
        {
            active = MainMenuManager.currentScreen == activeScreen;
        }
    }

    /// <summary>
    /// The first element of codeAndMsg is Photon's short error code. Three specific codes map to
    /// failures 3, 1 and 5, and anything else becomes the generic failure 0.
    /// </summary>
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("CONNECTION FAILED. CODE: " + (short)codeAndMsg[0]);

        if(((short)codeAndMsg[0]).Equals((short)32764))
        {
            FailConnection(3);
            return;
        }

        if (((short)codeAndMsg[0]).Equals((short)32765)) //GAME FULL
        {
            FailConnection(1);
            return;
        }

        if (((short)codeAndMsg[0]).Equals((short)32758))
        {
            FailConnection(5);
            return;
        }

        FailConnection(0); //Can't connect
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        FailConnection(0);
    }
    /// <summary>
    /// The scene only loads when the join was expected, meaning the panel was connecting to or
    /// already in a room. Any other join is undone by disconnecting.
    /// </summary>
    public override void OnJoinedRoom()
    {
        if (currentMode == mode.connected || currentMode == mode.connectingToRoom)
        {
            if (NetworkManager.inGoldRoom)
            {
                SceneLoader.LoadGoldRoom();
                Debug.Log("Connected to GOLDROOM!!!");
            }
            else
            {
                SceneLoader.LoadOnlineLobby();
                Debug.Log("Room joined (JoinLobbyMenu).");
            }
        }
        else
        {
            NetworkManager.instance.StopAllCoroutines();
            connectingAsHost = false;
            NetworkManager.connecting = false;
            PhotonNetwork.Disconnect();
        }

            
        
    }

    /// <summary>
    /// Does not call the base version. While the panel is active, the group shown matches
    /// currentMode, and the panel slides to activePos or hiddenPos.
    /// </summary>
    protected override void UpdateVisuals()
    {
        if (active)
        {
            fade.active = true;

            joinStuff.SetActive(currentMode == mode.joinOptions);
            connectingStuff.SetActive(currentMode == mode.connectingToRoom || currentMode == mode.connectingToMaster);
            connectedStuff.SetActive(currentMode == mode.connected);
            failedStuff.SetActive(currentMode == mode.connectionFailed);
            connectedText.text = LocalizedText.GetText(218);
          
        }
        Vector3 desiredPos = !active ? hiddenPos : activePos;

        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, desiredPos, 8 * Time.unscaledDeltaTime);
    }

    public void Dismiss()
    {

    }

    public void DisplayError(string message)
    {
        errorText.text = message;
    }
}
