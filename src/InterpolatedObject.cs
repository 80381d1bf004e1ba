/*
 * Smooths a networked object's local position and rotation toward a buffer of received position
 * packets. Each frame Update trims the buffer to maxPackets, then Interpolate moves toward the
 * oldest packet and removes it once the object is within 0.01 units. Desync stops following
 * packets for a while. ForceSyncPosition lets the owning master client snap every other client's
 * copy to its transform once the level is ready. The component turns itself off when not online.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InterpolatedObject : Photon.PunBehaviour
{
    /// <summary>
    /// synced follows the oldest packet; partialSynced keeps moving toward the current targetPos
    /// and targetRotation without reading new packets; desynced stops moving the object.
    /// </summary>
    public enum SyncMode { synced, partialSynced, desynced }

    [HideInInspector]
    public List<PositionPacket> packetList;

    protected Vector2 targetPos;
    protected Quaternion targetRotation;

    public SyncMode currentSyncMode = SyncMode.synced;


    /// <summary>
    /// Interpolation waits until this many packets are buffered, and TrimPacketList drops the
    /// oldest beyond it.
    /// </summary>
    public int maxPackets = 1;
    public GameObject targetObject;

    private Rigidbody2D body;

    /// <summary>
    /// Lerp factor per second: at 15 and 60 frames per second, each frame covers 15 × 0.0167 ≈ 0.25
    /// of the remaining distance.
    /// </summary>
    protected float lerpRate = 15;
    public float defaultLerpRate = 15;
    public float snapLerpRate = 30;
    public float sendRate = 60;

    public Vector3 prevPos;

    protected bool initialSynced;

    private Coroutine desyncCoroutine;

    protected virtual void Awake()
    {
        if (!NetworkManager.Online())
        {
            // Disabled offline, so Update never runs and packets are never consumed.
            enabled = false;
            return;
        }


        if (targetObject == null)
        {
            targetObject = gameObject;
        }

        body = targetObject.GetComponent<Rigidbody2D>();

        targetPos = targetObject.transform.localPosition;
        targetRotation = targetObject.transform.localRotation;

        currentSyncMode = SyncMode.synced;

        packetList = PacketHelper.NewPacketList(targetObject.transform.localPosition, targetObject.transform.localRotation.eulerAngles.z, Time.time, maxPackets);

        lerpRate = defaultLerpRate;

        if (maxPackets <= 0)
        {
            maxPackets = 1; // have at least 1 spot
        }

    }

    public void ForceSyncPosition()
    {
        if (NetworkManager.Online() && photonView.isMine && targetObject != null && GameManager.instance.PlayingInArena())
        {
            photonView.RPC("ForceSyncPositionPrivate", PhotonTargets.Others, targetObject.transform.localPosition, targetObject.transform.localRotation);
            initialSynced = true;
        }
    }

    /// <summary>
    /// Runs on the other clients and sets the transform directly, skipping interpolation.
    /// </summary>
    [PunRPC] protected void ForceSyncPositionPrivate(Vector3 position, Quaternion rotation)
    {
        if (targetObject != null)
        {
            targetObject.transform.localPosition = position;
            targetObject.transform.localRotation = rotation;
        }

    }

    protected virtual void Update()
    {
        if (!initialSynced && GameManager.instance.levelInitialized && NetworkManager.Online() && photonView.isMine && PhotonNetwork.isMasterClient)
        {
            // Set before the call, so the send is tried once even if ForceSyncPosition's own
            // checks fail.
            initialSynced = true;
            ForceSyncPosition();
        }

        TrimPacketList();
        Interpolate();
    }

    public void ResetPacketList()
    {
        packetList = PacketHelper.NewPacketList(targetObject.transform.localPosition, targetObject.transform.localRotation.eulerAngles.z, Time.time, maxPackets);
    }

    IEnumerator DesyncRoutine(float seconds)
    {
        Debug.Log("DESYNCED");

        currentSyncMode = SyncMode.desynced;


        // With -1 the object stays desynced until another Desync call.
        if (seconds == -1)
            yield break;


        yield return new WaitForSeconds(seconds);

        currentSyncMode = SyncMode.synced;
    }

    public virtual void Desync(float seconds)
    {
        IEnumerator co = DesyncRoutine(seconds);
        // Stopping the earlier timer keeps it from setting synced before this one's time runs out.
        if (desyncCoroutine != null)
            StopCoroutine(desyncCoroutine);
        desyncCoroutine = StartCoroutine(co);
    }

    protected virtual void Interpolate(bool snap = false, bool moveRB = false, bool fixedUpdate = false)
    {
        //reached top packet, no fancy stuff
        if (packetList.Count < maxPackets)
        {
            return;
        }

        float deltaTime = !fixedUpdate ? Time.deltaTime : Time.fixedDeltaTime;

        //perform an interpolation

        bool finished = false;

        if (currentSyncMode == SyncMode.synced)
        {
            targetPos = packetList[0].position;
            targetRotation = Quaternion.Euler(0, 0, packetList[0].rotation);
        }

        if (currentSyncMode != SyncMode.desynced)
        {
            // With moveRB set and a Rigidbody2D present, motion goes through MovePosition so
            // physics sees it; otherwise the transform is written directly.
            if (body != null && moveRB == true)
            {
                if (snap)
                {
                    // snap uses snapLerpRate to close the gap faster.
                    body.MovePosition(Vector2.Lerp(targetObject.transform.localPosition, targetPos, snapLerpRate * deltaTime));
                }
                else
                {
                    body.MovePosition(Vector2.Lerp(targetObject.transform.localPosition, targetPos, lerpRate * deltaTime));
                }
            }
            else
            {
                if (snap)
                {
                    targetObject.transform.localPosition = Vector2.Lerp(targetObject.transform.localPosition, targetPos, snapLerpRate * deltaTime);
                }
                else
                {
                    targetObject.transform.localPosition = Vector2.Lerp(targetObject.transform.localPosition, targetPos, lerpRate * deltaTime);
                }

            }

            // Rotation uses lerpRate even when snap is set.
            targetObject.transform.localRotation = Quaternion.Slerp(targetObject.transform.localRotation, targetRotation, lerpRate * deltaTime);
        }

        //check if finished

        if (Vector2.Distance(targetObject.transform.localPosition, packetList[0].position) < 0.01f)
        {
            finished = true;
        }


        //consume packet if finished
        if (finished)
        {
            // Once the packet is reached, rotation is set exactly to its angle before it is
            // dropped; in desynced mode this still happens if the object already sits near the
            // packet.
            targetObject.transform.localRotation = Quaternion.Euler(0, 0, packetList[0].rotation);

            packetList.RemoveAt(0);
        }
    }

    protected virtual void TrimPacketList()
    {
        while (packetList.Count > maxPackets)
        {
            if (packetList.Count > 1)
            {
                // Draws a yellow line for 8 seconds from each dropped packet to the next, showing
                // the skipped path.
                Debug.DrawLine(packetList[0].position, packetList[1].position, Color.yellow, 8);

            }

            packetList.RemoveAt(0);

        }
    }
}
