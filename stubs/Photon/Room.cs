// Stand-in for PUN classic's rooms and players (RoomInfo, Room, RoomOptions, TypedLobby, PhotonPlayer, RaiseEventOptions): rooms live in the process.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// This stub lacks PUN's other room options, such as PlayerTtl, EmptyRoomTtl and
/// CleanupCacheOnLeave.
/// </summary>
public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
    public bool PublishUserId;
}

/// <summary>
/// Empty in this stub, unlike PUN's TypedLobby, which carries a lobby name and a lobby type.
/// </summary>
public class TypedLobby { }

public enum ReceiverGroup { Others = 0, All = 1, MasterClient = 2 }

public class RaiseEventOptions
{
    /// <summary>Shared default options; PUN lets callers change it in place.</summary>
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    /// <summary>
    /// Only the receiver group is modelled here; PUN's RaiseEventOptions also has caching,
    /// interest-group, target-actor and other settings.
    /// </summary>
    public ReceiverGroup Receivers;
}

/// <summary>A room as listed in the lobby: only the properties the room lists for the lobby.</summary>
public partial class RoomInfo
{
    internal string name;
    internal Hashtable props = new Hashtable();
    internal byte maxPlayers;
    internal bool isOpen = true, isVisible = true;
    internal int listedPlayerCount;

    public string Name => name;
    public Hashtable CustomProperties => props;
    public int PlayerCount => CountPlayers();
    public byte MaxPlayers => maxPlayers;
    internal virtual int CountPlayers() => listedPlayerCount;
}

/// <summary>A room on the in-process server; PhotonNetwork.room is the one this client is in.</summary>
public partial class Room : RoomInfo
{
    internal CloudRegionCode region;
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterClientId;
    internal int nextActorNr = 1;
    internal string[] lobbyProps = new string[0];
    internal string[] expectedUsers = new string[0];
    internal bool autoCleanUp = true;
    internal bool offline;
    internal bool removed;
    internal readonly List<PunServer.CachedEvent> cache = new List<PunServer.CachedEvent>();

    internal Room(string roomName, RoomOptions options, CloudRegionCode regionCode)
    {
        name = roomName;
        region = regionCode;
        options = options ?? new RoomOptions();
        maxPlayers = options.MaxPlayers;
        isOpen = options.IsOpen;
        isVisible = options.IsVisible;
        lobbyProps = (options.CustomRoomPropertiesForLobby ?? new string[0]).ToArray();
        if (options.CustomRoomProperties != null) PunServer.Merge(props, options.CustomRoomProperties);
    }

    internal override int CountPlayers() => players.Count;
    internal bool IsCurrent => ReferenceEquals(PhotonNetwork.room, this);

    public new int MaxPlayers
    {
        get => maxPlayers;
        set
        {
            if (value > 255) { Debug.LogWarning("Can't set Room.MaxPlayers to: " + value + ". Using max value: 255."); value = 255; }
            maxPlayers = (byte)Math.Max(0, value);
        }
    }
    public bool IsOpen { get => isOpen; set => isOpen = value; }
    public bool IsVisible { get => isVisible; set => isVisible = value; }
    public string[] ExpectedUsers => expectedUsers;

    public void SetExpectedUsers(string[] newExpectedUsers)
    {
        if (!offline) expectedUsers = (newExpectedUsers ?? new string[0]).ToArray();
    }
    public void ClearExpectedUsers() => SetExpectedUsers(new string[0]);

    /// <summary>Sets room properties. With expected properties it is a compare-and-set the server applies on the
    /// next frame only if every expected key still holds the expected value.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        Hashtable toSet = PunServer.StringKeys(propertiesToSet);
        Hashtable expected = PunServer.StringKeys(expectedValues);
        bool noCas = expected == null || expected.Count == 0;
        if (offline || noCas)
        {
            PunServer.Merge(props, toSet);
            if (IsCurrent) PunServer.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", toSet);
            if (IsCurrent && toSet.ContainsKey(PunServer.CurrentSceneProperty)) PhotonNetwork.LoadLevelIfSynced();
            return;
        }
        PunServer.Enqueue(() =>
        {
            if (removed) return;
            if (!PunServer.Matches(props, expected))
            {
                Debug.LogWarning("SetCustomProperties on room '" + name + "' failed: the expected properties did not match (" + expected.ToStringFull() + " vs " + props.ToStringFull() + ").");
                return;
            }
            PunServer.Merge(props, toSet);
            if (IsCurrent) PunServer.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", toSet);
            if (IsCurrent && toSet.ContainsKey(PunServer.CurrentSceneProperty)) PhotonNetwork.LoadLevelIfSynced();
        });
    }

    internal RoomInfo ListedCopy()
    {
        var info = new RoomInfo { name = name, maxPlayers = maxPlayers, isOpen = isOpen, isVisible = isVisible, listedPlayerCount = players.Count };
        foreach (var key in lobbyProps)
            if (props.ContainsKey(key)) info.props[key] = props[key];
        return info;
    }

    internal PhotonPlayer FindPlayer(int id) => players.FirstOrDefault(p => p.ID == id);
}

public partial class PhotonPlayer
{
    internal int actorId;
    internal readonly bool isLocal;
    internal Room room;
    internal string nickName = "";
    internal string userId;
    readonly Hashtable props = new Hashtable();

    internal PhotonPlayer(bool local, int id, string nick)
    {
        isLocal = local;
        actorId = id;
        nickName = nick ?? "";
    }

    public int ID => actorId;
    public string UserId => userId;
    public Hashtable CustomProperties => props;
    public bool IsMasterClient => (isLocal && PhotonNetwork.offlineMode) || (room != null && room.masterClientId == actorId && room.players.Contains(this));

    /// <summary>Sets player properties; with expected properties, a compare-and-set applied on the next frame.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        Hashtable toSet = PunServer.StringKeys(propertiesToSet);
        Hashtable expected = PunServer.StringKeys(expectedValues);
        bool noCas = expected == null || expected.Count == 0;
        bool sendsToRoom = room != null && !room.offline && room.IsCurrent;
        if (PhotonNetwork.offlineMode || noCas)
        {
            PunServer.Merge(props, toSet);
            PunServer.SendMonoMessage("OnPhotonPlayerPropertiesChanged", this, toSet);
            return;
        }
        if (!sendsToRoom) return;
        PunServer.Enqueue(() =>
        {
            if (room == null) return;
            if (!PunServer.Matches(props, expected))
            {
                Debug.LogWarning("SetCustomProperties on player " + this + " failed: the expected properties did not match.");
                return;
            }
            PunServer.Merge(props, toSet);
            if (room.IsCurrent) PunServer.SendMonoMessage("OnPhotonPlayerPropertiesChanged", this, toSet);
        });
    }

    public override string ToString() => "#" + actorId.ToString("00") + " '" + nickName + "'" + (IsMasterClient ? "(master)" : "");
}
