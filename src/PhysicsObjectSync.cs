/*
 * Syncs a physics object over Photon. The owner writes unscaled frame time, local position, z
 * rotation and velocity in OnPhotonSerializeView. Remote copies read them back as PositionPacket
 * entries appended to the inherited packetList. Update trims that list and, on non-owners,
 * interpolates once the level is initialized. A one-time forced position sync also runs after
 * initialization. The AddForce RPC lets any client push the body.
 */
using UnityEngine;

public class PhysicsObjectSync : InterpolatedObject
{
    #region Variables

    //networking
    private TreadnautsObject obj;
    public Rigidbody2D rb;

    #endregion Variables
    #region BuiltinMethods
    protected override void Awake()
    {
        base.Awake();
        obj = GetComponent<TreadnautsObject>();
        rb = GetComponent<Rigidbody2D>();
        // Seeds prevPos so the first debug line starts at the spawn point.
        prevPos = transform.localPosition;
    }

    protected override void Update()
    {
        // initialSynced makes this forced sync happen only once per object, after level setup.
        if (!initialSynced && GameManager.instance.levelInitialized)
        {
            initialSynced = true;
            ForceSyncPosition();
        }

        TrimPacketList();

        if (!photonView.isMine && GameManager.instance.levelInitialized)
        {
            // Only remote copies interpolate; the owner's own physics moves it.
            Interpolate(false, false, false);
        }
        // Draws an 8 second green segment per frame, tracing the path in the Scene view.
        Debug.DrawLine(transform.localPosition, prevPos, Color.green, 8);
        prevPos = transform.localPosition;
    }
    #endregion BuiltinMethods

    #region RPCs
    /// <summary>
    /// Applies the force on whichever client runs the RPC.
    /// </summary>
    [PunRPC]
    void AddForce(Vector3 force)
    {
        rb.AddForce(force);
    }
    #endregion RPCs
    #region Networking
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Values are read back in the same order they are written: float, Vector3, float, Vector2.
        if (stream.isWriting && photonView.isMine)
        {
            //We own this player. Send others our data
            stream.SendNext(Time.unscaledDeltaTime);

            stream.SendNext(targetObject.transform.localPosition);
            stream.SendNext(targetObject.transform.localRotation.eulerAngles.z);
            if (rb)
            {
                stream.SendNext(rb.velocity);
            }
            else
            {
                // Sending zero keeps the stream layout the same when there is no Rigidbody2D.
                stream.SendNext(Vector2.zero);
            }

        }
        else if (!photonView.isMine)
        {
            //Network player, receive data
            float lag = (float)stream.ReceiveNext();
            Vector3 pos = (Vector3)stream.ReceiveNext();
            float rot = (float)stream.ReceiveNext();
            Vector2 vel = (Vector2)stream.ReceiveNext();

            // The PositionPacket constructor takes a Vector2, so the z of pos is dropped.
            packetList.Add(new PositionPacket(pos, rot, vel));
        }
    }

    #endregion Networking
}

/// <summary>
/// One received snapshot of position, rotation and velocity.
/// </summary>
public class PositionPacket
{
    public Vector2 position;
    public Vector2 velocity;
    public float rotation;

    public PositionPacket(Vector2 position, float rotation, Vector2 velocity)
    {
        this.position = position;
        this.rotation = rotation;
        this.velocity = velocity;
    }

}
