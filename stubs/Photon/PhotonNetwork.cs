// Stand-in for PUN classic's PhotonNetwork: one client of an in-process game server (no sockets); operations answer on the next engine frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Imitates PUN classic's static networking API against an in-process server. Public calls check
/// the client state at once, then queue their work through PunServer.Enqueue for a later engine
/// frame. Each queued step compares a saved generation number, so a later connect or disconnect
/// voids it. Results reach scripts as Unity messages sent through PunServer.SendMonoMessage.
/// Offline mode keeps its own single-player room and answers without queuing.
/// </summary>
public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }
public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }
public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }
public enum DisconnectCause { ExceptionOnConnect, Exception, DisconnectByServerTimeout, DisconnectByClientTimeout, DisconnectByServerLogic, DisconnectByServerUserLimit, InternalReceiveException }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class Region
{
    public CloudRegionCode Code;
    public int Ping;
}

public class NetworkingPeer
{
    /// <summary>Regions of the server with their ping; filled by ConnectToBestCloudServer.</summary>
    public List<Region> AvailableRegions { get; internal set; }
}

public static class SceneManagerHelper
{
    public static string ActiveSceneName => SceneManager.GetActiveScene().name;
}

/// <summary>The hidden object that pumps the in-process server each frame (PUN's own name for its pump).</summary>
public class PhotonHandler : UnityEngine.MonoBehaviour
{
    /// <summary>The region ConnectToBestCloudServer uses; none makes it ping and remember the best one.</summary>
    public static CloudRegionCode BestRegionCodeInPreferences { get; set; } = CloudRegionCode.none;

    void Update() => PunServer.Pump();

    // With automaticallySyncScene, the master's loaded scene becomes the room's scene (the others load it).
    void OnLevelWasLoaded(int level) => PhotonNetwork.SetLevelInPropsIfSynced();
}

