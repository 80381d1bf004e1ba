// Stand-in for the Photon cloud: the in-process server (rooms, cached events, views) and PhotonHost, the host's handle to simulate other clients.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The host's (tests', example's) handle on the in-process Photon server. Stand-in only.
/// Everything here takes effect at once, callbacks included, as if the other client's message arrived now;
/// this client's own operations (connect, join, leave...) answer on the next engine frame.
/// </summary>
public static class PhotonHost
{
    /// <summary>When true, connecting fails: OnFailedToConnectToPhoton(ExceptionOnConnect), then OnDisconnectedFromPhoton.</summary>
    public static bool refuseConnections { get => PunServer.refuseConnections; set => PunServer.refuseConnections = value; }

    /// <summary>Empties the server (rooms, pings), disconnects this client without callbacks, restores PUN's default settings.
    /// EngineHost.Reset does it too.</summary>
    public static void Reset() => PunServer.Reset();

    /// <summary>Ping of a region in ms (default 0, the server is in the process). ConnectToBestCloudServer picks the lowest, ties to the first region.</summary>
    public static void SetRegionPing(CloudRegionCode region, int milliseconds) => PunServer.pings[region] = milliseconds;

    /// <summary>A room made by another client, with `players` remote players ("Remote 1"...; the first is master).
    /// Region none means the region this client is in, or else the one ConnectToBestCloudServer would pick.</summary>
    public static Room CreateRemoteRoom(string name, RoomOptions options = null, int players = 1, CloudRegionCode region = CloudRegionCode.none)
    {
        if (region == CloudRegionCode.none) region = PunServer.DefaultRegion();
        if (PunServer.FindRoom(name, region) != null) throw new InvalidOperationException("A room named '" + name + "' already exists in region " + region + ".");
        var room = new Room(name, options, region) { autoCleanUp = PhotonNetwork.autoCleanUpPlayerObjects };
        PunServer.rooms.Add(room);
        for (int i = 0; i < Math.Max(1, players); i++) AddRemotePlayer("Remote " + (i + 1), null, room);
        return room;
    }

    /// <summary>Another client joins `room` (default: the room this client is in); this client gets OnPhotonPlayerConnected.</summary>
    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable properties = null, Room room = null)
    {
        room = OnlineRoom(room);
        var p = new PhotonPlayer(false, room.nextActorNr++, nickName) { room = room, userId = Guid.NewGuid().ToString() };
        if (properties != null) PunServer.Merge(p.CustomProperties, PunServer.StringKeys(properties));
        room.players.Add(p);
        if (room.FindPlayer(room.masterClientId) == null) room.masterClientId = room.players.Min(x => x.ID);
        if (InIt(room)) PunServer.SendMonoMessage("OnPhotonPlayerConnected", p);
        return p;
    }

    /// <summary>Another client leaves; this client gets OnPhotonPlayerDisconnected, then OnMasterClientSwitched if it was master.</summary>
    public static void RemoveRemotePlayer(int id, Room room = null)
    {
        room = OnlineRoom(room);
        PhotonPlayer p = room.FindPlayer(id);
        if (p == null || p.isLocal) throw new InvalidOperationException("No remote player " + id + " in room '" + room.Name + "'.");
        bool inIt = InIt(room);
        room.players.Remove(p);
        p.room = null;
        bool wasMaster = room.masterClientId == id;
        if (room.autoCleanUp)
        {
            room.cache.RemoveAll(e => e.senderId == id);
            if (inIt) PunServer.DestroyInstantiated(go => PunServer.InstantiatedBy(go) == id);
        }
        if (room.players.Count == 0) { room.removed = true; PunServer.rooms.Remove(room); return; }
        if (wasMaster) room.masterClientId = room.players.Min(x => x.ID);
        if (!inIt) return;
        PunServer.SendMonoMessage("OnPhotonPlayerDisconnected", p);
        if (wasMaster) PunServer.SendMonoMessage("OnMasterClientSwitched", room.FindPlayer(room.masterClientId));
    }

    /// <summary>The players of a room, by id.</summary>
    public static PhotonPlayer[] PlayersIn(Room room) => room.players.OrderBy(p => p.ID).ToArray();

    /// <summary>A remote player's PhotonNetwork.Instantiate: the object appears here now if this client is in that room
    /// (returned), else when this client joins (null returned).</summary>
    public static GameObject RemoteInstantiate(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
    {
        Room room = RemoteRoom(owner);
        GameObject prefab = PunServer.LoadPrefab(prefabName);
        if (prefab == null) return null;
        var ev = new PunServer.CachedInstantiate
        {
            senderId = owner.ID, prefabName = prefabName, position = position, rotation = rotation, group = group, data = data,
            viewIds = prefab.GetComponentsInChildren<PhotonView>(true).Select(_ => PunServer.AllocateViewID(owner.ID)).ToArray(),
        };
        room.cache.Add(ev);
        return InIt(room) ? PunServer.Spawn(ev, room) : null;
    }

    /// <summary>A remote player's RPC reaching this client (the sender chose a target that includes it); buffered ones are
    /// kept in the room and replayed to this client when it joins.</summary>
    public static void RemoteRpc(PhotonPlayer sender, int viewID, string methodName, bool buffered, params object[] args)
    {
        Room room = RemoteRoom(sender);
        if (buffered) room.cache.Add(new PunServer.CachedRpc { senderId = sender.ID, viewId = viewID, method = methodName, args = args });
        if (InIt(room)) PunServer.ReceiveRpc(viewID, methodName, args, sender);
    }

    /// <summary>An RPC this client sent to the other clients of its online room (what they receive), oldest first.</summary>
    public struct SentRpc { public int viewID; public string method; public PhotonTargets target; public object[] args; }

    /// <summary>The RPCs this client sent while in an online room whose target includes other clients; Reset empties it.</summary>
    public static IReadOnlyList<SentRpc> SentRpcs => PunServer.sentRpcs;



    static bool InIt(Room room) => PhotonNetwork.inRoom && ReferenceEquals(PhotonNetwork.currentRoom, room);

    static Room OnlineRoom(Room room)
    {
        room = room ?? PhotonNetwork.currentRoom;
        if (room == null || room.offline || room.removed) throw new InvalidOperationException("No such online room: pass a room made by CreateRemoteRoom, or be in one.");
        return room;
    }

    static Room RemoteRoom(PhotonPlayer player)
    {
        if (player == null || player.isLocal || player.room == null || player.room.removed) throw new InvalidOperationException("Not a remote player in a room: " + player);
        return player.room;
    }
}

