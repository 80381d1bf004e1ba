/*
 * Keeps one networked object per Photon player that carries that player's lobby details (scene,
 * country, ping, party flags, name, per-player lobby statuses and character IDs, gold room wins)
 * to everyone else in the room. Only the owning instance fills these fields, in Update and in a
 * coroutine that rebuilds the status and character arrays. OnPhotonSerializeView then streams them
 * in a fixed order that receivers read back in the same order. Any copy destroys itself when its
 * owner leaves, when the connection drops, or when its playerID is no longer in the room's player
 * list. Static helpers look a client up by owner ID or by game object.
 */
using ExitGames.Client.Photon.LoadBalancing;
using Facepunch.Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetworkedClient : Photon.PunBehaviour
{
    public string currentScene;
    public float ping;
    public string country = string.Empty;

    public bool inMasterParty;
    public bool partyLeader;
    public bool wantsToReturn;
    public bool spectator;

    public int playerID;

    public int goldRoomWins;

    /// <summary>
    /// One byte per human player owned by this client, holding a LobbyStatus value; characters is
    /// parallel to it and holds character IDs.
    /// </summary>
    public byte[] statuses;
    public byte[] characters;

    public string steamName;

    public bool playersReset;
    #region Boring Stuff

    /// <summary>
    /// Values are sent as single bytes inside statuses and characters, so their order is part of
    /// what is sent over the network.
    /// </summary>
    public enum LobbyStatus { Null, Connected, PickingPlayer, Ready, PickingMods, PickingMap, Searching, Disconnected }
    #endregion


    void Awake()
    {
        // The object survives scene loads, so one client object lasts across lobby and match
        // scenes.
        DontDestroyOnLoad(gameObject);

        if (photonView.isMine)
        {
            // The cast assumes the current room exists and has an openToFriends custom property.
            inMasterParty = !NetworkManager.searching && (bool)PhotonNetwork.room.CustomProperties["openToFriends"] && NetworkManager.currentMode == NetworkManager.Mode.Matchmaking;

            spectator = NetworkManager.isSpectator;

            // Leader only if no other clients were gathered yet when this one woke.
            partyLeader = inMasterParty && NetworkManager.clientList.Count == 0;

            steamName = string.Empty;
            // Falls back to the GameSparksManager name when Steam is inactive or invalid, and also
            // when the Steam lookup throws.
            try
            {
                if (SteamManager.steamActive && Facepunch.Steamworks.Client.Instance.IsValid)
                {
                    steamName = Facepunch.Steamworks.Client.Instance.Username;
                }
                else
                {
                    Debug.Log("Steam inactive. Setting name...");
                    steamName = GameSparksManager.GetName();
                }
            }
            catch (Exception)
            {
                steamName = GameSparksManager.GetName();
            }
        }
    }

    void OnLevelWasLoaded(int level)
    {
        // Resets wantsToReturn on every scene load.
        wantsToReturn = false;
    }

    void OnEnable()
    {
        Debug.Log("Client created.");
    }

    void OnDestroy()
    {
        if (NetworkManager.Online() && photonView.isMine)
        {
            // Only the owner clears this view's buffered RPCs, and only while online.
            PhotonNetwork.RemoveRPCs(photonView);
        }


        NetworkManager.clientList.Remove(this);
        Debug.Log("Client Destroyed.");
    }

    void Start()
    {
        NetworkManager.GatherClients();

        // playerID stays 0 until Start runs, and isIllegal treats 0 as valid so new objects are
        // not destroyed early.
        playerID = photonView.ownerId;

        if (photonView.isMine)
        {
            // Only the owner runs the refresh loop; remote copies get their arrays from the
            // stream.
            StartCoroutine(UpdateLobbyInfo());
        }
    }

    void Update()
    {
        if (NetworkManager.Online())
        {
            if (photonView.isMine)
            {
                currentScene = SceneManager.GetActiveScene().name;
                // GetPing returns milliseconds, so 80 becomes 0.08 seconds.
                ping = PhotonNetwork.GetPing() * .001f;
                country = GameSparksManager.instance.country;
                goldRoomWins = GameSparksManager.instance.goldWins;
            }
        }
        else
        {
            currentScene = SceneManager.GetActiveScene().name;
        }

        // Runs on every copy, owned or remote.
        if (isIllegal || PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Destroy(gameObject);
        }
    }

    IEnumerator UpdateLobbyInfo()
    {
        while (true)
        {
            // Refreshes every 0.1s while a lobby is active and every 0.5s otherwise.
            if (GameManager.LobbyActive())
            {
                UpdatePlayerInfo();
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                UpdatePlayerInfo();


                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    // Only the room's master may kick; a call from another client is ignored.
    [PunRPC]
    public void Kick(PhotonMessageInfo info)
    {
        // photonView.isMine makes only the targeted player's own instance react to the call.
        if (photonView.isMine && info.sender.IsMasterClient)
        {
            GUIManager.instance.error.GTFO(7, true);
        }
    }

    [PunRPC]
    public void KickFromGoldRoom(PhotonMessageInfo info)
    {
        // Same check as Kick, but it also needs the local player to be in the gold room.
        if (photonView.isMine && info.sender.IsMasterClient && NetworkManager.inGoldRoom)
        {
            GUIManager.instance.error.GTFO(5, true);
        }
    }

    /// <summary>
    /// The SendNext order must match the ReceiveNext order exactly. Ping is written as raw
    /// milliseconds, not the scaled field.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting && photonView.isMine)
        {
            stream.SendNext(currentScene);
            stream.SendNext(country);
            stream.SendNext(inMasterParty);
            stream.SendNext(partyLeader);
            stream.SendNext(spectator);
            stream.SendNext(wantsToReturn);
            stream.SendNext(PhotonNetwork.GetPing());
            stream.SendNext(steamName);

            stream.SendNext(statuses);
            stream.SendNext(characters);

            stream.SendNext(goldRoomWins);

        }
        else if (!photonView.isMine)
        {
            currentScene = (string)stream.ReceiveNext();
            country = (string)stream.ReceiveNext();
            inMasterParty = (bool)stream.ReceiveNext();
            partyLeader = (bool)stream.ReceiveNext();
            spectator = (bool)stream.ReceiveNext();
            wantsToReturn = (bool)stream.ReceiveNext();
            // A received 120 becomes 0.12 seconds, matching the owner's local scaling.
            ping = (int)stream.ReceiveNext() * .001f;
            steamName = (string)stream.ReceiveNext();

            statuses = (byte[])stream.ReceiveNext();
            characters = (byte[])stream.ReceiveNext();

            goldRoomWins = (int)stream.ReceiveNext();
        }

    }



    /// <summary>
    /// Linear scan over objects tagged Client. It returns the first one whose owner matches, or
    /// null. Every tagged object is assumed to carry a NetworkedClient.
    /// </summary>
    public static NetworkedClient GetClientByID(int IDToFind)
    {

        foreach (GameObject cObj in GameObject.FindGameObjectsWithTag("Client"))
        {
            NetworkedClient c = cObj.GetComponent<NetworkedClient>();
            if (c.photonView.ownerId == IDToFind)
            {
                return c;
            }
        }

        return null;
    }

    public static NetworkedClient GetClientByObject(GameObject obj)
    {
        // Returns null when the object has no PhotonView, otherwise looks the client up by that
        // view's owner.
        PhotonView view = obj.GetPhotonView();
        if (view == null)
        {
            return null;
        }

        return GetClientByID(view.ownerId);
    }

    /// <summary>
    /// The steps run in order: drop the other players, leave the room, wait until out of it, join
    /// the lobby, wait until connected and ready, then join or create the named room and load the
    /// online lobby scene.
    /// </summary>
    IEnumerator NewLobbyRoutine(string roomName)
    {   
        Debug.Log("Leaving to start new room called " + roomName);

        NetworkManager.DropOutNonLocalPlayers();

        PhotonNetwork.LeaveRoom(true);

        Debug.Log("Leaving room.");


        while (PhotonNetwork.inRoom)
        {
            yield return null;
        }

        Debug.Log("Room left.");


        PhotonNetwork.JoinLobby();

        while (!PhotonNetwork.connectedAndReady)
        {
            Debug.Log("Waiting to join lobby...");

            yield return null;
        }

        Debug.Log("Joined lobby.");


        PhotonNetwork.JoinOrCreateRoom(roomName, NetworkManager.roomOptions, null);

        SceneLoader.LoadOnlineLobby();
    }

    public static void SpawnClient()
    {
        // Gathers first so an existing locally owned client is found. In that case nothing is
        // spawned, which keeps one owned client per player.
        NetworkManager.GatherClients();

        foreach (NetworkedClient client in NetworkManager.clientList)
        {
            if (client.photonView.isMine)
            {
                return;
            }
        }


        NetworkedClient newClient = PhotonNetwork.Instantiate("NetworkedClient", Vector3.zero, Quaternion.identity, 0).GetComponent<NetworkedClient>();

        NetworkManager.GatherClients();
    }

    /// <summary>
    /// Each copy checks the leaving player against its own playerID, so only the leaver's object is
    /// destroyed.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (otherPlayer.ID == playerID)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Keeps active players owned by the same Photon owner as this view. Null entries are skipped,
    /// and bots are left out unless includeBots is set.
    /// </summary>
    private List<PlayerData> GetPlayerData(bool includeBots = false)
    {
        List<PlayerData> data = new List<PlayerData>();

        foreach (var item in GameManager.instance.activePlayers)
        {
            if (item != null)
            {
                if (item.photonView.ownerId == photonView.ownerId)
                {
                    if (!item.bot || includeBots)
                    {
                        data.Add(item);
                    }
                }

            }

        }



        return data;
    }

    private void UpdatePlayerInfo()
    {
        List<PlayerData> playerData = GetPlayerData();

        // With no owned players, the arrays are set to one-element arrays of Connected and Null,
        // so receivers still get arrays that are not empty.
        if (playerData.Count == 0)
        {
            statuses = new byte[1] { (byte)LobbyStatus.Connected };
            characters = new byte[1] { (byte)LobbyStatus.Null };
        }
        else
        {
            statuses = new byte[playerData.Count];
            characters = new byte[playerData.Count];

            for (int i = 0; i < playerData.Count; i++)
            {
                // Only the first entry of the master client's list counts as the master.
                bool master = PhotonNetwork.isMasterClient && i == 0;

                statuses[i] = (byte)GetStatus(playerData[i], master);


                // A player with no character keeps the array default of 0, which is
                // LobbyStatus.Null's byte.
                if (playerData[i].character != null)
                {
                    characters[i] = (byte)playerData[i].character.characterID;
                }
            }
        }

        UpdateOnlineNames();
    }

    /// <summary>
    /// Updates the names of all players owned by this client.
    /// </summary>
    private void UpdateOnlineNames()
    {
        // Bots are included here so their names are set too. count numbers only human players:
        // with steamName "X" and three humans, the names become "X", "X (1)" and "X (2)", while
        // bots take their character's name.
        List<PlayerData> data = GetPlayerData(true);

        int count = 0;


        for (int i = 0; i < data.Count; i++)
        {
            string newName = string.Empty ;
            
            // An empty or null steamName blanks every name, bots included.
            if (steamName == null || steamName.Equals(string.Empty))
            {
                newName = string.Empty;
            }
            else if (data[i].bot)
            {
                newName = data[i].character.characterName;
            }
            else
            {
                newName = steamName;

                if (count > 0)
                {
                    newName += " (" + count + ")";
                }

                count++;
            }

             data[i].playerName = newName;

        }

    }

    /// <summary>
    /// Checks run in a fixed order. Outside a lobby the result is Null. The master's first player
    /// can then get a picking or searching state. Otherwise the panel and player fields decide
    /// between Connected, PickingPlayer and Ready.
    /// </summary>
    private LobbyStatus GetStatus(PlayerData d, bool master)
    {
        //not in a menu
        if (!GameManager.LobbyActive())
        {
            return LobbyStatus.Null;
        }


        //master client picking things
        if (PhotonNetwork.isMasterClient)
        {
            if (master)
            {
                // An open map selector means Searching in matchmaking mode and PickingMap in any
                // other mode. If neither the map selector nor the mutators screen is open, the
                // master falls through to the checks below.
                if (MapSelector.instance.active)
                {
                    if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking)
                    {
                        return LobbyStatus.Searching;
                    }
                    else
                    {
                        return LobbyStatus.PickingMap;
                    }
                }
                else if (MainMenuManager.currentScreen == MainMenuManager.Screens.mutators)
                {
                    return LobbyStatus.PickingMods;
                }
            }
        }

        //they're picking their character

        if (d.panel == null)
        {
            return LobbyStatus.Connected;
        }

        if (d.player == null)
        {
            return LobbyStatus.PickingPlayer;
        }

        return LobbyStatus.Ready;

    }
    
    public override void OnOwnershipTransfered(object[] viewAndPlayers)
    {
        // If this view has just been transferred to the local player, it is removed across the
        // network.
        if ((PhotonView)viewAndPlayers[0] == photonView && viewAndPlayers[1] == PhotonNetwork.player)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    public override void OnDisconnectedFromPhoton()
    {
        // The owner removes the object from all clients, while a non-owner only destroys its own
        // local copy.
        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    IEnumerator LobbyFailSafe()
    {
        // Checks every 0.2s of real time. An illegal client gets 1.5s of grace and is destroyed
        // only if it is still illegal after that.
        while (true)
        {
            if (isIllegal)
            {
                yield return new WaitForSecondsRealtime(1.5f);

                //if still illegal after 1.5s, destory
                if (isIllegal)
                {
                    Debug.Log("FAKE CLIENT DELETED VIA FAILSAFE.");
                    Destroy(gameObject);
                }
            }

            yield return new WaitForSecondsRealtime(.2f);
        }
    }

    /// <summary>
    /// True when playerID is set and no player in the room's player list has that ID.
    /// </summary>
    bool isIllegal
    {
        get
        {
            if (playerID == 0) // to handle any server's first-frame weirdness
            {
                return false;
            }

            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                if (player.ID == playerID)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
