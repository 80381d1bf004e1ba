/*
 * Keeps one lobby panel consistent between Photon clients over two channels. The owning client
 * streams per-panel fields through OnPhotonSerializeView, while the owner and character choice
 * live in room custom properties keyed by the panel's number. Each frame, Update calls
 * UpdateProperties, which takes over the view when the room names this client as owner, mirrors
 * remote choices into the panel and its visuals, or publishes the local character. A coroutine
 * started in Start polls for panels whose assigned flag and data disagree, and unassigns any that
 * stay that way for a few seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon;

public class LobbyPanelSync : Photon.PunBehaviour {
    private LobbyPanel panel;
    public int onlineWins;
    public bool santiUnlocked;
    public int id;
    string MPname;
    bool reSync;

    public bool droppedIn;

    public int owner;
    public int character;
    public byte team;

    void Awake() {
        panel = this.GetComponent<LobbyPanel>();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Only the owner writes. The nine SendNext calls must stay in the same order and types as
        // the ReceiveNext calls below, or every later value is misread.
        if (stream.isWriting && photonView.isMine)
        {
            stream.SendNext(reSync);

            stream.SendNext(panel.playerID);
            stream.SendNext(panel.MPName);
            stream.SendNext(onlineWins);
            stream.SendNext(panel.santiUnlocked);
            // True only when the panel has data with a player set. Receivers store this value as
            // droppedIn.
            stream.SendNext(panel.data && panel.data.player);
            stream.SendNext(panel.botMode);
            stream.SendNext(panel.botDifficulty);
            stream.SendNext(team);

            // reSync goes out on one serialization only, then resets until the next ReSync RPC.
            if (reSync)
            {
                reSync = false;
            }
        }
        else if (!photonView.isMine)
        {
            // The flag is read here only to keep the stream position aligned. Its value is not
            // used further in this method.
            bool swap = (bool)stream.ReceiveNext();

            id = (int)stream.ReceiveNext();
            MPname = (string)stream.ReceiveNext();
            onlineWins = (int)stream.ReceiveNext();
            santiUnlocked = (bool)stream.ReceiveNext();
            droppedIn = (bool)stream.ReceiveNext();
            panel.botMode = (bool)stream.ReceiveNext();
            panel.botDifficulty = (int)stream.ReceiveNext();
            team = (byte)stream.ReceiveNext();

            // Copies the streamed unlock state onto the panel so remote visuals pick it up.
            panel.santiUnlocked = santiUnlocked;
        }
        
    }

    void Start() {
        StartCoroutine(LobbyFailSafe());
    }


    /// <summary>
    /// Room property keys are per panel number, e.g. panel 2 uses "panelChar_2" and "panelOwner_2".
    /// </summary>
    public string networkedCharString { get { return "panelChar_" + panel.num; } }
    public string networkedOwnerString { get { return "panelOwner_" + panel.num; } }

    public int GetNetworkedOwner()
    {
        // Returns -1 when not in a room or when the key has never been set.
        if (PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsKey(networkedOwnerString))
        {
            return (int)PhotonNetwork.room.CustomProperties[networkedOwnerString];
        } else
        {
            return -1;
        }
    }

    public int GetNetworkedChar()
    {
        if (PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsKey(networkedCharString))
        {
            object value = PhotonNetwork.room.CustomProperties[networkedCharString];
            // A value counts only if it is an int inside the characters range. For example, with 6
            // characters, 5 is returned but 6 or -1 gives -1.
            if (value is int)
            {
                int charIndex = (int)value;
                if (charIndex >= 0 && charIndex < GameManager.instance.characters.Count())
                {
                    return charIndex;
                }
            }
            return -1;
        }
        else
        {
            return -1;
        }
    }

    void Update() {
        if (NetworkManager.Online()) {
            UpdateProperties();
            if (photonView.isMine) {
                if (panel.assigned && !panel.data) {
                    panel.Unassign(true);
                }
                // The local unlock state comes from whether the character at index 4 is locked.
                panel.santiUnlocked = !GameManager.instance.characters[4].IsLocked();
                if (panel.data) {
                    team = (byte)panel.data.team;
                }
            } else {
                if (LobbyManager.instance.active) {
                    panel.MPName = MPname != null ? MPname : "";
                    // Character 5 replaces whatever streamed name arrived.
                    if (panel.charNum == 5) {
                        panel.MPName = "-Lord of the Tread-";
                    }
                }
                // An id of 0 means no stream has arrived yet, so the panel keeps its current
                // playerID.
                if (id != 0) {
                    panel.playerID = id;
                }
            }
        }
        if (panel.data) {
            // Local or offline panels take wins from their data. Remote panels keep the streamed
            // value.
            if (photonView.isMine || !NetworkManager.Online()) {
                onlineWins = panel.data.wins;
            }
        }
    }

    public void SetOwner(int owner)
    {
        if (PhotonNetwork.inRoom && (int)PhotonNetwork.room.CustomProperties[networkedOwnerString] != owner)
        {
            // The second table is Photon's expected-properties check: the write applies only while
            // the stored owner is still -1. If two clients claim a free panel, only the first
            // claim lands.
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { networkedOwnerString, owner } }, new ExitGames.Client.Photon.Hashtable() { { networkedOwnerString, -1 } }, false);
        }
    }
    public void SetCharacter(int character)
    {
        if (PhotonNetwork.inRoom && (int)PhotonNetwork.room.CustomProperties[networkedCharString] != character)
        {
            Debug.Log("UPDATING CHARACTER TO " + character);
            // No expected value is passed, so this overwrites any stored character.
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { networkedCharString, character } }, null, false);
        }
    }



    void UpdateProperties()
    {
        // The room says this client owns the panel, but the view belongs to someone else, so this
        // client takes over the view.
        if (panel.manager.active && !photonView.isMine && GetNetworkedOwner() == PhotonNetwork.player.ID)
        {
            Debug.Log("STEALING PANEL");
            photonView.TransferOwnership(PhotonNetwork.player);
            panel.playerID = PhotonNetwork.player.ID;
        } else if (panel.manager.active && !photonView.isMine && panel.playerID != PhotonNetwork.player.ID)
        {
            panel.assigned = (GetNetworkedOwner() != -1 && GetNetworkedChar() != -1);
            panel.charNum = GetNetworkedChar();
            UpdateVisuals();
        } else if (panel.manager.active && photonView.isMine && GetNetworkedOwner() == PhotonNetwork.player.ID)
        {
            if (panel.data && panel.data.character)
            {
                panel.charNum = panel.data.character.characterID;
                panel.assigned = true;
            }
            SetCharacter(panel.charNum);
        }

        // Cached every frame from the room so other code can read the current values.
        owner = GetNetworkedOwner();
        character = GetNetworkedChar();
    }

    void UpdateVisuals()
    {
        if (panel.charNum != -1)
        {
            // Defaults come from the selected character. With teams active, the team captain's
            // palette and the team color replace them. A failure there is logged and the defaults
            // stay.
            Palette p = GameManager.instance.characters[panel.charNum].GetPalette(santiUnlocked);
            Color col = GameManager.instance.characters[panel.charNum].GetColor(santiUnlocked);

            if (ModManager.TeamsActive())
            {
                try
                {
                    PlayerData captain = GameManager.instance.teams.GetCaptain(team);
                    if (captain)
                    {
                        p = GameManager.instance.teams.GetCaptain(team).character.GetPalette(false);
                        col = GameManager.instance.teams.GetColor(team);
                    }
                }
                catch { Debug.Log("Failed to set team color!"); }
            }
            
            panel.hull.color = col;
            panel.background.color = p.baseColor;
            panel.camoMid.color = p.midColor;
            panel.camoTop.color = p.topColor;

            Sprite portrait = GameManager.instance.characters[panel.charNum].GetPortrait(santiUnlocked);
            panel.portrait.sprite = portrait;
            panel.portraitShadow.sprite = portrait;
            panel.portrait2.sprite = portrait;
            panel.portraitShadow2.sprite = portrait;
        }
    }

    public override void OnOwnershipTransfered(object[] viewAndPlayers)
    {
        PhotonView view = (PhotonView) viewAndPlayers[0];
        if (view == photonView)
        {
            // Ownership arrived at this client while the streamed id names another player. Without
            // local data, the panel is released.
            if (viewAndPlayers[1] == PhotonNetwork.player && id != PhotonNetwork.player.ID)
            {
                if (!panel.data)
                    panel.Unassign(true);
            }
        }
    }

    public void UnassignSync()
    {
        if (PhotonNetwork.inRoom)
        {
            // Clears owner and character in one call, so other clients see both reset together.
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { networkedOwnerString, -1 }, { networkedCharString, -1 } }, null, false);
        }
    }

    public int wins { get { return onlineWins; } }

    /// <summary>
    /// Only the owner acts on this RPC. Its flag then goes out in the next serialization.
    /// </summary>
    [PunRPC]
    public void ReSync()
    {
        if (photonView.isMine)
        {
            reSync = true;
        }
    }

    void OnDestroy()
    {
        // Limited to the owner, since the owner is the one whose buffered RPCs are removed.
        if (NetworkManager.Online() && photonView.isMine)
        {
            //This clears any RPC that this player calls, that would otherwise throw a null ref exception on all other clients
            PhotonNetwork.RemoveRPCs(photonView);
        }
    }

    IEnumerator LobbyFailSafe()
    {
        while (true)
        {
            // First check: the panel is assigned but has no data. The condition must still hold
            // after 3 real-time seconds before the panel is unassigned.
            if (GameManager.InOnlineLobby() && MainMenuManager.currentScreen == MainMenuManager.Screens.lobby && LobbyManager.instance.active && panel.mine && panel.assigned && !panel.data)
            {
                yield return new WaitForSecondsRealtime(3f);
                if (GameManager.InOnlineLobby() && MainMenuManager.currentScreen == MainMenuManager.Screens.lobby && LobbyManager.instance.active && panel.mine && panel.assigned && !panel.data)
                {
                    Debug.Log("PANEL UNASSIGNED VIA FAILSAFE.");
                    panel.Unassign(true);
                }
            } else if (GameManager.InOnlineLobby() &&MainMenuManager.currentScreen == MainMenuManager.Screens.lobby && LobbyManager.instance.active && panel.mine && panel.data && !panel.assigned)
            {
                Debug.Log("failsafe 2 activated.");
                yield return new WaitForSecondsRealtime(2f);
                if (GameManager.InOnlineLobby() &&MainMenuManager.currentScreen == MainMenuManager.Screens.lobby && LobbyManager.instance.active && panel.mine && panel.data && !panel.assigned)
                {
                    Debug.Log("PANEL DATA DELETED VIA FAILSAFE 2.");
                    panel.Unassign(true);
                }
            }
            // Polls every 0.2 real-time seconds. The real-time waits are unaffected by timeScale.
            yield return new WaitForSecondsRealtime(0.2f);
        }
    }
}