/// <summary>The server's state and the client's plumbing (queue, views, callbacks by reflection).</summary>
internal static class PunServer
{
    internal const string CurrentSceneProperty = "curScn";
    internal static readonly CloudRegionCode[] AllRegions = { CloudRegionCode.eu, CloudRegionCode.us, CloudRegionCode.asia, CloudRegionCode.jp, CloudRegionCode.au, CloudRegionCode.usw, CloudRegionCode.sa, CloudRegionCode.cae, CloudRegionCode.kr, CloudRegionCode.@in, CloudRegionCode.ru, CloudRegionCode.rue };

    internal static readonly List<Room> rooms = new List<Room>();
    internal static readonly Dictionary<CloudRegionCode, int> pings = new Dictionary<CloudRegionCode, int>();
    internal static bool refuseConnections;
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    internal static readonly Dictionary<GameObject, int> instantiated = new Dictionary<GameObject, int>();
    internal static readonly HashSet<byte> interestGroups = new HashSet<byte>();
    internal static readonly List<PhotonHost.SentRpc> sentRpcs = new List<PhotonHost.SentRpc>();
    static readonly Dictionary<int, int> lastSubId = new Dictionary<int, int>();
    static readonly List<Action> queue = new List<Action>();
    static PhotonHandler pump;
    static float serializeTimer;

    static PunServer() => EngineHost.onReset += Reset;
    internal static void Touch() { }

    internal abstract class CachedEvent
    {
        internal int senderId;
        internal abstract void Replay(Room room);
    }

    internal sealed class CachedInstantiate : CachedEvent
    {
        internal string prefabName;
        internal Vector3 position;
        internal Quaternion rotation;
        internal byte group;
        internal object[] data;
        internal int[] viewIds;
        internal GameObject instance;
        internal override void Replay(Room room) => Spawn(this, room);
    }

    internal sealed class CachedRpc : CachedEvent
    {
        internal int viewId;
        internal string method;
        internal object[] args;
        internal override void Replay(Room room) => ReceiveRpc(viewId, method, args, room.FindPlayer(senderId));
    }