public static class PhotonNetwork
{
    internal const int MAX_VIEW_IDS = 1000;
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    public static bool autoJoinLobby = true;
    public static bool autoCleanUpPlayerObjects = true;
    // As in PUN, turning it on in a room loads the room's scene when this client is elsewhere.
    public static bool automaticallySyncScene { get => syncScene; set { syncScene = value; LoadLevelIfSynced(); } }
    static bool syncScene;
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    internal static ClientState state = ClientState.PeerCreated;
    internal static bool initialConnect, inLobby, isOffline;
    internal static int generation;
    internal static CloudRegionCode region = CloudRegionCode.none;
    internal static Room currentRoom, offlineRoom;
    internal static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, "");

    static PhotonNetwork() => PunServer.Touch();

    // ---- state ----
    public static bool offlineMode
    {
        get => isOffline;
        set
        {
            if (value == isOffline) return;
            if (value && connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            if (state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.Disconnecting) BeginDisconnect();
            isOffline = value;
            if (value)
            {
                localPlayer.actorId = -1;
                PunServer.SendMonoMessage("OnConnectedToMaster");
            }
            else
            {
                LeaveOfflineRoom();
            }
        }
    }

    public static bool connected
    {
        get
        {
            if (isOffline) return true;
            return !initialConnect && state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.Disconnecting;
        }
    }
    public static bool connecting => initialConnect && !isOffline;
    public static bool connectedAndReady
    {
        get
        {
            if (!connected) return false;
            if (isOffline) return true;
            switch (state)
            {
                case ClientState.ConnectingToMasterserver:
                case ClientState.Joining:
                case ClientState.Leaving:
                    return false;
            }
            return true;
        }
    }
    public static ConnectionState connectionState
    {
        get
        {
            if (isOffline) return ConnectionState.Connected;
            switch (state)
            {
                case ClientState.PeerCreated:
                case ClientState.Disconnected: return ConnectionState.Disconnected;
                case ClientState.ConnectingToMasterserver: return ConnectionState.Connecting;
                case ClientState.Disconnecting: return ConnectionState.Disconnecting;
                default: return ConnectionState.Connected;
            }
        }
    }
    public static ClientState connectionStateDetailed => isOffline ? (offlineRoom != null ? ClientState.Joined : ClientState.ConnectedToMaster) : state;
    public static bool insideLobby => !isOffline && inLobby;
    public static bool inRoom => connectionStateDetailed == ClientState.Joined;
    public static Room room => isOffline ? offlineRoom : currentRoom;
    public static PhotonPlayer player => localPlayer;
    public static PhotonPlayer masterClient
    {
        get
        {
            if (isOffline) return localPlayer;
            return currentRoom?.FindPlayer(currentRoom.masterClientId);
        }
    }
    public static bool isMasterClient => isOffline || (currentRoom != null && currentRoom.masterClientId == localPlayer.ID && currentRoom.players.Contains(localPlayer));
    public static PhotonPlayer[] playerList
    {
        get
        {
            Room r = room;
            if (r == null || !r.players.Contains(localPlayer)) return new[] { localPlayer };
            return r.players.OrderBy(p => p.ID).ToArray();
        }
    }
    public static CloudRegionCode CloudRegion => !isOffline && connected ? region : CloudRegionCode.none;

    public static int GetPing() => !isOffline && connected ? PunServer.PingOf(region) : 0;

    public static RoomInfo[] GetRoomList()
    {
        if (isOffline || !inLobby) return new RoomInfo[0];
        return PunServer.rooms.Where(r => r.region == region && r.isVisible && !r.removed).Select(r => r.ListedCopy()).ToArray();
    }

    // ---- connection ----
    public static bool ConnectToRegion(CloudRegionCode regionCode, string gameVersion)
    {
        // The gameVersion argument is ignored here and in ConnectToBestCloudServer, so clients of
        // any version meet, whereas PUN keeps players with different game versions apart.
        if (!CanConnect("ConnectToRegion")) return false;
        if (regionCode == CloudRegionCode.none) { Debug.LogError("ConnectToRegion() failed: no region given."); return false; }
        StartConnect(regionCode);
        return true;
    }

    public static bool ConnectToBestCloudServer(string gameVersion)
    {
        if (!CanConnect("ConnectToBestCloudServer")) return false;
        networkingPeer.AvailableRegions = PunServer.AllRegions.Select(c => new Region { Code = c, Ping = PunServer.PingOf(c) }).ToList();
        CloudRegionCode best = PhotonHandler.BestRegionCodeInPreferences;
        if (best == CloudRegionCode.none)
        {
            best = networkingPeer.AvailableRegions.OrderBy(r => r.Ping).First().Code;
            PhotonHandler.BestRegionCodeInPreferences = best;
        }
        StartConnect(best);
        return true;
    }

    public static void OverrideBestCloudServer(CloudRegionCode regionCode) => PhotonHandler.BestRegionCodeInPreferences = regionCode;

    public static void Disconnect()
    {
        if (isOffline)
        {
            isOffline = false;
            LeaveOfflineRoom();
            state = ClientState.Disconnected;
            PunServer.SendMonoMessage("OnDisconnectedFromPhoton");
            return;
        }
        if (state == ClientState.PeerCreated || state == ClientState.Disconnected || state == ClientState.Disconnecting) return;
        BeginDisconnect();
    }

    public static bool JoinLobby()
    {
        if (isOffline || !connected || !OnMaster) return false;
        int gen = generation;
        PunServer.Enqueue(() =>
        {
            if (gen != generation || !OnMaster) return;
            inLobby = true;
            state = ClientState.JoinedLobby;
            PunServer.SendMonoMessage("OnJoinedLobby");
        });
        return true;
    }

    public static bool LeaveLobby()
    {
        if (!connected || !inLobby) return false;
        int gen = generation;
        PunServer.Enqueue(() =>
        {
            if (gen != generation || !inLobby) return;
            inLobby = false;
            if (state == ClientState.JoinedLobby) state = ClientState.ConnectedToMaster;
            PunServer.SendMonoMessage("OnLeftLobby");
        });
        return true;
    }

    // ---- rooms ----
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (isOffline)
        {
            if (offlineRoom != null) { Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another."); return false; }
            EnterOfflineRoom(roomName, roomOptions, true);
            return true;
        }
        if (!OnMaster) { Debug.LogError("CreateRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster."); return false; }
        string roomName2 = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        // The typedLobby argument is ignored here and in JoinOrCreateRoom, and GetRoomList shows
        // every visible room of the region, whereas PUN lists rooms per lobby.
        var newRoom = new Room(roomName2, roomOptions, region) { autoCleanUp = autoCleanUpPlayerObjects };
        BeginJoining(() =>
        {
            if (PunServer.FindRoom(roomName2, region) != null) { FailJoin("OnPhotonCreateRoomFailed", ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."); return; }
            PunServer.rooms.Add(newRoom);
            EnterRoom(newRoom, true, null);
        });
        return true;
    }

    public static bool JoinRoom(string roomName) => JoinRoom(roomName, null);

    public static bool JoinRoom(string roomName, string[] expectedUsers)
    {
        if (isOffline)
        {
            if (offlineRoom != null) { Debug.LogError("JoinRoom failed. In offline mode you still have to leave a room to enter another."); return false; }
            EnterOfflineRoom(roomName, null, true);
            return true;
        }
        if (!OnMaster) { Debug.LogError("JoinRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster."); return false; }
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?"); return false; }
        BeginJoining(() => TryJoin(PunServer.FindRoom(roomName, region), expectedUsers));
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (isOffline)
        {
            if (offlineRoom != null) { Debug.LogError("JoinOrCreateRoom failed. In offline mode you still have to leave a room to enter another."); return false; }
            EnterOfflineRoom(roomName, roomOptions, true);
            return true;
        }
        if (!OnMaster) { Debug.LogError("JoinOrCreateRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster."); return false; }
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinOrCreateRoom failed. A roomname is required. If you don't know one, how will you join?"); return false; }
        var newRoom = new Room(roomName, roomOptions, region) { autoCleanUp = autoCleanUpPlayerObjects };
        BeginJoining(() =>
        {
            Room existing = PunServer.FindRoom(roomName, region);
            if (existing != null) { TryJoin(existing, null); return; }
            PunServer.rooms.Add(newRoom);
            EnterRoom(newRoom, true, null);
        });
        return true;
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        // The becomeInactive argument is ignored and the player is removed outright, unlike PUN,
        // where it can keep an inactive slot in rooms that have a player time to live.
        if (isOffline)
        {
            if (offlineRoom == null) { Debug.LogWarning("PhotonNetwork.offlineMode is on but there is no room to leave."); return false; }
            LeaveOfflineRoom();
            PunServer.SendMonoMessage("OnLeftRoom");
            return true;
        }
        if (currentRoom == null || state != ClientState.Joined)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionStateDetailed);
            return false;
        }
        state = ClientState.Leaving;
        int gen = generation;
        PunServer.Enqueue(() =>
        {
            if (gen != generation) return;
            LeaveCurrentRoom();
            state = ClientState.ConnectedToMaster;
            PunServer.SendMonoMessage("OnLeftRoom");
            if (autoJoinLobby) JoinLobby();
            else PunServer.SendMonoMessage("OnConnectedToMaster");
        });
        return true;
    }

    public static void SetInterestGroups(byte group, bool enabled)
    {
        if (enabled) PunServer.interestGroups.Add(group); else PunServer.interestGroups.Remove(group);
    }

    // ---- objects ----
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) => Instantiate(prefabName, position, rotation, group, null);

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        Room r = room;
        if (!connected || !inRoom || r == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
            return null;
        }
        GameObject prefab = PunServer.LoadPrefab(prefabName);
        if (prefab == null) return null;
        int views = prefab.GetComponentsInChildren<PhotonView>(true).Length;
        if (views == 0)
        {
            Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
            return null;
        }
        var ev = new PunServer.CachedInstantiate
        {
            senderId = localPlayer.ID, prefabName = prefabName, position = position, rotation = rotation, group = group, data = data,
            viewIds = Enumerable.Range(0, views).Select(_ => PunServer.AllocateViewID(localPlayer.ID)).ToArray(),
        };
        if (!r.offline) r.cache.Add(ev);
        return PunServer.Spawn(ev, r);
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView != null) Destroy(targetView.gameObject);
        else Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        PhotonView[] views = targetGo.GetComponentsInChildren<PhotonView>(true);
        PhotonView first = views.FirstOrDefault();
        bool networked = inRoom && !isOffline;
        if (networked && first != null && !first.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + first);
            return;
        }
        Room r = room;
        if (r != null)
        {
            var ids = new HashSet<int>(views.Select(v => v.viewID));
            r.cache.RemoveAll(e => (e is PunServer.CachedInstantiate ci && ReferenceEquals(ci.instance, targetGo)) || (e is PunServer.CachedRpc rpc && ids.Contains(rpc.viewId)));
        }
        PunServer.instantiated.Remove(targetGo);
        UnityEngine.Object.Destroy(targetGo);
    }

    public static int AllocateViewID() => PunServer.AllocateViewID(localPlayer.ID);

    // ---- RPC buffer and events ----
    public static void RemoveRPCs(PhotonView targetPhotonView)
    {
        if (!VerifyCanUseNetwork() || targetPhotonView == null) return;
        if (!targetPhotonView.isMine && !isMasterClient)
        {
            Debug.LogError("Cannot remove cached RPCs on a PhotonView thats not ours! " + targetPhotonView.owner);
            return;
        }
        int id = targetPhotonView.viewID;
        room?.cache.RemoveAll(e => e is PunServer.CachedRpc rpc && rpc.viewId == id);
    }

    public static void RemoveRPCs(PhotonPlayer targetPlayer)
    {
        if (!VerifyCanUseNetwork() || targetPlayer == null) return;
        if (!targetPlayer.isLocal && !isMasterClient) { Debug.LogError("Error; Only the MasterClient can call RemoveRPCs for other players."); return; }
        int id = targetPlayer.ID;
        room?.cache.RemoveAll(e => e is PunServer.CachedRpc rpc && rpc.senderId == id);
    }

    public static void RemoveRPCsInGroup(int targetGroup)
    {
        if (!VerifyCanUseNetwork()) return;
        foreach (PhotonView view in PunServer.LiveViews().Where(v => v.group == targetGroup).ToList())
            if (view.isMine || isMasterClient) RemoveRPCs(view);
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom || eventCode >= 200)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        if (isOffline) return false;
        options = options ?? RaiseEventOptions.Default;
        // Only this client's own copy is ever queued, so other players get nothing from this stub,
        // while PUN sends the event through the server to the chosen receivers. The sendReliable
        // flag and the options' caching and interest group are also ignored.
        bool toMe = options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && isMasterClient);
        if (toMe)
        {
            int sender = localPlayer.ID;
            Room r = currentRoom;
            PunServer.Enqueue(() => { if (currentRoom == r && inRoom) PunServer.DeliverEvent(eventCode, eventContent, sender); });
        }
        return true;
    }

    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && isMasterClient && !isOffline && currentRoom != null && inRoom)
            currentRoom.SetCustomProperties(new Hashtable { { PunServer.CurrentSceneProperty, levelName } });
        // Unlike PUN, which pauses its message queue until the new scene has loaded, this stub
        // does not pause message handling during the load.
        SceneManager.LoadScene(levelName);
    }

    // ---- internals ----
    static bool OnMaster => state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby;

    static bool VerifyCanUseNetwork()
    {
        if (connected) return true;
        Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
        return false;
    }

    static bool CanConnect(string what)
    {
        if (state != ClientState.PeerCreated && state != ClientState.Disconnected)
        {
            Debug.LogWarning(what + "() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        if (isOffline)
        {
            isOffline = false;
            LeaveOfflineRoom();
            Debug.LogWarning(what + "() disabled the offline mode. No longer offline.");
        }
        return true;
    }

    static void StartConnect(CloudRegionCode regionCode)
    {
        state = ClientState.ConnectingToMasterserver;
        initialConnect = true;
        int gen = ++generation;
        PunServer.Enqueue(() =>
        {
            if (gen != generation) return;
            initialConnect = false;
            if (PunServer.refuseConnections)
            {
                state = ClientState.Disconnected;
                PunServer.SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                PunServer.SendMonoMessage("OnDisconnectedFromPhoton");
                return;
            }
            region = regionCode;
            if (string.IsNullOrEmpty(localPlayer.userId)) localPlayer.userId = Guid.NewGuid().ToString();
            state = ClientState.ConnectedToMaster;
            PunServer.SendMonoMessage("OnConnectedToPhoton");
            if (autoJoinLobby) JoinLobby();
            else PunServer.SendMonoMessage("OnConnectedToMaster");
        });
    }

    internal static void BeginDisconnect()
    {
        state = ClientState.Disconnecting;
        initialConnect = false;
        int gen = ++generation;
        PunServer.Enqueue(() =>
        {
            if (gen != generation) return;
            FinishDisconnect();
            PunServer.SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    internal static void FinishDisconnect()
    {
        if (currentRoom != null) LeaveCurrentRoom();
        inLobby = false;
        initialConnect = false;
        region = CloudRegionCode.none;
        state = ClientState.Disconnected;
    }

    static void BeginJoining(Action onServer)
    {
        state = ClientState.Joining;
        int gen = generation;
        PunServer.Enqueue(() =>
        {
            if (gen != generation || state != ClientState.Joining) return;
            onServer();
        });
    }

    static void FailJoin(string callback, short code, string message)
    {
        state = inLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
        PunServer.SendMonoMessage(callback, code, message);
    }

    static void TryJoin(Room r, string[] expectedUsers)
    {
        if (r == null) { FailJoin("OnPhotonJoinRoomFailed", ErrorCode.GameDoesNotExist, "Game does not exist"); return; }
        if (!r.isOpen) { FailJoin("OnPhotonJoinRoomFailed", ErrorCode.GameClosed, "Game closed"); return; }
        string me = localPlayer.userId;
        bool reserved = r.expectedUsers.Contains(me);
        var newExpected = (expectedUsers ?? new string[0]).Where(u => u != me && !r.expectedUsers.Contains(u)).Distinct().ToList();
        int waiting = r.expectedUsers.Count(u => u != me && !r.players.Any(p => p.userId == u));
        int needed = r.players.Count + waiting + (reserved ? 0 : 1) + newExpected.Count;
        if (r.maxPlayers > 0 && needed > r.maxPlayers) { FailJoin("OnPhotonJoinRoomFailed", ErrorCode.GameFull, "Game full"); return; }
        EnterRoom(r, false, newExpected);
    }

    static void EnterRoom(Room r, bool created, List<string> addExpected)
    {
        inLobby = false;
        localPlayer.actorId = r.nextActorNr++;
        localPlayer.room = r;
        r.players.Add(localPlayer);
        if (created || r.FindPlayer(r.masterClientId) == null) r.masterClientId = r.players.Min(p => p.ID);
        var expected = r.expectedUsers.Where(u => u != localPlayer.userId).ToList();
        if (addExpected != null) expected.AddRange(addExpected);
        r.expectedUsers = expected.ToArray();
        currentRoom = r;
        state = ClientState.Joined;
        PunServer.EnsurePump();
        if (created && automaticallySyncScene) r.props[PunServer.CurrentSceneProperty] = SceneManager.GetActiveScene().name;
        if (created) PunServer.SendMonoMessage("OnCreatedRoom");
        else LoadLevelIfSynced();
        PunServer.SendMonoMessage("OnJoinedRoom");
        foreach (var ev in r.cache.ToList())
            if (ev.senderId != localPlayer.ID && currentRoom == r) ev.Replay(r);
    }

    internal static void LeaveCurrentRoom()
    {
        Room r = currentRoom;
        int me = localPlayer.ID;
        r.players.Remove(localPlayer);
        if (r.autoCleanUp)
        {
            r.cache.RemoveAll(e => e.senderId == me);
            PunServer.DestroyInstantiated(go => true);
        }
        if (r.players.Count == 0) { r.removed = true; PunServer.rooms.Remove(r); }
        else if (r.masterClientId == me) r.masterClientId = r.players.Min(p => p.ID);
        currentRoom = null;
        localPlayer.room = null;
        localPlayer.actorId = -1;
    }

    static void EnterOfflineRoom(string roomName, RoomOptions options, bool created)
    {
        offlineRoom = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, options, CloudRegionCode.none) { offline = true };
        localPlayer.actorId = 1;
        localPlayer.room = offlineRoom;
        offlineRoom.players.Add(localPlayer);
        offlineRoom.masterClientId = 1;
        offlineRoom.nextActorNr = 2;
        if (created) PunServer.SendMonoMessage("OnCreatedRoom");
        PunServer.SendMonoMessage("OnJoinedRoom");
    }

    static void LeaveOfflineRoom()
    {
        offlineRoom = null;
        if (localPlayer.room != null && localPlayer.room.offline) localPlayer.room = null;
        localPlayer.actorId = -1;
    }

    internal static void SetLevelInPropsIfSynced()
    {
        if (!automaticallySyncScene || isOffline || currentRoom == null || !inRoom || !isMasterClient) return;
        string scene = SceneManager.GetActiveScene().name;
        if (currentRoom.props[PunServer.CurrentSceneProperty] as string != scene)
            currentRoom.SetCustomProperties(new Hashtable { { PunServer.CurrentSceneProperty, scene } });
    }

    internal static void LoadLevelIfSynced()
    {
        if (!automaticallySyncScene || isOffline || currentRoom == null || isMasterClient) return;
        string scene = currentRoom.props[PunServer.CurrentSceneProperty] as string;
        if (!string.IsNullOrEmpty(scene) && scene != SceneManager.GetActiveScene().name) SceneManager.LoadScene(scene);
    }
}
