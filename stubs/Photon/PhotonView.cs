// Stand-in for PUN classic's PhotonView, Photon.MonoBehaviour/PunBehaviour, PunRPC, PhotonStream, PhotonMessageInfo and its extension methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null || pvCache.gameObject != gameObject) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    /// <summary>A MonoBehaviour with every callback the stand-in server raises, as overridable methods.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Only these callbacks are declared here, each with an empty body as in PUN; PUN's
        /// PunBehaviour also declares others, such as OnReceivedRoomListUpdate, OnOwnershipRequest
        /// and OnWebRpcResponse, which this stub lacks.
        /// </summary>
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
        public virtual void OnOwnershipTransfered(object[] viewAndPlayers) { }
        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    public readonly double timestamp;

    internal PhotonMessageInfo(PhotonPlayer player, double time, PhotonView view)
    {
        sender = player;
        timestamp = time;
        photonView = view;
    }
}

/// <summary>Values an observed component writes (owner) or reads (others), in order.</summary>
public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting => write;
    public bool isReading => !write;

    public void SendNext(object obj)
    {
        if (!write) { Debug.LogError("Error: you cannot write/send to a stream that's not in 'writing' mode (stream.isWriting)."); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        if (readIndex >= data.Count) throw new IndexOutOfRangeException("PhotonStream: no more values to read (" + data.Count + " were sent).");
        return data[readIndex++];
    }

    public object[] ToArray() => data.ToArray();
}

/// <summary>
/// Unlike PUN's PhotonView, this stub has no observed-component list, no synchronization or
/// ownership-transfer option, and no RequestOwnership or RpcSecure.
/// </summary>
public class PhotonView : Photon.MonoBehaviour
{
    internal int viewIdField;
    public int ownerId;
    internal int group;
    internal object[] instantiationDataField;

    public int viewID
    {
        get => viewIdField;
        set
        {
            PunServer.Unregister(this);
            viewIdField = value;
            ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
            PunServer.Register(this);
        }
    }

    public object[] instantiationData => instantiationDataField;
    public PhotonPlayer owner => PunServer.FindPlayer(ownerId);
    internal bool isOwnerActive => ownerId != 0 && PhotonNetwork.room != null && PhotonNetwork.room.FindPlayer(ownerId) != null;
    public bool isMine => ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient);

    // A view made in a scene (or copied with Object.Instantiate) gets a free id here, as the editor would give it.
    void Awake()
    {
        PhotonView other;
        if (viewIdField == 0 || (PunServer.views.TryGetValue(viewIdField, out other) && other != null && !ReferenceEquals(other, this)))
        {
            int owner = Math.Max(ownerId, 0);
            viewIdField = PunServer.AllocateViewID(owner);
            ownerId = owner;
        }
        PunServer.Register(this);
    }

    void OnDestroy() => PunServer.Unregister(this);

    public void TransferOwnership(PhotonPlayer newOwner) => TransferOwnership(newOwner == null ? 0 : newOwner.ID);

    public void TransferOwnership(int newOwnerId)
    {
        PhotonPlayer oldOwner = owner;
        ownerId = newOwnerId;
        if (!PhotonNetwork.inRoom || PhotonNetwork.offlineMode) return;
        Room r = PhotonNetwork.room;
        PunServer.Enqueue(() =>
        {
            if (this != null && PhotonNetwork.room == r)
                PunServer.SendMonoMessage("OnOwnershipTransfered", this, PunServer.FindPlayer(newOwnerId), oldOwner);
        });
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) => PunServer.Rpc(this, methodName, target, parameters);

    public override string ToString() => string.Format("View ({0}){1} on {2}", viewIdField, ownerId == 0 ? " scene" : "", gameObject != null ? gameObject.name : "GO==null");
}

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();

    public static string ToStringFull(this IDictionary origin)
    {
        if (origin == null) return "null";
        var parts = new List<string>();
        foreach (DictionaryEntry e in origin)
            parts.Add("(" + e.Key?.GetType().Name + ")" + e.Key + "=(" + e.Value?.GetType().Name + ")" + e.Value);
        return "{" + string.Join(", ", parts) + "}";
    }
}