    internal static void Reset()
    {
        queue.Clear();
        rooms.Clear();
        pings.Clear();
        refuseConnections = false;
        views.Clear();
        instantiated.Clear();
        interestGroups.Clear();
        sentRpcs.Clear();
        lastSubId.Clear();
        serializeTimer = 0f;
        PhotonNetwork.generation++;
        PhotonNetwork.state = ClientState.PeerCreated;
        PhotonNetwork.initialConnect = PhotonNetwork.inLobby = PhotonNetwork.isOffline = false;
        PhotonNetwork.region = CloudRegionCode.none;
        PhotonNetwork.currentRoom = PhotonNetwork.offlineRoom = null;
        PhotonPlayer me = PhotonNetwork.localPlayer;
        me.actorId = -1;
        me.room = null;
        me.userId = null;
        me.CustomProperties.Clear();
        PhotonNetwork.OnEventCall = null;
        PhotonNetwork.autoJoinLobby = true;
        PhotonNetwork.autoCleanUpPlayerObjects = true;
        PhotonNetwork.automaticallySyncScene = false;
        PhotonNetwork.sendRate = 20;
        PhotonNetwork.sendRateOnSerialize = 10;
        PhotonNetwork.networkingPeer.AvailableRegions = null;
        PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
        RaiseEventOptions.Default.Receivers = ReceiverGroup.Others;
    }

    // ---- frame pump ----
    internal static void EnsurePump()
    {
        if (pump != null) return;
        var go = new GameObject("PhotonMono");
        go.hideFlags = HideFlags.HideInHierarchy;
        UnityEngine.Object.DontDestroyOnLoad(go);
        pump = go.AddComponent<PhotonHandler>();
    }

    internal static void Enqueue(Action action)
    {
        EnsurePump();
        queue.Add(action);
    }

    internal static void Pump()
    {
        Action[] batch = queue.ToArray();
        queue.Clear();
        foreach (Action a in batch)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
        }
        RunViewUpdate();
    }

    // Owners' observed components write their state at sendRateOnSerialize while others share the room.
    static void RunViewUpdate()
    {
        Room r = PhotonNetwork.currentRoom;
        if (PhotonNetwork.isOffline || r == null || !PhotonNetwork.inRoom || r.players.Count <= 1) return;
        serializeTimer += Time.unscaledDeltaTime;
        if (serializeTimer < 1f / Math.Max(1, PhotonNetwork.sendRateOnSerialize)) return;
        serializeTimer = 0f;
        var info = new PhotonMessageInfo(PhotonNetwork.localPlayer, 0, null);
        foreach (PhotonView view in LiveViews().ToList())
        {
            if (view == null || !view.isMine || !view.gameObject.activeInHierarchy) continue;
            // Every MonoBehaviour on the view's GameObject that has a two-parameter
            // OnPhotonSerializeView is called, with no regard to the view's observed components or
            // its synchronization setting, both of which PUN uses to choose and skip components.
            // Whatever is written to the stream here reaches no other client, whereas PUN sends
            // it.
            foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
            {
                MethodInfo m = FindMethods(mb.GetType(), "OnPhotonSerializeView").FirstOrDefault(x => x.GetParameters().Length == 2);
                if (m == null) continue;
                try { m.Invoke(mb, new object[] { new PhotonStream(true, null), new PhotonMessageInfo(PhotonNetwork.localPlayer, 0, view) }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    // ---- rooms and properties ----
    internal static Room FindRoom(string name, CloudRegionCode region) => rooms.FirstOrDefault(r => r.name == name && r.region == region && !r.removed);

    internal static int PingOf(CloudRegionCode region) => pings.TryGetValue(region, out int ms) ? ms : 0;

    internal static CloudRegionCode DefaultRegion()
    {
        if (PhotonNetwork.CloudRegion != CloudRegionCode.none) return PhotonNetwork.CloudRegion;
        if (PhotonHandler.BestRegionCodeInPreferences != CloudRegionCode.none) return PhotonHandler.BestRegionCodeInPreferences;
        return AllRegions.OrderBy(PingOf).First();
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        Room r = PhotonNetwork.room;
        if (r != null) return r.FindPlayer(id);
        return PhotonNetwork.localPlayer.ID == id ? PhotonNetwork.localPlayer : null;
    }

    internal static Hashtable StringKeys(Hashtable from)
    {
        if (from == null) return null;
        var result = new Hashtable();
        foreach (var kv in from) if (kv.Key is string) result[kv.Key] = kv.Value;
        return result;
    }

    // Values are copied as the wire would copy them (arrays included); a null value removes the key.
    internal static void Merge(Hashtable target, Hashtable values)
    {
        foreach (var kv in values)
        {
            if (kv.Value == null) target.Remove(kv.Key);
            else target[kv.Key] = kv.Value is Array a ? a.Clone() : kv.Value;
        }
    }

    internal static bool Matches(Hashtable current, Hashtable expected)
    {
        foreach (var kv in expected)
        {
            object now = current[kv.Key];
            if (!(now == null ? kv.Value == null : now.Equals(kv.Value))) return false;
        }
        return true;
    }

    // ---- views and instantiation ----
    internal static IEnumerable<PhotonView> LiveViews() => views.Values.Where(v => v != null);

    internal static PhotonView FindView(int id) => views.TryGetValue(id, out PhotonView v) && v != null ? v : null;

    internal static void Register(PhotonView view)
    {
        int id = view.viewIdField;
        if (id == 0) return;
        if (views.TryGetValue(id, out PhotonView other) && other != null && !ReferenceEquals(other, view))
            Debug.LogError("PhotonView ID duplicate found: " + id + ". New: " + view + " old: " + other + ".");
        views[id] = view;
    }

    internal static void Unregister(PhotonView view)
    {
        if (views.TryGetValue(view.viewIdField, out PhotonView v) && ReferenceEquals(v, view)) views.Remove(view.viewIdField);
    }

    internal static int AllocateViewID(int ownerId)
    {
        if (ownerId < 0) ownerId = 0;
        lastSubId.TryGetValue(ownerId, out int sub);
        for (int tries = 0; tries < PhotonNetwork.MAX_VIEW_IDS - 1; tries++)
        {
            sub = sub % (PhotonNetwork.MAX_VIEW_IDS - 1) + 1;
            int id = ownerId * PhotonNetwork.MAX_VIEW_IDS + sub;
            if (FindView(id) == null) { lastSubId[ownerId] = sub; return id; }
        }
        throw new InvalidOperationException("AllocateViewID() failed. User " + ownerId + " is out of view IDs. It seems all available are in use.");
    }

    internal static GameObject LoadPrefab(string prefabName)
    {
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null) Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
        return prefab;
    }

    internal static int InstantiatedBy(GameObject go) => instantiated.TryGetValue(go, out int id) ? id : 0;

    internal static void DestroyInstantiated(Func<GameObject, bool> which)
    {
        foreach (GameObject go in instantiated.Keys.ToList())
        {
            if (go != null && !which(go)) continue;
            instantiated.Remove(go);
            if (go != null) UnityEngine.Object.Destroy(go);
        }
    }

    // Clones the prefab with the views' ids, owner, group and data already set (so Awake sees them), as PUN does.
    internal static GameObject Spawn(CachedInstantiate ev, Room room)
    {
        GameObject prefab = LoadPrefab(ev.prefabName);
        if (prefab == null) return null;
        PhotonView[] pviews = prefab.GetComponentsInChildren<PhotonView>(true);
        var saved = pviews.Select(v => (v.viewIdField, v.ownerId, v.group, v.instantiationDataField)).ToArray();
        GameObject go;
        try
        {
            for (int i = 0; i < pviews.Length && i < ev.viewIds.Length; i++)
            {
                pviews[i].viewIdField = ev.viewIds[i];
                pviews[i].ownerId = ev.senderId;
                pviews[i].group = ev.group;
                pviews[i].instantiationDataField = ev.data;
            }
            go = (GameObject)UnityEngine.Object.Instantiate(prefab, ev.position, ev.rotation);
        }
        finally
        {
            for (int i = 0; i < pviews.Length; i++)
                (pviews[i].viewIdField, pviews[i].ownerId, pviews[i].group, pviews[i].instantiationDataField) = saved[i];
        }
        PhotonView[] cviews = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < cviews.Length && i < ev.viewIds.Length; i++)
        {
            PhotonView v = cviews[i];
            if (v.viewIdField != ev.viewIds[i]) { Unregister(v); v.viewIdField = ev.viewIds[i]; }
            v.ownerId = ev.senderId;
            v.group = ev.group;
            v.instantiationDataField = ev.data;
            Register(v);
        }
        ev.instance = go;
        instantiated[go] = ev.senderId;
        var info = new PhotonMessageInfo(room.FindPlayer(ev.senderId), 0, null);
        foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>())
            Invoke(mb, "OnPhotonInstantiate", new object[] { info });
        return go;
    }

    // ---- RPCs and events ----
    internal static void Rpc(PhotonView view, string method, PhotonTargets target, object[] args)
    {
        args = args ?? new object[0];
        if (!PhotonNetwork.connected) { Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!"); return; }
        if (PhotonNetwork.room == null) Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" gets executed locally only, if at all.");
        if (view.viewID < 1) Debug.LogError("Illegal view ID:" + view.viewID + " method: " + method + " GO:" + view.gameObject.name);
        PhotonPlayer me = PhotonNetwork.localPlayer;
        Room r = PhotonNetwork.room;
        bool online = r != null && !r.offline && PhotonNetwork.inRoom;
        if (online && (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer))
            r.cache.Add(new CachedRpc { senderId = me.ID, viewId = view.viewID, method = method, args = args });
        if (online && (target != PhotonTargets.MasterClient || !PhotonNetwork.isMasterClient))
            sentRpcs.Add(new PhotonHost.SentRpc { viewID = view.viewID, method = method, target = target, args = args });
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                ExecuteRpc(view, method, args, me);
                break;
            case PhotonTargets.MasterClient:
                if (PhotonNetwork.isMasterClient) ExecuteRpc(view, method, args, me);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                if (!online) ExecuteRpc(view, method, args, me);
                else Enqueue(() => { if (view != null && PhotonNetwork.room == r) ExecuteRpc(view, method, args, me); });
                break;
        }
    }

    internal static void ReceiveRpc(int viewId, string method, object[] args, PhotonPlayer sender)
    {
        PhotonView view = FindView(viewId);
        if (view == null) { Debug.LogWarning("Received RPC \"" + method + "\" for viewID " + viewId + " but this PhotonView does not exist!"); return; }
        if (view.group != 0 && !interestGroups.Contains((byte)view.group)) return;
        ExecuteRpc(view, method, args ?? new object[0], sender);
    }

    // Calls every [PunRPC] method of that name (and fitting arguments) on the view's components; a last
    // PhotonMessageInfo parameter is filled; an IEnumerator result runs as a coroutine.
    internal static void ExecuteRpc(PhotonView view, string method, object[] args, PhotonPlayer sender)
    {
        if (view == null) return;
        bool nameFound = false, called = false;
        var info = new PhotonMessageInfo(sender, 0, view);
        foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in FindMethods(mb.GetType(), method).Where(x => x.IsDefined(typeof(PunRPC), true)))
            {
                nameFound = true;
                object[] call = MatchArguments(m.GetParameters(), args, info);
                if (call == null) continue;
                called = true;
                object result;
                try { result = m.Invoke(mb, call); }
                catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                // An IEnumerator result always runs as a coroutine here, while PUN does this only
                // when PhotonNetwork.StartRpcsAsCoroutine is true, which is its default.
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }
        if (called) return;
        string types = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
        if (nameFound) Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + method + "\" that takes " + args.Length + " argument(s): " + types);
        else Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + method + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + types);
    }

    static object[] MatchArguments(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
    {
        int n = args.Length;
        bool withInfo = ps.Length == n + 1 && ps[n].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != n && !withInfo) return null;
        var call = new object[ps.Length];
        for (int i = 0; i < n; i++)
        {
            Type pt = ps[i].ParameterType;
            object a = args[i];
            if (a == null) { if (pt.IsValueType) return null; }
            else if (!pt.IsInstanceOfType(a))
            {
                if (pt.IsEnum && Enum.GetUnderlyingType(pt) == a.GetType()) a = Enum.ToObject(pt, a);
                else return null;
            }
            call[i] = a;
        }
        if (withInfo) call[n] = info;
        return call;
    }

    internal static void DeliverEvent(byte code, object content, int senderId)
    {
        if (PhotonNetwork.OnEventCall != null) PhotonNetwork.OnEventCall(code, content, senderId);
        else Debug.LogWarning("Warning: Unhandled event " + code + ". Set PhotonNetwork.OnEventCall.");
    }

    // ---- callbacks to every MonoBehaviour, found by name as PUN does ----
    internal static void SendMonoMessage(string method, params object[] args)
    {
        object[] call = args.Length == 0 ? new object[0] : new[] { args.Length == 1 ? args[0] : args };
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
        {
            var mb = o as UnityEngine.MonoBehaviour;
            if (mb != null) Invoke(mb, method, call);
        }
    }

    static void Invoke(UnityEngine.MonoBehaviour mb, string method, object[] call)
    {
        MethodInfo m = null;
        MethodInfo[] all = FindMethods(mb.GetType(), method);
        foreach (MethodInfo x in all.Where(x => x.DeclaringType == all[0].DeclaringType))
        {
            ParameterInfo[] ps = x.GetParameters();
            if (call.Length == 1 && ps.Length == 1 && (call[0] == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(call[0]))) { m = x; break; }
            if (ps.Length == 0 && m == null) m = x;
        }
        if (m == null) return;
        try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : call); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
    }

    static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

    // Instance methods of that name, private ones of base classes too; an override counts once (most derived).
    internal static MethodInfo[] FindMethods(Type type, string name)
    {
        if (methodCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
        var list = new List<MethodInfo>();
        var seen = new HashSet<MethodInfo>();
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name) continue;
                if (!seen.Add(m.GetBaseDefinition())) continue;
                list.Add(m);
            }
        }
        found = list.ToArray();
        methodCache[(type, name)] = found;
        return found;
    }
}
